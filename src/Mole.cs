/*
 * Drives one mole. A single clock times its stays above ground (popDownDelay) and below ground
 * (timeToPopUp). While buried it wanders with Perlin-noise turning, steers around raycast
 * obstacles and is kept inside a circle around the playing ground's centre. HitMole uses the
 * duck's wasOnGround flag to tell a landing on the mole, reported to JumpedOnMole, from running
 * into it, reported to the level's HitMole. The level sets jumpingBeginnerLevel5 and playingGround
 * right after instantiating the mole.
 */
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class Mole : MonoBehaviour
{
    [System.Serializable]
    public class MoleType
    {
        public Sprite mole;
        public Sprite eyes;
        public Sprite hit;
        public float yEyeOffset;
    }

    public GameObject playingGround;
    public GameObject graphic;

    float initialSpeed;
    float clock;
    float verticleSpeed;
    bool isAboveGround;

    public float playRegionRadius = 6;

    public ParticleSystem dirtTrailParticleSystem;
    public ParticleSystem moundParticle;
    public ParticleSystem sprayBurst;
    Vector3 playingGroundCentre;

    /// <summary>
    /// Static, so it is shared by every mole. Once any mole hits the duck, every mole's Update and
    /// Blink stop early.
    /// </summary>
    public static bool hit = false;
    public JumpingBeginnerLevel5 jumpingBeginnerLevel5;

    public float distanceBeforeTurningAround = 2;

    public float aboveGroundHeight = -2.09f;
    public float underGroundHeight = -2.637f;

    public float movementSpeed = 2f;
    public float rotationSpeed = 4f;
    public float timeToPopUp = 4f;
    public float popDownDelay = 4;

    bool jumpedOn;
    Vector3 moleRockScale;

    public GameObject moleRock;
    public SpriteRenderer moleHead;
    public SpriteRenderer moleEyes;
    public ParticleSystem bonkParticles;

    public AudioClip rumbleSound;
    public AudioClip hitSound;

    public MoleType[] moles;
    public MoleType currentMole;

    AudioSource rumbleSource;
    bool targetPlayer;

    public void HitMole()
    {
        // Once squashed, the mole ignores further contacts.
        if (jumpedOn) { return; }

        if (!jumpingBeginnerLevel5.jumpingBeginnerDuck.wasOnGround)
        {
            // A tolerance of 0.05 counts the mole as buried, tighter than the 0.1 that Update uses
            // to let it start moving.
            bool isUnderground = Mathf.Abs(graphic.transform.localPosition.y - underGroundHeight) <= 0.05f;

            jumpingBeginnerLevel5.JumpedOnMole(this, isUnderground);

            bonkParticles.Play();

            if (isUnderground)
            {
                // While buried, the clock is compared with timeToPopUp. With the default 4 for
                // both values, this leaves about 0.2 s before the mole surfaces.
                clock = popDownDelay - 0.2f;
            }
            else {
                var source = Mivoza.SFX.PlayClip(this.hitSound, transform.position);
                source.pitch = Random.Range(0.9f, 1.1f);
                moleHead.sprite = currentMole.hit;
                moleEyes.gameObject.SetActive(false);
                jumpedOn = true;
                // Passing false makes the mound particles short-lived and shrinking, unlike the
                // persistent mound left after hitting the duck.
                PopUp(false);
            }
        }
        else
        {
            jumpingBeginnerLevel5.HitMole(this);
            hit = true;
        }
    }

    public void Blink(float delay)
    {
        if (hit || jumpedOn) { return; }

        moleEyes.gameObject.SetActive(true);
        Co.Wait(delay).Then(() => moleEyes.gameObject.SetActive(false));
    }

    void Start()
    {
        currentMole = moles.Random();
        moleHead.sprite = currentMole.mole;
        moleEyes.sprite = currentMole.eyes;
        moleEyes.gameObject.transform.localPosition = moleEyes.gameObject.transform.localPosition.WithY(currentMole.yEyeOffset);

        moleRockScale = moleRock.transform.localScale;
        moleRock.transform.SetScaleXYZ(0);
        // BoxCollider.center is in local space. GetClosestAcceptablePosition converts it to world
        // space with TransformPoint.
        playingGroundCentre = playingGround.GetComponent<BoxCollider>().center;
        moundParticle.Play();
        isAboveGround = true;

        // The first surfaced phase lasts a seventh of popDownDelay, about 0.57 s at the default of
        // 4. After that wait the full value is restored.
        popDownDelay /= 7f;
        Co.Wait(popDownDelay).Then(() => popDownDelay *= 7f);

        // The speed base is captured once, and Update rescales movementSpeed from it every frame.
        this.initialSpeed = this.movementSpeed;

        Blink(0.2f);
    }

    public void PopUp(bool final)
    {
        Vector3 position = graphic.transform.localPosition;
        Co.Animate(0.2f, f => {
            graphic.transform.localPosition = f.Lerp(position, position.WithY(aboveGroundHeight));
        }, Co.Ease.OutElastic);

        Co.Animate(0.2f, f => {
            moleRock.transform.SetScaleXYZ(f.Lerp(moleRockScale.x, 0));
        });

        this.moundParticle.Stop();
        this.moundParticle.Clear();
        // The values 999 keep the mound visible indefinitely after a final pop-up. The non-final
        // branch cuts lifetime and duration to 1 and enables size over lifetime.
        var duration = 999;
        var lifeTime = 999;
        var removeOrder = false;

        if (!final)
        {
            duration = 1;
            lifeTime = 1;
            removeOrder = true;
        }

        var particleLength = this.moundParticle.main;
        particleLength.startLifetime = lifeTime;
        particleLength.duration = duration;

        var orderOverLifespam = this.moundParticle.sizeOverLifetime;
        orderOverLifespam.enabled = removeOrder;

        moundParticle.Play();
        sprayBurst.Play();

        Blink(0.2f);
        Co.Wait(1).Then(() => Blink(0.2f));
    }

    public void PopDown()
    {
        Vector3 position = graphic.transform.localPosition;
        Co.Animate(1f, f => {
            graphic.transform.localPosition = f.Lerp(position.WithY(aboveGroundHeight), position.WithY(underGroundHeight));
        }, Co.Ease.OutElastic);

        moundParticle.Play();
        sprayBurst.Play();
    }

    private void Update()
    {
        clock += Time.deltaTime;
        // Speed goes from 1x at difficulty 0 to 2x at difficulty 1. It is recomputed even when the
        // mole is stopped.
        this.movementSpeed = this.initialSpeed * this.jumpingBeginnerLevel5.difficulty.Lerp(1, 2);

        if (hit || jumpedOn) { return; }

        if (isAboveGround)
        {
            if (!dirtTrailParticleSystem.isStopped) { dirtTrailParticleSystem.Stop(); }
            Vector3 position = graphic.transform.localPosition;
            position.y = Mathf.SmoothDamp(position.y, aboveGroundHeight, ref verticleSpeed, 0.5f);
            graphic.transform.localPosition = position;

            if (clock >= popDownDelay)
            {
                clock = 0;
                isAboveGround = false;
                
                // The rock starts growing after 0.3 s and takes 0.4 s. The rumble begins when it
                // is full size.
                Co.Wait(0.3f).Animate(0.4f, f => {
                    moleRock.transform.SetScaleXYZ(f.Lerp(0, moleRockScale.x));
                }, Co.Ease.Linear).Then(() => {
                    rumbleSource = Mivoza.SFX.PlayClip(this.rumbleSound);
                });
            }
        }
        else
        {
            Vector3 position = graphic.transform.localPosition;
            position.y = Mathf.SmoothDamp(position.y, underGroundHeight, ref verticleSpeed, 0.5f);
            graphic.transform.localPosition = position;

            // Moves only once the graphic is within 0.1 of underground height.
            if (Mathf.Abs(graphic.transform.localPosition.y - underGroundHeight) <= 0.1f)
            {
                Rotate();
                Travel();
                if (dirtTrailParticleSystem.isStopped) { dirtTrailParticleSystem.Play(); }
            }

            if (rumbleSource)
            {
                // Pans the rumble by the mole's viewport x: the left edge gives -1 and the right
                // edge gives 1.
                rumbleSource.panStereo = CameraFinder.main.WorldToViewportPoint(transform.position).x.Lerp(-1, 1);
            }

            // Surfacing stops the rumble, shrinks the rock and schedules blinks at 0, 1, 2.5 and 3
            // seconds.
            if (clock >= timeToPopUp)
            {
                if(rumbleSource) { rumbleSource.Stop(); }
                clock = 0;
                isAboveGround = true;
                moundParticle.Play();
                sprayBurst.Play();

                Co.Animate(0.4f, f => {
                    moleRock.transform.SetScaleXYZ(f.Lerp(moleRockScale.x, 0));
                }, Co.Ease.Linear);

                Blink(0.2f);
                Co.Wait(1).Then(() => Blink(0.2f));
                Co.Wait(2.5f).Then(() => Blink(0.2f));
                Co.Wait(3f).Then(() => Blink(0.2f));
            }
        }
    }

    void Rotate()
    {
        // While targetPlayer is set, wandering is paused until a 180-degree turn in Travel clears
        // it.
        if (targetPlayer) { return; }

        int perlinSpeed = 10;
        float timer = Time.time * perlinSpeed;
        // The noise is sampled at (t, t) from Time.time, and the result is mapped to a yaw step
        // between -rotationSpeed and +rotationSpeed degrees per frame.
        float perlinValue = Mathf.PerlinNoise(timer, timer).Lerp(-this.rotationSpeed, this.rotationSpeed);
        gameObject.transform.Rotate(0, perlinValue, 0);
    }

    void FacePlayer()
    {
        var currentEulerAngle = gameObject.transform.eulerAngles;
        transform.LookAt(jumpingBeginnerLevel5.duckPosition);
        // Keeps only the yaw from LookAt, so the mole never tilts.
        transform.eulerAngles = new Vector3(currentEulerAngle.x, transform.eulerAngles.y, currentEulerAngle.z);
    }

    bool HitObject(Vector3 direction, float distance)
    {
        // The ray starts 1 unit above the pivot. Hits on Player-tagged objects are not treated as
        // obstacles.
        return Physics.Raycast(gameObject.transform.position + Vector3.up * 1, direction: direction, out var hitInfo, maxDistance: distance)
            && !hitInfo.transform.gameObject.CompareTag("Player");
    }

    void Travel()
    {
        var isObjectInFront = HitObject(this.transform.forward, distanceBeforeTurningAround);
        var isObjectOnLeft = HitObject(-this.transform.right, 0.5f);
        var isObjectOnRight = HitObject(this.transform.right, 0.5f);

        if (isObjectInFront || isObjectOnLeft || isObjectOnRight)
        {
            if (isObjectInFront)
            {
                // A blocked front makes the mole face the duck three times in four. Otherwise it
                // turns around.
                if(UnityEngine.Random.Range(0, 1f) < 0.75)
                {
                    targetPlayer = true;
                    FacePlayer();
                    return;
                }

                targetPlayer = false;
                gameObject.transform.Rotate(0, 180, 0);
            }

            else if (isObjectOnLeft)
                gameObject.transform.Rotate(0, 90, 0);
            else
                gameObject.transform.Rotate(0, -90, 0);

            // In a frame where the mole turns, it does not move forward.
            return;
        }

        gameObject.transform.position += gameObject.transform.forward * (Time.deltaTime * movementSpeed);
        gameObject.transform.position = GetClosestAcceptablePosition(gameObject.transform.position);
    }

    public Vector3 GetClosestAcceptablePosition(Vector3 molePosition)
    {
        var constrainedPoint = new Vector2(molePosition.x, molePosition.z);
        var distanceCenter = playingGround.transform.TransformPoint(playingGroundCentre);
        var center = new Vector2(distanceCenter.x, distanceCenter.z);
        var distance = Vector2.Distance(center, constrainedPoint);
        // Distance is measured in the XZ plane. With radius 6, a point 4 away is returned
        // unchanged.
        if (distance < playRegionRadius) return molePosition;
        // A point outside the radius is pulled back along the line from the centre, and the mole's
        // own height is then restored.
        var constrainedPosition = (distanceCenter + (molePosition - distanceCenter).normalized * playRegionRadius);
        constrainedPosition.y = molePosition.y;
        return constrainedPosition;
    }
}
