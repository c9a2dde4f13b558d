// Stand-in for Il2CppInterop's IL2CPP arrays: fixed-length, indexable, enumerable, and convertible
// from and to T[] (each conversion copies, like a native array would).
using System.Collections;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public abstract class Il2CppArrayBase<T> : Il2CppObjectBase, IReadOnlyList<T>
{
    private readonly T[] _items;

    protected Il2CppArrayBase(T[] items) { _items = items; }

    public int Length => _items.Length;
    public int Count => _items.Length;
    public T this[int index] { get => _items[index]; set => _items[index] = value; }
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public static implicit operator T[](Il2CppArrayBase<T> array) => array == null ? null : (T[])array._items.Clone();
}

public class Il2CppReferenceArray<T> : Il2CppArrayBase<T> where T : Il2CppObjectBase
{
    public Il2CppReferenceArray(long size) : base(new T[size]) { }
    public Il2CppReferenceArray(T[] items) : base((T[])items.Clone()) { }
    public static implicit operator Il2CppReferenceArray<T>(T[] items) => items == null ? null : new(items);
}

public class Il2CppStructArray<T> : Il2CppArrayBase<T> where T : unmanaged
{
    public Il2CppStructArray(long size) : base(new T[size]) { }
    public Il2CppStructArray(T[] items) : base((T[])items.Clone()) { }
    public static implicit operator Il2CppStructArray<T>(T[] items) => items == null ? null : new(items);
}

public class Il2CppStringArray : Il2CppArrayBase<string>
{
    public Il2CppStringArray(long size) : base(new string[size]) { }
    public Il2CppStringArray(string[] items) : base((string[])items.Clone()) { }
    public static implicit operator Il2CppStringArray(string[] items) => items == null ? null : new(items);
}
