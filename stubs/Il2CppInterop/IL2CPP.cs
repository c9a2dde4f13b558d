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
    private static readonly Dictionary<IntPtr, Type> Types = new();

    public static IntPtr il2cpp_object_get_class(IntPtr obj) =>
        Il2CppObjectBase.StandInFind(obj) is { } o ? StandInClassOf(o.GetType()) : IntPtr.Zero;

    public static IntPtr il2cpp_class_get_name(IntPtr klass) => Slot(klass, 0);
    public static IntPtr il2cpp_class_get_namespace(IntPtr klass) => Slot(klass, 1);
    public static IntPtr il2cpp_class_get_parent(IntPtr klass) => Slot(klass, 2);

    private static IntPtr Slot(IntPtr klass, int i)
    {
        lock (Classes) return Types.ContainsKey(klass) ? ((IntPtr*)klass)[i] : IntPtr.Zero;
    }

    /// <summary>Stand-in only: the class pointer of a managed interop type (zero for other types).</summary>
    public static IntPtr StandInClassOf(Type type)
    {
        if (type == null || type == typeof(Il2CppObjectBase) || !typeof(Il2CppObjectBase).IsAssignableFrom(type)) return IntPtr.Zero;
        lock (Classes)
        {
            if (Classes.TryGetValue(type, out var k)) return k;
            var block = (IntPtr*)NativeMemory.AllocZeroed((nuint)(3 * sizeof(IntPtr)));
            block[0] = Marshal.StringToCoTaskMemUTF8(type.Name);
            block[1] = Marshal.StringToCoTaskMemUTF8(NativeNamespace(type));
            block[2] = StandInClassOf(type.BaseType);
            Types[(IntPtr)block] = type;
            return Classes[type] = (IntPtr)block;
        }
    }

    /// <summary>Stand-in only: the managed type of a class pointer, or null.</summary>
    public static Type? StandInTypeOf(IntPtr klass)
    {
        lock (Classes) return Types.TryGetValue(klass, out var t) ? t : null;
    }

    internal static string NativeNamespace(Type type)
    {
        var ns = type.IsNested ? "" : type.Namespace ?? "";
        return ns == "Il2CppSystem" || ns.StartsWith("Il2CppSystem.") ? ns[6..] : ns;
    }
}
