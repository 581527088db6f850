/*
 * Runs a mole-squashing level. Update makes the camera follow the duck and advances a clock scaled
 * by a gameSpeed that keeps rising, spawning a mole each time the clock passes moleSpawnRate. Each
 * Mole reports back through HitMole, which ends the game and throws the duck, or through
 * JumpedOnMole. JumpedOnMole builds a combo that sets bounce pitch, coin count and bonus XP. Start
 * scales gameSpeed by level progress, resets the combo on every landing and spawns two moles.
 */
using System;
using System.Linq;
using UnityEngine;
using Mivoza;

public class JumpingBeginnerLevel5 : JumpingBeginnerLevel
{
    [Space(20)]
    public GameObject molePrefab;
    public GameObject moleSpawnObject;
    public GameObject[] moleSpawnLocations;
    public GameObject playingGround;
    public float moleSpawnRate;
    public float gameSpeedIncrease = 0.01f;
    public float clock;
    int totalMoleCount;
    /// <summary>
    /// Spawned minus squashed. The two moles from Start do not pass through totalMoleCount, so they
    /// are not counted here.
    /// </summary>
    int moleInScene => totalMoleCount - moleSquashCount;
    int moleSquashCount;
    int moleCombo;

    public AudioClip bounceSound;

    Vector3 cameraSpeed;
    public Vector3 offset;
    internal float difficulty;

    protected override void Update()
    {
        base.Update();

        if (!jumpingBeginnerDuck.dead)
        {
            CameraFinder.main.transform.position
                = Vector3.SmoothDamp(
                    current: CameraFinder.main.transform.position,
                    target: GetMidpoint(duckPosition.WithY(0), levelDuckPosition.transform.position) + offset,
                    currentVelocity: ref cameraSpeed,
                    smoothTime: cameraSmoothSpeed);
        }

        if (!TrainingGame.instance.playing) { return; }

        // The clock runs faster as gameSpeed grows, so real time between spawns shrinks. With
        // moleSpawnRate 3 and gameSpeed 1.5, a mole appears every 2 seconds.
        clock += Time.deltaTime * gameSpeed;
        gameSpeed += this.gameSpeedIncrease * Time.deltaTime;

        // Rises 0.0075 per second and reaches the cap of 1 after about 133 seconds. Mole reads it
        // to scale its speed.
        difficulty += Time.deltaTime * (0.75f / 100f);
        difficulty = difficulty.Min(1);

        if (clock >= moleSpawnRate)
        {
            clock = 0;
            // The clock has already reset, so a skipped spawn is retried only after a full
            // interval.
            if (moleInScene > 8) { Debug.Log("Max moles hit"); return; }
            else { 
                totalMoleCount++;
                SpawnMole();
                string hintText = totalMoleCount + "!";
                string[] texts = new[]
                {
                    "Squash these pests for me",
                    "That's it, keep going",
                };

                if (totalMoleCount == 1) { hintText = texts[0];}
                if (totalMoleCount == 5) { hintText = texts[1]; }

                if (totalMoleCount == 1 || totalMoleCount == 5) { fred.Say(hintText, 3); }
            }
        }
    }

    void SpawnMole()
    {
        var nearestMoleSpawnPoint = moleSpawnLocations
            .OrderByDescending(point => Vector3.Distance(duckPosition, point.transform.position)).Take(3).Random();

        var mole = Instantiate(molePrefab, nearestMoleSpawnPoint.transform.position, Unity.Mathematics.quaternion.identity, moleSpawnObject.transform).GetComponent<Mole>();

        var localPos = mole.graphic.transform.localPosition;
        // New moles begin with the graphic at underground height.
        localPos.y = mole.underGroundHeight;
        mole.graphic.transform.localPosition = localPos;
        mole.jumpingBeginnerLevel5 = this;
        mole.playingGround = playingGround;
    }

    public void HitMole(Mole mole)
    {
        if (jumpingBeginnerDuck.invincible) { return; }

        // Hit feel
        RumbleManager.Regular();
        playerDuck.GetComponent<JumpingBeginnerDuck>().Fall();
        playerDuck.GetComponent<JumpingBeginnerDuck>().rigidbody.velocity = default;
        TrainingGame.instance.GameOver(1);

        // Throw Player
        var distance = this.duckPosition - mole.transform.position;
        // Throws the duck 10 units along the unit vector from mole to duck, plus 5 up. The
        // rigidbody is lerped there over 0.5 s and then the duck is deactivated.
        var direction = distance.normalized * 10f + Vector3.up * 5f;
        Vector3 duckStartPos = this.duckPosition;
        Vector3 duckEndPos = this.duckPosition + direction;
        Co.Animate(0.5f, f =>
        {
            this.jumpingBeginnerDuck.rigidbody.position = f.Lerp(duckStartPos, duckEndPos);
        }, Co.Ease.Linear).Then(() => this.jumpingBeginnerDuck.gameObject.SetActive(false));

        mole.PopUp(true);

        jumpingBeginnerDuck.deadByForce = true;
    }

    public void JumpedOnMole(Mole mole, bool underground)
    {
        moleCombo++;
        // The combo is capped at 5. Remap(1,6,1,1.5) gives pitch 1.0 at combo 1 and 1.4 at combo
        // 5.
        moleCombo = moleCombo.Min(5);
        jumpingBeginnerDuck.LandedOnMole();

        Mivoza.SFX.PlayClip(this.bounceSound, mole.transform.position).pitch = moleCombo.Remap(1, 6, 1, 1.5f);

        // A buried mole still bounces the duck and raises the combo, but it is not squashed and
        // pays no coins or XP.
        if (underground) { return; }

        moleSquashCount++;

        for (int i = 0; i < moleCombo; i++)
        {
            // One coin per combo step. Combo 3 calls SpawnCoin with 0.2, 0.4 and 0.6.
            SpawnCoin(i * 0.2f + 0.2f, fredGraphic.transform.position + Vector3.up * 1);
        }

        // Bonus XP is 1 at combo 1, rising by 0.5 per step to 3 at combo 5.
        TrainingGame.GetInstance<JumpingBeginner>().BonusXp(1 + (moleCombo - 1) * 0.5f);

        Co.Wait(1).Then(mole.PopDown).Wait(1).Then(() => Destroy(mole.gameObject));

        string hintText = moleSquashCount + "!";
        string[] texts = new[]
        {
            "Well done!",
            "That's 1 mole squashed!",
            "Watch the mounds!",
            "That's 4 moles!",
            "5 moles!",
            "6 moles!",
            "7 moles!",
            "8 moles!",
            "9 moles!",
        };

        // Squash counts 1 to 9 use table entry count-1. From 10 on, the hint is just the number
        // followed by "!".
        if (moleSquashCount < 10) { hintText = texts[moleSquashCount - 1]; }

        fred.Say(hintText, 2);
    }

    protected override void Start()
    {
        gameSpeed = TrainingGame.instance.gameLevelProgress.Lerp(gameSpeed * 0.8f, gameSpeed * 1.2f);

        // The combo resets whenever the duck's landed event fires.
        jumpingBeginnerDuck.landed += () => { moleCombo = 0; };

        // Spawn 2 moles to start with
        SpawnMole();
        SpawnMole();
    }
}
