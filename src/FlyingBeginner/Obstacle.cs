/*
 * A level hazard that ends the flying game when the player touches it while the player can still
 * move. Activate and Deactivate switch the object on and off, and LevelLoader reads alwaysActive
 * and minimumGameLevel when deciding which hazards to switch on.
 */
using UnityEngine;

namespace FlyingBeginner
{
    public class Obstacle : MonoBehaviour
    {
        public bool alwaysActive = false;
        [HideInInspector] public int minimumGameLevel;

        public void OnCollisionEnter2D(Collision2D other)
        {
            if (other.gameObject.CompareTag("Player"))
            {
                // Contacts while the player cannot move are ignored, so EndGame is not called for
                // them.
                if (FlyingBeginnerMovement.instance.CanMove())
                {
                    FlyingBeginnerTrainingGame.childInstance.EndGame(other);
                }
            }
        }

        public virtual void Activate()
        {
            gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }
    }
}
