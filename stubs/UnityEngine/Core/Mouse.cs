// The stand-in player's mouse messages (the host's part, not an engine type). There is no real pointer, so nothing sends
// OnMouseDown, OnMouseUpAsButton, OnMouseEnter and the like by itself; the host sends one to the object it names, to each of
// its active and enabled behaviours, as Unity does for the collider under the pointer. The pointer sits at zero with no button
// held unless the host holds the left button at a screen position (Hold, again to move it) until it lets go (Release).
using UnityEngine;

namespace StandIn
{
    public static class Mouse
    {
        public static void Send(GameObject target, string message)
        {
            foreach (var b in target.GetComponents<MonoBehaviour>())
                if (b.isActiveAndEnabled) Engine.SendOnce(b, message);
        }

        static int holdFrame = -1, releaseFrame = -1;

        // Held from the next frame (down during it) until the frame after Release (up during it).
        public static void Hold(Vector2 screenPosition)
        {
            if (!held) { holdFrame = Engine.frameCount + 1; releaseFrame = -1; }
            position = screenPosition;
        }

        public static void Release() => releaseFrame = Engine.frameCount + 1;

        // A new run (Engine.Reset) starts with the pointer at zero and no button held.
        internal static void Clear() { holdFrame = releaseFrame = -1; position = Vector3.zero; }

        internal static Vector3 position { get; private set; }
        internal static bool held => holdFrame >= 0 && Engine.frameCount >= holdFrame && (releaseFrame < 0 || Engine.frameCount < releaseFrame);
        internal static bool down => Engine.frameCount == holdFrame;
        internal static bool up => Engine.frameCount == releaseFrame;
    }
}
