// Stand-in for the player's hands on keyboard and gamepad: the one simulated key state that both
// UnityEngine.Input and the Input System stand-in read. Changes made between frames land at the next Frame().
namespace UnityEngine;

public static partial class EngineHost
{
    private static readonly HashSet<KeyCode> Held = new(), Pressed = new(), Tapped = new();
    private static readonly List<(KeyCode Key, bool Down, bool Tap)> Pending = new();
    private static readonly Dictionary<string, float> Axes = new();

    /// <summary>The gamepad's left stick, -1..1 on each axis.</summary>
    public static Vector2 Stick { get; set; }

    public static void KeyDown(KeyCode key) => Pending.Add((key, true, false));
    public static void KeyUp(KeyCode key) => Pending.Add((key, false, false));
    /// <summary>Down for the next frame only, released at the frame after it.</summary>
    public static void Tap(KeyCode key) => Pending.Add((key, true, true));
    /// <summary>Sets a legacy Input Manager axis (Horizontal/Vertical otherwise follow the keys and stick).</summary>
    public static void Axis(string name, float value) => Axes[name] = value;

    // Readers for the input stand-ins.
    public static bool IsDown(KeyCode key) => Held.Contains(key);
    public static bool WentDown(KeyCode key) => Pressed.Contains(key);

    /// <summary>An Input Manager axis; null when no such axis is set up.</summary>
    public static float? AxisValue(string name)
    {
        if (Axes.TryGetValue(name, out var v)) return v;
        // Unity's default axes: the key pair or the stick, whichever is pushed further.
        float Keys(KeyCode p1, KeyCode p2, KeyCode n1, KeyCode n2, float stick)
        {
            var k = (IsDown(p1) || IsDown(p2) ? 1f : 0f) - (IsDown(n1) || IsDown(n2) ? 1f : 0f);
            return Math.Abs(k) >= Math.Abs(stick) ? k : stick;
        }
        return name switch
        {
            "Horizontal" => Keys(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow, Stick.x),
            "Vertical" => Keys(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow, Stick.y),
            _ => null,
        };
    }

    static partial void LatchInput()
    {
        Pressed.Clear();
        foreach (var k in Tapped) SetKey(k, false);
        Tapped.Clear();
        foreach (var (k, down, tap) in Pending)
        {
            SetKey(k, down);
            if (tap) Tapped.Add(k);
        }
        Pending.Clear();
    }

    private static void SetKey(KeyCode k, bool down)
    {
        if (!down) Held.Remove(k);
        else if (Held.Add(k)) Pressed.Add(k);
    }

    static partial void ResetInput()
    {
        Held.Clear(); Pressed.Clear(); Tapped.Clear(); Pending.Clear(); Axes.Clear();
        Stick = Vector2.zero;
    }
}
