// Stand-in for Il2CppInterop's view of native IL2CPP methods: the MethodInfo block behind a
// generated method's NativeMethodInfoPtr_ field, its version-specific wrapper, and the lookup of
// that field. StandInNative (stand-in only) makes the blocks for the stand-in game: a readable
// fake code body registered with kernel32's unwind table, as the compiler's .pdata would.
using System.Reflection;
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime.Runtime.VersionSpecific.MethodInfo;

namespace Il2CppInterop.Runtime.Runtime
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Il2CppMethodInfo
    {
        public IntPtr MethodPointer;
        public ushort Flags;    // 0x0400: abstract
    }

    public static unsafe class UnityVersionHandler
    {
        public static INativeMethodInfoStruct Wrap(Il2CppMethodInfo* info) => new NativeMethodInfo(info);

        private sealed class NativeMethodInfo(Il2CppMethodInfo* info) : INativeMethodInfoStruct
        {
            public ref IntPtr MethodPointer => ref info->MethodPointer;
            public ref ushort Flags => ref info->Flags;
        }
    }

    /// <summary>Stand-in only: native method infos for the stand-in game's compiled methods.</summary>
    public static unsafe class StandInNative
    {
        [DllImport("kernel32.dll")]
        private static extern byte RtlAddFunctionTable(uint* functionTable, uint entryCount, ulong baseAddress);

        /// <summary>A method info over a fresh body of bodyBytes (nops, then ret) with its unwind entry.</summary>
        public static IntPtr MethodInfo(int bodyBytes)
        {
            int n = Math.Max(bodyBytes, 16);
            var code = (byte*)NativeMemory.Alloc((nuint)n);
            new Span<byte>(code, n - 1).Fill(0x90);
            code[n - 1] = 0xC3;
            // RUNTIME_FUNCTION { BeginAddress, EndAddress, UnwindData }, relative to the body.
            var entry = (uint*)NativeMemory.AllocZeroed(12);
            entry[1] = (uint)bodyBytes;
            if (RtlAddFunctionTable(entry, 1, (ulong)code) == 0) throw new InvalidOperationException("RtlAddFunctionTable failed");
            var info = (Il2CppMethodInfo*)NativeMemory.AllocZeroed((nuint)sizeof(Il2CppMethodInfo));
            info->MethodPointer = (IntPtr)code;
            return (IntPtr)info;
        }
    }
}

namespace Il2CppInterop.Runtime.Runtime.VersionSpecific.MethodInfo
{
    public unsafe interface INativeMethodInfoStruct
    {
        ref IntPtr MethodPointer { get; }
        ref ushort Flags { get; }
    }
}

namespace Il2CppInterop.Common
{
    public static class Il2CppInteropUtils
    {
        /// <summary>The static NativeMethodInfoPtr_&lt;Name&gt;_ field of the method's type (the stand-in
        /// game has no overloads to tell apart by the name's parameter types); null when none.</summary>
        public static FieldInfo? GetIl2CppMethodInfoPointerFieldForGeneratedMethod(MethodBase method) =>
            method.DeclaringType?.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(f => f.Name.StartsWith("NativeMethodInfoPtr_" + method.Name + "_", StringComparison.Ordinal));
    }
}
