/*
 * While the running duck moves, scrolls a coin left by its speed and, past x = −12, shifts it 24
 * units right at a random height from −3.5 to 0. Touching the duck adds a coin with haptics and
 * sound, and x = −12 makes it wrap next.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class MoveRunningCoin : MonoBehaviour
    {

        // Update is called once per frame

        public RunningDuck dc;
        void Update()
        {
            if (dc.go)
            {
                transform.MoveX(-dc.speed);
                if (transform.position.x < -12)
                {
                    transform.MoveX(24f);
                    transform.SetPosY(Random.Range(-3.5f, 0));
                }
            }
        }
        void OnTriggerEnter2D(Collider2D coll)
        {
            if (coll.gameObject.tag == "Duck")
            {
                Haptics.Medium();
                transform.SetPosX(-12f);
                dc.coins++;
                GetComponent<AudioSource>().Play();
            }
        }
    }
}
