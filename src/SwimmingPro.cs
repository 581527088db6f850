/*
 * Runs an endless side-scrolling swim: the duck's rigidbody is pushed right at a speed that rises
 * with difficulty. Holding the input dives, releasing floats up, and above the surface the duck is
 * pulled back down. With gameLevel above 1, holding the input in the air makes the duck flip.
 * Level chunks are spawned ahead of the camera and chained end to end, with a coral or chest chunk
 * inserted at set points. Hitting an obstacle either breaks the shield and reverses the duck, or
 * ends the run. This object's transform is smoothed after the duck as the camera rig.
 */
using System.Collections.Generic;
using System.Linq;
using Lofelt.NiceVibrations;
using UnityEngine;
using Mivoza;
using Random = UnityEngine.Random;

public class SwimmingPro : TrainingGame {

    [System.Serializable]
    public class Part {
        public GameObject[] easy;
        public GameObject[] medium;
        public GameObject[] hard;
    }    
    
    [System.Serializable]
    public class Levels {
        public Part[] parts;
        
        /// <summary>
        /// The pool is parts[0] plus every non-empty part up to part, then part again, so that
        /// part's prefabs count twice. For example, at part 2 the pool holds parts 0, 1, 2, 2. At
        /// part 0, parts[0] appears twice.
        /// </summary>
        public GameObject GetEasyLevelPrefab(int part) {
            List<GameObject> parts = this.parts[0].easy.ToList();
            for (int i = 1; i <= part; i++) {
                if(this.parts[i].easy.Length > 0)
                    parts.AddRange(this.parts[i].easy);   
            }
            parts.AddRange(this.parts[part].easy);
            return parts.Random();
        }

        public GameObject GetMediumLevelPrefab(int part) {
            List<GameObject> parts = this.parts[0].medium.ToList();
            for (int i = 1; i <= part; i++) {
                if(this.parts[i].medium.Length > 0)
                    parts.AddRange(this.parts[i].medium);   
            }
            parts.AddRange(this.parts[part].medium);
            return parts.Random();
        }

        public GameObject GetHardLevelPrefab(int part) {
            List<GameObject> parts = this.parts[0].hard.ToList();
            for (int i = 1; i <= part; i++) {
                if(this.parts[i].hard.Length > 0)
                    parts.AddRange(this.parts[i].hard);   
            }
            parts.AddRange(this.parts[part].hard);
            return parts.Random();            
        }

        /// <summary>
        /// The drop table rolls among one prefab from each tier. At difficulty 0.55 the weights are
        /// easy 0.6, medium 0.6 and hard 0.1. At 0.1 they are 1, 0.2 and 0, since the negative hard
        /// weight is clamped by Max(0).
        /// </summary>
        public GameObject GetLevelPrefab(float difficulty, int part) {
            if (difficulty < 0.1f)
                return GetEasyLevelPrefab(part);
            
            return new DropTable<GameObject>()
                .Add(GetEasyLevelPrefab(part), difficulty.Remap(0.1f, 1f, 1f, 0.2f))
                .Add(GetMediumLevelPrefab(part), difficulty.Remap(0.1f, 1f, 0.2f, 1f))
                .Add(GetHardLevelPrefab(part), (difficulty.Remap(0.5f, 1f, 0, 1f)).Max(0))
                .Roll();
        }
    }

    public Levels levels;
    
    public GameObject chestLevel;
    public GameObject coralLevel;
    /* Sounds */
    public AudioClip splashOut;
    public AudioClip splashIn;
    public AudioClip bubblePop;
    public AudioClip[] thuds;

    /* Player Avatar */
    public Rigidbody2D duckRb;

    /* List of fish */
    public List<Transform> followingFish = new List<Transform>();
    
    private float camRotationVelocity;
    private Vector3 camVelocity;
    private float maxSpeedY = 15f;
    public DuckAnimation duckAnimation;
    private float speed = 10f;

    /* Env background objects */
    public Transform[] waters;
    public Transform sunbeams;
    public Transform background;
    private bool inWater = true;
    private List<GameObject> levelGameObjects = new List<GameObject>();

    /// <summary>
    /// Starting far in the past makes every time-since value about 99 s at load, so boost, slow and
    /// reverse begin inactive.
    /// </summary>
    private float timeBoosted = -99f;
    private float timeSlowed = -99f;
    private float timeReversed = -99f;

    /* Particle bursts on transition */
    public ParticleSystem splashParticles;
    public ParticleSystem splashParticlesLower;
    public ParticleSystem bubbleParticles;
    public ParticleSystem sparkleParticles;
    public ParticleSystem areaBubbleParticles;
    public ParticleSystem bonkParticles;

    /* Player status sates */
    public bool dead;
    public GameObject trail;
    public GameObject shield;
    
    /* Level State handling */
    private float levelX;
    private float difficulty;
    /// <summary>
    /// Degrees turned in the air. Flipping drives it negative, and landing reads it to choose Slow
    /// or a flip bonus.
    /// </summary>
    private float airRotation;
    public bool shieldEnabled;
    private int levelCount;
    public bool coralled;
    private GameObject previousLevel;
    private float hitRotation;
    private float distance;
    public bool closeView;
    private bool readyToAnimateRotation;
    private bool animatingRotation;
    private float owedXp;
    public PrizeChestUI prizeChestUI;
    private float airRotationVelocity;
    private float airRotationSpeed;
    private float airRotationSpeedVelocity;
    /// <summary>
    /// Lets the collision that broke the shield, and any within the next second, pass without
    /// killing the duck.
    /// </summary>
    private float timeShieldBroke;

    protected override void Start() {
        base.Start();
        
        duckAnimation.SwimFlat(DuckAnimation.Direction.SouthEast, false, false, true);
        duckAnimation.ForceLastAnimation();
        duckAnimation.avatar.SetWaterLine(-99999);
        
        duckRb.OnCollisionEnter2D(collision2D => {
            print("HIT " + collision2D.gameObject.name);
            if (collision2D.gameObject.CompareTag("Obstacle")) 
                HitWall(collision2D);
        });

        // Difficulty starts between 0 and 0.2 by progress, then grows in Update.
        difficulty = progress.Lerp( 0, 0.2f);
        NextLevel();
    }

    /// <summary>
    /// Spawns the next chunk at levelX and advances levelX to that chunk's end.
    /// </summary>
    private void NextLevel() {
        GameObject levelPrefab = levels.GetLevelPrefab(difficulty, gameLevel);
        
        // Rerolls until the pick differs from the last roll. previousLevel holds the rolled prefab
        // even when a coral or chest chunk replaces it below.
        if (levelPrefab == previousLevel) {
            NextLevel();
            return;
        }

        previousLevel = levelPrefab;
        
        levelCount++;
        
        print("Next level, coralled: " + coralled + " following fish: " + followingFish.Count);

        // With more than five fish following, one coral chunk is inserted. coralled blocks another
        // until the next chest resets it.
        if (followingFish.Count > 5 && !coralled) {
            levelPrefab = coralLevel;
            coralled = true;
        }

        // levelCount runs 1, 2, 3, and on the 4th call a chest replaces the chunk and the count
        // resets to 1, so chests come at the 4th, 7th, 10th chunk. This check comes after the
        // coral one, so the chest wins when both apply.
        if (levelCount > 3) {
            levelPrefab = chestLevel;
            levelCount = 1;
            coralled = false;
        }
        
        GameObject level = Instantiate(levelPrefab); 
        level.transform.position = Vector3.right * levelX;
        // The end of the chunk's curve becomes the x where the next chunk is placed.
        levelX = level.GetComponentInChildren<Curve>().Evaluate(1).x;
        levelGameObjects.Add(level);

        // Only the two newest chunks are kept. The oldest is destroyed.
        if (levelGameObjects.Count > 2)
            Destroy(levelGameObjects.RemoveAtAndGet(0));
    }

    private void HitWall(Collision2D collision2D) {
        if (shieldEnabled) {
            shieldEnabled = false;
            timeShieldBroke = Time.timeSinceLevelLoad;
            RumbleManager.QuietFast();
            Mivoza.SFX.PlayClip(bubblePop);
            Reverse();
        }

        // The shield branch above sets timeShieldBroke to now, so it also returns here and the
        // same hit is absorbed.
        if (Time.timeSinceLevelLoad < timeShieldBroke + 1)
            return;
        
        print("HitWall");

        // Once dead, further hits do nothing, so GameOver runs once.
        if (dead)
            return;

        RumbleManager.Regular();
        Mivoza.SFX.PlayClip(thuds.Random());
        dead = true;
        GameOver(1);
        duckAnimation.avatar.Hurt(3);
        CameraShaker.Shake();
        duckAnimation.animator.speed = 0;

        Vector3 collisionPoint = collision2D.GetContact(0).point;
        duckRb.angularDrag = 0;
        duckRb.drag = 1;
        // The spin direction depends on the horizontal relative velocity and on whether the
        // contact is above or below the duck's centre.
        int spinAmount = Random.Range(250, 500);
        if (collision2D.relativeVelocity.x > 0) {
            duckRb.angularVelocity = collisionPoint.y > duckRb.position.y? spinAmount : -spinAmount;
        } else {
            duckRb.angularVelocity = collisionPoint.y > duckRb.position.y ? -spinAmount : spinAmount;
        }

        
        
        bonkParticles.transform.position = collisionPoint + Vector3.back * 0.5f;
        bonkParticles.Play();

        // Knocks the duck away along the contact normal at speed 5. hitRotation is later added to
        // the avatar's rotation while dead.
        duckRb.velocity = collision2D.GetContact(0).normal * 5;

        hitRotation = duckRb.rotation;
    }

    protected override void Update() {
        base.Update();
        
        // Difficulty grows by 1/120 per second, reaching 1 after 120 s from 0. That raises speed
        // from 10 to 15 and maxSpeedY from 15 to 20.
        difficulty += Time.deltaTime / 120f;
        difficulty = difficulty.Min(1);

        speed = difficulty.Lerp( 10f, 15f);
        maxSpeedY = difficulty.Lerp(15, 20);

        foreach (var water in waters) {
            // A water tile more than 300 units behind jumps 600 ahead, so the tiles keep
            // leapfrogging.
            if (water.position.x < transform.position.x - 300) {
                water.transform.position += Vector3.right * 600;
            }
        }

        sunbeams.transform.SetPosX(transform.position.x);
        background.transform.position = transform.position;

        // A new chunk is spawned once the chain's end is less than 20 units past the camera's
        // right edge.
        if (levelX < CameraFinder.main.Right() + 20)
            NextLevel();

        // The best score is the furthest x reached, rounded, and never decreases.
        distance = distance.Max(duckRb.position.x);
        SaveData.profile.swimmingProBestScore = SaveData.profile.swimmingProBestScore.Max(Mathf.RoundToInt(distance));
    }

    private void FixedUpdate() {
        float speedMul = 1f;
        
        if (!dead) {
            // Each multiplier is remapped from the time since its event: boost 1.5 to 1 between 1
            // and 2 s, slow 0.5 to 1 over the first second, reverse -0.8 to 1 over the first
            // second. A negative speedMul drives the duck backwards.
            float timeBoostMul = TimeSinceBoost.Remap(1, 2, 1.5f, 1);
            float timeSlowedMul = TimeSinceSlow.Remap(0, 1, 0.5f, 1);
            speedMul = TimeSinceReverse.Remap(0, 1, -0.8f, 1);
            
            float finalSpeed = speed * timeBoostMul * timeSlowedMul * speedMul;

            duckRb.SetVelocityX(finalSpeed);

            // At speed 10, a 0.02 step and gameLevel 0, this adds 0.032 per step, so about 6.25 s
            // pass before 10 XP is paid out in one award.
            owedXp += finalSpeed * Time.fixedDeltaTime * 0.16f * gameLevel.Remap(0, 1, 1, 1.3f);
            if (owedXp >= 10) {
                AddXp(owedXp, duckRb.position + Vector2.up, false);
                owedXp = 0;
            }
            
            duckAnimation.animator.speed = timeBoostMul;

            var main = bubbleParticles.main;

            var fullBoostLerp = timeBoostMul.Remap(1, 1.5f, 0, 1);
            main.startColor = fullBoostLerp.Lerp(Color.white, Color.HSVToRGB(Random.value, 1, 1));
            
            var shape = bubbleParticles.shape;
            shape.radius = fullBoostLerp.Lerp(0.3f, 0.15f);

            var sparkleParticlesEmission = sparkleParticles.emission;
            sparkleParticlesEmission.rateOverDistance = fullBoostLerp.Lerp(0, 1);

            // Vertical pushes ramp from 0 to full over the first 2 s of the level.
            var upForce = Time.timeSinceLevelLoad.Min(2) / 2f;
            
            // Below the surface with the input released, the duck accelerates up. Otherwise it
            // accelerates down. Both directions are capped at maxSpeedY. While reversing, the push
            // is skipped except above water.
            if (duckRb.position.y < 0 && !getKey) {
                if (duckRb.velocity.y < maxSpeedY) {
                    if(speedMul > 0 )
                        duckRb.velocity += Vector2.up * (Time.fixedDeltaTime * (2 * speed) * upForce);
                } else {
                    duckRb.SetVelocityY(maxSpeedY);
                }
            } else {
                if (duckRb.velocity.y > -maxSpeedY) {
                    if(speedMul > 0 || duckRb.position.y > 0)
                        duckRb.velocity += Vector2.down * (Time.fixedDeltaTime * (2 * speed) * upForce);
                } else {
                    duckRb.SetVelocityY(-maxSpeedY);
                }
            }
        }

        // Above water the camera sits 3 up. Below water the offset slides from 3 at y -10 to -3 at
        // the surface.
        float camHeightOffset = duckRb.position.y > 0 ? 3 : duckRb.position.y.Remap(-10, 0, 3, -3);

        Vector3 camOffset =
            new Vector3(
                dead ? 0 : closeView ? 2.5f : 5, 
                closeView ?1 : camHeightOffset, 
                dead || closeView ? -20 : -30);

        float camRotation = duckRb.position.y > 0? 5 : duckRb.position.y.Remap(-10, 0, 5, -5);

        Vector3 desiredCamPos = (Vector3)duckRb.position + camOffset;
        
        transform.position = Vector3.SmoothDamp(transform.position, desiredCamPos, ref camVelocity, 0.1f, 999,  Time.fixedDeltaTime);
        transform.eulerAngles =  Vector3.right * Mathf.SmoothDampAngle(transform.eulerAngles.x, camRotation, ref camRotationVelocity, 0.1f, 999,  Time.fixedDeltaTime);
        
        duckAnimation.transform.position = duckRb.position + Vector2.up * 0.5f;

        // After Reverse, the first step with forward motion blends the avatar toward the velocity
        // angle over 0.2 s. After that it tracks the angle directly.
        if (speedMul > 0) {
            if (readyToAnimateRotation) {
                readyToAnimateRotation = false;
                animatingRotation = true;
                float startRotation = duckAnimation.avatar.rotationOffset;
                Co.Animate(0.2f, f => {
                    duckAnimation.avatar.rotationOffset = f.Lerp(startRotation, -duckRb.velocity.ToAngle() - airRotation);
                }, Co.Ease.InOut).Then(() => {
                    animatingRotation = false;
                });
            }
            
            if(!animatingRotation)
                duckAnimation.avatar.rotationOffset = -duckRb.velocity.ToAngle() - airRotation;
        }
        
        duckAnimation.avatar.SetTint(Mivoza.ExtensionMethods.HexToColor("3583C3"), transform.position.y < 0 ? 0.25f : 0);
        
        // Surface effects switch by which side of y 0 the camera or duck is on.
        sunbeams.gameObject.SetActive(transform.position.y < 0);
        splashParticles.gameObject.SetActive(transform.position.y > 0 || duckRb.position.y > 0);
        splashParticlesLower.gameObject.SetActive(transform.position.y < 0 || duckRb.position.y < 0);
        trail.gameObject.SetActive(transform.position.y > 0);
        bubbleParticles.gameObject.SetActive(transform.position.y < 0);
        areaBubbleParticles.gameObject.SetActive(transform.position.y < 0);
        shield.transform.SetLocalRotation(-duckAnimation.avatar.rotationOffset - 90);
        shield.SetActive(shieldEnabled);

        // Entering the water lands a jump. Being within 90 degrees of upside down slows the duck.
        // Otherwise more than 180 degrees of backflip earns one flip, and more than 540 earns two.
        if (inWater == false && duckRb.position.y < 0) {
            inWater = true;
            Mivoza.SFX.PlayClip(splashIn).pitch = Random.Range(0.9f, 1.1f);

            splashParticlesLower.transform.position = duckRb.transform.position.WithY(0);
            splashParticlesLower.Play();
            duckAnimation.SwimFlat(DuckAnimation.Direction.SouthEast, false, false, true);
            
            if (Mathf.DeltaAngle(airRotation, 180).Abs() < 90)
                Slow();
            else if(airRotation < -180)
                FlipBonus(airRotation < -540? 2 : 1);
        }

        if (inWater && duckRb.position.y > 0) {
            // Leaving the water guarantees at least 5 units/s of upward speed.
            if(duckRb.velocity.y < 5)
                duckRb.SetVelocityY(5);
            inWater = false;
            Mivoza.SFX.PlayClip(splashOut).pitch = Random.Range(0.9f, 1.1f);
            
            splashParticles.transform.position = duckRb.transform.position.WithY(0);
            splashParticles.Play();
            duckAnimation.SwimFlat(DuckAnimation.Direction.SouthEast, true, getKey && gameLevel > 1, true);
        }

        if (inWater) {
            // In water, airRotation eases back to 0. In the air it spins toward -300 degrees/s
            // while the input is held and gameLevel is above 1.
            airRotation = Mathf.SmoothDampAngle(airRotation, 0, ref airRotationVelocity, 0.1f, 999, Time.fixedDeltaTime);
            airRotationSpeed = 0;
        } else {
            float flipForce = getKey && gameLevel > 1? -300:0;
            airRotationSpeed = Mathf.SmoothDamp(airRotationSpeed, flipForce, ref airRotationSpeedVelocity, 0.1f, 9999, Time.fixedDeltaTime);
            airRotation += airRotationSpeed * Time.fixedDeltaTime;
            airRotationVelocity = 0;

            if (getKeyDown && gameLevel > 1) {
                duckAnimation.SwimFlat(DuckAnimation.Direction.SouthEast, true, true, true);
                // A time scale below 1 is the chest close-up's slow motion, so a flip started then
                // shows the happy face.
                if(Time.timeScale < 1){
                    duckAnimation.avatar.Happy();
                }
            }
            
            if (getKeyUp) {
                duckAnimation.SwimFlat(DuckAnimation.Direction.SouthEast, true, false, true);
            }
        }

        if (dead) {
            // While dead, the avatar follows the body's spin offset by the rotation at impact, and
            // above water the duck falls at 20 units/s², up to maxSpeedY.
            duckAnimation.avatar.rotationOffset = (duckRb.rotation + hitRotation) % 360;
            
            if (duckRb.position.y > 0 && duckRb.velocity.y > -maxSpeedY) {
                duckRb.velocity += Vector2.down * (Time.fixedDeltaTime * 4 * 5);
            }
        }
    }

    /// <summary>
    /// All three read the same control, so one press drives diving and flipping.
    /// </summary>
    private static bool getKey => GameInputManager.GetKey(GameInputManager.Control.SelectOrLeftMouse);
    private static bool getKeyDown => GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse);
    private static bool getKeyUp => GameInputManager.GetKeyUp(GameInputManager.Control.SelectOrLeftMouse);

    private void FlipBonus(int flipCount) {
        AddXp(5 * flipCount, duckRb.position);
    }

    private float TimeSinceBoost => Time.timeSinceLevelLoad - timeBoosted;
    private float TimeSinceSlow => Time.timeSinceLevelLoad - timeSlowed;
    private float TimeSinceReverse => Time.timeSinceLevelLoad - timeReversed;

    public void Boost() {
        print("BOOST");
        timeBoosted = Time.timeSinceLevelLoad;
        Co.Animate(1, f => {
            CameraFinder.main.fieldOfView = f.Lerp(30, 35);
        }, Co.Ease.Squash);
    }
    
    public void Slow() {
        print("Slow");
        timeSlowed = Time.timeSinceLevelLoad;
    }

    public void Reverse() {
        print("Reverse");
        timeReversed = Time.timeSinceLevelLoad;
        readyToAnimateRotation = true;
    }

    /// <summary>
    /// The first fish follows the duck. Each later fish follows the fish added just before it.
    /// </summary>
    public Transform AddFish(Transform fish) {
        followingFish.Add(fish);

        return followingFish.Count == 1? duckRb.transform : followingFish[followingFish.Count - 2];
    }
}
