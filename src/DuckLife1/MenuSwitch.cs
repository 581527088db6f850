/*
 * Slides the object between menu screens stacked 10.8 units apart vertically with a bounce-out
 * easing. Each MoveTo method sets a start, a target and their difference, then resets the counter
 * i to 0. Update then advances i until it reaches time, placing the object at start + dist ×
 * f(i/time).
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class MenuSwitch : MonoBehaviour
    {

        private Vector2 startCoordinates;
        public float time;
        public float deviation = 2;
        private int initialDelay = 0;
        private Vector2 tar;
        private Vector2 dist;
        private float i;
        private void Awake()
        {
            i = time.FloorToInt(1);
        }

        // Update is called once per frame
        void Update()
        {
            if (i < time)
            {
                // Scaled so that at 60 fps i gains 1 per frame regardless of frame rate.
                i += Time.deltaTime * 60;
                MoveUsingFunction(realbounceout(i / time, deviation));
            }
        }

        void MoveUsingFunction(float f)
        {
            transform.SetPosX(startCoordinates.x + dist.x * f);
            transform.SetPosY(startCoordinates.y + dist.y * f);
        }

        /// <summary>
        /// With k = π/bounceamount, f(x) = ((kx−k)³ + (kx−k)²)/(k³ − k²) + 1, so f(0) = 0 and f(1)
        /// = 1. For bounceamount 2, k ≈ 1.571 and f(0) = (−3.876 + 2.467)/(3.876 − 2.467) + 1 = 0.
        /// </summary>
        float realbounceout(float x, float bounceamount)
        {
            return ((Mathf.Pow(Mathf.PI / bounceamount * x - Mathf.PI / bounceamount, 3) + Mathf.Pow(Mathf.PI / bounceamount * x - Mathf.PI / bounceamount, 2)) /
                    (Mathf.Pow(Mathf.PI / bounceamount, 3) - Mathf.Pow(Mathf.PI / bounceamount, 2))) + 1;
        }

        public void MoveToChallenges()
        {
            startCoordinates = new Vector2(0f, 0);
            tar = new Vector2(0, 10.8f);
            dist.x = tar.x - startCoordinates.x;
            dist.y = tar.y - startCoordinates.y;
            i = 0;
        }
        public void MoveToPromo()
        {
            startCoordinates = new Vector2(0f, 0);
            tar = new Vector2(0f, -10.8f);
            dist.x = tar.x - startCoordinates.x;
            dist.y = tar.y - startCoordinates.y;
            i = 0;
        }
        public void MoveToMenu()
        {
            startCoordinates = new Vector2(0f, 10.8f);
            tar = new Vector2(0f, 0);
            dist.x = tar.x - startCoordinates.x;
            dist.y = tar.y - startCoordinates.y;
            i = 0;
        }
        public void MoveToMenuFromPromo()
        {
            startCoordinates = new Vector2(0f, -10.8f);
            tar = new Vector2(0, 0f);
            dist.x = tar.x - startCoordinates.x;
            dist.y = tar.y - startCoordinates.y;
            i = 0;
        }
    }
}
