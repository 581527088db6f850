using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class MoveBG : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame

        public DuckControl duckcode;
        public float coefficient;
        void Update()
        {
            // Not scaled by deltaTime, so the scroll speed depends on frame rate; coefficient must
            // be nonzero.
            transform.MoveX(-duckcode.speed/coefficient);
            // Past -26.675 the background jumps forward 17.075, which tiles it seamlessly; the
            // value must match the sprite width.
            if (transform.position.x < -26.675f)
            {
                transform.MoveX(17.075f);
            }
        }
    }

}
