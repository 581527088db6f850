/*
 * Drives the player duck in the running training. Update reads input, scales speed and animation
 * with the generator's difficulty, and pays out checkpoint XP in order. FixedUpdate raycasts for
 * ground and then moves the rigidbody in either a running or an airborne mode. Ground contact is
 * tracked through timeLastOnGround: a duck that has had no ground for more than 0.2 s at a hop
 * event, or while idle, dies. Death either sinks the avatar or runs a timed knock-back, and both
 * end the game as a loss.
 */
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;
using System.Collections.Generic;
using System.Linq;
using System;
using TMPro;
using Mivoza;
namespace RunningBeginnerTraining
{
    public class DuckControl : MonoBehaviour
    {
        public float runSpeed = 5;
		public static DuckControl instance;
		private Vector3 direction = new Vector3();
		private float speed;
		public Avatar avatar;
		public Rigidbody rigidbody;
		private Transform connectedTransform;
		internal bool isJumping;
		public bool dead;
		public bool raycast;
		public bool canMove;
		public bool deadDelay;

		float timeLastOnGround;

		float jumpVelocity;
		float timeInAir;
		float maxRaycastDistance;
		RaycastHit hitInfo;

	    string[] layerNamesBoth;
	    string[] layerNamesSingle;

		int score;
		
		void Start()
		{
	        layerNamesBoth = new string[] { "Terrain", "Obstacle" };
	        layerNamesSingle = new string[] { "Terrain" };
	        maxRaycastDistance = 3;
			// At the end of each hop, a jumping duck is unparented. Otherwise it rides the surface
			// it stands on only if that surface has a Rigidbody, and it dies if ground was last
			// seen more than 0.2 s ago.
			avatar.duckAnimation.hopCompleteAction += () =>
			{
				if (isJumping)
				{
					transform.parent = null;
					return;
				}

				if (connectedTransform && !dead)
					transform.parent = connectedTransform != null && connectedTransform.GetComponent<Rigidbody>() ? connectedTransform : null;
				
				if (Time.time - timeLastOnGround > 0.2f)
					Die();
			};
			// A hop that starts with no ground in the last 0.2 s also kills the duck, unless the
			// duck is jumping.
			avatar.duckAnimation.hopStartedAction += () =>
			{
				if (!isJumping && Time.time - timeLastOnGround > 0.2f)
					Die();
			};
		}

		/// <summary>
		/// Sets dead but also deadDelay, so FixedUpdate keeps syncing the avatar to the rigidbody.
		/// Each step applies the stored velocity, eases x toward zero over about 3 s, pulls y down
		/// at 10 per second and spins the avatar toward x. The game ends as a loss afterwards.
		/// </summary>
		public void DieDelay(float time, Vector3 velocity)
		{
			dead = true;
			deadDelay = true;
			Co.DoForDuration(time, () =>
			{
				rigidbody.velocity = velocity;
				velocity.x = Mathf.SmoothDamp(velocity.x, 0, ref xVelocity, 3);
				velocity.y += -10 * Time.deltaTime;
				avatar.rotationOffset += Time.deltaTime * 400 * velocity.x.SignInt();

			}).Then(() =>
			{
				TrainingGame.instance.GameOver(false);
			});
		}

		/// <summary>
		/// The dead check makes repeated calls do nothing. The body is detached and made kinematic,
		/// and the avatar sinks 3 units over 0.3 s before the loss. fellIntoWater makes FixedUpdate
		/// play the swim animation.
		/// </summary>
		public void Die()
		{
			if (dead) return;
			transform.parent = null;
			dead = true;
			rigidbody.isKinematic = true;
			var startY = avatar.transform.position.y;
			Co.Animate(.3f, (f) => avatar.transform.SetPosY(f.Lerp(startY, startY - 3.0f)), Co.Ease.InSoft).Then(() =>
			{
				TrainingGame.instance.GameOver(false);
			});
			fellIntoWater = true;
		}

		/// <summary>
		/// Only sets state; FixedUpdate then moves the duck through HandleAirTravel until it lands.
		/// </summary>
		public void Jump(float force)
		{
			isJumping = true;
			jumpVelocity = force;
		}

		void Awake()
		{
			instance = this;
			canMove = true;
		}

        void Update()
        {
	        if (dead || !canMove) return;
	        var normalizedAxisMain = GameInputManager.GetNormalizedAxisMain();
	        direction = new Vector3(normalizedAxisMain.x, 0, normalizedAxisMain.y);

	        // Run speed follows difficulty between 5 and 8, and animation speed between 1 and
	        // 1.25.
	        runSpeed = LevelGenerator.instance.difficulty.Lerp(5, 8);
	        avatar.duckAnimation.animator.speed = LevelGenerator.instance.difficulty.Lerp(1f, 1.25f);

	        if (avatar.duckAnimation.currentAnimationType == DuckAnimation.AnimationType.Idle &&
	            Time.time - timeLastOnGround > 0.2f)
		        Die();

			// Checkpoints arrive sorted by increasing distance, so only the first is tested and at
			// most one passes per frame. Passing one grants XP, effects and sound, adds its
			// rounded length to the score, raises the saved best if exceeded, then runs its
			// callback before removal.
			if (xpCheckpoints.Count > 0 && rigidbody.position.z > xpCheckpoints[0].distance)
			{
				TrainingGame.instance.AddXp(xpCheckpoints[0].xp, rigidbody.position + Vector3.up, false, 1, .5f);
				foreach (var p in xpCheckpoints[0].confetti.GetComponentsInChildren<ParticleSystem>())
				{
					p.Play();
				}
				RumbleManager.Fast();
				SFX.PlayClip(confettiSound, false);
				score += Mathf.RoundToInt((float)xpCheckpoints[0].length);
				SaveData.profile.runningBeginnerBestScore =
					Mathf.Max(SaveData.profile.runningBeginnerBestScore, score);
				xpCheckpoints[0].onPass();
				xpCheckpoints.RemoveAt(0);
			}
		}
        public AudioClip confettiSound;

		float xVelocity;

        /// <summary>
        /// While dead, only a delayed death keeps the avatar following the rigidbody, 0.2 behind
        /// it. Raycasts run before movement so the running or air step uses this step's ground hit.
        /// </summary>
        void FixedUpdate()
        {
	        if (dead)
	        {
		        if (fellIntoWater)
		        {
			        avatar.duckAnimation.Swim(Vector3.back, false, false);
		        }

		        if (!deadDelay) return;
	        }

	        avatar.transform.position = rigidbody.position + Vector3.back * .2f;
	        if (dead) return;

	        HandleRaycasts();

	        if (isJumping)
				HandleAirTravel();
			else
				HandleRunning();
		}

        void HandleRaycasts()
        {
            // Probes straight down against terrain and obstacles first. If that misses,
            // terrain-only probes are tried 0.1 ahead along the input and 0.15 to each side, so a
            // duck at an edge still finds ground.
            raycast = Physics.Raycast(rigidbody.position, Vector3.down, out hitInfo, maxRaycastDistance, layerNamesBoth.GetLayerMask());
            if (!raycast)
                raycast = Physics.Raycast(rigidbody.position + direction.normalized * 0.1f, Vector3.down, out hitInfo, maxRaycastDistance, layerNamesSingle.GetLayerMask());
            if (!raycast)
                raycast = Physics.Raycast(rigidbody.position + Vector3.left * 0.15f + direction.normalized * 0.1f, Vector3.down, out hitInfo, maxRaycastDistance, layerNamesSingle.GetLayerMask());
            if (!raycast)
                raycast = Physics.Raycast(rigidbody.position + Vector3.right * 0.15f + direction.normalized * 0.1f, Vector3.down, out hitInfo, maxRaycastDistance, layerNamesSingle.GetLayerMask());
            if (raycast)
			{
				// Standing on the Obstacle layer counts as having no ground.
				if (hitInfo.collider.gameObject.layer == LayerMask.NameToLayer("Obstacle")) 
					raycast = false;
			}
        }

        /// <summary>
        /// Pending XP markers, appended by LevelGenerator at increasing distances; length is added
        /// to the score.
        /// </summary>
        public List<(float distance, float xp, Action onPass, GameObject confetti, int length)> xpCheckpoints = new List<(float, float, Action, GameObject, int)>();
		
        void HandleRunning()
        {
	        // Restores the 3-unit ground probe and the layers that HandleAirTravel narrows and
	        // extends with Water.
	        maxRaycastDistance = 3;
	        layerNamesBoth = new string[] { "Terrain", "Obstacle" };
	        layerNamesSingle = new string[] { "Terrain" };
	        rigidbody.velocity = direction * (runSpeed * avatar.duckAnimation.GetRunSpeedMultiplier());
            if (raycast)
            {
                timeLastOnGround = Time.time;
                // Keeps the body 0.5 above the hit point, moving at most 5 units per second
                // vertically. For example, a 1-unit step at fixedDeltaTime 0.02 takes ten steps.
                var yToSet = hitInfo.point.y + 0.5f;
                var yChangeThisFrame = yToSet - rigidbody.transform.position.y;
                rigidbody.transform.SetPosY(rigidbody.transform.position.y + yChangeThisFrame.Clamp(-5 * Time.fixedDeltaTime, 5 * Time.fixedDeltaTime));

                // Obstacle-tagged surfaces are never recorded for riding; the actual parenting
                // happens at hop completion.
                if (!hitInfo.transform.gameObject.CompareTag("Obstacle"))
                    connectedTransform = hitInfo.transform;

                if (hitInfo.rigidbody && hitInfo.rigidbody.TryGetComponent(out Bounce bounce))
    				bounce.ObjectHit();
            }
            else if (!inFans)
            {
                connectedTransform = null;
				transform.parent = null;
            }
			
			if (canMove) avatar.duckAnimation.Run(direction, DuckAnimation.IdleType.Breathe);
			rigidbody.transform.rotation = Quaternion.identity;
			avatar.gameObject.transform.rotation = Quaternion.identity;
			inFans = false;
        }

		bool fellIntoWater;

		void HandleAirTravel()
		{
			layerNamesBoth = new string[] { "Terrain", "Obstacle", "Water" };
			layerNamesSingle = new string[] { "Terrain", "Water" };
			maxRaycastDistance = 1;
			// Jump velocity falls by 7 per second; a force of 7 rises for 1 s.
			jumpVelocity -= Time.fixedDeltaTime * 7f;
			var velocity = direction * runSpeed;
			velocity.y += jumpVelocity;
			rigidbody.velocity = velocity;
			timeInAir += Time.fixedDeltaTime;
			if (jumpVelocity > 0)
			{
				avatar.duckAnimation.Jump(direction, false);
			}
			// Landing is checked only after 1 s in the air, with the shorter 1-unit probe that
			// also accepts Water.
			if (timeInAir > 1 & raycast)
			{
				isJumping = false;
				timeLastOnGround = Time.time;
				timeInAir = 0;
                avatar.duckAnimation.Land(direction);
			}

			// Dropping below y -0.7 while airborne counts as a death.
			if (rigidbody.position.y < -0.7f)
				Die();
		}

		public bool inFans;
    }
}
