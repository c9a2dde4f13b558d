// Stand-in for the player's hands on keyboard and gamepad: the one simulated key state that both
// UnityEngine.Input and the Input System stand-in read. Changes made between frames land at the next Frame().
namespace UnityEngine;

public static partial class EngineHost
{
    private static readonly HashSet<KeyCode> Held = new(), Pressed = new(), Tapped = new();
    private static readonly List<(KeyCode Key, bool Down, bool Tap)> Pending = new();

    /// <summary>The gamepad's left stick, -1..1 on each axis.</summary>
    public static Vector2 Stick { get; set; }

    public static void KeyDown(KeyCode key) => Pending.Add((key, true, false));
    public static void KeyUp(KeyCode key) => Pending.Add((key, false, false));
    /// <summary>Down for the next frame only, released at the frame after it.</summary>
    public static void Tap(KeyCode key) => Pending.Add((key, true, true));

    // Readers for the input stand-ins.
    public static bool IsDown(KeyCode key) => Held.Contains(key);
    public static bool WentDown(KeyCode key) => Pressed.Contains(key);

    static void LatchInput()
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
}
