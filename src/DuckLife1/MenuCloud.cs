using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class MenuCloud : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Drifts 0.01 units per 60 fps frame, independent of frame rate.
            transform.MoveX(-0.01f * Time.deltaTime * 60);
            if (transform.position.x < CameraFinder.main.BottomLeft().x - 2.5f)
            {
                // Respawns 2.5 units past the right edge at a whole-number height from 0 to 3 (int
                // Range excludes 4), at z 2.
                transform.position = new Vector3(CameraFinder.main.TopRight().x + 2.5f, Random.Range(0, 4), 2);
            }
        }
    }
}
