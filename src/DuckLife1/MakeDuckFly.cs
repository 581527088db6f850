/*
 * A trigger zone that switches racers into flying: the player's duck or one of three enemy ducks,
 * picked by the collider's tag, gets its mode set to "fly". Start swaps the zone's sprite for the
 * assigned one.
 */
using UnityEngine;

namespace DuckLife1
{
    public class MakeDuckFly : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {
            sr.sprite = spr;
        }

        // Update is called once per frame
        public RaceDuckCode dc;
        public EnemyDuckCode e1;
        public EnemyDuckCode e2;
        public EnemyDuckCode e3;
        public SpriteRenderer sr;
        public Sprite spr;
        void Update()
        {
        }

        void OnTriggerEnter2D(Collider2D coll)
        {
            if (coll.gameObject.tag == "Duck")
            {
                dc.mode = "fly";
            }
            if (coll.gameObject.tag == "Enemy1")
            {
                e1.mode = "fly";
            }
            if (coll.gameObject.tag == "Enemy2")
            {
                e2.mode = "fly";
            }
            if (coll.gameObject.tag == "Enemy3")
            {
                e3.mode = "fly";
            }
        }
        /// <summary>
        /// Repeats the same assignments every physics step while a racer stays inside, so its mode
        /// keeps returning to "fly" even if something else changes it during that time.
        /// </summary>
        void OnTriggerStay2D(Collider2D coll)
        {
            if (coll.gameObject.tag == "Duck")
            {
                dc.mode = "fly";
            }
            if (coll.gameObject.tag == "Enemy1")
            {
                e1.mode = "fly";
            }
            if (coll.gameObject.tag == "Enemy2")
            {
                e2.mode = "fly";
            }
            if (coll.gameObject.tag == "Enemy3")
            {
                e3.mode = "fly";
            }
        }
    }
}
