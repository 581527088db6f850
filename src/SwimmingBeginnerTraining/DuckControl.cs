/*
 * Controls the duck in a forward-moving swimming course. Update turns stick input into a direction
 * and, from game level 3, runs the breath and dive logic. FixedUpdate smooths horizontal velocity
 * toward that direction, decays knockback and applies buoyancy through HandleYVelocity. Obstacles
 * act on the duck through the static instance with AddImpactForce, AddForce, AddYVelocity and
 * Shrink, the last ending in DuckKilled.
 */
using UnityEngine;
using Mivoza;

namespace SwimmingBeginnerTraining {
public class DuckControl : MonoBehaviour {
	internal new Rigidbody rigidbody;
	public Avatar avatar;

	Vector3 direction;
	Vector3 impactForce;
	Vector3 impactForceSmooth;
	Vector3 additionalForce;

	public static DuckControl instance;
	internal bool shrunk = false;
	internal bool dead = false;
	public float speed = 5;

	[Header("Buoyancy")]
	public float underwaterDrag = 3f;
	public float underwaterAngularDrag = 1f;
	public float airDrag;
	public float airAngularDrag = 0.05f;
	public float floatingPower = 15f;
	public float heightForceMultiplier = 1f;
	public float maxHeight = 4f;
	public float waterHeight = 0f;
	public bool underwater;
	internal bool flyingSafety = false;
	public float flyingSafetyLength;

	public ParticleSystem splash;
	public AudioClip splashSFX;
	float bobSeed;

	[Header("Diving")]
	public Shapes.Disc depthDisc;
	public GameObject ground;
	public GameObject mouth;
	float breath;
	public float breathRechargeRate;
	public float breathSize;
	public float diveDepth;
	float flyingSafetyTime;
	float originalWaterLevel;

	bool animationChanged;
	internal bool diving;
	bool breathRecharging;
	bool breathHitZero;
	bool outOfBreath;
	bool mouthUnderWater;

	new CapsuleCollider collider;
	Co.Routine breathingRoutine;
	Vector3 previousDirection;
	Vector3 velocitySmooth;

	private void Awake() {
		instance = this;
		rigidbody = GetComponentInChildren<Rigidbody>();

		avatar = GetComponentInChildren<Avatar>();
		collider = GetComponentInChildren<CapsuleCollider>();

		// Kept so a dive can lower waterHeight and restore it afterward.
		originalWaterLevel = waterHeight;
		breath = breathSize;
		bobSeed = Random.Range(-10f, 10f);
		depthDisc.gameObject.SetActive(false);
	}

    // Start is called before the first frame update
    void Start() {
		avatar.SetWaterLine(0.31f);
		direction = Vector3.forward;
		previousDirection = Vector3.forward;
		avatar.duckAnimation.animator.Play("SwimBeginnerBackward");

	}


    // Update is called once per frame
    void Update() {
		if (dead) {
			return;
		}
		// While flyingSafety is on, AddYVelocity is ignored.
		if (flyingSafety) {
			flyingSafetyTime -= Time.deltaTime;
			if (flyingSafetyTime <= 0) {
				flyingSafety = false;
			}
		}
		if (SwimmingBeginner.instance.gameLevel >= 3) {
			HandleBreath();
		}

		var axis = new Vector2(GameInputManager.HorizontalMain(), GameInputManager.VerticalMain());
		var coolerMagnitude = Mathf.Max(GameInputManager.HorizontalMain().Abs(), GameInputManager.VerticalMain().Abs());
		// Scaling the unit direction by the larger axis keeps diagonals from being faster: input
		// (1,1) gives a length of 1, and (0.5,0.5) gives about (0.35,0.35).
		Vector2 coolerDirection = axis.normalized * coolerMagnitude;
		direction = new Vector3(coolerDirection.x, 0f, coolerDirection.y);

		bool value = direction != default(Vector3);
		if (value) {
			// This is the last non-zero direction, used so the swim animation keeps its facing
			// when the stick is released.
			previousDirection = direction;
		}
		if (direction.z < 0) {
			// Backward input is boosted with camera speed: at a cameraSpeed of 6 the factor is 3,
			// so -1 becomes -3.
			direction.z *= (SwimmingBeginner.instance.cameraSpeed / 2).Clamp(1, 4);
		}
		if (shrunk || dead) {
			direction = new Vector3(0, 0, 0);
		}

		avatar.duckAnimation.Swim(value ? direction : previousDirection, diving, animationChanged);
		// animationChanged is consumed by a single Swim call.
		animationChanged = false;
		avatar.duckAnimation.speed = direction.magnitude.Lerp(0.75f, 1.5f);
	}

	void HandleBreath() {
		HandleBreathCalculations();
		if (!mouthUnderWater && mouth.transform.position.y < 0) {
			mouthUnderWater = true;
			animationChanged = true;
			// The splash plays only when the mouth enters the water while falling faster than 3
			// units per second.
			if (rigidbody.velocity.y < -3f) {
				splash.Play();
				SFX.PlayClip(splashSFX, rigidbody.position).pitch = Random.Range(0.9f, 1.1f);
			}
		} else if (mouthUnderWater && mouth.transform.position.y > 0) {
			mouthUnderWater = false;
			animationChanged = true;
		}

		var breathRatio = 1 - breath / breathSize;
		// Full breath gives a ratio of 0 and an angle of -270 degrees, and empty breath gives 1
		// and 90 degrees; the disc is hidden when breath is full.
		depthDisc.AngRadiansStart = Mathf.Lerp(-270f.Radians(), 90f.Radians(), breathRatio);

		depthDisc.Color = breathRecharging ? Color.red : Color.green;
		depthDisc.gameObject.SetActive(breath < breathSize);

		if (breath > 0 && !breathRecharging && GameInputManager.GetKey(GameInputManager.Control.Dive)) {
			rigidbody.AddForce(Vector3.down, ForceMode.VelocityChange);
			diving = true;
			// Lowering waterHeight makes buoyancy hold the duck at diveDepth, and excluding the
			// Obstacle layer lets it pass under obstacles until Dive is released or breath runs
			// out.
			waterHeight = diveDepth;
			collider.excludeLayers = LayerMask.GetMask("Obstacle");
		} else {

			collider.excludeLayers = new LayerMask();
			diving = false;
			waterHeight = originalWaterLevel;
		}
	}

	void HandleBreathCalculations() {
		breathSize = SwimmingBeginner.instance.scaledDifficulty.Lerp(2.5f, 1);
		breathRechargeRate = SwimmingBeginner.instance.scaledDifficulty.Lerp(1, 0.75f);
		// Clamped on each frame because breathSize is recomputed from difficulty and may drop
		// below the current breath.
		breath = breath.Clamp(0, breathSize);
		if (diving) {
			breath -= Time.deltaTime;
			if (breath <= 0) {
				// Reaching zero locks out diving until breath refills completely.
				breathHitZero = true;
			}
		} else {
			if (!outOfBreath && breathHitZero && mouth.transform.position.y > 0) {
				// Panting lasts as long as a refill from empty: a size of 2.5 at a rate of 1 takes
				// 2.5 seconds.
				avatar.Panting(breathSize / breathRechargeRate);
				outOfBreath = true;
			}
			breathRecharging = breathHitZero;
			// only refills breath when the mouth is above water
			if (mouth.transform.position.y > 0) {
				breath += Time.deltaTime * breathRechargeRate;
			}
			if (breath >= breathSize) {
				breathRecharging = false;
				breathHitZero = false;
				outOfBreath = false;
			}
		}
	}
	void FixedUpdate() {
		if (dead) {
			return;
		}
		float oldYVelocity = rigidbody.velocity.y;
		var difficultySpeed = SwimmingBeginner.instance.scaledDifficulty.Lerp(1, 1.75f);
		Vector3 desiredVelocity = direction * (speed * difficultySpeed);
		// Y is zeroed so only horizontal motion is smoothed; the old vertical velocity is put back
		// below.
		rigidbody.velocity = Vector3.SmoothDamp(rigidbody.velocity.WithY(0), desiredVelocity, ref velocitySmooth, 0.05f);
		impactForce = Vector3.SmoothDamp(impactForce, default(Vector3), ref impactForceSmooth, 0.2f);
		HandleYVelocity(oldYVelocity);
		rigidbody.velocity += impactForce + additionalForce;
		// Buoyancy uses AddForce, which Unity applies during the physics step, so restoring the
		// saved Y here does not cancel it.
		rigidbody.velocity = rigidbody.velocity.WithY(oldYVelocity);
		avatar.transform.position = rigidbody.position;
		// additionalForce lasts one physics step, unlike impactForce, which decays over about 0.2
		// seconds.
		additionalForce = default(Vector3);
	}

	public void AddImpactForce(Vector3 force) {
		if (diving) {
			return;
		}
		impactForce += force;
	}
	public void AddForce(Vector3 force) {
		additionalForce += force;
	}
	public void Shrink() {
		if (shrunk) {
			return;
		}
		shrunk = true;
		// Unfreezing Y lets the sink animation move the body down.
		rigidbody.constraints = rigidbody.constraints & ~RigidbodyConstraints.FreezePositionY;
		Co.AnimateFixed(0.5f, (f) => {
			Vector3 position = rigidbody.transform.position;
			// Over 0.5 seconds the body moves to y -0.4 and 0.25 back while the avatar scales to
			// nothing; DuckKilled follows.
			rigidbody.transform.position = f.Lerp(position, new Vector3(position.x, -0.4f, position.z - 0.25f));
			avatar.transform.SetScaleXYZ(f.Lerp(1, 0));
		}, Co.Ease.InSoft).Then(() => {
			SwimmingBeginner.instance.DuckKilled(rigidbody.position);
		});
	}

	public void AddYVelocity(float force) {
		if (flyingSafety || diving) {
			return;
		}
		// This starts the cooldown during which further launches are ignored.
		flyingSafetyTime = flyingSafetyLength;
		flyingSafety = true;
		rigidbody.AddForceAtPosition(Vector3.up * force, transform.position, ForceMode.VelocityChange);
	}

	void HandleYVelocity(float oldYVelocity) {
		if (shrunk) {
			rigidbody.velocity = rigidbody.velocity.WithY(0);
			return;
		}
		var difference = rigidbody.position.y - waterHeight;
		if (difference < 0) {
			// The upward force grows with depth below waterHeight: 0.2 under at a floatingPower of
			// 15 gives a force of 3.
			rigidbody.AddForceAtPosition(Vector3.up * (floatingPower * difference.Abs()), rigidbody.transform.position, ForceMode.Force);
			if (!underwater) {
				underwater = true;
				SwitchState(underwater, oldYVelocity);
			}
		} else {
			if (underwater) {
				underwater = false;
				SwitchState(underwater, oldYVelocity);
			}
		}

		// This applies only while rising above maxHeight: at a height of 5 with a maxHeight of 4
		// and a multiplier of 1, the downward push is 1.
		if (difference > maxHeight && oldYVelocity > 0f) {
			rigidbody.AddForceAtPosition(Vector3.down * (heightForceMultiplier * (difference - maxHeight)), rigidbody.transform.position, ForceMode.Force);
		}
	}

	/// <summary>
	/// This is called only on surface crossings, so drag changes once per crossing.
	/// </summary>
	void SwitchState(bool isUnderwater, float oldYVelocity) {
		rigidbody.drag = isUnderwater ? underwaterDrag : airDrag;
		rigidbody.angularDrag = isUnderwater ? underwaterAngularDrag : airAngularDrag;
	}
}
}
