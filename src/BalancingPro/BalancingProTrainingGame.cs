/*
 * Runs the balancing mode's rules on top of TrainingGame. It turns distance and bonuses into XP,
 * hands out D-U-C-K letters in order, and ends the run on the first crash or fall. Other scripts
 * reach it through the static childInstance. ObstacleHit and FallIntoHole share the gameOver flag,
 * so whichever fires first plays its death effects and schedules EndGame, and later calls return
 * at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

namespace BalancingPro
{
    public class BalancingProTrainingGame : TrainingGame
    {
        public static BalancingProTrainingGame childInstance;

        public PrizeChestUI prizeChestUI;

        public float defaultDuckSpeed;
        public float xpRate;
        public float xpPerTrick;
        public float xpForAllLetters;

        [HideInInspector]
        public bool gameOver;

        private List<DUCKLetter> letters => new() { DUCKLetter.D, DUCKLetter.U, DUCKLetter.C, DUCKLetter.K };
        private List<DUCKLetter> collectedLetters;
        private List<DUCKLetter> spawnedLetters;
        public ParticleSystem bonkParticles;

        public AudioClip splashSound;
        public ParticleSystem splashParticles;

        private void Awake()
        {
            base.Awake();
            childInstance = this;
            collectedLetters = new List<DUCKLetter>();
            spawnedLetters = new List<DUCKLetter>();

            // From level 2 the duck starts 25% faster, so a speed of 8 becomes 10.
            if (gameLevel >= 2) defaultDuckSpeed *= 1.25f;
        }

        public void AddScaledXp(float xp)
        {
            // Scales the amount by xpRate and shows the gain one unit above the duck.
            AddXp(xp * xpRate, BalancingProDuck.instance.duckRb.position + Vector3.up * 1.0f, false, 1.0f, 0.5f);
        }

        /// <summary>
        /// Returns the first letter in D, U, C, K order that is neither collected nor already
        /// spawned, and marks it spawned. With D collected and U spawned, it gives C. Returns null
        /// below level 3 or when all four are out.
        /// </summary>
        public DUCKLetter? GetLetterToSpawn()
        {
            if (gameLevel < 3) return null;

            DUCKLetter? letterToSpawn = null;

            foreach (DUCKLetter letter in letters)
            {
                if (!collectedLetters.Contains(letter) && !spawnedLetters.Contains(letter))
                {
                    spawnedLetters.Add(letter);
                    letterToSpawn = letter;
                    break;
                }
            }

            return letterToSpawn;
        }

        /// <summary>
        /// Frees a spawned letter so a later GetLetterToSpawn can offer it again.
        /// </summary>
        public void DespawnLetter(DUCKLetter letter)
        {
            spawnedLetters.Remove(letter);
        }

        public void CollectLetter(DUCKLetter letter)
        {
            DespawnLetter(letter);

            collectedLetters.Add(letter);
            RumbleManager.QuietBuzz();
            BalancingProUI.instance.CollectLetter(letter);

            // The fourth letter grants xpForAllLetters and empties the set, so the next cycle
            // starts again at D.
            if(collectedLetters.Count >= 4)
            {
                AddScaledXp(xpForAllLetters);
                collectedLetters.Clear();
            }
        }

        public void ObstacleHit(Vector3 hitPosition)
        {
            if (gameOver) return;
            gameOver = true;
            playing = false;

            BalancingProDuck.instance.Die();

            BalancingProDuck.instance.duckRb.useGravity = true;
            BalancingProDuck.instance.duckRb.AddForce(Vector3.right);

            BalancingProDuck.instance.duckAvatar.duckAnimation.SnowboardObstacleHit();
            BalancingProDuck.instance.duckAvatar.Hurt(3.0f);
            BalancingProDuck.instance.duckAvatar.duckAnimation.Fall(DuckAnimation.Direction.SouthEast);

            RumbleManager.Regular();

            bonkParticles.transform.position = hitPosition;
            bonkParticles.Play(true);

            RagdollSnowboard();

            Co.Wait(2.0f).Then(EndGame);
        }

        public void FallIntoHole()
        {
            if (gameOver) return;
            gameOver = true;
            playing = false;

            BalancingProDuck.instance.Die();
            RagdollSnowboard(true);
            // The duck is stopped and made kinematic, so physics no longer moves it during the
            // hole animation.
            BalancingProDuck.instance.duckRb.velocity = Vector3.zero;
            BalancingProDuck.instance.duckRb.isKinematic = true;

            BalancingProDuck.instance.duckAvatar.duckAnimation.SnowboardHoleFall(DuckAnimation.Direction.SouthEast);

            // The splash plays at 2.0 s, half a second before EndGame runs at 2.5 s.
            Co.Wait(2.5f).Then(EndGame);
            Co.Wait(2.0f).Then(() => {
                SFX.PlayClip(splashSound, false);
                splashParticles.transform.position = BalancingProDuck.instance.duckAvatar.transform.position.WithY(-0.2f);
                splashParticles.Play(); 
            });
        }

        /// <summary>
        /// Detaches the board by giving it its own Rigidbody. In a hole it drops at a fixed (2, -3,
        /// 0) with its collider off, so it collides with nothing. Otherwise it keeps the duck's
        /// velocity and its collider. Z rotation is frozen in both cases.
        /// </summary>
        private void RagdollSnowboard(bool hole = false)
        {
            Vector3 velocity = hole ? new Vector3(2, -3, 0) : BalancingProDuck.instance.duckRb.velocity;
            BalancingProDuck.instance.snowboard.GetComponent<Collider>().enabled = !hole;
            Rigidbody rb = BalancingProDuck.instance.snowboard.AddComponent<Rigidbody>();
            rb.velocity = velocity;
            rb.constraints = RigidbodyConstraints.FreezeRotationZ;
        }

        public void EndGame()
        {
            GameOver(true);
        }
    }
}
