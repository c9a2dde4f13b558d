/*
 * Judges whether patching an IL2CPP method's first bytes would affect only that method, by
 * examining its native entry point without ever calling it. Inspect reads the code address through
 * the interop MethodInfo pointer and records in Owners which labels resolve to that same address.
 * It then asks the Windows unwind table for the enclosing function's bounds, so stubs, addresses
 * in the middle of a function and tiny bodies are rejected. Results are memoized per MethodBase,
 * and CanPatch adds a shared-address check on top. That check only sees methods that were already
 * inspected, so every candidate should be inspected before any answer is trusted.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Il2CppInterop.Common;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Runtime;
using Il2CppInterop.Runtime.Runtime.VersionSpecific.MethodInfo;

namespace SpellBrigadeDash.Game;

/// <summary>
/// Looks at the actual machine code behind an IL2CPP method, without ever calling it.
///
/// IL2CPP generates one native x64 function per method. AOT compilation makes that function's
/// bounds knowable at build time (the <c>.pdata</c> section holds the generated unwind table), so
/// the runtime can say with certainty: this method starts right here, it is this many bytes long,
/// and it shares nothing -- because the compiler merges methods that compile to identical code,
/// and a method has to own its body exclusively to be safely hooked or replaced.
/// </summary>
internal static class NativeCode
{
    // enough to hold an x64 hook trampoline (5-13 bytes each way) with room to spare
    private const uint MinBytes = 16;

    /// <summary>
    /// Returns a pointer to the RUNTIME_FUNCTION entry covering the address, or zero when no unwind
    /// entry exists, which is the case for x64 leaf functions that set up no stack frame; no
    /// history table is passed.
    /// </summary>
    [DllImport("kernel32.dll")]
    private static extern nint RtlLookupFunctionEntry(ulong controlPc, out ulong imageBase, nint historyTable);

    /// <summary>
    /// The entry is stored before inspection finishes, so later calls for the same method return
    /// that same object, refusal included, with no second lookup.
    /// </summary>
    private static readonly Dictionary<MethodBase, NativeInfo> Cache = new();
    /// <summary>
    /// Maps each native address to every distinct label that resolved to it; more than one label
    /// means several managed methods run the same machine code.
    /// </summary>
    private static readonly Dictionary<nint, List<string>> Owners = new();

    /// <summary>Address of the generated IL2CPP method's native code. Zero when it is not known.</summary>
    public static nint Pointer(MethodBase method)
    {
        try
        {
            // The generated static field holds the address of the native MethodInfo, and the
            // method pointer is read as the first pointer-sized value stored there.
            var field = Il2CppInteropUtils.GetIl2CppMethodInfoPointerFieldForGeneratedMethod(method);
            if (field == null) return 0;
            var box = (nint)field.GetValue(null)!;
            return box == 0 ? 0 : Marshal.ReadIntPtr(box);
        }
        catch
        {
            // Any reflection or memory failure is reported as zero, the same as an unknown
            // address.
            return 0;
        }
    }

    /// <summary>What is known about this method's native code. Does not call it.</summary>
    public static NativeInfo Inspect(MethodBase method, string label)
    {
        if (Cache.TryGetValue(method, out var cached)) return cached;

        var info = new NativeInfo(label);
        Cache[method] = info;

        bool isAbstract;
        try
        {
            info.Code = MethodPointer(method, out isAbstract);
        }
        catch (Exception e)
        {
            info.Refusal = $"native code not found: {e.GetType().Name}: {e.Message}";
            return info;
        }

        if (info.Code == 0)
        {
            info.Refusal = "no native code";
            return info;
        }
        if (isAbstract)
        {
            info.Refusal = $"abstract or interface method: 0x{info.Code.ToInt64():X} is a stub shared by all abstract methods with this signature";
            return info;
        }

        // Addresses are registered only after the zero and abstract checks, so empty or abstract
        // stubs never make two methods look like they share code; the same label is recorded once
        // even when it comes from two methods.
        if (!Owners.TryGetValue(info.Code, out var owners)) Owners[info.Code] = owners = new();
        if (!owners.Contains(label)) owners.Add(label);

        var code = (ulong)info.Code.ToInt64();
        // A zero result means the address has no unwind entry, which is refused as shared or
        // trivial code.
        var entry = RtlLookupFunctionEntry(code, out var imageBase, 0);
        if (entry == 0)
        {
            info.Refusal = $"leaf function at 0x{code:X} [{FirstBytes(info.Code)}]: empty or trivial, the compiler shares such code between methods";
            return info;
        }

        // RUNTIME_FUNCTION is { BeginAddress, EndAddress, UnwindInfo }, each a 32-bit offset from the image base
        var start = (uint)Marshal.ReadInt32(entry);
        // Example: image base 0x180000000 with BeginAddress 0x1000 and EndAddress 0x1040 gives
        // begin 0x180001000 and a Size of 0x40, which is 64 bytes and passes the 16-byte minimum;
        // EndAddress is exclusive.
        var end = (uint)Marshal.ReadInt32(entry + 4);
        var begin = imageBase + start;
        info.Size = end - start;

        // An address that falls inside a function but not at its start is refused first; only a
        // true start is then checked against MinBytes, and Refusal stays null when both checks
        // pass.
        if (begin != code)
            info.Refusal = $"0x{code:X} is not the start of a function (it starts at 0x{begin:X})";
        else if (info.Size < MinBytes)
            info.Refusal = $"tiny function at 0x{code:X} ({info.Size} bytes [{FirstBytes(info.Code)}])";

        return info;
    }

    /// <summary>
    /// Whether a field/method hook on this method would be safe: it owns its code exclusively,
    /// so patching its first bytes cannot change any other method's behaviour.
    /// </summary>
    public static bool CanPatch(MethodBase method, string label, out string why)
    {
        var info = Inspect(method, label);
        // The sharing check runs on every call instead of being cached, because Owners can gain
        // labels after this method's info was stored.
        if (info.Refusal == null && Owners.TryGetValue(info.Code, out var owners) && owners.Count > 1)
        {
            why = $"native code 0x{info.Code.ToInt64():X} is shared with {string.Join(", ", owners.Where(o => o != label))}";
            return false;
        }
        why = info.ToString();
        return info.Refusal == null;
    }

    private static unsafe nint MethodPointer(MethodBase method, out bool isAbstract)
    {
        isAbstract = false;
        // Throws instead of returning zero, so Inspect records the reason as "native code not
        // found" rather than "no native code".
        var field = Il2CppInteropUtils.GetIl2CppMethodInfoPointerFieldForGeneratedMethod(method)
                    ?? throw new InvalidOperationException("not a generated interop method");
        var box = (nint)field.GetValue(null)!;
        if (box == 0) return 0;
        // Wrap picks the MethodInfo layout for the running Unity version, so Flags and
        // MethodPointer are read at the correct offsets.
        var info = UnityVersionHandler.Wrap((Il2CppMethodInfo*)box);
        isAbstract = ((ushort)info.Flags & 0x0400) != 0; // METHOD_ATTRIBUTE_ABSTRACT
        return info.MethodPointer;
    }

    private static string FirstBytes(nint code)
    {
        try
        {
            // Formats the first 8 bytes as space-separated hex pairs for refusal messages; memory
            // that cannot be read gives "?".
            var bytes = new byte[8];
            Marshal.Copy(code, bytes, 0, bytes.Length);
            return BitConverter.ToString(bytes).Replace('-', ' ');
        }
        catch { return "?"; }
    }
}
