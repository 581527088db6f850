/*
 * Spawns randomised firework VFX at intervals inside a rectangle centred on this object, once
 * Activate has been called. Start gathers the five colour gradients and sets a one-second
 * countdown. Update spends that countdown only while playing. When the countdown runs out, Update
 * instantiates a firework as a child and randomises its position, spread, trail count and colour.
 * It schedules the firework's destruction and draws a new delay. OnDrawGizmos shows the spawn
 * rectangle in the editor.
 */
using UnityEngine;
using UnityEngine.VFX;
using Mivoza;

namespace PrizeRevealScene
{
    public class FireworkEmitter : MonoBehaviour
    {
        public GameObject fireworkObject;
        public float spawnAreaWidth;
        public float spawnAreaHeight;
    
        [Header("Firework Colors")]
        [GradientUsage(true)]
        public Gradient green;
        [GradientUsage(true)]
        public Gradient blue;
        [GradientUsage(true)]
        public Gradient red;
        [GradientUsage(true)]
        public Gradient purple;
        [GradientUsage(true)]
        public Gradient yellow;

        /// <summary>
        /// Built in Start from the five public gradients; each spawn picks one of them uniformly.
        /// </summary>
        private Gradient[] fireworkColors;
        private bool playing;
        /// <summary>
        /// The countdown only moves while playing, so the first firework appears about one second
        /// after Activate.
        /// </summary>
        private float timeToNextFirework;

        void Start()
        {
            fireworkColors = new [] { green, blue, red, purple, yellow };
            
            playing = false;

            timeToNextFirework = 1f;
        }

        // Update is called once per frame
        void Update()
        {
            if (!playing) return;
            
            // The check runs before the decrement. For example, if a firework spawns and 2.4 is
            // drawn, 2.4 minus this frame's deltaTime is left for the next frame.
            if (timeToNextFirework <= 0)
            {
                var newFirework = Instantiate(fireworkObject, transform);
                // The local offset stays within half the width and half the height either side of
                // the emitter, with z fixed at 0.
                newFirework.transform.localPosition = new Vector3(
                    Random.Range(-spawnAreaWidth / 2, spawnAreaWidth / 2),
                    Random.Range(-spawnAreaHeight / 2, spawnAreaHeight / 2),
                    0
                );

                var fireworkEffect = newFirework.GetComponent<VisualEffect>();
                // The integer overload of Random.Range excludes its upper bound, so TrailCount is
                // 7 to 11 and the colour index below is 0 to 4.
                fireworkEffect.SetFloat("SpreadSpeed", Random.Range(3f, 5f));
                fireworkEffect.SetInt("TrailCount", Random.Range(7, 12));
                fireworkEffect.SetGradient("ColorGradient", fireworkColors[Random.Range(0, fireworkColors.Length)]);
                
                fireworkEffect.Play();

                // Each firework is destroyed 5 seconds after it spawns, on its own timer, however
                // many are alive.
                Co.Wait(5f).Then(() =>
                {
                    Destroy(newFirework);
                });

                // The next spawn comes 1 to 3 seconds later.
                timeToNextFirework = Random.Range(1f, 3f);
            }

            timeToNextFirework -= Time.deltaTime;
        }

        /// <summary>
        /// Draws the spawn rectangle in blue, in world space around transform.position.
        /// </summary>
        public void OnDrawGizmos()
        {
            Vector3 topLeft = transform.position + new Vector3(spawnAreaWidth / 2, spawnAreaHeight / 2, 0);
            Vector3 topRight = transform.position + new Vector3(-spawnAreaWidth / 2, spawnAreaHeight / 2, 0);
            Vector3 bottomLeft = transform.position + new Vector3(spawnAreaWidth / 2, -spawnAreaHeight / 2, 0);
            Vector3 bottomRight = transform.position + new Vector3(-spawnAreaWidth / 2, -spawnAreaHeight / 2, 0);

            Gizmos.color = Color.blue;
            
            Gizmos.DrawLine(topLeft, topRight);
            Gizmos.DrawLine(topRight, bottomRight);
            Gizmos.DrawLine(bottomRight, bottomLeft);
            Gizmos.DrawLine(bottomLeft, topLeft);
        }

        /// <summary>
        /// Nothing sets playing back to false, so once activated the emitter keeps spawning.
        /// </summary>
        public void Activate()
        {
            playing = true;
        }
    }
}
