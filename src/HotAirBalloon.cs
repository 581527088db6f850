/*
 * Flies the hot air balloon. Vertical input builds a climb or sink speed, Wind triggers add
 * sideways speed, and obstacle hits add a push that fades back to zero. FixedUpdate blends these
 * into the rigidbody's velocity, and the balloon tilts with its sideways speed. Touching an Enemy1
 * object pops the balloon, lets it fall and reports GameOver to BalloonManager, whose camera also
 * reads zoom.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;
 
public class HotAirBalloon : MonoBehaviour
{
	public GameObject flame;
	public GameObject smokeVFX;
	public GameObject balloon;
	public GameObject poppedBalloon;
	public float popAnimationSpeed;
	MeshRenderer meshRenderer;

	bool isDead;

	float timeTakenOff = -1f;
	public float zoom
	{
		// Stays 0 until the first upward input, then eases from 0 to 1 over 3 seconds. For
		// example, 1.5 seconds after takeoff the curve is read at 0.5.
		get { // returns 0 to 1
			if (timeTakenOff >= 0f)
				return Co.GetCurve(Co.Ease.InOut).Evaluate((Time.timeSinceLevelLoad - timeTakenOff).InverseLerp(0f, 3f));
			else
				return 0f;
		}
	}


	public float acceleration;
	public float minSpeed, maxSpeed;
	public float windMaxSpeed, windSlowDownSpeed;
	public float maxAngle;
	public float bumpForce;
	Rigidbody rigidbody;
	Avatar avatar;
	float windVelocity;
	float angleVelocity;
	// Store the controlled speed as controlled by the player
	float controlledVerticalSpeed;
	float controlledHorizontalSpeed;
	float decreaseVerticalSpeed;
	float duckRotationSmooth;
	Vector3 targetVelocity;
	Vector3 velocity;
	Vector3 targetAngle;
	Vector3 uncontrolledTargetSpeed;
	Vector3 uncontrolledTarget;
	bool speedAdded;
	List<ContactPoint> contactPoints;
	internal bool isTravelingDown;
	bool readyToPlaySound;
	public AudioClip flameSound, popSound;
	AudioSource flameSource;
	void Awake()
	{
		rigidbody = GetComponent<Rigidbody>();
		contactPoints = new List<ContactPoint>();
		avatar = GetComponentInChildren<Avatar>();
	}
	void Start()
	{
		GetComponentInChildren<Avatar>().SetWaterLine(-999);
		meshRenderer = poppedBalloon.GetComponent<MeshRenderer>();
		flame.SetActive(false);
	}

	void Update()
	{
		HandleVerticalSpeed();
		HandleRotation();
		HandleBumps();
	}

	void HandleBumps()
	{
		uncontrolledTarget = Vector3.SmoothDamp(uncontrolledTarget, Vector3.zero, ref uncontrolledTargetSpeed, 0.1f);
	}

	void HandleVerticalSpeed()
	{
		//Flame
		var inputDirection = GameInputManager.VerticalMain();
		var increaseVelocity = inputDirection > 0.01f;
		var decreaseVelocity = inputDirection < -0.01f;
		// The flame shows only while the player pushes up, the balloon is intact and no popup is
		// open. Input within 0.01 of zero counts as neither up nor down.
		flame.SetActive(increaseVelocity && !isDead && !PopupManager.popupShowing);
		if (isDead || PopupManager.popupShowing)
			return;

		// On release, fades the flame sound to silence over 0.1 seconds and arms the next press to
		// start a new one.
		if (!increaseVelocity && !readyToPlaySound)
        {
			readyToPlaySound = true;
			Co.Animate(0.1f, (f) => {
				if (flameSource)
					flameSource.volume = f.Lerp(1f, 0f);
			}, Co.Ease.Linear);
		}

		if (increaseVelocity)
        {
			if (timeTakenOff < 0f)
				timeTakenOff = Time.timeSinceLevelLoad;
			isTravelingDown = false;
			controlledVerticalSpeed += acceleration * Time.deltaTime;
			if (readyToPlaySound)
            {
				flameSource = SFX.PlayClip(flameSound);
            }

			readyToPlaySound = false;
        } 
		else if(decreaseVelocity)
        {
			isTravelingDown = true;
			controlledVerticalSpeed -= acceleration * Time.deltaTime;
		}
		else
        {
			// With no input, the speed eases back to zero over about half a second.
			controlledVerticalSpeed = Mathf.SmoothDamp(controlledVerticalSpeed, 0f, ref decreaseVerticalSpeed, 0.5f);
		}
		controlledVerticalSpeed = controlledVerticalSpeed.Clamp(minSpeed, maxSpeed);
	}
	

	void AddHorizontalSpeed(float speed)
	{
		controlledHorizontalSpeed += speed;
		// Each physics step inside a Wind trigger adds its windSpeed again, up to windMaxSpeed in
		// either direction. speedAdded stops LateUpdate from decaying the speed that frame.
		controlledHorizontalSpeed = controlledHorizontalSpeed.Clamp(-windMaxSpeed, windMaxSpeed);
		speedAdded = true;
	}

	void OnTriggerStay(Collider other)
	{
		if (other.transform.TryGetComponent(out Wind wind))
		{
			AddHorizontalSpeed(wind.windSpeed);
		}
	}

	void HandleRotation()
	{
		var horzVelocity = rigidbody.velocity.x;
		var target = transform.eulerAngles;
		// Maps sideways velocity from -windMaxSpeed to windMaxSpeed onto 0 to 1. With windMaxSpeed
		// 4 and velocity 2, (4+2)/8 = 0.75, so the tilt target is -maxAngle/2. LerpAngle clamps
		// values outside that range.
		var percentage = (((windMaxSpeed + horzVelocity) / (windMaxSpeed * 2)));
		target.z = Mathf.LerpAngle(maxAngle, -maxAngle, percentage);

		targetAngle.z = Mathf.SmoothDampAngle(targetAngle.z, target.z, ref angleVelocity, 0.5f);

		// The duck leans the opposite way from the tilt target, by at most 75% of maxAngle.
		avatar.rotationOffset = Mathf.SmoothDamp(avatar.rotationOffset, Mathf.Lerp(-maxAngle * 0.75f, maxAngle * 0.75f, percentage), ref duckRotationSmooth, 0.5f);
	}
	IEnumerator PopAnimation(int frames, float speed)
	{
		for (int i = 0; i < frames; i++)
		{
			// Steps the popped balloon material's _Frame from 0 to frames - 1, one frame every
			// 1/speed seconds.
			meshRenderer.material.SetFloat("_Frame", i);
            yield return new WaitForSeconds(1 / speed);
		}
        yield return null;
    }

	void OnCollisionEnter(Collision other)
	{

		if (!(bool)other.gameObject)
			return;
		if (other.gameObject.CompareTag("Enemy1"))
		{
			// The pop runs once, but GameOver is called on every Enemy1 hit, and it ignores
			// repeats itself.
			if (!isDead)
			{
				RumbleManager.Regular();
				smokeVFX.transform.position = new Vector3(other.GetContact(0).point.x, other.GetContact(0).point.y, smokeVFX.transform.position.z);
                smokeVFX.SetActive(true);
                balloon.SetActive(false);
				rigidbody.useGravity = true;
				poppedBalloon.SetActive(true);
                StartCoroutine(PopAnimation(8, popAnimationSpeed));
				isDead = true;
				GetComponentInChildren<Avatar>().Upset(1f);
				//Stop the flame sound
				if (flameSource) { Destroy(flameSource); }
				SFX.PlayClip(popSound);
			}
			BalloonManager.instance.GameOver();
		} else if (other.gameObject.CompareTag("Obstacle"))
		{
			RumbleManager.QuietBuzz();
			other.GetContacts(contactPoints);
			// Sums the contact normals into one push of bumpForce length. HandleBumps then eases
			// that push back to zero in about 0.1 seconds.
			var normal = contactPoints.Aggregate(new Vector3(), (current, contactPoint) => (current + contactPoint.normal));
			uncontrolledTarget += normal.normalized * bumpForce;
		}
	}

	void LateUpdate()
	{
		// With no wind this frame, sideways speed decays to zero over windSlowDownSpeed.
		if (!speedAdded)
		{
			// Increase or decrease speed
			controlledHorizontalSpeed = Mathf.SmoothDamp(controlledHorizontalSpeed, 0, ref windVelocity, windSlowDownSpeed);
		}
		speedAdded = false;
	}
	

	void FixedUpdate()
	{
		if (isDead)
		{
			// Once popped, the balloon falls at a fixed 10 units per second while keeping its
			// other velocity.
			rigidbody.velocity = rigidbody.velocity.WithY(-10);
			return;
		}
		// Combine x and y velocity
		targetVelocity.x = controlledHorizontalSpeed;
		targetVelocity.y = controlledVerticalSpeed;
		targetVelocity += uncontrolledTarget;
		rigidbody.velocity = Vector3.SmoothDamp(rigidbody.velocity, targetVelocity, ref velocity, 0.2f);
		rigidbody.MoveRotation(Quaternion.Euler(targetAngle));
	}
}
