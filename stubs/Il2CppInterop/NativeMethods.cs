// Stand-in for Il2CppInterop's view of native IL2CPP methods: the MethodInfo block behind a
// generated method's NativeMethodInfoPtr_ field, its version-specific wrapper, and the lookup of
// that field. StandInNative (stand-in only) makes the blocks for the stand-in game: a readable
// fake code body registered with kernel32's unwind table, as the compiler's .pdata would.
using System.Reflection;
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime.Runtime.VersionSpecific.MethodInfo;

namespace Il2CppInterop.Runtime.Runtime
{
    [Flags]
    public enum Il2CppMethodFlags : ushort
    {
        METHOD_ATTRIBUTE_STATIC = 0x0010,
        METHOD_ATTRIBUTE_VIRTUAL = 0x0040,
        METHOD_ATTRIBUTE_ABSTRACT = 0x0400,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Il2CppMethodInfo
    {
        public IntPtr MethodPointer, VirtualMethodPointer, Name, Klass;
        public uint Token;
        public Il2CppMethodFlags Flags;
        public ushort IFlags;
    }

    public static unsafe class UnityVersionHandler
    {
        public static INativeMethodInfoStruct Wrap(Il2CppMethodInfo* info) => new NativeMethodInfo(info);

        private sealed class NativeMethodInfo(Il2CppMethodInfo* info) : INativeMethodInfoStruct
        {
            public IntPtr Pointer => (IntPtr)info;
            public Il2CppMethodInfo* MethodInfoPointer => info;
            public ref IntPtr MethodPointer => ref info->MethodPointer;
            public ref Il2CppMethodFlags Flags => ref info->Flags;
        }
    }

    /// <summary>Stand-in only: native method infos for the stand-in game's compiled methods.</summary>
    public static unsafe class StandInNative
    {
        [DllImport("kernel32.dll")]
        private static extern byte RtlAddFunctionTable(uint* functionTable, uint entryCount, ulong baseAddress);

        /// <summary>A method info over a fresh body of bodyBytes (0 or less: a leaf function, no unwind entry).</summary>
        public static IntPtr MethodInfo(int bodyBytes = 64, bool isAbstract = false)
        {
            int n = Math.Max(bodyBytes, 16);
            var code = (byte*)NativeMemory.Alloc((nuint)n);
            var body = new Span<byte>(code, n);
            body.Fill(0x90);                                    // nop
            body[^1] = 0xC3;                                    // ret
            if (n >= 9)
            {
                new byte[] { 0x48, 0x83, 0xEC, 0x28 }.CopyTo(body);               // sub rsp, 28h
                new byte[] { 0x48, 0x83, 0xC4, 0x28, 0xC3 }.CopyTo(body[^5..]);   // add rsp, 28h; ret
            }
            if (bodyBytes > 0)
            {
                // RUNTIME_FUNCTION { BeginAddress, EndAddress, UnwindData }, relative to the body.
                var entry = (uint*)NativeMemory.AllocZeroed(12);
                entry[1] = (uint)bodyBytes;
                if (RtlAddFunctionTable(entry, 1, (ulong)code) == 0) throw new InvalidOperationException("RtlAddFunctionTable failed");
            }
            return Block((IntPtr)code, isAbstract ? Il2CppMethodFlags.METHOD_ATTRIBUTE_ABSTRACT : 0);
        }

        /// <summary>A second method info running the same code as otherInfo (merged bodies).</summary>
        public static IntPtr SharedMethodInfo(IntPtr otherInfo)
        {
            var other = (Il2CppMethodInfo*)otherInfo;
            return Block(other->MethodPointer, other->Flags);
        }

        private static IntPtr Block(IntPtr code, Il2CppMethodFlags flags)
        {
            var info = (Il2CppMethodInfo*)NativeMemory.AllocZeroed((nuint)sizeof(Il2CppMethodInfo));
            info->MethodPointer = info->VirtualMethodPointer = code;
            info->Flags = flags;
            return (IntPtr)info;
        }
    }
}

namespace Il2CppInterop.Runtime.Runtime.VersionSpecific.MethodInfo
{
    public unsafe interface INativeMethodInfoStruct
    {
        IntPtr Pointer { get; }
        Il2CppMethodInfo* MethodInfoPointer { get; }
        ref IntPtr MethodPointer { get; }
        ref Il2CppMethodFlags Flags { get; }
    }
}

namespace Il2CppInterop.Common
{
    public static class Il2CppInteropUtils
    {
        /// <summary>The static NativeMethodInfoPtr_&lt;Name&gt;_ field of the method's type; among
        /// overloads the one whose name lists the parameter types, else the shortest; null when none.</summary>
        public static FieldInfo? GetIl2CppMethodInfoPointerFieldForGeneratedMethod(MethodBase method)
        {
            var prefix = "NativeMethodInfoPtr_" + method.Name + "_";
            var fields = method.DeclaringType?.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(f => f.FieldType == typeof(IntPtr) && f.Name.StartsWith(prefix, StringComparison.Ordinal))
                .OrderBy(f => f.Name.Length).ToList();
            if (fields == null || fields.Count == 0) return null;
            var pars = method.GetParameters();
            if (pars.Length == 0) return fields[0];
            var sig = "_" + string.Join("_", pars.Select(p => p.ParameterType.Name.TrimEnd('&'))) + "_";
            return fields.FirstOrDefault(f => f.Name[(prefix.Length - 1)..].Contains(sig, StringComparison.Ordinal)) ?? fields[0];
        }
    }
}
