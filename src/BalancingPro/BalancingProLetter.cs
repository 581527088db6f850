/*
 * A collectible letter that faces the camera direction and bobs each frame. On Player contact it
 * reports its letter to the game, destroys itself and plays its sound. Initialise must run first
 * to get a letter from the game; when none is available the object is removed.
 */
using UnityEngine;
using Mivoza;

namespace BalancingPro
{
    public class BalancingProLetter : MonoBehaviour
    {
        public SpriteRenderer letterImage;
        public TrainingGame.DUCKLetter letter { get; private set; }

        public AudioClip soundEffect;

        private void Update()
        {
            // Forward points from the camera toward the letter.
            transform.forward = -(CameraFinder.main.transform.position - transform.position).normalized;

            // The sprite bobs ±0.25 about its parent at 3 radians per second.
            letterImage.transform.localPosition = Vector3.up * (Mathf.Sin(Time.time * 3) * 0.25f);
        }

        private void OnTriggerEnter(Collider other)
        {
            if(other.gameObject.CompareTag("Player"))
            {
                BalancingProTrainingGame.childInstance.CollectLetter(letter);

                Destroy(gameObject);
                SFX.PlayClip(soundEffect);
            }
        }

        public void Initialise()
        {
            TrainingGame.DUCKLetter? letter = BalancingProTrainingGame.childInstance.GetLetterToSpawn();

            if(!letter.HasValue)
            {
                Destroy(gameObject);
                return;
            }

            this.letter = letter.Value;

            // Any letter other than D, U or C gets the K sprite.
            letterImage.sprite = this.letter switch 
            {
                TrainingGame.DUCKLetter.D => BalancingProUI.instance.D,
                TrainingGame.DUCKLetter.U => BalancingProUI.instance.U,
                TrainingGame.DUCKLetter.C => BalancingProUI.instance.C,
                _ => BalancingProUI.instance.K
            };
        }
    }
}
