/*
 * Makes one light ray that spins at a random speed and pulses its alpha along a looping curve.
 * Awake randomises the rotation, the flash rate and the spin, so a Rotate component must be on the
 * same object. Update recomputes the colour every frame.
 */
using System;
using UnityEngine;
using Mivoza;

namespace PrizeRevealScene
{
    public class LightRay : MonoBehaviour
    {
        public SpriteRenderer ray;
    
        public AnimationCurve rayAlphaCurve;
        public Color initialColor;

        public float flashSpeed;

        public void Awake()
        {
            transform.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-180, 180));

            flashSpeed = UnityEngine.Random.Range(0.1f, 0.5f);
            
            int newRotationSpeed = UnityEngine.Random.Range(10, 30);
            if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
            {
                newRotationSpeed *= -1;
            }

            GetComponent<Rotate>().speed = newRotationSpeed;
        }

        private void Update()
        {
            // Takes the fractional part of time × flashSpeed, so the curve loops every
            // 1/flashSpeed seconds (2 to 10 s). For example, speed 0.25 at 9 s gives 2.25 − 2 =
            // 0.25.
            float currentLifePosition = Time.time * flashSpeed - Mathf.Floor(Time.time * flashSpeed);
            float aValue = rayAlphaCurve.Evaluate(currentLifePosition); 
            
            ray.color = aValue.Lerp(Color.clear, initialColor);
        }

        public void SetInitialColor(Color color)
        {
            // Keeps the caller's RGB but forces a fixed faint alpha.
            initialColor = new Color(color.r, color.g, color.b, 0.078431375f);
        }
    }
}
