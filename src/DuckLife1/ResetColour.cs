/*
 * Clicking sets the global colour back to 1.
 */
using UnityEngine;

namespace DuckLife1
{
    public class ResetColour : MonoBehaviour
    {

        private void OnMouseDown()
        {
            Globals.colour = 1;
        }
    }
}
