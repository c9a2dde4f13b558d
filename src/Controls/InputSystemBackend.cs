/*
 * Reads dash presses, movement and debug hotkeys through the Unity Input System. Create builds one
 * enabled button action for the keyboard binding path and one for the gamepad binding path, and
 * throws if neither can be made. DashPressed checks both actions. Move adds up WASD or arrow keys
 * and then compares the result with the left stick. DebugPressed looks up control paths through a
 * per-path cache that keeps found controls and looks up missing ones again after two seconds.
 * Errors while reading input count as not pressed or as zero movement.
 */
namespace SpellBrigadeDash.Controls;

using System;
using System.Collections.Generic;
using UnityEngine;

internal sealed class InputSystemBackend : IInputBackend
{
    /// <summary>
    /// Holds one control lookup and the unscaled time it was made. A null Control marks a miss.
    /// </summary>
    private sealed class ResolvedControl
    {
        public UnityEngine.InputSystem.Controls.ButtonControl? Control;
        public float ResolvedAt;
    }

    /// <summary>
    /// Keyed by the trimmed control path, so one entry serves both a modifier and a key that share
    /// a path.
    /// </summary>
    private readonly Dictionary<string, ResolvedControl> _controls = new Dictionary<string, ResolvedControl>();
    private UnityEngine.InputSystem.InputAction? _keyboardDash;
    private UnityEngine.InputSystem.InputAction? _gamepadDash;

    public string Name => "Unity Input System";

    public static InputSystemBackend Create()
    {
        // Touching Keyboard.current proves the Input System is actually wired
        // to the runtime before we trust it.
        _ = UnityEngine.InputSystem.Keyboard.current;
        var backend = new InputSystemBackend
        {
            _keyboardDash = MakeAction("SpellBrigadeDash.Keyboard", ModConfig.KeyboardBinding.Value),
            _gamepadDash = MakeAction("SpellBrigadeDash.Gamepad", ModConfig.GamepadBinding.Value),
        };

        // A blank or unbindable path leaves that action null. Create throws only when both are
        // null, so one working binding is enough.
        if (backend._keyboardDash == null && backend._gamepadDash == null)
            throw new InvalidOperationException("No dash binding could be created.");
        return backend;
    }

    private static UnityEngine.InputSystem.InputAction? MakeAction(string name, string path)
    {
        // A blank path switches that binding off without logging a warning.
        if (string.IsNullOrWhiteSpace(path)) return null;
        try
        {
            var action = new UnityEngine.InputSystem.InputAction(name, UnityEngine.InputSystem.InputActionType.Button, binding: path.Trim());
            // The action must be enabled, or triggered never reports a press.
            action.Enable();
            return action;
        }
        catch (Exception e)
        {
            ModLog.Warn($"Could not bind dash to '{path}': {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// A null action counts as not triggered, so either binding alone can fire the dash.
    /// </summary>
    public bool DashPressed() => Triggered(_keyboardDash) || Triggered(_gamepadDash);

    private static bool Triggered(UnityEngine.InputSystem.InputAction? action)
    {
        if (action == null) return false;
        try
        {
            return action.triggered;
        }
        catch
        {
            // An exception while reading the action is treated as no press this frame.
            return false;
        }
    }

    public Vector2 Move()
    {
        var move = Vector2.zero;

        var keyboard = UnityEngine.InputSystem.Keyboard.current;
        if (keyboard != null)
        {
            // Opposite keys cancel out: holding D and A gives x = 0. A diagonal gives (1, 1),
            // which is not normalized and has sqrMagnitude 2.
            if (Down(keyboard.dKey) || Down(keyboard.rightArrowKey)) move.x += 1f;
            if (Down(keyboard.aKey) || Down(keyboard.leftArrowKey)) move.x -= 1f;
            if (Down(keyboard.wKey) || Down(keyboard.upArrowKey)) move.y += 1f;
            if (Down(keyboard.sKey) || Down(keyboard.downArrowKey)) move.y -= 1f;
        }

        // The left stick wins when it is pushed further than the keys.
        var pad = UnityEngine.InputSystem.Gamepad.current;
        if (pad != null)
        {
            try
            {
                var stick = pad.leftStick.ReadValue();
                // Example: keys give (1, 0), with sqrMagnitude 1. A stick at (0.6, 0.6) has 0.72,
                // so the keys win. A stick at (0, -1) ties at 1, and ties also keep the keys.
                if (stick.sqrMagnitude > move.sqrMagnitude) move = stick;
            }
            catch
            {
            }
        }

        return move;
    }

    public bool DebugPressed(DebugKey key)
    {
        var modifier = ModConfig.HotkeyModifier.Value;
        // A configured modifier that is not held, or that cannot be looked up, returns false
        // before the key is checked.
        if (!string.IsNullOrWhiteSpace(modifier) && Control(modifier) is not { isPressed: true }) return false;
        return Control(ModConfig.DebugKeyPath(key)) is { wasPressedThisFrame: true };
    }

    private UnityEngine.InputSystem.Controls.ButtonControl? Control(string path)
    {
        path = path.Trim();
        if (path.Length == 0) return null;

        float now = Time.unscaledTime;
        // A found control is returned from the cache from then on. A miss is returned as null
        // until two seconds pass. Example: a miss at 10.0 is served from the cache at 11.5, and
        // FindControl runs again at 12.0.
        if (_controls.TryGetValue(path, out var resolved) && (resolved.Control != null || now - resolved.ResolvedAt < 2f))
            return resolved.Control;

        // FindControl looks the path up on the player's own devices. A found control is kept; a miss
        // is retried after a couple of seconds (warned about once), since this runs every frame.
        UnityEngine.InputSystem.Controls.ButtonControl? control = null;
        try
        {
            // A path that matches a control that is not a button casts to null and is handled as a
            // miss.
            control = UnityEngine.InputSystem.InputSystem.FindControl(path)?.TryCast<UnityEngine.InputSystem.Controls.ButtonControl>();
        }
        catch (Exception e)
        {
            ModLog.WarnOnce("findcontrol-" + path, $"Hotkey '{path}' could not be resolved: {e.Message}");
        }

        if (control == null)
        {
            ModLog.WarnOnce("nocontrol-" + path,
                $"Hotkey '{path}' doesn't match any key (check the [Debug] section of the config).");
        }

        // Hits and misses are both stored with the time they were made, which sets when a miss is
        // tried again.
        _controls[path] = new ResolvedControl { Control = control, ResolvedAt = now };
        return control;
    }

    private static bool Down(UnityEngine.InputSystem.Controls.ButtonControl? control) => control is { isPressed: true };
}
