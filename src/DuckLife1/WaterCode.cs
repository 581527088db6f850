/*
 * A water collider that switches racers to swimming. When the player duck (tag "Duck") or an enemy
 * tagged "Enemy1" to "Enemy3" touches it, that racer's `mode` is set to "swim".
 */
namespace DuckLife1
{
    using UnityEngine;

    public class WaterCode : MonoBehaviour
    {
        public RaceDuckCode dc;
        public EnemyDuckCode e1;
        public EnemyDuckCode e2;
        public EnemyDuckCode e3;

        void Start()
        {
        }

        void Update()
        {
        }

        void OnCollisionEnter2D(Collision2D coll)
        {
            GameObject a = coll.gameObject;
            // Each tag is checked separately, and only the racer whose tag matches is changed.
            if (a.tag == "Duck")
            {
                dc.mode = "swim";
            }
            if (a.tag == "Enemy1")
            {
                e1.mode = "swim";
            }
            if (a.tag == "Enemy2")
            {
                e2.mode = "swim";
            }
            if (a.tag == "Enemy3")
            {
                e3.mode = "swim";
            }
        }
    }
}
