// Stand-in for UnityEngine's legacy Input and KeyCode (plain: typed text, a key press and the held left mouse button and its
// position only when the host types, presses or holds it, see StandIn.Keyboard and StandIn.Mouse).
namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Backspace, Return, Escape, Space, Plus, Minus,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, D, E, G, H, I, M, P, Q, S, W,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadMinus, KeypadPlus, KeypadEnter, Equals,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        Mouse0, Mouse1,
        JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
        JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
        JoystickButton18, JoystickButton19,
    }

    public static partial class Input
    {
        public static Vector3 mousePosition => StandIn.Mouse.position;
        public static Vector3 mousePositionDelta => Vector3.zero;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static string inputString => StandIn.Keyboard.inputString;
        public static bool anyKeyDown => StandIn.Keyboard.anyDown;
        public static bool GetKey(KeyCode key) => StandIn.Keyboard.Down(key) || key == KeyCode.Mouse0 && StandIn.Mouse.held;
        public static bool GetKeyDown(KeyCode key) => StandIn.Keyboard.Down(key) || key == KeyCode.Mouse0 && StandIn.Mouse.down;
        public static bool GetKeyUp(KeyCode key) => StandIn.Keyboard.Up(key) || key == KeyCode.Mouse0 && StandIn.Mouse.up;
        /// <summary>
        /// Only button 0 can read true here, while in Unity buttons 1 and 2 report the right and
        /// middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && StandIn.Mouse.held;
        public static bool GetMouseButtonDown(int button) => button == 0 && StandIn.Mouse.down;
        public static bool GetMouseButtonUp(int button) => button == 0 && StandIn.Mouse.up;
        /// <summary>
        /// Always 0 in this stub for any name; Unity reads the named axis from the Input Manager
        /// and throws for one that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
    }
}
