using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using HarmonyLib;
using Il2CppInterop.Common;

namespace SpellBrigadeDash.Game;

// What a patch target really is: the native code behind an Il2Cpp interop method, its size
// taken from the unwind information (RUNTIME_FUNCTION), and why it must be left alone if it must.
internal sealed class NativeInfo
{
    public NativeInfo(string label)
    {
        Label = label;
    }

    public string Label { get; }

    public IntPtr Code { get; set; }

    public uint Size { get; set; }

    // Why this entry must be left alone. Null when it is fine.
    public string? Refusal { get; set; }

    public override string ToString() =>
        Refusal ?? $"native 0x{Code.ToInt64():X}, {Size} bytes";
}

internal static class NativeCode
{
    /// <summary>
    /// Functions covering fewer bytes than this are refused, even when they start exactly at the
    /// looked-up address.
    /// </summary>
    private const uint MinBytes = 16;

    /// <summary>
    /// Keyed by method, so the label stored is the one from the first call. Refusals are cached too
    /// and are never retried.
    /// </summary>
    private static readonly Dictionary<MethodBase, NativeInfo> Cache = new();

    // Stub pointer -> methods bound to it. A stub can stand for more than one.
    private static readonly Dictionary<IntPtr, List<string>> Owners = new();

    // Returns the function entry covering controlPc, taken from its unwind information
    // (RUNTIME_FUNCTION). imageBase comes back to resolve the 32 bit relative addresses
    // the table holds.
    [DllImport("kernel32.dll")]
    private static extern nint RtlLookupFunctionEntry(ulong controlPc, out ulong imageBase, nint historyTable);

    /// <summary>
    /// Any failure gives IntPtr.Zero instead of throwing, including for methods that are not
    /// generated interop methods. The value is the first pointer-sized field read at the method
    /// info.
    /// </summary>
    public static IntPtr Pointer(MethodBase method)
    {
        try
        {
            var field = Il2CppInteropUtils.GetIl2CppMethodInfoPointerFieldForGeneratedMethod(method);
            if (field == null) return IntPtr.Zero;

            var slot = (IntPtr)field.GetValue(null)!;
            return slot == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr(slot);
        }
        catch
        {
            return IntPtr.Zero;
        }
    }

    // Whatever is behind the request. Cached.
    public static NativeInfo Inspect(MethodBase method, string label)
    {
        if (Cache.TryGetValue(method, out var cached)) return cached;

        var info = new NativeInfo(label);
        // The entry is stored before any check, so every early return below leaves its refusal in
        // the cache.
        Cache[method] = info;

        IntPtr code;
        bool abstractOrInterface;
        try
        {
            // Unlike Pointer, this throws for non-interop methods, and the catch turns that into a
            // refusal.
            code = MethodPointer(method, out abstractOrInterface);
        }
        catch (Exception ex)
        {
            info.Refusal = $"native code not found: {ex.GetType().Name}: {ex.Message}";
            return info;
        }
        info.Code = code;

        if (code == IntPtr.Zero)
        {
            info.Refusal = "no native code";
            return info;
        }

        if (abstractOrInterface)
        {
            info.Refusal =
                $"abstract or interface method: 0x{code.ToInt64():X} is a stub shared by all abstract methods with this signature";
            return info;
        }

        // Owners are only recorded past the abstract check, so the shared abstract stub never
        // collects owners.
        if (!Owners.TryGetValue(code, out var owners))
        {
            owners = new List<string>();
            Owners[code] = owners;
        }

        if (!owners.Contains(label)) owners.Add(label);

        var address = (ulong)code.ToInt64();
        // A zero history table means no lookup cache is used.
        var runtimeFunction = RtlLookupFunctionEntry(address, out var imageBase, IntPtr.Zero);
        if (runtimeFunction == IntPtr.Zero)
        {
            // No unwind information covers this address.
            info.Refusal =
                $"leaf function at 0x{address:X} [{FirstBytes(code)}]: empty or trivial, the compiler shares such code between methods";
            return info;
        }

        // BeginAddress and EndAddress are image relative RVAs, absolute with the imageBase
        // we got back.
        var begin = imageBase + (uint)Marshal.ReadInt32(runtimeFunction);
        // In RUNTIME_FUNCTION, BeginAddress is at offset 0 and EndAddress at offset 4, both 32
        // bit. With BeginAddress 0x1000 and EndAddress 0x1040, Size is 0x40, which is 64 bytes.
        var end = imageBase + (uint)Marshal.ReadInt32(runtimeFunction, 4);
        info.Size = (uint)(end - begin);

        // Size is already set here, so refused entries still report it.
        if (begin != address)
        {
            // This address is not the start of any function, so writing there disturbs a
            // neighbour.
            info.Refusal = $"0x{address:X} is not the start of a function (it starts at 0x{begin:X})";
        }
        else if (info.Size < MinBytes)
        {
            info.Refusal = $"tiny function at 0x{address:X} ({info.Size} bytes [{FirstBytes(code)}])";
        }

        return info;
    }

    public static bool CanPatch(MethodBase method, string label, out string why)
    {
        var info = Inspect(method, label);
        // Sharing is only seen among methods inspected so far. Labels are never added twice, so a
        // count above one means distinct labels share this code.
        if (info.Refusal == null && Owners.TryGetValue(info.Code, out var owners) && owners.Count > 1)
        {
            why = $"native code 0x{info.Code.ToInt64():X} is shared with {string.Join(", ", owners.Where(o => o != label))}";
            return false;
        }

        why = info.ToString();
        return info.Refusal == null;
    }

    // The code of the method, read from the Il2Cpp method info that interop publishes for
    // it, together with whether the method is abstract.
    private static unsafe IntPtr MethodPointer(MethodBase method, out bool isAbstract)
    {
        isAbstract = false;

        var field = Il2CppInteropUtils.GetIl2CppMethodInfoPointerFieldForGeneratedMethod(method);
        if (field == null) throw new InvalidOperationException("not a generated interop method");

        var slot = (IntPtr)field.GetValue(null)!;
        if (slot == IntPtr.Zero) return IntPtr.Zero;

        var info = Il2CppInterop.Runtime.Runtime.UnityVersionHandler.Wrap(
            (Il2CppInterop.Runtime.Runtime.Il2CppMethodInfo*)slot);

        isAbstract = ((ushort)info.Flags & 0x0400) != 0; // METHOD_ATTRIBUTE_ABSTRACT
        return info.MethodPointer;
    }

    /// <summary>
    /// Eight bytes as space-separated hex, or "?" when the memory cannot be read.
    /// </summary>
    private static string FirstBytes(IntPtr code)
    {
        try
        {
            var bytes = new byte[8];
            Marshal.Copy(code, bytes, 0, bytes.Length);
            return BitConverter.ToString(bytes).Replace('-', ' ');
        }
        catch
        {
            return "?";
        }
    }
}
