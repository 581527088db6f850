using System.Collections.Generic;
using UnityEngine;

namespace Highlighters
{
    /// <summary>
    /// This attribute guarantees that the GetComponent call in Start finds a HighlighterTrigger.
    /// </summary>
    [RequireComponent(typeof(HighlighterTrigger))]
    public class MousePointTriggerEvent : MonoBehaviour
    {

        List<Collider> myColliders;

        HighlighterTrigger highlighterTrigger;

        // Raycasting will be done from this camera's perspective.
        public Camera myCamera;

        // Start is called before the first frame update
        void Start()
        {
            highlighterTrigger = GetComponent<HighlighterTrigger>();
            myColliders = new List<Collider>();
        }

        // Update is called once per frame
        void Update()
        {
            // By default we assume the mouse is not pointing on any of the trigger's colliders.
            bool isPoitingWithMouse = false;


            // Create a ray startlng at the camera and passing from the mouse cursor position.
            Ray ray = myCamera.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;

            // Just instantiate the colliders list one time
            if (myColliders.Count == 0)
            {
                // Obtain all the colliders of all the children too
                Collider[] triggerColliders = GetComponentsInChildren<Collider>();

                // Colliders are gathered on the first Update, not in Start. The search repeats
                // each frame while none are found, and colliders added after that are never picked
                // up.
                myColliders.AddRange(triggerColliders);
            }

            // Iterate over all the trigger's colliders
            foreach (Collider collider in myColliders)
            {
                // If at least one collider is pointed by the mouse, set IsPoitingWithMouse to true, so the highlighter
                // can be enabled
                if (collider.Raycast(ray, out hit, 1000.0f))
                {
                    isPoitingWithMouse = true;
                }

            }

            // Pointing means any collider is hit within 1000 units along the ray. The state is
            // sent every frame, even when it has not changed.
            highlighterTrigger.ChangeTriggeringState(isPoitingWithMouse);


            // Code for when the mouse is clicked over the trigger's collider.
            if (isPoitingWithMouse)
            {
                // A click counts only on the frame the button goes down while the cursor is over a
                // collider.
                if (Input.GetMouseButtonDown(0))
                {
                    // This dispatch the TriggerHit() function which, if set in this MousePointTriggerEvent component on the inspector, will trigger the
                    // TriggerHit() function on any component added to the same game object, MousePointTriggerEvent is being attached to.
                    highlighterTrigger.TriggerHit();
                }
            }
            
        }
    }
}
