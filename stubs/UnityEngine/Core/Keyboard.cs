// The stand-in player's typed text and key presses (the host's part, not an engine type). Nothing is typed or pressed unless the
// host does it: the text given to Type is what Input.inputString returns during the next frame, and only then; each key given to
// Press is down and held during the next frame only, and up the frame after, so keys pressed together are held together.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StandIn
{
    public static class Keyboard
    {
        static string typed = "";
        static int frame = -1;
        static readonly Dictionary<KeyCode, int> pressFrames = new();

        public static void Type(string text)
        {
            typed = text;
            frame = Engine.frameCount + 1;
        }

        public static void Press(KeyCode key)
        {
            pressFrames[key] = Engine.frameCount + 1;
        }

        // A new run (Engine.Reset) starts with nothing typed or pressed.
        internal static void Clear()
        {
            frame = -1;
            pressFrames.Clear();
        }

        internal static string inputString => Engine.frameCount == frame ? typed : "";
        internal static bool anyDown => pressFrames.Values.Contains(Engine.frameCount);
        internal static bool Down(KeyCode key) => pressFrames.TryGetValue(key, out var pressFrame) && Engine.frameCount == pressFrame;
        internal static bool Up(KeyCode key) => pressFrames.TryGetValue(key, out var pressFrame) && Engine.frameCount == pressFrame + 1;
    }
}
