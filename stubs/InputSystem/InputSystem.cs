// Stand-in for Unity's Input System package: a keyboard, a gamepad and a mouse whose controls, found by
// control path (<Keyboard>/space, <Gamepad>/leftShoulder ...), read the simulated keys of EngineHost.
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Button = 1 }

    public class InputControl : Il2CppObjectBase
    {
        internal InputControl(string name) => this.name = name;
        public string name { get; }
    }

    public abstract class InputDevice : InputControl
    {
        private readonly Dictionary<string, InputControl> _children = new(StringComparer.OrdinalIgnoreCase);

        protected InputDevice(string name) : base(name) { }

        internal T Add<T>(T control, params string[] aliases) where T : InputControl
        {
            foreach (var n in aliases.Prepend(control.name)) _children[n] = control;
            return control;
        }

        internal InputControl Child(string path) => path.Length == 0 ? this : _children.GetValueOrDefault(path);
        internal ButtonControl Button(string name) => (ButtonControl)_children[name];
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// Here current is always this same keyboard, and likewise Gamepad.current and
        /// Mouse.current, whereas in the Input System it is null while no such device is connected.
        /// </summary>
        public static Keyboard current { get; } = new();

        private Keyboard() : base("Keyboard")
        {
            var names = ("space enter tab backquote quote semicolon comma period slash backslash leftBracket rightBracket " +
                "minus equals leftShift rightShift leftAlt rightAlt leftCtrl rightCtrl leftMeta rightMeta contextMenu " +
                "escape leftArrow rightArrow upArrow downArrow backspace pageDown pageUp home end insert delete capsLock " +
                "numLock printScreen scrollLock pause numpadEnter numpadDivide numpadMultiply numpadPlus numpadMinus " +
                "numpadPeriod numpadEquals").Split(' ')
                .Concat(Enumerable.Range(0, 26).Select(i => ((char)('a' + i)).ToString()))
                .Concat(Enumerable.Range(0, 10).SelectMany(i => new[] { i.ToString(), "numpad" + i }))
                .Concat(Enumerable.Range(1, 12).Select(i => "f" + i));
            foreach (var n in names) Add(new KeyControl(n, Code(n)));
            Add(new KeyControl("shift", KeyCode.LeftShift, KeyCode.RightShift));
            Add(new KeyControl("ctrl", KeyCode.LeftControl, KeyCode.RightControl));
            Add(new KeyControl("alt", KeyCode.LeftAlt, KeyCode.RightAlt));
        }

        private static KeyCode Code(string n) => n switch
        {
            _ when n.Length == 1 && char.IsDigit(n[0]) => KeyCode.Alpha0 + (n[0] - '0'),
            "enter" => KeyCode.Return,
            "leftCtrl" => KeyCode.LeftControl,
            "rightCtrl" => KeyCode.RightControl,
            "leftMeta" => KeyCode.LeftWindows,
            "rightMeta" => KeyCode.RightWindows,
            "contextMenu" => KeyCode.Menu,
            "printScreen" => KeyCode.Print,
            _ when n.StartsWith("numpad") => Enum.Parse<KeyCode>("Keypad" + n[6..], true),
            _ => Enum.Parse<KeyCode>(n, true),
        };

        /// <summary>
        /// Only eight key properties exist here, while the Input System's Keyboard has one for
        /// every key; any other key is reached here only by its control path.
        /// </summary>
        public KeyControl wKey => (KeyControl)Button("w");
        public KeyControl aKey => (KeyControl)Button("a");
        public KeyControl sKey => (KeyControl)Button("s");
        public KeyControl dKey => (KeyControl)Button("d");
        public KeyControl upArrowKey => (KeyControl)Button("upArrow");
        public KeyControl downArrowKey => (KeyControl)Button("downArrow");
        public KeyControl leftArrowKey => (KeyControl)Button("leftArrow");
        public KeyControl rightArrowKey => (KeyControl)Button("rightArrow");
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; } = new();

        // Buttons carry the legacy joystick button numbers (XInput order); triggers and d-pad get 10..15.
        private Gamepad() : base("Gamepad")
        {
            leftStick = Add(new StickControl("leftStick"));
            string[][] buttons =
            {
                new[] { "buttonSouth", "a", "cross" }, new[] { "buttonEast", "b", "circle" },
                new[] { "buttonWest", "x", "square" }, new[] { "buttonNorth", "y", "triangle" },
                new[] { "leftShoulder" }, new[] { "rightShoulder" }, new[] { "select" }, new[] { "start" },
                new[] { "leftStickPress" }, new[] { "rightStickPress" }, new[] { "leftTrigger" }, new[] { "rightTrigger" },
                new[] { "dpad/up" }, new[] { "dpad/down" }, new[] { "dpad/left" }, new[] { "dpad/right" },
            };
            for (var i = 0; i < buttons.Length; i++)
                Add(new ButtonControl(buttons[i][0], KeyCode.JoystickButton0 + i), buttons[i][1..]);
        }

        /// <summary>
        /// Only the left stick has a property here, while the Input System's Gamepad also has
        /// rightStick, dpad and a property for each button.
        /// </summary>
        public StickControl leftStick { get; }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new();

        /// <summary>
        /// The mouse here has only its three buttons, while the Input System's Mouse also has
        /// position, delta and scroll controls.
        /// </summary>
        private Mouse() : base("Mouse")
        {
            Add(new ButtonControl("leftButton", KeyCode.Mouse0));
            Add(new ButtonControl("rightButton", KeyCode.Mouse1));
            Add(new ButtonControl("middleButton", KeyCode.Mouse2));
        }
    }

    public static class InputSystem
    {
        private static readonly InputDevice[] Devices = { Keyboard.current, Gamepad.current, Mouse.current };

        /// <summary>The control at a path such as "&lt;Keyboard&gt;/space" or "/Gamepad/leftShoulder"; null when none.
        /// A malformed path throws.</summary>
        public static InputControl FindControl(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
            path = path.Trim();
            string device, rest;
            // Only paths that begin with a <layout> or a /device are parsed here, and others, such
            // as usage paths in braces, give null; a layout name is matched only against the three
            // devices' own names, not against derived layouts.
            if (path.StartsWith('<'))
            {
                var end = path.IndexOf('>');
                if (end < 0) throw new ArgumentException($"Invalid control path '{path}': missing '>'");
                device = path[1..end];
                rest = path[(end + 1)..];
            }
            else if (path.StartsWith('/'))
            {
                var slash = path.IndexOf('/', 1);
                device = slash < 0 ? path[1..] : path[1..slash];
                rest = slash < 0 ? "" : path[slash..];
            }
            else return null;
            rest = rest.TrimStart('/');
            return Devices.Where(d => device == "*" || d.name.Equals(device, StringComparison.OrdinalIgnoreCase))
                .Select(d => d.Child(rest)).FirstOrDefault(c => c != null);
        }
    }

    public class InputAction
    {
        private readonly ButtonControl _button;
        private bool _enabled;

        // The binding is resolved at once (the devices never change here): a path that names no button
        // leaves the action bound to nothing, so it never triggers; a malformed path throws.
        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            // The name and type arguments are ignored here, and a binding that finds a stick or a
            // device rather than a button leaves the action unbound, while the Input System can
            // bind an action to any control.
            if (!string.IsNullOrEmpty(binding)) _button = InputSystem.FindControl(binding) as ButtonControl;
        }

        public void Enable() => _enabled = true;
        public bool triggered => _enabled && _button is { wasPressedThisFrame: true };
    }

    // A saved set of action maps; ToJson writes it in the Input System's asset layout. Nothing in the
    // stand-in gives an asset maps, so it writes none.
    public class InputActionAsset : ScriptableObject
    {
        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(new { name, maps = Array.Empty<object>(), controlSchemes = Array.Empty<object>() },
            new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        private readonly KeyCode[] _keys;

        internal ButtonControl(string name, params KeyCode[] keys) : base(name) => _keys = keys;

        public bool isPressed => _keys.Any(EngineHost.IsDown);
        public bool wasPressedThisFrame => _keys.Any(EngineHost.WentDown);
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(string name, params KeyCode[] keys) : base(name, keys) { }
    }

    public class StickControl : InputControl
    {
        internal StickControl(string name) : base(name) { }
        public Vector2 ReadValue() => EngineHost.Stick;
    }
}
