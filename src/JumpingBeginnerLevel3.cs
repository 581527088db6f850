/*
 * Runs a wave-dodging level. A clock advances by gameSpeed each frame while gameSpeed grows
 * linearly, and each time the clock reaches waveDelay a batch of wave makers fires. The batch size
 * comes from difficulty, which counts seconds played on top of a start value set from level
 * progress in Start. Each firing shows a message, awards XP, and places a coin ahead of the first
 * chosen maker if it has none.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;
using Mivoza;
using Random = UnityEngine.Random;

public class JumpingBeginnerLevel3 : JumpingBeginnerLevel
{
    [Space(20)]
    [FormerlySerializedAs("electricPylons")]
    public List<WaveMaker> waveMakers;

    [FormerlySerializedAs("electricFireDelay")]
    public int waveDelay = 35;
    public float currentClock;

    public float gameSpeedIncrease = 10;

    public int waveCountRoundIncreaseDelay = 5;
    public float waveSpeed = 4;

    WaveMaker previousPylon1;
    WaveMaker previousPylon2;
    WaveMaker currentPylon1;
    WaveMaker currentPylon2;

    int fireCount;
    Vector3 cameraSpeed;
    public Vector3 offset;
    public float difficulty;

    protected override void Update()
    {
        base.Update();

        if (jumpingBeginnerDuck.dead)
        {
            return;
        }

        // The camera eases toward the midpoint of the ground-level duck position and the level
        // duck anchor, plus offset.
        CameraFinder.main.transform.position = Vector3.SmoothDamp(CameraFinder.main.transform.position,
            GetMidpoint(duckPosition.WithY(0), levelDuckPosition.transform.position) + offset,
            ref cameraSpeed,
            cameraSmoothSpeed);

        // At gameSpeed 1 and waveDelay 35, a wave fires every 35 seconds, and sooner as gameSpeed
        // grows.
        currentClock += Time.deltaTime * gameSpeed;
        gameSpeed += gameSpeedIncrease * Time.deltaTime;

        difficulty += Time.deltaTime;

        if (currentClock >= waveDelay)
        {
            currentClock = 0;
            ++fireCount;

            // Past 10 the count climbs by two per wave: fireCount 12 shows 10 + 2 * 2 = 14.
            string message = (fireCount.Min(10) + (fireCount - 10).Max(0) * 2).ToString() + "!";
            string[] phrases = new string[] { "Lets see you dodge this!", "That's 2 waves sent!", "Watch the waves!", "That's 4 waves!", "5 waves!", "6 waves!", "7 waves!", "8 waves!", "9 waves!", "Keep it up" };

            if (fireCount < 11)
            {
                message = phrases[fireCount - 1];
            }

            fred.Say(message, 1f);
            TrainingGame.GetInstance<JumpingBeginner>().AddXp(1);
            
            // The arms are tested top down. Difficulty 45 gives 4 waves, while 55 gives 2.
            int fireWaveCount = difficulty switch
            {
                > 95 => 6,
                > 90 => 5,
                > 80 => 4,
                > 60 => 3,
                > 50 => 2,
                > 40 => 4,
                > 35 => 3,
                > 20 => 2,
                _ => 1
            };
            var waves = waveMakers.RandomMultiple(fireWaveCount).ToArray();

            // The coin sits 1.5 units in front of and 0.4 below the first chosen maker. It is only
            // placed when that maker holds no coin.
            if (!waves[0].coin)
            {
                waves[0].coin = PlaceCoin(waves[0].transform.position + waves[0].transform.forward * 1.5f + Vector3.down * 0.4f);
            }

            int i = 0;
            foreach (var pylon in waves)
            {
                // Above difficulty 50 the waves are staggered 0.2 s apart; otherwise all fire in
                // the same frame.
                if (difficulty > 50)
                {
                    Co.Wait(i * 0.2f).Then(() =>
                    {
                        pylon.CreateWave();
                    });
                }
                else
                {
                    pylon.CreateWave();
                }

                ++i;
            }
        }
    }

    protected override void OpenChest()
    {
        waterPrizeChest.WaterAnimationOpen();
    }

    protected override void Start()
    {
        base.Start();

        gameSpeed = TrainingGame.instance.gameLevelProgress.Lerp(gameSpeed * 0.8f, gameSpeed * 1.2f);
        gameSpeedIncrease = TrainingGame.instance.gameLevelProgress.Lerp(gameSpeedIncrease * 1f, gameSpeedIncrease * 1.4f);

        difficulty = TrainingGame.instance.gameLevelProgress.Lerp(0f, 25f);

        waveMakers.ForEach(x => x.waveSpeed = waveSpeed);

        
        // The clock starts at two thirds of waveDelay, so with 35 the first wave needs only about
        // 11.7 more units.
        this.currentClock =  waveDelay / 1.5f;
        // Gives every wave maker a reference back to this level.
        waveMakers.ForEach(x => x.jumpingBeginnerLevel3 = this);
    }
}
