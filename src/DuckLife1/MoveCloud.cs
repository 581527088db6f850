using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class MoveCloud : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        public DuckControl duckcode;
        void Update()
        {
            // Clouds scroll at 1/100 of the duck's speed for parallax.
            transform.MoveX(-duckcode.speed/100);
            if (transform.position.x < CameraFinder.main.BottomLeft().x-2.5f)
            {
                transform.SetPosX(CameraFinder.main.TopRight().x + 2.5f);
                // Respawns at a whole-number height from -2 to 4.
                transform.SetPosY(Random.Range(-2, 5));
            }
        }
    }

}
