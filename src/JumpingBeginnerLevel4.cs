/*
 * Runs a bouncing-obstacle level. Difficulty grows by one per 100 seconds and sets how many pipes
 * are in use (one to three), which camera preset the view eases to, and how often obstacles spawn.
 * Each spawn picks a random obstacle type and one of the active pipes. It moves the obstacle along
 * that pipe's high or low bezier curve, with squash bounces, smoke puffs and sounds at fixed
 * fractions of the rise time. Above 0.75 difficulty the camera orbits the duck instead of easing
 * to a preset, and fred is mirrored to stay on the correct side of the view.
 */
using System.Linq;
using UnityEngine;
using System;
using Lofelt.NiceVibrations;
using Mivoza;
using Random = UnityEngine.Random;
using Unity.VisualScripting;
using Highlighters;
using UnityEngine.Rendering.Universal;

public class JumpingBeginnerLevel4 : JumpingBeginnerLevel
{
    public int testObstacle = -1;
    private int pipeCount = 1;

    /// <summary>
    /// Stores a camera pose: SuckCamera copies the live camera into it, and TestCamera applies it
    /// back.
    /// </summary>
    [Serializable]
    public class CameraAngle
    {
        public Vector3 position;
        public Vector3 rotation;
        public float clippingPlane = 0.05f;

        public void SuckCamera()
        {
            position = CameraFinder.main.transform.position;
            rotation = CameraFinder.main.transform.eulerAngles;
        }

        public void TestCamera()
        {
            CameraFinder.main.transform.position = position;
            CameraFinder.main.transform.eulerAngles = rotation;
        }
    }

    /// <summary>
    /// A travel curve plus sound cues, each with a time as a fraction of the rise and a volume.
    /// </summary>
    [Serializable]
    public class BounceCurve
    {
        public Curve curve;
        public Bounce[] bounces;
    }

    [Serializable]
    public class Bounce
    {
        public float time;
        public float volume;
    }

    [Serializable]
    public class Pipe
    {
        public BounceCurve bounceCurveLow;
        public BounceCurve bounceCurveHigh;
        public float rotation;
        public Vector3 forwardDirection;

        /// <summary>
        /// Points are changed in place through TransformDirection, which ignores the container's
        /// position, so each call applies the container's rotation again.
        /// </summary>
        public void TransformCurves(Transform pipeContainer)
        {
            foreach (var curve in new Curve[] { bounceCurveLow.curve, bounceCurveHigh.curve })
            {
                foreach (var bezierCurve in curve.curveContainer.bezierCurves)
                {
                    bezierCurve.startPosition = pipeContainer.TransformDirection(bezierCurve.startPosition);
                    bezierCurve.anchorPosition = pipeContainer.TransformDirection(bezierCurve.anchorPosition);
                    bezierCurve.endPosition = pipeContainer.TransformDirection(bezierCurve.endPosition);
                }
            }
        }
    }

    [Serializable]
    public class Obstacle
    {
        public GameObject prefab;
        public bool highBounce;
        public float radius;
        public int smokePoof;
        public bool isCoin;
    }

    public CameraAngle[] cameraAngles;
    public GameObject pipe;
    public Obstacle[] obstacles;
    public Pipe[] pipes;

    public ParticleSystem[] smokePoofs;
    public ParticleSystem smokePoofPipe;

    public AudioClip highBounceSound;
    public AudioClip lowBounceSound;
    public AudioClip coinSound;
    public AudioClip hitSound;

    float timeUntilSpawn;

    protected override void Start()
    {
        base.Start();

        cameraAngle = cameraAngles[0];

        // Starting difficulty runs from 0 to 0.2 with level progress.
        difficulty = TrainingGame.instance.gameLevelProgress.Lerp(0f, 0.2f);

        RenderSettings.fog = true;

        pipe.SetActive(false);

        float length = 0;
        // Prints the cumulative share of curve length at the end of each bezier segment, for both
        // curves of the first pipe.
        foreach (var c in pipes[0].bounceCurveLow.curve.curveContainer.bezierCurves)
        {
            length += c.length;

            print("LOW: " + (length / pipes[0].bounceCurveLow.curve.length).ToString());
        }

        length = 0;
        foreach (var c in pipes[0].bounceCurveHigh.curve.curveContainer.bezierCurves)
        {
            length += c.length;

            print("HIGH: " + (length / pipes[0].bounceCurveHigh.curve.length).ToString());
        }
    }

    void SpawnObstacle(Pipe pipe)
    {
        var obstacleType = obstacles.Random();
        var obstacle = Instantiate(obstacleType.prefab);

        // Bounce times are fractions of riseTime. A high bounce rides a 3.75 s rise, so its first
        // squash starts at 0.09 * 3.75 - 0.025 = 0.3125 s.
        float[] frequencyBounceHigh = new[] { 0.09f, 0.4f, 0.64f };
        float[] frequencyBounceLow = new[] { 0.12f, 0.4f, 0.57f };
        float scale = 0.5f;

        // Squash scale starts at 0.5 and grows by 0.2 per bounce (0.5, 0.7, 0.9), so later bounces
        // squash less.
        float[] bounces = obstacleType.highBounce ? frequencyBounceHigh : frequencyBounceLow;
        var bounceCurve = obstacleType.highBounce ? pipe.bounceCurveHigh : pipe.bounceCurveLow;
        float riseTime = 3;

        if (obstacleType.highBounce)
        {
            riseTime *= 1.25f;
        }

        obstacle.AddComponent<JumpingObstacle>().hitDirection = pipe.forwardDirection;

        smokePoofPipe.transform.position = bounceCurve.curve.Evaluate(0);
        smokePoofPipe.Play();

        RaycastHit hit;
        // This raycast runs from the fresh instance's position, before the obstacle is moved onto
        // the curve.
        Physics.Raycast(obstacle.transform.position, Vector3.down, out hit);
        obstacle.transform.GetChild(0).rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);

        foreach (var t in bounces)
        {
            // Copied per iteration, so each delayed bounce keeps its own scale rather than the
            // final one.
            var scale2 = scale;
            Co.Wait(t * riseTime - 0.025f).Then(() => BounceObstacle(obstacle.transform, scale2, obstacleType));
            scale += 0.2f;
        }

        var shadow = obstacle.GetComponentInChildren<DecalProjector>();

        // The obstacle and its shadow start invisible and grow over 0.2 s, with the shadow
        // reaching half strength.
        shadow.fadeFactor = 0;
        obstacle.transform.SetScaleXYZ(0);

        Co.Animate(0.2f,
            f =>
            {
                shadow.fadeFactor = f * 0.5f;
                obstacle.transform.SetScaleXYZ(f);
            },
            Co.Ease.Linear);
        
        obstacle.transform.position = bounceCurve.curve.Evaluate(0);
        obstacle.transform.GetChild(1).localEulerAngles += Vector3.up * pipe.rotation;

        Co.Animate(riseTime,
            f =>
            {
                // Lifted by radius so the obstacle rides on the curve. The inner child spins from
                // 0 to 2000 degrees over the rise, then pipe.rotation is added to its yaw. The
                // obstacle is destroyed when the rise ends.
                obstacle.transform.position = bounceCurve.curve.Evaluate(f) + Vector3.up * obstacleType.radius;
                obstacle.transform.GetChild(0).GetChild(0).SetLocalRotation(f.Lerp(0, 2000));
                obstacle.transform.GetChild(0).GetChild(0).localEulerAngles += Vector3.up * pipe.rotation;
            })
            .Then(() =>
            {
                Destroy(obstacle);
            });

        foreach (JumpingBeginnerLevel4.Bounce bounce in bounceCurve.bounces)
        {
            // Coins use the coin sound; others use the high or low bounce sound. Pitch is
            // randomised between 0.9 and 1.1.
            var clip = new SFX.Clip()
            {
                clip = obstacleType.isCoin ? coinSound : (obstacleType.highBounce ? highBounceSound : lowBounceSound),
                volume = bounce.volume,
                pitch = Random.Range(0.9f, 1.1f)
            };

            var soundRoutine = Co.Wait(bounce.time * riseTime)
                    .Then(() =>
                    {
                        // Position is read when the cue plays, so the sound comes from where the
                        // obstacle is then.
                        clip.worldPosition = obstacle.transform.position;
                        SFX.PlayClip(clip);
                    });
            
            // If its coin, stop sounds after the coin is collected.
            if (obstacleType.isCoin)
            {
                Co.WaitUntil(() => !obstacle.GetChild(0).GetChild(0).GetChild(0))
                    .Then(() => {
                        soundRoutine?.Stop();
                    });
            }
        }
    }

    /// <summary>
    /// Re-aligns child 0 to the ground normal, then squashes its Y from 1 to squashScale over 0.1
    /// s.
    /// </summary>
    public void BounceObstacle(Transform obstacle, float squashScale, Obstacle obstacleData)
    {
        RaycastHit hit;
        Physics.Raycast(obstacle.transform.position, Vector3.down, out hit);
        obstacle.GetChild(0).rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);

        Co.Animate(0.1f,
                f =>
                {
                    obstacle.GetChild(0).SetScaleY(f.Lerp(1, squashScale));
                },
                Co.Ease.Squash);

        // The smoke puff appears only when the obstacle has more than one child. It is placed
        // radius units below the centre, and smokePoof indexes smokePoofs.
        if (obstacle.childCount > 1)
        {
            smokePoofs[obstacleData.smokePoof].transform.position = obstacle.position + Vector3.down * obstacleData.radius;
            smokePoofs[obstacleData.smokePoof].Play();
        }
    }

    public bool showDebugSphere = false;
    public bool wireSphere = false;

    private void OnDrawGizmosSelected()
    {
        if (!showDebugSphere)
        {
            return;
        }

        if (wireSphere)
        {
            // The sphere radius is the distance from the last camera preset to levelDuckPosition.
            Gizmos.DrawWireSphere(levelDuckPosition.transform.position,
                Vector3.Distance(cameraAngles.Last().position, levelDuckPosition.transform.position));
        }
        else
        {
            Gizmos.DrawSphere(levelDuckPosition.transform.position,
                Vector3.Distance(cameraAngles.Last().position, levelDuckPosition.transform.position));
        }
    }

    Vector3 camVelocity;
    float camRotVelocity;

    CameraAngle cameraAngle;
    float difficulty = 0;

    bool movingCameraMode = false;

    int fireCount;

    protected override void Update()
    {
        base.Update();

        if (jumpingBeginnerDuck.dead)
        {
            return;
        }

        // One unit per 100 seconds: from 0, difficulty passes 0.25 after 25 seconds.
        difficulty += Time.deltaTime / 100f;

        // pipeCount is rebuilt each frame: 1 up to 0.25, 2 above 0.25, 3 above 0.5. It also picks
        // cameraAngles[pipeCount - 1].
        pipeCount = 1;

        if (difficulty > 0.25f)
        {
            pipeCount = 2;
        }

        if (difficulty > 0.5f)
        {
            pipeCount = 3;
        }

        cameraAngle = cameraAngles[pipeCount - 1];

        if (pipeCount == 3)
        {
            // Once three pipes are in use the pipe object stays active, because only Start
            // deactivates it.
            pipe.SetActive(true);
        }

        movingCameraMode = difficulty > 0.75f;

        if (movingCameraMode)
        {
            // The orbit speed rises from 0 to 5 degrees per second between difficulty 0.75 and 1.
            // At 0.85 that is 2 degrees per second, in the negative direction.
            CameraFinder.main.transform.RotateAround(jumpingBeginnerDuck.transform.position, Vector3.up, Time.deltaTime * -difficulty.Remap(0.75f, 1f, 0, 5));
        }
        else
        {
            // Only position and yaw ease toward the preset; pitch and roll keep their current
            // values and the clip plane snaps.
            CameraFinder.main.transform.position = Vector3.SmoothDamp(CameraFinder.main.transform.position, cameraAngle.position, ref camVelocity, 1f);

            float camRot = Mathf.SmoothDampAngle(CameraFinder.main.transform.eulerAngles.y, cameraAngle.rotation.y, ref camRotVelocity, 1f);
            Vector3 euler = CameraFinder.main.transform.eulerAngles;
            euler.y = camRot;
            CameraFinder.main.transform.eulerAngles = euler;
            CameraFinder.main.nearClipPlane = cameraAngle.clippingPlane;
        }
        
        // Keep fred facing the camera, not the other way around.
        var camToFred = fred.transform.position.WithY(0) - CameraFinder.main.transform.position.WithY(0);
        var camToDuck = jumpingBeginnerDuck.rigidbody.transform.position.WithY(0) - CameraFinder.main.transform.position.WithY(0);

        // The sign of the cross product dotted with camera forward tells which side of the
        // camera-to-fred line the duck is on. A zero result leaves the scale unchanged.
        var sideNormal = Vector3.Cross(camToFred.normalized, camToDuck.normalized);
        var camForward = CameraFinder.main.transform.forward;
        var checkCross = Vector3.Dot(sideNormal, camForward);
        if (checkCross > 0)
        {
            fred.transform.SetScaleX(-1);
        }
        else if (checkCross < 0)
        {
            fred.transform.SetScaleX(1);
        }
        // Keep fred facing the camera, not the other way around.


        timeUntilSpawn -= Time.deltaTime;

        // Field of view is forced to 26 every frame.
        CameraFinder.main.fieldOfView = 26;

        if (timeUntilSpawn < 0)
        {
            SpawnObstacle(pipes[Random.Range(0, pipeCount)]);
            TrainingGame.GetInstance<JumpingBeginner>().AddXp(1);
            fireCount++;

            // The spawn interval maps difficulty 0 to 0.25 onto 3 to 2 s, 0.25 to 0.5 onto 2 to
            // 1.5 s, and 0.5 to 1 onto 1.5 to 0.75 s. Difficulty 0.1 gives 2.6 s.
            timeUntilSpawn = difficulty.Remap(0, 0.25f, 3, 2);
            if (difficulty > 0.25f)
            {
                timeUntilSpawn = difficulty.Remap(0.25f, 0.5f, 2f, 1.5f);
            }

            if (difficulty > 0.5f)
            {
                timeUntilSpawn = difficulty.Remap(0.5f, 1f, 1.5f, 0.75f);
            }

            // After ten spawns, only every tenth spawn shows a message. The interval is already
            // set, so returning here skips only the message.
            if (fireCount > 10 && fireCount % 10 != 0)
                return;

            string message = fireCount.ToString() + "!";
            string[] phrases = new string[] { "Lets see you dodge this!", "That's 2 objects sent!", "Watch the bounce!", "That's 4 objects!", "5 objects!", "6 objects!", "7 objects!", "8 objects!", "9 objects!", "Let's make this a bit harder" };

            // The first ten spawns use phrases[fireCount - 1]; later tenths show the plain count,
            // such as "20!".
            if (fireCount <= 10)
            {
                message = phrases[fireCount - 1];
            }

            fred.Say(message, 2f);
        }
    }

    protected override void OpenChest()
    {
        waterPrizeChest.PlainOpen();
    }
}
