// Stand-in for Il2CppInterop's Il2CppObjectBase: the managed wrapper of a native IL2CPP object.
// Here the managed object is the object itself; Pointer is a unique fake address for each one.
namespace Il2CppInterop.Runtime.InteropTypes;

public abstract class Il2CppObjectBase
{
    private static long _nextPointer = 0x1000_0000;

    protected Il2CppObjectBase() : this(IntPtr.Zero) { }

    protected Il2CppObjectBase(IntPtr pointer)
    {
        Pointer = pointer != IntPtr.Zero ? pointer : NewPointer();
    }

    /// <summary>A fresh address that no other object has.</summary>
    public static IntPtr NewPointer() => (IntPtr)Interlocked.Add(ref _nextPointer, 0x40);

    public IntPtr Pointer { get; }

    public bool WasCollected { get; protected set; }

    public T? TryCast<T>() where T : Il2CppObjectBase => this as T;

    public T Cast<T>() where T : Il2CppObjectBase =>
        TryCast<T>() ?? throw new InvalidCastException($"{GetType().FullName} is not {typeof(T).FullName}");
}
