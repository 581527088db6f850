/*
 * Declares an empty MonoBehaviour with no fields or behaviour.
 */
using TMPro;
using UI.OnScreenMenu;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

namespace UI
{
    public class SingleDuckInfoBox : MonoBehaviour
    {
        
    }
}
