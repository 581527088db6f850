/*
 * Scrolls a coin left by the duck's speed / 100 each frame and, past x = −12, moves it 24 units
 * right at a random whole height from −2 to 3. A touching duck gains a coin with sound and
 * haptics, and the coin is set to −12 so it wraps next.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class MoveCoin : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame

        public DuckControl duckcode;
        void Update()
        {
            transform.MoveX(-duckcode.speed / 100);
            if (transform.position.x < -12)
            {
                transform.MoveX(24f);
                transform.SetPosY(Random.Range(-2, 4));
            }
            
        }
        void OnTriggerEnter2D(Collider2D coll)
        {
            if (coll.gameObject.tag == "Duck")
            {
                transform.SetPosX(-12f);
                duckcode.coins++;
                GetComponent<AudioSource>().Play();
                Haptics.Medium();
            }
        }
    }
}
