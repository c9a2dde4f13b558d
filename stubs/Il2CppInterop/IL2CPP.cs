// Stand-in for Il2CppInterop's IL2CPP class calls (il2cpp_object_get_class and the class name
// calls). A class is a small native block per managed type: { name, namespace, parent }, the
// names UTF-8 C strings. Types in Il2CppSystem.X report "System.X"; the chain ends at the type
// whose base is Il2CppObjectBase.
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime;

public static unsafe class IL2CPP
{
    private static readonly Dictionary<Type, IntPtr> Classes = new();

    public static IntPtr il2cpp_object_get_class(IntPtr obj) =>
        Il2CppObjectBase.StandInFind(obj) is { } o ? ClassOf(o.GetType()) : IntPtr.Zero;

    public static IntPtr il2cpp_class_get_name(IntPtr klass) => Slot(klass, 0);
    public static IntPtr il2cpp_class_get_namespace(IntPtr klass) => Slot(klass, 1);
    public static IntPtr il2cpp_class_get_parent(IntPtr klass) => Slot(klass, 2);

    private static IntPtr Slot(IntPtr klass, int i) => klass == IntPtr.Zero ? IntPtr.Zero : ((IntPtr*)klass)[i];

    // The class block of a managed interop type (zero for other types).
    private static IntPtr ClassOf(Type type)
    {
        if (type == null || type == typeof(Il2CppObjectBase) || !typeof(Il2CppObjectBase).IsAssignableFrom(type)) return IntPtr.Zero;
        lock (Classes)
        {
            if (Classes.TryGetValue(type, out var k)) return k;
            var ns = type.IsNested ? "" : type.Namespace ?? "";
            var block = (IntPtr*)NativeMemory.Alloc((nuint)(3 * sizeof(IntPtr)));
            block[0] = Marshal.StringToCoTaskMemUTF8(type.Name);
            block[1] = Marshal.StringToCoTaskMemUTF8(ns.StartsWith("Il2CppSystem") ? ns[6..] : ns);
            block[2] = ClassOf(type.BaseType);
            return Classes[type] = (IntPtr)block;
        }
    }
}
