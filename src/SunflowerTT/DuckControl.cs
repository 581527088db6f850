/*
 * Moves the duck in the crane-collecting game. Update turns stick input into a direction and picks
 * Running, Splashing or Swimming from the duck's height above the crane manager's water level, and
 * StateChanged swaps particle effects on each change. FixedUpdate sets velocity, snaps height to
 * the terrain or water and plays the matching animation, or plays idle and end-of-game expressions
 * when movement is off.
 */
using UnityEngine;
using Mivoza;

namespace SunflowerTT {
public class DuckControl : MonoBehaviour {
	public float runSpeed = 5f;
	public static DuckControl instance;

	Vector3 direction;
	float speed;
	public Avatar avatar;
	public Rigidbody rigidbody;

	private Vector3 avatarSmooth;
	int score = 0;

	public ParticleSystem splashBig;
	public ParticleSystem splashSmall;
	public ParticleSystem dust;
	public UnityEngine.VFX.VisualEffect splashTrail;
	

	DuckAnimation duckAnimation;
	internal bool canMove { get; set; }

	const float smallSplashHeight = 0.4f;
	const float swim = 0f;
	const float land = 0.1f;
	State state = State.Running;
	enum State { Running, Swimming, Splashing }
	private float waterLevelDifference { get { return rigidbody.transform.position.y - CraneManager.instance.waterLevel; } }

	void Awake() {
		instance = this;
		canMove = false;
		duckAnimation = avatar.GetComponent<DuckAnimation>();
		direction = new Vector3(1, 0, -1);
		// Trigger contacts on the rigidbody are handed to CraneManager as collected cranes.
		rigidbody.OnTriggerEnter((crane) => {
			CraneManager.instance.CraneCollected(crane.transform.gameObject);
		});
	}

    // Start is called before the first frame update
    void Start()
    {
		state = State.Running;
	print(1);
	avatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
    }

    // Update is called once per frame
    void Update()
    {
		if (CraneManager.instance.gameOver || !canMove) {
			return;
		}
		var gamepadDirection = GameInputManager.GetNormalizedAxisMain();
		var previousState = state;

		direction = new Vector3(
			gamepadDirection.x,
			0,
			gamepadDirection.y
		);
		// Leaving Swimming needs a height at or below 0.1 rather than 0, which gives hysteresis.
		// Trace: height 0.5 gives Swimming, 0.3 gives Splashing and -0.1 gives Running; at 0.05 a
		// Swimming duck becomes Running, while a Running duck becomes Splashing.
		var target = state == State.Swimming ? land : swim;
		state = waterLevelDifference <= target ? State.Running : State.Swimming;
		if (waterLevelDifference > target && waterLevelDifference <= smallSplashHeight) {
			state = State.Splashing;
		}

		if (state != previousState) {
			StateChanged();
		}
		// The avatar trails 0.2 behind the physics body, smoothed over 0.1 seconds.
		avatar.transform.position = Vector3.SmoothDamp(avatar.transform.position, rigidbody.position + Vector3.back * 0.2f, ref avatarSmooth, land);
	}

	void StateChanged() {
		if (state == State.Swimming) {
			splashBig.Play();
			splashTrail.Play();
		} else {
			splashTrail.Stop();
		}
		if (state == State.Running) {
			// Running uses dust for footfalls and Splashing uses the small splash; Swimming keeps
			// whatever was set before.
			duckAnimation.dustParticles = dust;
		}
		if (state == State.Splashing) {
			duckAnimation.dustParticles = splashSmall;
		}
	}
	void FixedUpdate() {
		if (CraneManager.instance.gameOver || !canMove) {
			if (!canMove) {
				avatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
				return;
			}
			if (CraneManager.instance.won) {
				avatar.duckAnimation.ExpressionHappy(DuckAnimation.Direction.South, () => {

				});
				avatar.Happy(1f);
			} else {
				avatar.duckAnimation.ExpressionSad(DuckAnimation.Direction.South, () => {
				});
				avatar.Sleepy(1);
			}
			return;
		}
		// If the ray misses, hit stays default, so hitPoint is 0.5.
		Physics.Raycast(rigidbody.position, Vector3.down, out var hit, 10, LayerExtensions.GetLayerMask("Terrain"));
		rigidbody.velocity = direction * runSpeed * duckAnimation.GetRunSpeedMultiplier(1);
		var hitPoint = hit.point.y + .5f;
		switch (state) {
			case State.Running:
			case State.Splashing:
				rigidbody.transform.SetPosY(hitPoint);
				avatar.duckAnimation.Run(direction, DuckAnimation.IdleType.Breathe);
				break;
			default:
				// While Swimming, the duck never sinks below the water level.
				rigidbody.transform.SetPosY(hitPoint.Max(CraneManager.instance.waterLevel));
				avatar.duckAnimation.Swim(direction);
				break;
		}
	}

	public void Cheer() {

	}
}
}
