using System.Linq;
using UnityEngine;
using Mivoza;
using GameAnalyticsSDK;

/// <summary>
/// Rope level. The rope spins continuously, and each full turn counts as a skip that speeds up
/// play, changes the camera and pays rewards.
/// </summary>
public class JumpingBeginnerLevel1 : JumpingBeginnerLevel
{
    [Space(20)]
    public Transform rope;
    public float gravity = 5;
    public float gameSpeedIncrease;
    float maxGameSpeed;
    int completeRotationCount;
    /// <summary>
    /// The rope turns toward decreasing z, so progress runs 0 to 1 as z falls from 360, e.g. z =
    /// 270 gives 0.25.
    /// </summary>
    float animationProgress => (360 - rope.localEulerAngles.z) / 360;
    float targetGameSpeed;
    float currentVelocity;
    bool readyForCameraChange;
    /// <summary>
    /// Seconds per full turn, assuming the same 315 °/s-per-speed rate and 2 s ramp used by
    /// ropeRotationAmount.
    /// </summary>
    float timePerSpin => 360 / (gameSpeed * ExtensionMethods.Min(Time.timeSinceLevelLoad, 2) / 2 * 315);

    /// <summary>
    /// Separate from the base class's private dead flag, which only KillDuck sets.
    /// </summary>
    private bool dead;
    float timeSinceDead;

    public WaterPrizeChest prizeChest;
    public bool editorChestOpen;

    float speedMultiplier = 1;
    int jumpsUntilCameraAngleChange = 10;
    int jumpsUntilSpeedChange = 5;

    int cameraChangeCount;
    int speedChangeCount;

    bool animatingChest;
    int prizeChestCount;

    float coinCounter;

    public Transform cogUp;
    public Transform cogForward;

    public CameraAngle[] cameraAngles;

    public float difficulty;

    [System.Serializable]
    public class CameraAngle
    { 
        public CameraDifficulty cameraDifficulty;
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 prizePosition;
        public Vector3 prizeRotation;
        public bool flipFred;
    }

    public enum CameraDifficulty
    {
        Easy,
        Medium,
        Hard
    }

    public void PrizeChestLocation()
    {
        Debug.Log("Position: " + prizeChest.transform.position);
        Debug.Log("Rotation: " + prizeChest.transform.eulerAngles);
    }

    public void EditorChestOpen()
    {
        if (editorChestOpen)
            return;
        editorChestOpen = true;
        prizeChest.gameObject.transform.position += Vector3.up * 2;
    }

    public void EditorChestClosed()
    {
        if (!editorChestOpen)
            return;
        editorChestOpen = false;
        prizeChest.gameObject.transform.position -= Vector3.up * 2;
    }

    protected override void Start()
    {
        base.Start();

        // Jumping level 0..10 scales the base speed from 0.75x to 1.2x.
        gameSpeed *= ExtensionMethods.Remap(TrainingGame.duck.stats.jumping.level, 0, 10, 0.75f, 1.2f);
        maxGameSpeed = gameSpeed;
        targetGameSpeed = gameSpeed;

        // The first camera change is armed only when highlights render before transparents.
        // Otherwise it waits for the next rope pass through the top.
        readyForCameraChange = OutlineHelper.GetRenderEvent() == Highlighters_URP.HighlightsManagerURP.RenderEvent.BeforeTransparents;

        rigidbody.OnTriggerEnter((collision) =>
        {
            Debug.Log("HIT obstacle");
            if (collision.gameObject.CompareTag("Obstacle"))
            {
               // Hits count only in the last part of a turn (progress > 0.62), where the rope
               // sweeps through the duck. Earlier contacts are ignored.
               if(!dead && animationProgress > 0.62f)
                {
                    SFX.PlayClip(hitSound);
                    dead = true;
                    duckAnimation.Fall(DuckAnimation.Direction.SouthEast);
                    CameraShaker.ShakeSmall();
                    RumbleManager.Regular();
                    Co.Wait(0.7f).Then(() => TrainingGame.instance.GameOver(false));
                    hitParticles.Play();
                }
            }
        });

        // The starting difficulty is 0..0.2 from the skill level. In Update it grows by 1/300 per
        // second, so it climbs from that start toward 1 over a few minutes of play.
        difficulty = ExtensionMethods.Remap(TrainingGame.duck.stats.jumping.level, 0, 10, 0, 0.2f);

        duckAnimation.onFinishedLand = () =>
        {
            if (y <= 0 && !dead)
            {
                duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Bob);
            }
        };

        duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Bob);
        duckAnimation.ForceLastAnimation();

        EditorChestClosed();

        var startAngle = cameraAngles[0];

        CameraFinder.main.transform.position = startAngle.position;
        CameraFinder.main.transform.eulerAngles = startAngle.rotation;
        prizeChest.transform.position = startAngle.prizePosition;
        prizeChest.transform.eulerAngles = startAngle.prizeRotation;
    }

    public AnimationCurve jumpCurve;

    float timeJumped;
    float velocityY;

    float y;

    public ParticleSystem hitParticles;
    public AudioClip hitSound;

    bool jumping;
    bool jumpPressed;
    /// <summary>
    /// Input is ignored for the first 0.1 s so the click that started the game does not trigger a
    /// jump.
    /// </summary>
    bool jumpKey => Time.timeSinceLevelLoad > 0.1f && (GameInputManager.GetKey(GameInputManager.Control.Jump) || GameInputManager.GetKey(GameInputManager.Control.LeftMouse));
    bool jumpKeyDown => Time.timeSinceLevelLoad > 0.1f && (GameInputManager.GetKeyDown(GameInputManager.Control.Jump) || GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse));
    bool jumpPressedDown;

    bool flapping;

    /// <summary>
    /// Degrees per frame, negative so the rope angle decreases. The speed ramps linearly over the
    /// first 2 s, e.g. speed 1 at 1 s gives 157.5 °/s.
    /// </summary>
    float ropeRotationAmount => gameSpeed * ExtensionMethods.Min(Time.timeSinceLevelLoad, 2) / 2 * -Time.deltaTime * 315;

    internal override Vector3 duckPosition => rigidbody.transform.position;

    public Transform[] lilies;
    protected override void Update()
    {
        base.Update();



        foreach (var lily in lilies)
        {
            lily.Float3D(Vector3.zero, 0.05f, 1.5f, -1, 1);
        }

        if (dead)
        {
            timeSinceDead += Time.deltaTime;
            float change = ropeRotationAmount;
            // After death the rope spin fades linearly to a stop over 1 second.
            change *= 1 - ExtensionMethods.InverseLerp(timeSinceDead, 0, 1);
            rope.localEulerAngles += new Vector3(0, 0, change);
            cogUp.localEulerAngles += new Vector3(0, change, 0);
            cogForward.localEulerAngles += new Vector3(0, -change, 0);
        }

        if (!dead)
        {
            difficulty += Time.deltaTime / 300;
            // A turn is complete when this frame's step would take z through 0. Unity then wraps
            // the angle back near 360.
            if (rope.localEulerAngles.z + ropeRotationAmount <= 0)
            {
                RopeRotated();
            }

            rope.localEulerAngles += new Vector3(0, 0, ropeRotationAmount);

            cogUp.localEulerAngles += new Vector3(0,  ropeRotationAmount, 0);
            cogForward.localEulerAngles += new Vector3(0, -ropeRotationAmount, 0);

            gameSpeed = Mathf.SmoothDamp(gameSpeed, targetGameSpeed, ref currentVelocity, 0.1f);
            // Camera and speed changes fire once per turn, in the first quarter. The flag is
            // re-armed only past 0.75, so each turn gives one chance.
            if (animationProgress < 0.25f && !readyForCameraChange)
            {
                readyForCameraChange = true;
                ChangeCameraAngle();
                ChangeSpeed();
            }
            else if (animationProgress > 0.75f && readyForCameraChange)
            {
                readyForCameraChange = false;
            }

            jumpPressed = jumpKey;
            if(jumpKeyDown)
                jumpPressedDown = true;

            if (jumpPressed)
            {
                float timeJumping = Time.timeSinceLevelLoad - timeJumped;

                // A jump starts only on a fresh press while grounded. The tiny positive y marks
                // the duck as airborne so holding the key cannot retrigger it.
                if (y == 0 && jumpPressedDown)
                {
                    timeJumped = Time.timeSinceLevelLoad;
                    y = 0.0001f;
                    jumping = true;
                    duckAnimation.Jump(DuckAnimation.Direction.SouthEast, false, true);
                }
                else if (jumping)
                {
                    // The small negative offset keeps y just under the curve value, so a curve
                    // ending at 0 drops y below 0 and fires the landing branch.
                    y = jumpCurve.Evaluate(timeJumping) - 0.00001f;
                }

                if (jumping)
                {
                    velocityY = y - jumpCurve.Evaluate(timeJumping - Time.deltaTime);

                    if (timeJumping > 0.3f)
                    {

                        if (!flapping)
                        {
                            flapping = true;
                            duckAnimation.Fly(DuckAnimation.Direction.SouthEast, false, true);
                        }
                    }
                }
            }
        }

        if (y < 0)
        {
            if (!dead)
                duckAnimation.Land(DuckAnimation.Direction.SouthEast);
            y = 0;
            velocityY = 0;
        }

        // Releasing the key, reaching the end of the curve or dying hands the height over to
        // gravity integration. timeJumped is reset so the next press starts the curve from 0.
        if (!jumpPressed || !jumping || dead)
        {
            jumping = false;
            flapping = false;
            if (y > 0)
            {
                velocityY -= gravity * Time.deltaTime;
                y += velocityY;
            }

            timeJumped = Time.timeSinceLevelLoad;
        }

        // The height is shown at 1.5x and clamped to the ground.
        rigidbody.transform.SetLocalPosY(y.Max(0) * 1.5f);

        jumpPressedDown = false;
        duckAnimation.avatar.rotationOffset = CameraFinder.main.transform.eulerAngles.z;

        fredGraphic.Billboard();
        fredGraphic.Rotate(duckAnimation.avatar.rotationOffset);
    }

    void ChangeSpeed()
    {
        jumpsUntilSpeedChange--;
        if (jumpsUntilSpeedChange > 0 || !TrainingGame.instance.playing)
            return;

        var nextSpeedMultiplier = speedMultiplier;
        // Rerolls until the multiplier differs by at least 0.01, so a speed change is never a
        // no-op. Each option keeps a non-zero weight, so the loop ends.
        while (Mathf.Abs(speedMultiplier - nextSpeedMultiplier) < 0.01f)
        {
            nextSpeedMultiplier = new DropTable<float>
            {
                (1, 1),
                (1.33f, difficulty.Lerp(0.5f, 1)),
                (0.75f, difficulty.Lerp(0.5f, 1)),
            }.Roll();
        }
        
        speedMultiplier = nextSpeedMultiplier;
        speedChangeCount++;

        // Turns until the next change: every 4 turns for the first 4 changes, then every 3 until
        // the 10th, then every 2 until the 20th, then every turn.
        jumpsUntilSpeedChange = speedChangeCount < 4 ? 4 : speedChangeCount < 10 ? 3: speedChangeCount < 20 ? 2 : 1;
    }

    void ChangeCameraAngle()
    {
        jumpsUntilCameraAngleChange--;
        if (jumpsUntilCameraAngleChange > 0 || !TrainingGame.instance.playing)
            return;

        var nextDifficulty = new DropTable<CameraDifficulty>
        {
            (CameraDifficulty.Easy, difficulty.Lerp(1, 0.5f)),
            (CameraDifficulty.Medium, difficulty.Lerp(0f, 1f)),
            (CameraDifficulty.Hard, difficulty.Lerp(0f, 0.2f)),
        }.Roll();
        // Every difficulty needs at least one entry in cameraAngles for this pick to find one.
        var newCameraAngle = cameraAngles.Where(angle => angle.cameraDifficulty == nextDifficulty).Random();

        CameraFinder.main.transform.position = newCameraAngle.position;
        CameraFinder.main.transform.eulerAngles = newCameraAngle.rotation;

        // While the chest is animating it keeps its place, and the trainer's flip is left alone
        // too.
        if (!animatingChest)
        {
            prizeChest.transform.position = newCameraAngle.prizePosition;
            prizeChest.transform.eulerAngles = newCameraAngle.prizeRotation;
            fred.transform.SetScaleX(newCameraAngle.flipFred ? 1 : -1);
        }

        waterPrizeChest.followObject = false;
        cameraChangeCount++;

        jumpsUntilCameraAngleChange = cameraChangeCount < 4 ? 4 : cameraChangeCount < 8 ? 3 : cameraChangeCount < 12 ? 2 : 1;
    }

    public void RopeRotated()
    {
        if (dead)
            return;
        completeRotationCount++;
        UpdateGameSpeeds();

        // Each completed turn flushes pending XP doubled.
        TrainingGame.GetInstance<JumpingBeginner>().AddXp(2);

        var text = completeRotationCount.ToString() + "!";
        var responses = new string[] { "Well done!", "That's 2 skips complete!", "Watch your feet!", "That's 4 skips!", "5 skips!", "6 skips!", "7 skips!", "8 skips!", "9 skips!" };
        if (completeRotationCount < 10)
        {
            // The first nine turns use scripted lines indexed from 1. Later turns show the count,
            // e.g. "12!".
            text = responses[completeRotationCount - 1];
        }

        if(jumpsUntilCameraAngleChange <= 1)
        {
            text = "Let's make this a bit harder";
        }

        // The bubble lasts two thirds of a turn, so it clears before the next line.
        fred.Say(text, timePerSpin / 1.5f);

        coinCounter++;
        // A coin flies from the trainer to the duck's spot at fixed height -3.196 on every third
        // turn.
        if(coinCounter % 3 == 0)
        {
            SpawnCoin(0, fredGraphic.transform.position, rigidbody.transform.position.WithY(-3.196f));
        }
    }

    protected override void OpenChest()
    {
        waterPrizeChest.followObject = true;
        base.OpenChest();
 
    }

    void UpdateGameSpeeds()
    {
        if(dead)
        {
            targetGameSpeed = 0;
        }

        maxGameSpeed += gameSpeedIncrease;
        // For the first two turns the speed jumps straight to the max. After that it eases toward
        // speedMultiplier x max through SmoothDamp.
        if (completeRotationCount < 3)
            gameSpeed = maxGameSpeed;
        targetGameSpeed = speedMultiplier * maxGameSpeed;
    }

    public Rigidbody rigidbody;
    public DuckAnimation duckAnimation;
}
