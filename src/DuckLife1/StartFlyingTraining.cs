/*
 * Waits for the first click or space press, then triggers the "go" animation, hides `ft`, gives a
 * light haptic, and loads `targetscene` after `delay` seconds.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class StartFlyingTraining : MonoBehaviour
    {
        int timer = -1;
        public float delay = 1.5f;
        public string targetscene = "FlyingTraining";
        public Animator anim;
        bool started;
        public GameObject ft;

        void Start()
        {

        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space))
            {
                // The `started` guard stops repeated presses from queuing extra scene loads.
                if (!started)
                {
                    anim.SetTrigger("go");
                    ft.SetActive(false);
                    started = true;
                    Haptics.Light();
                    Co.Wait(delay).Then(() => { Game.LoadScene(targetscene); });
                }
            }
        }
    }
}
