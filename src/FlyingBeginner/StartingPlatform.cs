/*
 * Holds the player on a launch platform until thrust: landing on it plays the idle bob and freezes
 * the player's rotation. A thrust press while active and playing starts the take-off animation
 * and, 0.2 seconds later, unfreezes rotation and collapses the platform. Activate runs at Awake
 * and is called by LevelLoader for each new level; it re-enables the collider and clears the
 * collapse trigger. Deactivate plays the break sound and shows the arrow.
 */
using UnityEngine;
using Mivoza;

namespace FlyingBeginner
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class StartingPlatform : MonoBehaviour
    {
        public static StartingPlatform instance;

        public Animator duckAnimator;
        public Animator platformAnimator;
        private BoxCollider2D boxCollider;
        public bool isActive = false;
        public AudioClip breakSound;


        /// <summary>
        /// The player's rigidbody is looked up on each access.
        /// </summary>
        Rigidbody2D playerRb => FlyingBeginnerMovement.instance.GetComponent<Rigidbody2D>();

        private void Awake()
        {
            if(instance == null)
            {
                instance = this;
            }

            if(instance != this)
            {
                Destroy(this);
            }

            boxCollider = GetComponent<BoxCollider2D>();

            Activate();
        }

        bool jumped = false;
        private void Update()
        {
            // Input is ignored while a popup or transition is showing.
            if (PopupManager.popupShowing || Transition.transitioning) { return; }

            if (isActive)
            {
                // Thrust in the first 0.1 seconds after the scene loads is ignored.
                if (Time.timeSinceLevelLoad > 0.1f)
                {
                    if (TrainingGame.instance.playing && GameInputManager.GetKeyDown(GameInputManager.Control.Thrust))
                    {
                        // jumped blocks repeat presses during the 0.2-second wait and is cleared
                        // in the delayed callback.
                        if(jumped) { return; }

                        jumped = true; 
                        Co.Wait(0.2f).Then(() =>
                        {
                            playerRb.freezeRotation = false;
                            Deactivate();
                            jumped = false;
                        });
                        duckAnimator.CrossFadeInFixedTime("TakeOffBeginner", 0.1f);
                    }
                }
            }
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            if (other.gameObject.CompareTag("Player"))
            {
                duckAnimator.Play("IdleBob");
                playerRb.freezeRotation = true;
            }
        }

        public void Activate()
        {
            isActive = true;
            boxCollider.enabled = true;

            platformAnimator.SetBool("TriggerCollapse", false);
        }

        private void Deactivate()
        {
            // This guard keeps a second call from replaying the collapse, the sound and the arrow.
            if (!isActive) { return; }

            isActive = false;
            boxCollider.enabled = false;

            platformAnimator.SetBool("TriggerCollapse", true);
            // The break sound's pitch varies between 0.9 and 1.1 each time.
            SFX.PlayClip(breakSound, transform.position).pitch = Random.Range(0.9f, 1.1f);

            FlyingBeginnerArrow.instance.Show();
        }
    }
}
