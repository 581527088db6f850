// The stand-in player's typed text (the host's part, not an engine type). Nothing is typed unless the host types it: the text
// given to Type is what Input.inputString returns during the next frame, and only then.
namespace StandIn
{
    public static class Keyboard
    {
        static string typed = "";
        static int frame = -1;

        public static void Type(string text)
        {
            typed = text;
            frame = Engine.frameCount + 1;
        }

        internal static string inputString => Engine.frameCount == frame ? typed : "";
    }
}
