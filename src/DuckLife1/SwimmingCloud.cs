/*
 * A background cloud that scrolls left at the swimming duck's speed. When it is 2.5 units past the
 * camera's left edge, it wraps to 2.5 units beyond the right edge at a random height.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class SwimmingCloud : MonoBehaviour
    {
        public SwimmingDuck dc;
        
        void Start()
        {

        }

        void Update()
        {
            transform.MoveX(-dc.speed);

            if (transform.position.x < CameraFinder.main.BottomLeft().x - 2.5f)
            {
                transform.SetPosX(CameraFinder.main.TopRight().x + 2.5f);
                // With integer arguments, `Random.Range` returns 2, 3, 4 or 5, because the upper
                // bound is exclusive.
                transform.SetPosY(Random.Range(2, 6));
            }
        }
    }
}
