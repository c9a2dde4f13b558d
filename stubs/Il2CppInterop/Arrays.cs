// Stand-in for Il2CppInterop's IL2CPP reference arrays: fixed-length, indexable and enumerable.
using System.Collections;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public class Il2CppReferenceArray<T>(T[] items) : Il2CppObjectBase, IEnumerable<T> where T : Il2CppObjectBase
{
    public int Length => items.Length;
    public T this[int index] => items[index];
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
