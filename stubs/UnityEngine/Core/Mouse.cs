// The stand-in player's mouse messages (the host's part, not an engine type). There is no real pointer, so nothing sends
// OnMouseDown, OnMouseUpAsButton, OnMouseEnter and the like by itself; the host sends one to the object it names, to each of
// its active and enabled behaviours, as Unity does for the collider under the pointer.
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
    }
}
