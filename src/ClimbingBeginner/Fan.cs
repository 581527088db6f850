/*
 * Turns fanBlades by rotationSpeed per second, scaled by frame time.
 */
using UnityEngine;
using Mivoza;

namespace ClimbingBeginner
{
    public class Fan : MonoBehaviour
    {
        public Transform fanBlades;
        public float rotationSpeed = 50;

        void Update()
        {
            fanBlades.Rotate(rotationSpeed * Time.deltaTime);
        }
    }
}
