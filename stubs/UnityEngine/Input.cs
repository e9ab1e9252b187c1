// Stand-in for Unity's input: the legacy Input class and the Input System package (UnityEngine.InputSystem).
// The start program and tests press and release keys; each frame turns presses into wasPressedThisFrame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    /// <summary>
    /// Key and button state changes only through Set calls, and BeginFrame turns the presses since
    /// its last call into wasPressedThisFrame. Actions never read any control.
    /// </summary>
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Home = 278, End = 279, LeftShift = 304, LeftControl = 306, Mouse0 = 323 }

    public static class Input
    {
        internal static void BeginFrame() { Keyboard.current.BeginFrame(); Mouse.current.BeginFrame(); }
        static KeyControl K(KeyCode k) => Keyboard.current.Key(k.ToString());
        public static bool GetKey(KeyCode k) => K(k).isPressed;
        public static float GetAxis(string name)
        {
            switch (name)
            {
                // Horizontal and Vertical jump straight to -1, 0 or 1 here, while Unity's default
                // axes ramp toward these values over several frames.
                case "Horizontal": return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1 : 0);
                case "Vertical": return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1 : 0);
                case "Mouse ScrollWheel": return Mouse.current.scroll.ReadValue().y;
                // An axis name not listed gives 0 here, where Unity throws an ArgumentException
                // for an axis that is not set up.
                default: return 0;
            }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class InputControl { public string name { get; internal set; } }
    public class ButtonControl : InputControl
    {
        bool m_down, m_pressedEvent, m_releasedEvent, m_pressedThisFrame, m_releasedThisFrame;
        public bool isPressed => m_down;
        public bool wasPressedThisFrame => m_pressedThisFrame;
        public float ReadValue() => m_down ? 1 : 0;
        /// A user's press or release; seen by the game on the next frame.
        public void Set(bool down) { if (down && !m_down) m_pressedEvent = true; if (!down && m_down) m_releasedEvent = true; m_down = down; }
        internal void BeginFrame() { m_pressedThisFrame = m_pressedEvent; m_releasedThisFrame = m_releasedEvent; m_pressedEvent = m_releasedEvent = false; }
    }
    public class KeyControl : ButtonControl { }
    public class Vector2Control : InputControl
    {
        Vector2 m_value;
        public Vector2 ReadValue() => m_value;
        public void Set(Vector2 v) => m_value = v;
    }
}

namespace UnityEngine.InputSystem
{
    public class InputDevice { }
    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();
        readonly Dictionary<string, KeyControl> m_keys = new Dictionary<string, KeyControl>(StringComparer.OrdinalIgnoreCase);
        /// A key by its name ("a", "digit0", "escape", "leftArrow", "end", ... or a KeyCode name).
        public KeyControl Key(string name)
        {
            name = Normalize(name);
            if (!m_keys.TryGetValue(name, out var k)) m_keys[name] = k = new KeyControl { name = name };
            return k;
        }
        static string Normalize(string n)
        {
            n = n.EndsWith("Key") && n.Length > 3 ? n.Substring(0, n.Length - 3) : n;
            if (n.StartsWith("Alpha") && n.Length == 6) return "digit" + n[5];
            switch (n.ToLowerInvariant()) { case "uparrow": return "upArrow"; case "downarrow": return "downArrow"; case "leftarrow": return "leftArrow"; case "rightarrow": return "rightArrow"; case "return": return "enter"; }
            return n;
        }
        internal void BeginFrame() { foreach (var k in m_keys.Values) k.BeginFrame(); }
        public KeyControl aKey => Key("a"); public KeyControl dKey => Key("d"); public KeyControl fKey => Key("f");
        public KeyControl lKey => Key("l"); public KeyControl mKey => Key("m"); public KeyControl nKey => Key("n");
        public KeyControl pKey => Key("p"); public KeyControl sKey => Key("s"); public KeyControl tKey => Key("t");
        public KeyControl wKey => Key("w"); public KeyControl xKey => Key("x"); public KeyControl zKey => Key("z");
        public KeyControl digit0Key => Key("digit0");
        public KeyControl escapeKey => Key("escape"); public KeyControl endKey => Key("end"); public KeyControl homeKey => Key("home");
        public KeyControl upArrowKey => Key("upArrow"); public KeyControl downArrowKey => Key("downArrow");
        public KeyControl leftArrowKey => Key("leftArrow"); public KeyControl rightArrowKey => Key("rightArrow");
    }
    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl { name = "leftButton" };
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
        internal void BeginFrame() { leftButton.BeginFrame(); }
    }
    public class TouchControl : InputControl { public ButtonControl press { get; } = new ButtonControl(); public Vector2Control position { get; } = new Vector2Control(); }
    public class Touchscreen : InputDevice
    {
        public static Touchscreen current => null;
        public TouchControl primaryTouch { get; } = new TouchControl();
    }
    public class InputAction : IDisposable
    {
        public void Dispose() => enabled = false;
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null) { this.name = name; }
        public string name { get; }
        public bool enabled { get; private set; }
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        /// <summary>
        /// Always false here, as the action is bound to nothing; Unity's action reads its bound
        /// controls.
        /// </summary>
        public bool IsPressed() => false;
        public InputAction AddBinding(string path) => this;
    }
    public enum InputActionType { Value, Button, PassThrough }
}
