/*
 * Runs a climbing minigame in which the duck bounces up platforms arranged around a rotating
 * pivot. Start stacks randomized platforms up to a height of about 240 and queues the intro popup.
 * Update makes platform colliders one-way, eases the pivot's height toward the duck, and turns
 * horizontal input into pivot rotation. FixedUpdate pins the duck's rigidbody to a point 10 units
 * along the pivot's forward axis, so the duck circles the tower as the pivot turns. Falling 20
 * below the pivot reloads the scene, and rising past 240 records the win and returns to the
 * overworld.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mivoza;
using Overworld;
using static Mivoza.ExtensionMethods;
using static Mivoza.Co;

public class ToadstoolTower : MonoBehaviour
{
	public GameObject platformPrefab;
	public GameObject bouncePlatformPrefab;
	public GameObject crumblePlatformPrefab;
	
	public AudioClip platformSound;
	public AudioClip bounceSound;
	public AudioClip crumbleSound;

	public Rigidbody duckRb;

	public DuckAnimation duckAnimation;

    List<Platform> platforms = new List<Platform>();

    float camVelocity = 0;
	float rotation;
	float rotationSpeed;
	float y;
	float rotationVelocity;
	/// <summary>
	/// Floor for the camera height; Update raises it to 10 below the duck's best height and never
	/// lowers it.
	/// </summary>
	float minY = 11f;
	Vector3 avatarVelocity;
	DuckAnimation.Direction direction = DuckAnimation.Direction.SouthEast;

	public class Platform
	{
		public GameObject gameObject;
		public Collider collider;
	}

	void Start()
	{
		//Generate Starter Platforms
		float rotation = 90;
		// i takes 46 values from 10 to 235, and each pass places four platforms a quarter-turn
		// apart, with alternate ones 2.5 higher. The first platform sits at exactly 90 degrees,
		// and the base angle then drifts 10 to 40 degrees either way for each layer.
		for (int i = 10; i < 240; i+= 5)
		{
			CreatePlatform(rotation + (i == 10 ? 0 : UnityEngine.Random.Range(-20, 20)), i);
			CreatePlatform(rotation + 90 + UnityEngine.Random.Range(-20, 20), i + 2.5f);
			CreatePlatform(rotation + 180 + UnityEngine.Random.Range(-20, 20), i);
			CreatePlatform(rotation + 270 + UnityEngine.Random.Range(-20, 20), i + 2.5f);
			
			float direction = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
			float delta = UnityEngine.Random.Range(10, 40f);
			rotation += delta * direction;
		}

		new MiniGameIntro
		{
			showCountDown = true,
			title = "Toadstool Tower",
			controls = "Use <sprite=0> to move",
			instructions = "Jump to the top of the tower"
		}.AddToQueue();

		transform.SetPosY(minY);
		y = minY;
	}

	void CreatePlatform(float rotation, float y)
	{
		// Height divided by 240 gives climb progress from about 0.04 to 0.99, which picks the
		// platform type.
		GameObject platformPrefab = RandomPlatformPrefab(y / 240f);
	
		GameObject platform = Instantiate(platformPrefab);
		platform.transform.SetPosY(y);
        platform.transform.eulerAngles = Vector3.up * rotation;
        
		Collider c = platform.GetComponentInChildren<Collider>();
		// Colliders start off, and Update enables each one only once the duck is above it.
		c.enabled = false;
		this.platforms.Add(new Platform {gameObject = platform, collider = c});
		
		if (platformPrefab == this.platformPrefab)
		{
			c.gameObject.OnCollisionEnter(collision =>
			{
				// Collisions with a relative vertical velocity above 1 are ignored, so that only
				// landings trigger a jump.
				if (collision.relativeVelocity.y > 1) return;
				Jump(collision, 25);
				var sound = SFX.PlayClip(platformSound);
				sound.pitch = 1.0f + UnityEngine.Random.Range(-0.1f, 0.10f);
				sound.volume = 0.7f;
			});
		}
		
		if (platformPrefab == this.bouncePlatformPrefab)
		{
			c.gameObject.OnCollisionEnter(collision =>
			{
				if (collision.relativeVelocity.y > 1) return;
				Jump(collision, 50);
				var s = SFX.PlayClip(platformSound);
				s.pitch = 1.0f + UnityEngine.Random.Range(-0.1f, 0.10f);
				s.volume = 0.7f;
				SFX.PlayClip(bounceSound).volume = 0.8f;
			});
		}
		
		if (platformPrefab == this.crumblePlatformPrefab)
		{
			c.gameObject.OnCollisionEnter(collision =>
			{
				if (collision.relativeVelocity.y > 1) return;
                RumbleManager.QuietFast();

                Jump(collision, 25);
				
				c.GetComponentInParent<Animator>().Play("damaged");
				// Sliding the collider 1000 units sideways removes the surface after one landing,
				// while its height stays unchanged for Update's checks.
				c.transform.SetLocalPosX(1000);
                // Looks up the particle system from the collider's grandparent, so the prefab must
                // keep that hierarchy depth.
                c.transform.parent.parent.GetComponentInChildren<ParticleSystem>().Play();
                
                var sound = SFX.PlayClip(crumbleSound);
                sound.pitch = 1.0f + UnityEngine.Random.Range(-0.1f, 0.10f);
                sound.volume = 0.7f;
            });
		}
		
	}

	void Jump(Collision collision, float speed)
	{
		if (collision.relativeVelocity.y > 1) return;

		// Velocity is set rather than added, so each jump reaches the same height regardless of
		// fall speed.
		duckRb.velocity = Vector3.up * speed;
		duckAnimation.Jump(direction, false, true);
        duckAnimation.ForceLastAnimation();
    }
	
	GameObject RandomPlatformPrefab(float i)
	{
		// Above 95% of the height (y over 228) every platform bounces. Below 5% (the layer at 10)
		// every platform is basic.
		if (i > 0.95f) return bouncePlatformPrefab;
		if (i < 0.05f) return platformPrefab;
		
		// Each weight is interpolated by progress between its two constants, and DropTable rolls
		// among the three types.
		float basicPlatformWeight = Lerp(i, 10, 4);
		float bouncePlatformWeight = Lerp(i, 2, 1);
		float crumbleplatformWeight = Lerp(i, 1, 4);
		
		return new DropTable<GameObject>((platformPrefab, basicPlatformWeight),
		(crumblePlatformPrefab, crumbleplatformWeight),
		(bouncePlatformPrefab, bouncePlatformWeight)).Roll();
	}

	void OpenPauseMenu()
	{
		if (PopupManager.popupShowing) return;
		// A time scale under 0.5 means the game is already paused, which blocks a second pause
		// popup.
		if (Time.timeScale < 0.5f) return;
		Time.timeScale = 0;
		new TwoButtonTitle
		{
			title = "Paused",
			message = "Would you like to exit?",
			leftButtonLabel = "Exit",
			leftButtonAction = Exit,
			rightButtonLabel = "Cancel",
			rightButtonAction = () => Time.timeScale = 1f
		}.AddToQueue();
	}

	void Update()
	{
		if (Time.timeScale < 0.5f) return;
		if (GameInputManager.GetKeyDown(GameInputManager.Control.Menu) || GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) || GameInputManager.GetKeyDown(GameInputManager.Control.Pause)  || GameInputManager.GetKeyDown(GameInputManager.Control.Quit)) OpenPauseMenu();

        // The camera target stops at 230, so the pivot never rises past it.
        float targetY = Clamp(duckRb.position.y, minY, 230);
		minY = Max(minY, duckRb.position.y - 10);
		y = Mathf.SmoothDamp(y, targetY, ref camVelocity, 0.2f);

		foreach (Platform platform in platforms)
		{
			// A platform becomes solid once the duck is more than 1 above it. It goes back to
			// passable below 0.5, and the band between keeps its current state.
			if (duckRb.position.y > platform.collider.transform.position.y + 1)
				platform.collider.enabled = true;

			if (duckRb.position.y < platform.collider.transform.position.y + 0.5f ||
			    platform.collider.transform.position.y < transform.position.y - 10)
				platform.collider.enabled = false;
		}

		// Full stick input targets 70 degrees per second, smoothed over 0.2 seconds.
		float straightness = GameInputManager.HorizontalMain() * 70;
		rotationSpeed = Mathf.SmoothDamp(rotationSpeed, straightness, ref rotationVelocity, 0.2f);
		rotation += rotationSpeed * Time.deltaTime;

		// Facing changes only past a threshold, so with no input the last direction is kept.
		if (straightness > 1)
			direction = DuckAnimation.Direction.SouthEast;
		if (straightness < -1)
			direction = DuckAnimation.Direction.SouthWest;
		
		duckAnimation.Jump(direction, false, true);
		duckAnimation.avatar.rotationOffset = rotationSpeed / 3;
		
		// The visible duck trails the rigidbody smoothly instead of snapping to it.
		duckAnimation.transform.position = Vector3.SmoothDamp(duckAnimation.transform.position, duckRb.position, ref avatarVelocity, 0.05f);

		transform.SetPosY(y);
		transform.eulerAngles = Vector3.up * rotation;
		
		//Kill zone
		if (duckRb.position.y < transform.position.y - 20)
		{
			GameOver();
		}
		
		//Victory Zone
		if (duckRb.position.y > 240)
		{
			GameComplete();
		}
	}

	void GameOver()
	{
        Transition.ToScene(Game.sceneName);
	}

	public void Exit()
	{
		// Stores a fixed overworld spawn point and facing before loading the overworld. The time
		// scale is reset to 1 because pausing set it to 0.
		OverworldMainDuck.CacheLocation(new Vector3(-23.14f, -4.64f, -8.47f), "Toadstool Towers", DuckAnimation.Direction.SouthEast);
		Transition.ToScene("Toadstool Towers");
		Time.timeScale = 1;
	}

	void GameComplete()
	{
        OverworldMainDuck.CacheLocation(new Vector3(-29.79f, 9.2f, 7.56f), "Toadstool Towers", DuckAnimation.Direction.SouthEast);
        Transition.ToScene("Toadstool Towers");

        // Marks this area's minigame as beaten in save data.
        SaveData.GetOverworldArea(WorldMap.Area.ToadstoolTowers).beatenMiniGame = true;
	}

	void FixedUpdate()
	{
		// Only x and z are forced onto a circle of radius 10, while y stays under physics. Each
		// physics step also adds 0.75 of extra downward velocity.
		transform.eulerAngles = Vector3.up * rotation;
		var forward = transform.forward * 10;
		duckRb.SetPosX(forward.x);
		duckRb.SetPosZ(forward.z);
		
		duckRb.velocity += Vector3.down*.75f;
		transform.SetPosY(y);
	}
}
