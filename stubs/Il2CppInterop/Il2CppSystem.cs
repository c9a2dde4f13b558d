// Stand-in for the interop runtime's Il2CppSystem types (the game's own System.Object, System.Type
// and List<T>) and for Il2CppType, which gives the Il2CppSystem.Type of a managed interop type.
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppSystem
{
    public class Object : Il2CppObjectBase
    {
        public Object() { }
        public Object(IntPtr pointer) : base(pointer) { }
    }

    /// <summary>
    /// This stub only holds a managed type, while the real Il2CppSystem.Type also offers reflection
    /// members such as Name and FullName.
    /// </summary>
    public class Type : Object
    {
        internal Type(System.Type type) { StandInType = type; }

        /// <summary>Stand-in only: the managed type this Type stands for.</summary>
        public System.Type StandInType { get; }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : Il2CppSystem.Object, System.Collections.Generic.IEnumerable<T>
    {
        private readonly System.Collections.Generic.List<T> _items = new();

        public int Count => _items.Count;
        /// <summary>
        /// The indexer here is read-only, while the real list's indexer can also set an element.
        /// </summary>
        public T this[int index] => _items[index];
        public void Add(T item) => _items.Add(item);
        public bool Remove(T item) => _items.Remove(item);
        public bool Contains(T item) => _items.Contains(item);
        public void Clear() => _items.Clear();
        public System.Collections.Generic.IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        private static readonly Dictionary<Type, Il2CppSystem.Type> Types = new();

        public static Il2CppSystem.Type Of<T>() => From(typeof(T));

        public static Il2CppSystem.Type From(Type type)
        {
            if (type == null || !typeof(Il2CppObjectBase).IsAssignableFrom(type))
                throw new ArgumentException($"{type?.FullName ?? "null"} is not an IL2CPP type");
            lock (Types) return Types.TryGetValue(type, out var t) ? t : Types[type] = new Il2CppSystem.Type(type);
        }
    }
}
