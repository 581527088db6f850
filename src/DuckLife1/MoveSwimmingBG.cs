using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class MoveSwimmingBG : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        public SwimmingDuck dc;
        public float coefficient;
        void Update()
        {
            // Unscaled per-frame movement, divided by coefficient for parallax.
            transform.MoveX(-dc.speed / coefficient);
            if (transform.position.x < -26.675f)
            {
                transform.MoveX(17.075f);
            }
        }
    }

}
