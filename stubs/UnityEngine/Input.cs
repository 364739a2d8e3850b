// Stands in for the Unity engine: Input (keys and mouse set by the host; the wheel stays still), KeyCode, Touch.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Unity's numbers for the keys the game reads.
    public enum KeyCode
    {
        Backspace = 8,
        Escape = 27,
        Space = 32,
        Minus = 45,
        Period = 46,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Equals = 61,
        Backslash = 92,
        BackQuote = 96,
        A = 97,
        C = 99, D, E, F, G,
        I = 105, J, K, L, M, N, O, P, Q, R, S,
        U = 117,
        W = 119, X,
        KeypadMinus = 269,
        KeypadPlus = 270,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F12 = 293,
        RightShift = 303, LeftShift, RightControl, LeftControl
    }

    public struct Touch
    {
        public Vector2 position;
        public int fingerId;
    }

    // A press or release set by the host is seen as Down or Up by exactly one frame.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        public static bool mousePresent => true;

        public static bool touchSupported => false;

        public static int touchCount => 0;

        public static Touch GetTouch(int index) => default;

        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        // A one-character name is that key ("0" is Alpha0); longer names are KeyCode names.
        public static bool GetKeyDown(string name)
        {
            return GetKeyDown(name.Length == 1 ? (KeyCode)char.ToLowerInvariant(name[0]) : Enum.TryParse(name, true, out KeyCode k) ? k : 0);
        }

        static KeyCode Mouse(int button) => (KeyCode)(323 + button);

        public static bool GetMouseButton(int button) => GetKey(Mouse(button));

        public static bool GetMouseButtonDown(int button) => GetKeyDown(Mouse(button));

        public static bool GetMouseButtonUp(int button) => GetKeyUp(Mouse(button));

        // Only the wheel is an axis the code reads, and no command turns it.
        public static float GetAxis(string axisName) => 0f;

        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (isHeld ? held.Add(key) : held.Remove(key))
            {
                (isHeld ? pressed : released).Add(key);
            }
        }

        public static void SetMouseButton(int button, bool isHeld) => SetKey(Mouse(button), isHeld);

        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        internal static void NextFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
            up.Clear();
            up.UnionWith(released);
            released.Clear();
        }
    }
}
