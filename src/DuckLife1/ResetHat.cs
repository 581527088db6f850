/*
 * Clicking sets the global hat back to 0.
 */
using UnityEngine;

namespace DuckLife1
{
    public class ResetHat : MonoBehaviour
    {

        private void OnMouseDown()
        {
            Globals.hat = 0;
        }
    }

}
