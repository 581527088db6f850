/*
 * Puts text on this object's TextMesh; with no TextMesh, SetText does nothing.
 */
using UnityEngine;

namespace DuckLife1
{
    public class DynamicText : MonoBehaviour
    {
        public void SetText(string text)
        {
            TextMesh mesh = GetComponent<TextMesh>();
            if (mesh) mesh.text = text;
        }
    }
}
