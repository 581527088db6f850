// The stand-in player's typed text and key presses (the host's part, not an engine type). Nothing is typed or pressed unless the
// host does it: the text given to Type is what Input.inputString returns during the next frame, and only then; the key given to
// Press is down and held during the next frame only, and up the frame after.
using UnityEngine;

namespace StandIn
{
    public static class Keyboard
    {
        static string typed = "";
        static int frame = -1;
        static KeyCode pressed;
        static int pressFrame = -1;

        public static void Type(string text)
        {
            typed = text;
            frame = Engine.frameCount + 1;
        }

        public static void Press(KeyCode key)
        {
            pressed = key;
            pressFrame = Engine.frameCount + 1;
        }

        // A new run (Engine.Reset) starts with nothing typed or pressed.
        internal static void Clear() => frame = pressFrame = -1;

        internal static string inputString => Engine.frameCount == frame ? typed : "";
        internal static bool anyDown => Engine.frameCount == pressFrame;
        internal static bool Down(KeyCode key) => anyDown && key == pressed;
        internal static bool Up(KeyCode key) => Engine.frameCount == pressFrame + 1 && key == pressed;
    }
}
