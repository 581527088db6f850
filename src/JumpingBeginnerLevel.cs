using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

/// <summary>
/// Shared per-level behaviour: the trainer idle, a chest every 30 seconds, death handling and coin
/// flights.
/// </summary>
public class JumpingBeginnerLevel : MonoBehaviour
{
    public float overTimeJumpHeightReduction = 0.05f;
    public float gravityScale = 3;
    public float jumpForce = 5;
    public float jumpMinimumForce = 3;
    public float airSpeed = 2.25f;

    public float gameSpeed;
    public float cameraSmoothSpeed = 0.1f;
    public float cameraXShift = 2;
    public float cameraYShift = 0.5f;

    public GameObject levelCameraLocation;

    public GameObject levelDuckPosition;

    public GameObject[] cameraTrackingObjects;

    public bool allowedToDoubleJump;

    [HideInInspector]
    public float gameLevelProgress;
    public float xpMultiplier;

    public GameObject playerDuck;

    public Animator fredAnimator;
    public InGameTrainer fred;
    public Transform fredGraphic;

    public WaterPrizeChest waterPrizeChest;
    
    protected float chestTimer;

  
    internal JumpingBeginnerDuck jumpingBeginnerDuck;

    public AnimationCurve coinYCurve;
    /// <summary>
    /// Subclasses override this when the duck body is driven by a different rigidbody.
    /// </summary>
    internal virtual Vector3 duckPosition => jumpingBeginnerDuck.rigidbody.transform.position;

    public ParticleSystem splash;

    public AnimationCurve coinBounce;
    private void Awake()
    {
        jumpingBeginnerDuck = playerDuck.GetComponent<JumpingBeginnerDuck>();
    }

    public void ActiveGame(bool value)
    {
        gameObject.SetActive(value);
    }

    protected virtual void Start()
    {
        // The trainer idle starts 15 frames late, after the other Start calls have run.
        Co.WaitForFrames(15).Then(() =>
        {
            fredAnimator.Play("IdleBob");
        });
    }

    protected virtual void Update()
    {
        fredGraphic.Billboard();

        // Once dead, the chest timer stops, so no chests open after a fall.
        if (dead)
            return;

        chestTimer += Time.deltaTime;
        // One chest every 30 seconds of live play. The timer restarts at 0, so leftover time is
        // dropped.
        if(chestTimer > 30f) 
        {
            chestTimer = 0;
            OpenChest();
        }
    }

    public static Vector3 GetMidpoint(Vector3 a, Vector3 b)
    {
        float midX = (a.x + b.x) / 2;
        float midY = (a.y + b.y) / 2;
        float midZ = (a.z + b.z) / 2;
        return new Vector3(midX, midY, midZ);
    }

    protected virtual void OpenChest()
    {
        waterPrizeChest.Init(waterPrizeChest.BeginnerDropTable().Roll());
        waterPrizeChest.Open(1, false);
    }

    /// <summary>
    /// Editor helper that previews the camera framing from the level's own settings, with no game
    /// running. It mirrors UpdateCameraLookAtRotation.
    /// </summary>
    public void TestCamera()
    {
        CameraFinder.main.transform.position = levelCameraLocation.transform.position;

        Vector3 playerDuckPos = levelDuckPosition.transform.position;

        var list = cameraTrackingObjects.Select((x) => x.transform.position).ToList();
        list.Add(playerDuckPos);

        var direction = (CalculateMidPoint(list) + transform.right * cameraXShift + transform.up * cameraYShift) - CameraFinder.main.transform.position;

        var rotation = Quaternion.LookRotation(direction);

        CameraFinder.main.transform.rotation = rotation;
    }

    Vector3 CalculateMidPoint(List<Vector3> positions)
    {
        return positions.Aggregate(default(Vector3), (Vector3 current, Vector3 position) => current + position) / positions.Count;
    }

    private bool dead;
    /// <summary>
    /// Guarded so repeated hits trigger game over only once. The velocity is cleared after Fall so
    /// the body does not keep drifting.
    /// </summary>
    public void KillDuck()
    {
        if (dead)
            return;
        dead = true;
        RumbleManager.QuietFast();
        jumpingBeginnerDuck.Fall();
        jumpingBeginnerDuck.rigidbody.velocity = Vector3.zero;
        TrainingGame.instance.GameOver(1);
    }

    /// <summary>
    /// The coin flies for 1 second toward the duck's live position, which is re-read each frame,
    /// then is collected. magnetRadius 0 stops the coin's own magnet from pulling it off this path.
    /// </summary>
    public void SpawnCoin(float delay, Vector3 position)
    {
        Co.Wait(delay).Then(() =>
        {
            var coin = ResourcesCache.Instantiate("Coin");
            coin.transform.parent = gameObject.transform;
            coin.GetComponent<Coin>().magnetRadius = 0;

            Co.Animate(1,
                 f =>
                 {
                     coin.transform.position = f.Lerp(position, duckPosition);
                     coin.transform.position += Vector3.up * coinYCurve.Evaluate(f);
                 }, Co.Ease.InOut).Then(() =>
                 {
                     coin.GetComponent<Coin>().CollectCoin();
                 });

        });
    }

    public void SpawnCoin(float delay, Vector3 position, Transform tracker)
    {
        Co.Wait(delay).Then(() =>
        {
            var coin = ResourcesCache.Instantiate("Coin");
            coin.transform.parent = gameObject.transform;
            coin.GetComponent<Coin>().magnetRadius = 0;

            Co.Animate(1,
                 f =>
                 {
                     coin.transform.position = f.Lerp(position, tracker.position);
                     coin.transform.position += Vector3.up * coinYCurve.Evaluate(f);
                 }, Co.Ease.InOut).Then(() =>
                 {
                     coin.GetComponent<Coin>().CollectCoin();
                 });

        });
    }

    /// <summary>
    /// This variant neither collects the coin nor zeroes its magnet, so pickup is left to the coin
    /// itself.
    /// </summary>
    public void SpawnCoin(float delay, Vector3 position, Vector3 endPosition)
    {
        Co.Wait(delay).Then(() =>
        {
            var coin = ResourcesCache.Instantiate("Coin");
            coin.transform.parent = gameObject.transform;

            Co.Animate(1,
                 f =>
                 {
                     coin.transform.position = f.Lerp(position, endPosition);
                     coin.transform.position += Vector3.up * coinYCurve.Evaluate(f);
                 }, Co.Ease.InOut);

        });
    }

    /// <summary>
    /// The coin drops 5 units onto the spot along the coinBounce curve. The splash at 0.45 s is
    /// timed to land partway through the 1 s fall.
    /// </summary>
    public GameObject PlaceCoin(Vector3 position)
    {
        var coin = ResourcesCache.Instantiate("Coin");
        coin.transform.parent = gameObject.transform;

        Co.Animate(1,
                f =>
                {
                    coin.transform.position = f.Lerp(position + Vector3.up * 5, position);
                }, coinBounce);

        Co.Wait(0.45f).Then(() =>
        {
            splash.transform.position = position;
            splash.Play();
        });

        return coin.gameObject;
    }
}
