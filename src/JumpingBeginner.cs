using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mivoza;
using UnityEngine;
using ch.sycoforge.Decal;
using GameAnalyticsSDK;

/// <summary>
/// Camera rig for the jump-rope minigame. Picks the level script for gameLevel, places itself and
/// the duck there, and batches experience into periodic awards.
/// </summary>
public class JumpingBeginner : TrainingGame
{
    public List<JumpingBeginnerLevel> levelScripts;
    private GameObject playerDuck;
    private float cameraSmoothSpeed;
    private float cameraXShift;
    private float cameraYShift;
    private GameObject[] cameraTrackingObjects;
    private float duckStartHeight;
    private float duckStartDistanceFromCam;

    private JumpingBeginnerLevel currentLevelScript;

    float xpGain;
    float timeSinceXpGain;

    public AnimationCurve xpCurve;

    public JumpingBeginnerLevel jumpingBeginnerLevel;
    private void Start()
    {
        base.Start();
        Mole.hit = false;

        // gameLevel indexes levelScripts directly, so the list must hold an entry for every level
        // this game can start on.
        jumpingBeginnerLevel = levelScripts[gameLevel];
        currentLevelScript = jumpingBeginnerLevel;

        transform.position = currentLevelScript.levelCameraLocation.transform.position;
        transform.rotation = currentLevelScript.levelCameraLocation.transform.rotation;
        transform.localScale = currentLevelScript.levelCameraLocation.transform.localScale;

        cameraSmoothSpeed = currentLevelScript.cameraSmoothSpeed;
        cameraXShift = currentLevelScript.cameraXShift;
        cameraYShift = currentLevelScript.cameraYShift;
        cameraTrackingObjects = currentLevelScript.cameraTrackingObjects;

        // Deactivates every level first, then reactivates only the chosen one, so exactly one
        // level object is live.
        levelScripts.ForEach((x) => x.ActiveGame(false));
        jumpingBeginnerLevel.ActiveGame(true);

        playerDuck = jumpingBeginnerLevel.playerDuck;

        playerDuck.transform.position = currentLevelScript.levelDuckPosition.transform.position;
        playerDuck.transform.rotation = currentLevelScript.levelDuckPosition.transform.rotation;

        // The duck's starting height and z are captured once and later pinned in
        // UpdateCameraLookAtRotation, so only the duck's x moves the look-at target.
        duckStartHeight = playerDuck.GetComponentInChildren<CapsuleCollider>().transform.position.y;
        duckStartDistanceFromCam = playerDuck.GetComponentInChildren<CapsuleCollider>().transform.position.z;


        if (gameLevel != 2) //rope level isn't looking pretty at the start
            UpdateCameraLookAtRotation(true);
    }

    private void Awake()
    {
        base.Awake();

        skill = Duck.Skill.Jumping;
        pro = false;
    }

    float gameTime;
    private void Update()
    {
        base.Update();
        if (!playing)
            return;

        gameTime += Time.deltaTime;

        //update level scripts
        currentLevelScript.gameLevelProgress = gameLevelProgress;

        // One second of play is worth 1/30 of the XP gap at the current level, before curve
        // scaling.
        float percentGainPerSecond = SaveData.profile.mainDuck.stats.GetXPGapAtLevel(Duck.Skill.Jumping) * Time.deltaTime / 30f;
        // The curve is sampled by time over the first 45 seconds, e.g. 22.5 s samples it at 0.5,
        // and past 45 s it stays at its end value.
        xpGain += percentGainPerSecond * xpCurve.Evaluate(gameTime.InverseLerp(0, 45));
        timeSinceXpGain += Time.deltaTime;

        // The best score is the rounded survival time in seconds, raised every frame, so it is
        // kept even if the run ends abruptly.
        SaveData.profile.jumpingBeginnerBestScore = SaveData.profile.jumpingBeginnerBestScore.Max(gameTime.RoundToInt());

        //xp particles
        if (timeSinceXpGain > 5)
        {
            AddXp(xpGain, jumpingBeginnerLevel.duckPosition + Vector3.up);
            xpGain = 0;
            timeSinceXpGain = 0;
        }
    }

    /// <summary>
    /// A bonus of multiplier/30 of the XP gap is added, then flushed if the total reaches at least
    /// 1.
    /// </summary>
    public void BonusXp(float multiplier)
    {
        xpGain += SaveData.profile.mainDuck.stats.GetXPGapAtLevel(Duck.Skill.Jumping) / 30f * multiplier;
        AddXp(1);
    }

    /// <summary>
    /// The multiplier scales the whole pending amount, not only new gain. Totals under 1 after
    /// scaling stay pending, multiplied, for the next call.
    /// </summary>
    public void AddXp(float multiplier = 1)
    {
        xpGain *= multiplier;
        if (xpGain < 1)
            return;

        AddXp(xpGain, jumpingBeginnerLevel.duckPosition + Vector3.up);
        xpGain = 0;
        timeSinceXpGain = 0;
    }

    public override void GameOver(bool a)
    {
        // Pending XP is paid out before the base game-over runs, so a run ending mid-interval
        // loses nothing.
        AddXp(xpGain, jumpingBeginnerLevel.duckPosition + Vector3.up);
        xpGain = 0;

        base.GameOver(false);
    }

    public override void GameOver(float delay)
    {
        AddXp(xpGain, jumpingBeginnerLevel.duckPosition + Vector3.up);
        xpGain = 0;

        base.GameOver(delay);
    }


    /// <summary>
    /// Plain average of the points. An empty list divides by zero count.
    /// </summary>
    Vector3 CalculateMidPoint(List<Vector3> positions)
    {
        return positions.Aggregate(default(Vector3), (Vector3 current, Vector3 position) => current + position) / positions.Count;
    }

    /// <summary>
    /// Aims the camera at the average of the tracked objects and the duck, offset along the
    /// camera's own right and up axes. quick snaps, otherwise it slerps by cameraSmoothSpeed per
    /// call.
    /// </summary>
    public void UpdateCameraLookAtRotation(bool quick)
    {
        Vector3 playerDuckPos = playerDuck.GetComponentInChildren<CapsuleCollider>().transform.position;
        playerDuckPos.y = duckStartHeight;
        playerDuckPos.z = duckStartDistanceFromCam;

        var list = cameraTrackingObjects.Select((x) => x.transform.position).ToList();
        list.Add(playerDuckPos);

        var direction = (CalculateMidPoint(list) + transform.right* cameraXShift + transform.up * cameraYShift) - transform.position;

        var rotation = Quaternion.LookRotation(direction);

        if(quick)
            transform.rotation = rotation;
        else
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, cameraSmoothSpeed);
        
        Debug.Log("Look at");     
    }


    public void Shake(float duration)
    {
        StartCoroutine(ShakeEnumerator(duration, 0.1f));
    }

    /// <summary>
    /// Jitters the position up to ±magnitude on each axis every frame, then restores the position
    /// captured at the start. Camera moves made during the shake are overwritten.
    /// </summary>
    public IEnumerator ShakeEnumerator(float duration, float magnitude)
    {
        Vector3 orignalPosition = transform.position;

        float elapsed = 0.0f;

        while (elapsed < duration)
        {
            float x = Random.Range(-1f, 1f) * magnitude;
            float y = Random.Range(-1f, 1f) * magnitude;
            float z = Random.Range(-1f, 1f) * magnitude;

            var move = new Vector3(x, y, z);

            transform.position = orignalPosition + move;

            elapsed += Time.deltaTime;

            yield return 0;
        }

        transform.position = orignalPosition;
    }
}
