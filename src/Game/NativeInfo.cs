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
