/*
 * Runs a rotating-pole jumping level. Each frame the cog and two log rotators turn by gameSpeed
 * degrees per second, and those degrees are added to a full-turn counter and a half-turn counter.
 * Each full turn shows a message and raises the target speed. It also awards XP until the second
 * pole arrives, and after that XP comes every half turn instead. Each full turn also either drops
 * a main platform or raises the next snake platform. A pole hitting the player ends the run once,
 * guarded by dead, and falling below y = 0 ends it through the inWater path. The camera eases
 * toward a point between the duck and the pole centre.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;
using Highlighters;
using Mivoza;
using Random = UnityEngine.Random;

/// <summary>
/// Level variant whose speed, XP and platform changes are all driven by accumulated rotation
/// degrees rather than elapsed time.
/// </summary>
public class JumpingBeginnerLevel2 : JumpingBeginnerLevel
{
    [Space(20)]
    public float gameSpeedIncrease;

    [Space(20)]
    public GameObject logRotationLast;
    public GameObject logRotationFirst;
    public GameObject cogTurner;
    public GameObject secondPole;

    public UnityEvent impactAction;

    Vector3 secondPoleOriginalPosition;

    public Rigidbody[] poleRigidbodies;

    float targetGameSpeed;
    float gameSpeedVelocity;
    [Range(1, 10)]
    public int secondPoleIntroductionCount;

    public float maxGameSpeed;

    float degreesRotatedMain;
    float degreesRotatedMini;
    int completeRotationCount;
    bool secondPoleActive;

    protected override void Start()
    {
        base.Start();

        Debug.Log("START");

        secondPoleOriginalPosition = secondPole.transform.position;
        // The second pole stays hidden until completeRotationCount reaches
        // secondPoleIntroductionCount in Update.
        secondPole.Deactivate();

        // Level progress scales the inspector speed between 0.8x and 1.2x. A base of 100 with
        // progress 0 gives 80, and with progress 1 gives 120.
        gameSpeed = TrainingGame.instance.gameLevelProgress.Lerp(gameSpeed * 0.8f, gameSpeed * 1.2f);
        // Max and target start equal to the scaled speed, so the SmoothDamp in Update holds steady
        // until UpdateGameSpeeds first runs.
        maxGameSpeed = gameSpeed;
        targetGameSpeed = gameSpeed;

        foreach (var pole in poleRigidbodies)
        {
            pole.OnCollisionEnter((collision) =>
            {
                // The dead guard makes game over fire once, even when several poles or contacts
                // report a hit.
                if (dead)
                {
                    return;
                }

                if (collision.rigidbody.CompareTag("Player"))
                {
                    dead = true;

                    // Particles go to the first contact point, pulled one unit toward the camera
                    // so they draw in front of the pole.
                    Vector3 pos = collision.GetContact(0).point;
                    hitParticles.transform.position = pos + CameraFinder.DirectionToCamera(pos);
                    hitParticles.Play();
                    RumbleManager.Regular();
                    SFX.PlayClip(hitSound);

                    jumpingBeginnerDuck.Fall();

                    TrainingGame.instance.GameOver(0.5f);
                    jumpingBeginnerDuck.rigidbody.velocity = new Vector3();

                    // The speed winds down from its current value to 0 over half a second. Update
                    // skips its SmoothDamp while dead, so this animation is not overridden.
                    float originalSpeed = this.gameSpeed;
                    Co.Animate(0.5f, (f) =>
                        {
                            gameSpeed = f.Lerp(originalSpeed, 0);
                        }
                    );
                }
            });
        }
        // After two frames the camera snaps to the level camera location and the target is
        // refreshed, so the first ease starts from there.
        Co.WaitForFrames(2).Then(() =>
        {
            CameraFinder.main.transform.position = levelCameraLocation.transform.position;
            UpdateCamTargetPosition();
        });
    }

    /// <summary>
    /// Seconds for one full turn at the current speed: 120 degrees per second gives 3 seconds.
    /// </summary>
    private float timePerSpin
    {
        get
        {
            return 360 / gameSpeed;
        }
    }

    private bool dead = false;
    private bool inWater = false;

    protected override void Update()
    {
        base.Update();

        // inWater latches so the splash and water game over happen only once.
        if (!inWater && jumpingBeginnerDuck.rigidbody.position.y < 0)
        {
            inWater = true;
            splashParticles.transform.position = jumpingBeginnerDuck.rigidbody.position.WithY(0);
            splashParticles.Play();
            TrainingGame.instance.GameOver(false);
        }

        fredGraphic.Billboard(true);

        // Rotation and the degree counters keep running after death, so the slowdown animation
        // stays visible.
        cogTurner.transform.Rotate(new Vector3(0, 0, 1), gameSpeed * Time.deltaTime);

        logRotationFirst.transform.Rotate(new Vector3(0, 1, 0), gameSpeed * Time.deltaTime);
        logRotationLast.transform.Rotate(new Vector3(0, 1, 0), -gameSpeed * Time.deltaTime);

        degreesRotatedMain += gameSpeed * Time.deltaTime;
        degreesRotatedMini += gameSpeed * Time.deltaTime;

        if (dead)
        {
            return;
        }

        // With a 0.01 second smoothing time, gameSpeed follows targetGameSpeed almost at once.
        gameSpeed = Mathf.SmoothDamp(gameSpeed, targetGameSpeed, ref gameSpeedVelocity, 0.01f);

        if (!TrainingGame.instance.playing)
        {
            UpdateCamTargetPosition();
            // Before play starts the camera still eases, using unscaled delta time so it is
            // independent of Time.timeScale.
            CameraFinder.main.transform.position = Vector3.SmoothDamp(CameraFinder.main.transform.position, camTargetPosition, ref camVelocity, 0.2f, 9999, Time.unscaledDeltaTime);
            return;
        }

        if (degreesRotatedMini > 180)
        {
            // Resetting to 0 instead of subtracting 180 drops any overshoot, so half turns may
            // drift slightly against full turns.
            degreesRotatedMini = 0;
            if (secondPoleActive)
            {
                TrainingGame.GetInstance<JumpingBeginner>().AddXp(1);
            }
        }

        if (degreesRotatedMain > 360)
        {
            ++completeRotationCount;
            string message = completeRotationCount.ToString() + "!";
            string[] phrases = new string[] { "Nicely done!", "That's 2 spins complete!", "Watch your feet!", "That's 4 spins!", "5 spins!", "6 spins!", "Let's make this a bit harder", "8 spins!", "9 spins!", };

            // Turns 1 to 9 use the phrase at index count - 1. From turn 10 the plain count shows,
            // such as "10!".
            if (completeRotationCount < 10)
            {
                message = phrases[completeRotationCount - 1];
            }

            // The message stays up for half a spin.
            fred.Say(message, timePerSpin / 2);

            // Before the second pole is active XP is given per full turn; after that it comes from
            // the half-turn branch above.
            if (!secondPoleActive)
            {
                    TrainingGame.GetInstance<JumpingBeginner>().AddXp(1);
            }

            // Subtracting 360 keeps the overshoot, so full turns stay in step with real rotation.
            degreesRotatedMain -= 360;

            UpdateGameSpeeds();

            // Sequence: after 0.2 s the target speed eases to 10 over 2 s. The pole then activates
            // and slides along local Z from -20 to 0 in 1 s. impactAction fires and
            // secondPoleActive is set. The target then eases back over 2 s and the highlighter
            // refreshes.
            if (completeRotationCount == secondPoleIntroductionCount)
            {
                Co.Wait(0.2f).Then(() =>
                {
                    // Captured before the slowdown, so the ramp returns to this speed rather than
                    // to maxGameSpeed.
                    float currentGameSpeed = this.gameSpeed;
                    Co.Animate(2, f =>
                    {
                        this.targetGameSpeed = f.Lerp(currentGameSpeed, 10);
                    }).Then(() =>
                    {
                        secondPole.Activate();
                        Highlighter.HighlightersNeedReset();
                    })
                    .Animate(1, f =>
                        {
                            secondPole.transform.GetChild(0).SetLocalPosZ(f.Lerp(-20, 0));
                        }, Co.Ease.In)
                        .Then(() =>
                        {
                            Highlighter.HighlightersNeedReset();
                            impactAction.Invoke();
                            secondPoleActive = true;
                        })
                        .Animate(2, f =>
                        {
                            this.targetGameSpeed = f.Lerp(10, currentGameSpeed);
                        })
                        .Then(() =>
                        {
                            secondPole.GetComponentInChildren<DrawHighlight>().RefreshHighlighter();
                        });
                });
            }

            if (mode == Mode.PlatformDrop)
            {
                // When one main platform remains, the mode switches to Snake. The same turn still
                // drops that last platform, and the Snake branch below also runs at once.
                if (mainPlatforms.Count(p => !p.dropped) == 1)
                {
                    var lastPlatform = mainPlatforms.Where(p => !p.dropped).First();

                    if (System.Array.IndexOf(mainPlatforms, lastPlatform) == 0)
                    {
                        // If the survivor is the first main platform, the snake path starts from
                        // location 1 instead of 0.
                        snakeId = 1;
                    }
                    
                    mode = Mode.Snake;
                }

                DropPlatform();
            }

            if (mode == Mode.Snake)
            {
                CreateNextSnakePlatform();
            }
        }

        UpdateCamTargetPosition();
        CameraFinder.main.transform.position = Vector3.SmoothDamp(CameraFinder.main.transform.position, camTargetPosition, ref camVelocity, 0.2f, 9999, Time.deltaTime);
    }

    public void UpdateCamTargetPosition()
    {
        if (!dead && !inWater)
        {
            Vector3 duckPosition = jumpingBeginnerDuck.rigidbody.transform.position;
            Vector3 poleCenter = logRotationLast.transform.position.WithY(duckPosition.y);

            // The duck and pole positions are summed with y set to 9, then halved, so the target
            // sits at height 4.5 midway between them. It is then pulled back 15 units against the
            // camera's forward.
            camTargetPosition = (((duckPosition + poleCenter).WithY(9)) / 2) + CameraFinder.main.transform.forward * -15;
        }
    }

    /// <summary>
    /// Index into snakePlatformLocations; it wraps to 0 after the last location.
    /// </summary>
    int snakeId = 0;
    public HexagonPlatform[] mainPlatforms;
    public HexagonPlatform[] snakePlatforms;
    public Transform[] snakePlatformLocations;
    /// <summary>
    /// Alternates between 0 and 1 to pick which of the two snake platforms rises next.
    /// </summary>
    int snakePlatformId;

    Vector3 camVelocity;

    public enum Mode
    {
        PlatformDrop,
        Snake
    }
    public Mode mode;

    public AudioClip hitSound;
    public ParticleSystem hitParticles;
    public ParticleSystem splashParticles;

    Vector3 camTargetPosition;

    /// <summary>
    /// The two snake platforms leapfrog. With id 0, platform 1 drops if active and platform 0 rises
    /// at the current location; the next turn reverses this. The drop time is 0.8 s shorter than a
    /// spin.
    /// </summary>
    private void CreateNextSnakePlatform()
    {
        var currentPlatform = snakePlatforms[1 - snakePlatformId];
        if (currentPlatform.gameObject.activeInHierarchy)
        {
            currentPlatform.Drop(timePerSpin - 0.8f);
        }

        snakePlatforms[snakePlatformId].gameObject.Activate();

        snakePlatforms[snakePlatformId].Rise(snakePlatformLocations[snakeId].position);

        ++snakeId;

        if (snakeId >= snakePlatformLocations.Length)
        {
            snakeId = 0;
        }

        snakePlatformId = 1 - snakePlatformId;
    }

    private void DropPlatform()
    {
        if (Random.value < 0.75f)
        {
            // 75% of the time this drops the undropped platform nearest the duck (squared distance
            // ranks the same as distance). Otherwise it drops a random one. First needs at least
            // one undropped platform.
            mainPlatforms.Where(p => !p.dropped).OrderBy(p => (p.transform.position - jumpingBeginnerDuck.transform.position).sqrMagnitude).First().Drop(timePerSpin);
        }
        else
        {
            mainPlatforms.Where(p => !p.dropped).Random().Drop(timePerSpin);
        }
    }

    /// <summary>
    /// From the fifth full turn on, each turn adds gameSpeedIncrease, capped at 220. For example
    /// 200 + 30 gives 220.
    /// </summary>
    void UpdateGameSpeeds()
    {
        if (completeRotationCount >= 5)
        {
            maxGameSpeed += gameSpeedIncrease;
            maxGameSpeed = maxGameSpeed.Min(220);
        }

        targetGameSpeed = maxGameSpeed;
    }

    private void OnDrawGizmos()
    {
        // Draws the snake path in the editor as connected segments.
        for (int i = 1; i < snakePlatformLocations.Length; i++)
        {
            Gizmos.DrawLine(snakePlatformLocations[i - 1].position, snakePlatformLocations[i].position);
        }
    }

    /// <summary>
    /// Keeps the first location and reverses the rest: A, B, C, D becomes A, D, C, B.
    /// </summary>
    public void FlipList()
    {
        var newList = snakePlatformLocations.Skip(1).Reverse().ToList();
        newList.Insert(0, snakePlatformLocations[0]);
        snakePlatformLocations = newList.ToArray();
    }
}
