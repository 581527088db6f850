using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class MoveRunningBG : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame

        public RunningDuck dc;
        public float coefficient;
        void Update()
        {
            // Scaled to 60 fps frames, unlike MoveBG.
            transform.MoveX(-dc.xspeed * Time.deltaTime * 60 /coefficient);
            // Same 17.075 wrap as the other backgrounds, so all the sprites share that width.
            if (transform.position.x < -26.675f)
            {
                transform.MoveX(17.075f);
            }
        }
    }

}
