/*
 * Bounces the duck when the player enters this trigger. It plays a bounce sound with a random
 * pitch and replaces the velocity of all four duck bodies with 15 upward, plus half the horizontal
 * gap from the body to the parasol. For example, a parasol 2 units right of the body adds 1 to the
 * right.
 */
using Lofelt.NiceVibrations;
using UnityEngine;
using Mivoza;

namespace ClimbingBeginner
{
    public class Parasol : MonoBehaviour
    {
        public AudioClip bounceSound;
        
        void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag("Player"))
            {
                var sfx = SFX.PlayClip(bounceSound, false);
                sfx.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                var duck = ClimbingBeginnerDuck.instance;

                foreach (var bodyPart in new Rigidbody2D[] {duck.body, duck.feet, duck.backWing, duck.frontWing})
                {
                    bodyPart.velocity = Vector2.up * 15 + Vector2.right * (transform.position.x - duck.body.position.x) * 0.5f;
                }
            }
        }

    }
}
