using UnityEngine;

namespace Introducktion
{
    /// <summary>
    /// Spins a UI element about its own z axis at rotationVelocity degrees per second, independent
    /// of frame rate.
    /// </summary>
    public class RotateUI : MonoBehaviour
    {
        public float rotationVelocity;

        RectTransform rectTransform;

        // Start is called before the first frame update
        void Start()
        {
            rectTransform = GetComponent< RectTransform >();
        }

        // Update is called once per frame
        void Update()
        {
            rectTransform.Rotate( Vector3.forward, rotationVelocity * Time.deltaTime );
        }
    }
}
