// Stand-in for Il2CppInterop's Il2CppObjectBase: the managed wrapper of a native IL2CPP object.
// Here the managed object is the object itself; Pointer is a unique fake address for each one,
// and a weak registry finds the object again by its Pointer (IL2CPP.il2cpp_object_get_class).
using System.Collections.Concurrent;

namespace Il2CppInterop.Runtime.InteropTypes;

public abstract class Il2CppObjectBase
{
    private static long _nextPointer = 0x1000_0000;
    private static readonly ConcurrentDictionary<IntPtr, WeakReference<Il2CppObjectBase>> Live = new();
    private static int _pruneAt = 4096;

    protected Il2CppObjectBase() : this(IntPtr.Zero) { }

    protected Il2CppObjectBase(IntPtr pointer)
    {
        Pointer = pointer != IntPtr.Zero ? pointer : NewPointer();
        // A second wrapper of a live pointer (new X(other.Pointer)) leaves the first as the object.
        var w = Live.GetOrAdd(Pointer, _ => new(this));
        if (!w.TryGetTarget(out _)) Live[Pointer] = new(this);
        if (Live.Count > _pruneAt)
        {
            foreach (var kv in Live) if (!kv.Value.TryGetTarget(out _)) Live.TryRemove(kv);
            _pruneAt = Math.Max(4096, Live.Count * 2);
        }
    }

    /// <summary>A fresh address that no other object has.</summary>
    public static IntPtr NewPointer() => (IntPtr)Interlocked.Add(ref _nextPointer, 0x40);

    // The live object behind a pointer, or null.
    internal static Il2CppObjectBase? StandInFind(IntPtr pointer) =>
        Live.TryGetValue(pointer, out var w) && w.TryGetTarget(out var o) ? o : null;

    public IntPtr Pointer { get; }

    public bool WasCollected { get; protected set; }

    // Like the real runtime, a cast looks at the native object, so a wrapper made from another
    // object's pointer casts to that object's own type.
    public T? TryCast<T>() where T : Il2CppObjectBase => this as T ?? StandInFind(Pointer) as T;
}
