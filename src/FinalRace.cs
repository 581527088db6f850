/*
 * Runs the player's side of a race against a fire duck that follows a fixed path. Start queues the
 * intro popup, registers the obstacle and finish-line callbacks, and sets started once
 * Time.timeScale rises above 0.5. Each physics step, FixedUpdate does the following while the race
 * is started and neither dead nor raceOver: it checks the ground, sets velocity and animation from
 * input, applies jumps, moves the camera, advances the fire duck and updates the 1st/2nd label.
 * FinishRace sets raceOver, which stops that loop, then plays the win or loss sequence. Awake
 * stores the instance so other scripts, such as FireballSmasher, can read duckRb.
 */
using UnityEngine;
using Mivoza;

public class FinalRace : MonoBehaviour
{
    #region Public Variables

    public 
    Rigidbody duckRb;
    public 
    DuckAnimation playerDuckAnimation;

    /// <summary>
    /// Captured once in Start from the scene layout; it is rotated by the target yaw and subtracted
    /// from the duck position to get the camera's ideal position.
    /// </summary>
    Vector3 cameraOffset;
    /// <summary>
    /// Carries SmoothDamp state between steps, so it must persist as a field rather than a local.
    /// </summary>
    Vector3 camVelocity;
    float camRotationVelocity;

    public 
    FireDuck fireDuck;
    public 
    Curve fireDuckPath;
    public 
    Curve cameraPath;
    /// <summary>
    /// Arc length travelled along fireDuckPath; once it reaches the path length, the race ends as a
    /// loss.
    /// </summary>
    private float fireDuckDistance;

    private
    bool raceOver = false;
    
    private
    bool started = false;

    public 
    FinishLine finishLine;

    #endregion
    #region Private Variables

    /// <summary>
    /// Raw axis values on the XZ plane, in camera space until camRotation is applied; the vector is
    /// not normalised, so a diagonal key press has length about 1.41.
    /// </summary>
    Vector3 inputDirection
    {
        get
        {
            return new
            (
                Input.GetAxisRaw("Horizontal"),
                0,
                Input.GetAxisRaw("Vertical")
            );
        }
    } 
    #endregion

    bool inAir;
    bool jumping;
    bool pressedJumpKey;
    void Awake()
    {
        instance = this;
    }
    void Start()
    {
        playerDuckAnimation.avatar.SetWaterLine(-999);
        // Fixes the duck-to-camera offset from the starting layout.
        cameraOffset = duckRb.position - transform.position;

        PopupManager.AddToQueue(new MiniGameIntro()
        {
            title = "The Final Race",
            controls = "Use <sprite=0> to move\nPress <sprite=1> to jump",
            instructions = "Beat the Fire Duck!",
            showCountDown = true
        });

        // Hitting any object tagged Obstacle sets dead, which halts FixedUpdate and blocks the
        // finish trigger, and reloads the scene. Smoke spawns at the first contact point.
        CollisionHelper.OnCollisionEnter(duckRb, (Collision collision) => {
            if(collision.gameObject.CompareTag("Obstacle"))
            {
                Debug.Log("DEAD " + collision.gameObject.name);
                dead = true;
                playerDuckAnimation.avatar.Hurt();
                Transition.ToScene(Game.sceneName);
                ResourcesCache.Instantiate("Smoke Particles").transform.position = collision.GetContact(0).point;

                RumbleManager.Fast();
            }
        }); 
        // Crossing the finish line while the race still runs wins it.
        CollisionHelper.OnTriggerEnter(duckRb, (Collider other) => {
            if(other.gameObject == finishLine.gameObject && !(dead || raceOver)) FinishRace(true);
        });

        // The position label stays hidden until the race actually starts.
        positionIndicator.Deactivate();

        playerDuckAnimation.Idle(DuckAnimation.Direction.North);
        playerDuckAnimation.ForceLastAnimation();

        // Waiting one frame and then polling the time scale keeps movement, confetti and the label
        // off until time runs above half speed.
        Co.WaitOneFrame().WaitUntil(() => {
            return Time.timeScale > 0.5f;
        }).Then(() => {
            StartLine.instance.ShootConfetti();

            positionIndicator.Activate();

            started = true;
        });
    }

    /// <summary>
    /// raceOver is set at once so the finish trigger and FixedUpdate stop; the outcome sequence
    /// runs a frame later. A win hops, waits 2 seconds, moves to the news studio and marks the
    /// volcano champion beaten; a loss plays the sad expression, then reloads the scene.
    /// </summary>
    void FinishRace(bool playerWon)
    {
        raceOver = true;
        finishLine.ShootConfetti();
        Debug.Log($"Race finished {playerWon}");
        Co.WaitOneFrame().Then(() =>
        {
            if(playerWon)
            {
                playerDuckAnimation.avatar.Happy();
                playerDuckAnimation.ResultsHop(DuckAnimation.Direction.SouthEast);
                playerDuckAnimation.ForceLastAnimation();
                Co.Wait(2).Then(() => {
                    IntroCutscene.ending = true;
                    DnnTransition.ToScene("Intro News Studio", true);

                    SaveData.GetOverworldArea(WorldMap.Area.VolcanoInterior).beatenTournamentChampion = true;
                });
            }
            else
            {
                playerDuckAnimation.ExpressionSad(DuckAnimation.Direction.SouthEast, () => {
                    playerDuckAnimation.Idle(DuckAnimation.Direction.SouthEast);
                    Transition.ToScene(Game.sceneName);
                });
                playerDuckAnimation.ForceLastAnimation();
            }
        });
    }

    /// <summary>
    /// Yaw only, so the fixed 30-degree camera pitch never tilts movement into the ground.
    /// </summary>
    Quaternion camRotation => Quaternion.Euler(0,  transform.eulerAngles.y, 0);

    bool Raycast(Vector3 offset)
    {
        return Physics.Raycast(duckRb.position + offset, Vector3.down, 0.75f);
    }
    void FixedUpdate()
    {
        if(!started) return;
        if(dead || raceOver) return;

        // The duck counts as airborne only when all five 0.75-unit rays miss: the centre, plus 0.2
        // left, right, forward and back. Standing partly over an edge still counts as grounded.
        inAir = !Raycast(Vector3.zero) && !Raycast(Vector3.left * 0.2f) && !Raycast(Vector3.right * 0.2f) && !Raycast(Vector3.forward * 0.2f) && !Raycast(Vector3.back * 0.2f);

        float speed = 5 * playerDuckAnimation.GetRunSpeedMultiplier(0.75f);
        if(inAir)
        {
            speed = 4;
        }
        // WithY keeps the current vertical velocity so jumps and falling survive the horizontal
        // overwrite.
        duckRb.velocity = camRotation * (inputDirection * speed).WithY(duckRb.velocity.y);
        

        // In the tunnel, forward speed is forced to 1 until z reaches 72.5, and the duck is pushed
        // back toward x = 0 outside a ±0.1 band. For example, at speed 4 and x = 0.5, the x
        // velocity becomes -1.
        if(inTunnel)
        {
            if(duckRb.position.z < 72.5f)
            {
                duckRb.SetVelocityZ(1);
            }

            if(duckRb.position.x > 0.1f)
            {
                duckRb.SetVelocityX(-duckRb.velocity.magnitude / 4);
            }
            if(duckRb.position.x < -0.1f)
            {
                duckRb.SetVelocityX(duckRb.velocity.magnitude / 4);
            }
        }

        if(inAir)
        {
            if(jumping)
            {
                playerDuckAnimation.Jump(camRotation * inputDirection);
            }
            else
            {
                playerDuckAnimation.Idle((camRotation * inputDirection).GetDirection(2), DuckAnimation.IdleType.Breathe);
            }
        }
        else
        {
            playerDuckAnimation.Run(inAir ? Vector3.zero : camRotation * inputDirection, DuckAnimation.IdleType.Breathe);
            jumping = false;
            // Jumps start only from the ground and set the upward speed to 14; jumping is cleared
            // on every grounded step.
            if(pressedJumpKey)
            {
                duckRb.SetVelocityY(14);
                jumping = true;
            }
        }
        // Extra downward pull of 0.5 per step on top of physics gravity.
        duckRb.velocity += Vector3.down *  0.5f;
        playerDuckAnimation.transform.position = duckRb.position;

        // The jump press is consumed every step so it cannot fire later on landing.
        pressedJumpKey = false;


        transform.eulerAngles = new Vector3(30, Mathf.SmoothDampAngle(targetCamRotation, transform.eulerAngles.y, ref camRotationVelocity, 0.2f, 999, Time.fixedDeltaTime), 0);

        var camPosRotation = Quaternion.Euler(0, targetCamRotation, 0);
        var cameraIdealPosition = duckRb.position - camPosRotation * cameraOffset;
        // The camera's ideal position never goes below z = -5.
        cameraIdealPosition.z = cameraIdealPosition.z.Max(-5);
        if(inTunnel)
        {
            cameraIdealPosition.y = 25;
        }
        transform.position = Vector3.SmoothDamp(transform.position, cameraIdealPosition, ref camVelocity, 0.2f, 99, Time.fixedDeltaTime);

        fireDuck.transform.position = fireDuckPath.EvaluateDistance(fireDuckDistance);
        // The fire duck's speed is derived from how far ahead of it the player is along z, then
        // clamped to between 2 and 3 units per second. The further ahead the player, the faster
        // the fire duck moves.
        float distanceSpeedFactor = (duckRb.position.z - fireDuck.transform.position.z).Remap(-10, 5, 1, 3).Clamp(2, 3);
        // The factor from time since load ramps the fire duck from standstill to full speed over
        // the first 2 seconds.
        fireDuckDistance += distanceSpeedFactor * Time.fixedDeltaTime * Time.timeSinceLevelLoad.InverseLerp(0, 2);
        // The Fire Duck reaching the end of its path first loses the race.
        if(fireDuckDistance >= fireDuckPath.length) FinishRace(false);
        // A point 0.1 ahead on the path gives the fire duck's travel direction, used for tilt and
        // facing.
        Vector3 fireDuckFuturePosition = fireDuckPath.EvaluateDistance(fireDuckDistance + 0.1f) - fireDuck.transform.position;
        fireDuck.fireTilt = (camRotation * fireDuckFuturePosition).normalized.x * (inTunnel?-0.75f:0.8f);

        float xScale = (camRotation * fireDuckFuturePosition).x.Sign() * (inTunnel?-1:1);
        // Over the first unit of the path, the sprite is forced to face its default way.
        if(fireDuckDistance < 1)
        {
            xScale = 1;
        }
        fireDuck.fireDuckAnimation.transform.SetScaleX(xScale);


        positionIndicator.transform.localPosition = (Vector2)positionIndicator.GetComponentInParent<Canvas>().WorldToCanvasPosition(duckRb.position + Vector3.up * 1.2f);
        // Placement compares z only, so it assumes the track runs along +z.
        positionIndicator.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = duckRb.position.z > fireDuck.transform.position.z ? "1st" : "2nd";
    }


    /// <summary>
    /// Written by left and right, which interpolate between 0 and -90 degrees in opposite
    /// directions for f from 0 to 1.
    /// </summary>
    public float targetCamRotation;
    void left(float f)
    {
        targetCamRotation = f.Lerp(0, -90);
    }

    void right(float f)
    {
        targetCamRotation = f.Lerp(-90, 0);
    }

    public GameObject tunnelFrontWall;
    public GameObject positionIndicator;

    bool dead = false;
    bool inTunnel;
    public static FinalRace instance;
}
