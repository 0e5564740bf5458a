// Stand-in for Unity's Input System: the keyboard and mouse the plugin reads. There is no device:
// the host presses and releases the controls.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Escape,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class ButtonControl
    {
        public bool isPressed;
        public bool wasPressedThisFrame;
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();
        public KeyControl this[Key key] => keys.TryGetValue(key, out var k) ? k : keys[key] = new KeyControl();
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        /// <summary>Screen pixels, bottom-left origin.</summary>
        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
    }
}
