/*
 * While the swimming duck moves, scrolls a coin left by its speed and, past x = −12, shifts it 24
 * units right at a random height from −3 to 4. Touching the duck adds a coin with haptics and
 * sound, and x = −12 makes it wrap next.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class MoveSwimmingCoin : MonoBehaviour
    {

        // Update is called once per frame

        public SwimmingDuck dc;
        void Update()
        {
            if (dc.go)
            {
                transform.MoveX(-dc.speed);
                if (transform.position.x < -12)
                {
                    transform.MoveX(24f);
                    transform.SetPosY(Random.Range(-3f, 4f));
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
