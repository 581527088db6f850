/*
 * A pile of normal or blue seeds whose sprite shows how many remain, up to four. Clicking it takes
 * one seed from the matching count in `Globals` and launches the linked `SeedCode` from the pile's
 * position, already being dragged. This only happens while that seed is not out. The `seed` array
 * is indexed 0 to 4.
 */
using UnityEngine;

namespace DuckLife1
{
    public class SeedPileCode : MonoBehaviour
    {
        public bool blue;
        public Sprite[] seed;
        public SpriteRenderer sr;
        public SeedCode seedcode;
        public int curimage;
        public bool seedleft;

        /// <summary>
        /// The image index is the seed count capped at 4; for example, 7 seeds show image 4 and 2
        /// seeds show image 2.
        /// </summary>
        void Start()
        {
            if (blue)
            {
                if (Globals.blueseed > 4)
                {
                    curimage = 4;
                }
                else
                {
                    curimage = Globals.blueseed;
                }
            }
            else
            {
                if (Globals.seed > 4)
                {
                    curimage = 4;
                }
                else
                {
                    curimage = Globals.seed;
                }
            }
            
            sr.sprite = seed[curimage];
        }

        /// <summary>
        /// Checks the stock before taking a seed, so an empty pile does nothing.
        /// </summary>
        void OnMouseDown()
        {
            if (blue)
            {
                if (Globals.blueseed > 0)
                {
                    seedleft = true;
                }
                else
                {
                    seedleft = false;
                }
            }
            else
            {
                if (Globals.seed > 0)
                {
                    seedleft = true;
                }
                else
                {
                    seedleft = false;
                }
            }
            
            // Only one seed per pile can be in flight, because `onscreen` stays true until the
            // seed reaches the duck.
            if (!seedcode.onscreen && seedleft == true)
            {
                if (blue)
                {
                    Globals.blueseed--;
                    if (Globals.blueseed > 4)
                    {
                        curimage = 4;
                    }
                    else
                    {
                        curimage = Globals.blueseed;
                    }
                }
                else
                {
                    Globals.seed--;
                    if (Globals.seed > 4)
                    {
                        curimage = 4;
                    }
                    else
                    {
                        curimage = Globals.seed;
                    }
                }
                // Updates the picture from the count after the decrement; for example, going from
                // 1 seed to 0 shows image 0.
                sr.sprite = seed[curimage];
                seedcode.onscreen = true;
                // Setting `drag` makes the new seed follow the pointer that is still held from
                // this click.
                seedcode.drag = true;
                seedcode.gameObject.active = true;
                seedcode.gameObject.transform.position = transform.position;
            }
        }
    }
}
