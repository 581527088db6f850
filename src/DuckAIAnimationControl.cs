/*
 * Each physics step, this picks the duck's animation and movement speed from its AI state and the
 * ground under it. It then drives the avatar's clip, animator speed, water line and shadow, and
 * the movement controller's speed. FixedUpdate freezes all of this while a transition or tutorial
 * load is active. Otherwise it updates the sleepy face, re-derives the state through
 * CheckAnimationEvents (a water raycast first, then the AI's task state), and plays the matching
 * clip. Update separately eases the avatar toward the rigidbody. ForceRunAnimation sets
 * forcedAnimation so that FixedUpdate skips the per-step state logic for a while.
 */
using UnityEngine;

public class DuckAIAnimationControl : MonoBehaviour {
	public State state;

	/// <summary>
	/// Sleepy starts at sleepiness 0.05 or below and sluggish at 0 or below, so a sluggish duck is
	/// always also sleepy.
	/// </summary>
	private bool sleepy => duck.attributes.sleepiness <= 0.05f;
	private bool sluggish => duck.attributes.sleepiness <= 0;
	/// <summary>
	/// Scales both swimming and running speed: 0.6 normally, 0.45 when sluggish.
	/// </summary>
	private float speedMultiplier => sluggish ? 0.45f : 0.6f;

	internal Duck duck;
	public Vector3 graphicOffset;
	public Vector3 graphicWaterOffset;
	public float runSpeed;
	private Animator animator;
	private Avatar avatar;
	private DuckAI duckAI;
	private Rigidbody rigidbody;
	private DuckAIMovementControl duckAIMovementControl;

	/// <summary>
	/// True while ForceRunAnimation is playing; FixedUpdate then skips all state-driven animation.
	/// </summary>
	internal bool forcedAnimation;
	/// <summary>
	/// Ensures SleepyUntil is started only once per sleepy spell rather than every step.
	/// </summary>
	private bool currentlySleepy;
	private float internalSpeed;
	private DuckAnimation duckAnimation;
	private DuckAnimation.Direction currentDirection => rigidbody.transform.forward.GetDirection();
	/// <summary>
	/// Set once a freeze has scheduled its idle pose, so later frozen steps do not queue another
	/// one.
	/// </summary>
	private bool stopAnimation;
	private Vector3 avatarVelocity;

	private void Awake() {
		rigidbody = GetComponentInChildren<Rigidbody>(true);
		animator = GetComponentInChildren<Animator>(true);
		avatar = GetComponentInChildren<Avatar>(true);
		duckAI = GetComponent<DuckAI>();
		duckAIMovementControl = GetComponent<DuckAIMovementControl>();
		// Awake needs an Avatar among the children, because the animation driver is taken from it;
		// every duck starts in Running.
		duckAnimation = avatar.duckAnimation;
		state = State.Running;
	}

	private void Start() {
		if (duck != null) {
			avatar.SetAppearance(duck.appearance);
		}

		// Running uses the same -999 water line, while Swimming switches it to -1.
		avatar.SetWaterLine(-999);
	}

	private void FixedUpdate() {
		if (Mivoza.Transition.transitioning || LoadingTutorial.instance) {
			animator.speed = 0;
			duckAIMovementControl.SetSpeed(0);
			if (stopAnimation) return;
			// The breathing idle is applied after a 0.1 s wait, and only once per freeze.
			Mivoza.Co.Wait(0.1f).Then(
				() => duckAnimation.Idle(duckAI.GetTransform().forward.GetDirection(), DuckAnimation.IdleType.Breathe));
			stopAnimation = true;

			return;
		}

		stopAnimation = false;
		FacialAnimation();
		if (!forcedAnimation) {
			animator.speed = 1;
			// This may change state through the water check or the AI task, so it must run before
			// the state branches below.
			CheckAnimationEvents();
			if (state == State.Swimming) {
				avatar.shadow.gameObject.SetActive(false);
				avatar.SetWaterLine(-1);
				// Example: with runSpeed 2, moving and not sluggish, 2 × 0.5 × 0.6 = 0.6 is used
				// as both the animator speed and the movement speed.
				var mul = duckAIMovementControl.state == DuckAIMovementControl.State.Moving ? runSpeed * 0.5f : runSpeed * 0.15f;
				mul *= speedMultiplier;
				animator.speed = mul;
				duckAIMovementControl.SetSpeed(mul);
				duckAnimation.Swim(currentDirection);
			}

			if (state == State.Running) {
				avatar.shadow.gameObject.SetActive(true);
				avatar.SetWaterLine(-999);
				var running = duckAI.movement.state == Movement.MoveState.Running && !sluggish && duckAI.taskManager.IsTaskDirected();
				// Running is never true when sluggish, so the three cases cannot clash. Example:
				// with runSpeed 2 and sluggish, internalSpeed is 1 and the animator plays at 0.2.
				internalSpeed = running ? runSpeed * 2 : sluggish ? runSpeed * 0.5f : runSpeed;
				if (running) internalSpeed = runSpeed * 2;
				if (sluggish) internalSpeed = runSpeed * 0.5f;
				animator.speed = 1;
				if (sluggish) animator.speed = 0.2f;
				duckAIMovementControl.SetSpeed(duckAnimation.GetRunSpeedMultiplier() * internalSpeed * speedMultiplier);
				duckAnimation.Run(currentDirection);
			}

			// While a state persists, its method is called again each step; the state != X
			// argument is then false, so the clip continues instead of restarting.
			if (state == State.Building) Building();
			if (state == State.Chopping) Chopping();
			if (state == State.Mining) Mining();
			if (state == State.Watering) Watering();
			if (state == State.Sleeping) Sleeping();
			if (state == State.Eating) Eating();
			if (state == State.Idle) Idle();
			if (state == State.Raking) Raking();
			if (state == State.Planting) Planting();
			if (state == State.Plucking) Plucking();
			if (state == State.StageChair) StageChair();
		}
	}

	void Update() {
		// Smooths the avatar toward the rigidbody with a 0.02 s smoothing time. The velocity is
		// carried between frames in avatarVelocity.
		avatar.transform.position = Vector3.SmoothDamp(avatar.transform.position,
			rigidbody.transform.position + graphicOffset, ref avatarVelocity, 0.02f);
	}

	void FacialAnimation() {
		if (sleepy && !currentlySleepy) {
			currentlySleepy = true;
			avatar.SleepyUntil(() => !sleepy);
		} else if (!sleepy) {
			currentlySleepy = false;
		}
	}

	/// <summary>
	/// Returns false for the tool states and Direct, and true for every other AI state.
	/// </summary>
	private bool ShouldCrossFade() {
		switch (duckAI.state) {
			case DuckAI.State.Building:
				return false;
			case DuckAI.State.Chopping:
				return false;
			case DuckAI.State.Mining:
				return false;
			case DuckAI.State.Watering:
				return false;
			case DuckAI.State.Direct:
				return false;
			default:
				return true;
		}
	}

	private void CheckAnimationEvents() {
		CheckInWater();
		// Moving or swimming overrides the AI's action states, so no tool or idle animation is
		// started then.
		if (duckAIMovementControl.state == DuckAIMovementControl.State.Moving || state == State.Swimming) return;

		if (duckAI.state == DuckAI.State.Building && state != State.Building) Building();
		if (duckAI.state == DuckAI.State.Chopping && state != State.Chopping) Chopping();
		if (duckAI.state == DuckAI.State.Mining && state != State.Mining) Mining();
		if (duckAI.state == DuckAI.State.Watering && state != State.Watering) Watering();
		if (duckAI.state == DuckAI.State.Sleeping && state != State.Sleeping) Sleeping();
		if (duckAI.state == DuckAI.State.Eating && state != State.Eating) Eating();
		if (duckAI.state == DuckAI.State.Raking && state != State.Raking) Raking();
		if (duckAI.state == DuckAI.State.Planting && state != State.Planting) Planting();
		if (duckAI.state == DuckAI.State.Plucking && state != State.Plucking) Plucking();
		switch (duckAI.state) {
			case DuckAI.State.Stopped:
			case DuckAI.State.Listening:
			case DuckAI.State.Speaking:
			case DuckAI.State.Talking:
				// The idle-type AI states sit on a StageChair only when the current task targets
				// one; otherwise they idle.
				if (duckAI.taskManager.currentTask == null ||
				    (!duckAI.taskManager.currentTask.target || !(duckAI.taskManager.currentTask.target is StageChair))) {
					if (state != State.Idle) Idle();
				} else {
					if (state != State.StageChair) StageChair();
				}
				break;
		}
	}

	public void Stop() {
		Idle();
	}

	public void Building() {
		// The second argument is true only on entry to Building, and the hammer sprite is likewise
		// set only on entry.
		duckAnimation.ItemHammer(currentDirection, state != State.Building);
		if (state != State.Building) duckAI.SetHammerSprite();
		state = State.Building;
	}

	public void Chopping() {
		duckAnimation.ItemHatchet(currentDirection, state != State.Chopping);
		if (state != State.Chopping) duckAI.SetHatchetSprite();
		state = State.Chopping;
	}

	public void Mining() {
		duckAnimation.ItemPickaxe(currentDirection, state != State.Mining);
		if (state != State.Mining) duckAI.SetPickaxeSprite();
		state = State.Mining;
	}

	public void Watering() {
		duckAnimation.ItemWateringCan(currentDirection, state != State.Watering);
		state = State.Watering;
	}
	
	public void Raking() {
		duckAnimation.ItemRake(currentDirection, state != State.Raking);
		state = State.Raking;
	}
	
	public void Planting() {
		duckAnimation.ItemPlanting(currentDirection, state != State.Planting);
		state = State.Planting;
	}

	public void Plucking() {
		duckAnimation.ItemPlucking(currentDirection, state != State.Plucking);
		if (state != State.Plucking) duckAI.SetGlovesSprite();
		state = State.Plucking;
	}

	public void Idle() {
		state = State.Idle;
		// North and South are shown as their east diagonals when idling; other facings are kept as
		// they are.
		var direction = currentDirection switch {
			DuckAnimation.Direction.North => DuckAnimation.Direction.NorthEast,
			DuckAnimation.Direction.South => DuckAnimation.Direction.SouthEast,
			_ => currentDirection
		};
		duckAnimation.Idle(direction, DuckAnimation.IdleType.Breathe);
	}

	public void StageChair() {
		state = State.StageChair;
		duckAnimation.Idle(currentDirection, DuckAnimation.IdleType.Breathe);
	}

	public void Sleeping() {
		state = State.Sleeping;
		duckAnimation.Fall(currentDirection);
	}

	public void Eating() {
		// Only records the state; no clip is played for eating.
		state = State.Eating;
	}

	/// <summary>
	/// Cross-fades over 0.1 s into "RunBack" or "Run", then keeps calling Run for the given
	/// duration. After that it clears forcedAnimation and drops to a breathing idle.
	/// </summary>
	public void ForceRunAnimation(bool faceBackwards, float duration = 0.2f) {
		forcedAnimation = true;
		animator.speed = 0.75f;
		animator.CrossFadeInFixedTime(faceBackwards ? "RunBack" : "Run", 0.1f);

		Mivoza.Co.DoForDuration(duration, () => { duckAnimation.Run(currentDirection); })
			.Then(() => { forcedAnimation = false; })
			.Then(() => {
				duckAnimation.Idle(currentDirection, DuckAnimation.IdleType.Breathe);
			});
	}

	public enum State {
		Running,
		Swimming,

		Building,
		Chopping,
		Mining,
		Watering,
		Idle,
		Sleeping,
		Eating,
		Raking,
		Planting,
		Plucking,
		StageChair,
	}

	private void CheckInWater() {
		// Casts straight down without a distance limit, hitting only the Terrain and Water layers.
		Physics.Raycast(rigidbody.transform.position, Vector3.down, out var hit, Mathf.Infinity,
			LayerMask.GetMask("Terrain", "Water"));
		var water = false;
		var grounded = duckAIMovementControl.state == DuckAIMovementControl.State.Moving;

		if (hit.collider) {
			water = hit.transform.gameObject.layer == LayerMask.NameToLayer("Water");
		}

		// A water hit forces Swimming. Otherwise Running is set only while moving, so a stopped
		// duck on land keeps its current state.
		if (water) {
			state = State.Swimming;
		} else if (grounded) {
			state = State.Running;
		}
	}
}
