/*
 * Reads dash presses, movement and debug hotkeys through the legacy UnityEngine.Input. Create
 * turns the configured key names into KeyCodes, falling back to Space and JoystickButton4. Move
 * uses WASD or arrow keys first and the Input Manager axes otherwise. ToKeyCode turns Input System
 * style paths such as "<Keyboard>/f9" into KeyCodes, so the same debug key settings work for this
 * backend too.
 */
namespace SpellBrigadeDash.Controls;

using System;
using UnityEngine;

internal sealed class LegacyInputBackend : IInputBackend
{
    private KeyCode _key;
    private KeyCode _padKey;

    public string Name => "Legacy UnityEngine.Input";

    public static LegacyInputBackend Create()
    {
        var backend = new LegacyInputBackend
        {
            _key = Parse(ModConfig.LegacyKey.Value, KeyCode.Space),
            _padKey = Parse(ModConfig.LegacyGamepadKey.Value, KeyCode.JoystickButton4),
        };

        // Reading a key proves the legacy Input Manager is live.
        UnityEngine.Input.GetKey(backend._key);
        return backend;
    }

    /// <summary>
    /// Case-insensitive. An empty or unknown name gives the fallback. "None" parses to
    /// KeyCode.None, which switches the gamepad key off.
    /// </summary>
    private static KeyCode Parse(string name, KeyCode fallback) =>
        Enum.TryParse<KeyCode>(name, ignoreCase: true, out var code) ? code : fallback;

    /// <summary>
    /// GetKeyDown is true only on the frame the key goes down, so a held key dashes once.
    /// </summary>
    public bool DashPressed() =>
        UnityEngine.Input.GetKeyDown(_key)
        || (_padKey != KeyCode.None && UnityEngine.Input.GetKeyDown(_padKey));

    public Vector2 Move()
    {
        var move = Vector2.zero;
        // Opposite keys cancel out, and diagonals are not normalized, the same as in the Input
        // System backend.
        if (UnityEngine.Input.GetKey(KeyCode.D) || UnityEngine.Input.GetKey(KeyCode.RightArrow)) move.x += 1f;
        if (UnityEngine.Input.GetKey(KeyCode.A) || UnityEngine.Input.GetKey(KeyCode.LeftArrow)) move.x -= 1f;
        if (UnityEngine.Input.GetKey(KeyCode.W) || UnityEngine.Input.GetKey(KeyCode.UpArrow)) move.y += 1f;
        if (UnityEngine.Input.GetKey(KeyCode.S) || UnityEngine.Input.GetKey(KeyCode.DownArrow)) move.y -= 1f;

        // Falls back to the Input Manager's axes when no key is held.
        if (move == Vector2.zero)
        {
            try
            {
                // GetAxisRaw throws when an axis is not defined in the Input Manager. The catch
                // then leaves move at zero.
                move = new Vector2(
                    UnityEngine.Input.GetAxisRaw("Horizontal"),
                    UnityEngine.Input.GetAxisRaw("Vertical"));
            }
            catch
            {
            }
        }

        return move;
    }

    public bool DebugPressed(DebugKey key)
    {
        // A modifier string that maps to no KeyCode counts as no modifier here, so the key alone
        // triggers.
        var modifier = ToKeyCode(ModConfig.HotkeyModifier.Value);
        if (modifier != KeyCode.None && !UnityEngine.Input.GetKey(modifier)) return false;
        var code = ToKeyCode(ModConfig.DebugKeyPath(key));
        return code != KeyCode.None && UnityEngine.Input.GetKeyDown(code);
    }

    /// <summary>"&lt;Keyboard&gt;/f9" -> F9, "&lt;Keyboard&gt;/1" -> Alpha1, anything else: none.</summary>
    internal static KeyCode ToKeyCode(string path)
    {
        // Keeps the text after the last slash: "<Keyboard>/f9" becomes "f9", which the
        // case-insensitive parse turns into F9.
        string name = path.Contains('/') ? path[(path.LastIndexOf('/') + 1)..] : path;
        name = name.Trim();
        if (name.Length == 0) return KeyCode.None;
        // "1" becomes "Alpha1", and "numpad5" becomes "Keypad5" (seven characters with a digit at
        // index 6). The modifier names are matched with exact case, so "LeftCtrl" misses the
        // switch and ends as None.
        if (name.Length == 1 && char.IsDigit(name[0])) name = "Alpha" + name;
        else if (name.StartsWith("numpad", StringComparison.OrdinalIgnoreCase) && name.Length == 7 && char.IsDigit(name[6]))
            name = "Keypad" + name[6];
        else
            name = name switch
            {
                "leftCtrl" => "LeftControl",
                "rightCtrl" => "RightControl",
                "leftAlt" => "LeftAlt",
                "rightAlt" => "RightAlt",
                "leftShift" => "LeftShift",
                "rightShift" => "RightShift",
                _ => name,
            };

        // Names that match no KeyCode, such as "ctrl", return None, and callers then treat the
        // hotkey as unbound.
        return Enum.TryParse<KeyCode>(name, ignoreCase: true, out var code) ? code : KeyCode.None;
    }
}
