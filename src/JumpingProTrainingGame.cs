/*
 * Handles scoring and the end of a run. Each cleared flume group earns XP scaled by a growing
 * distance multiplier, rings earn a flat amount, and game over happens only once.
 */
using UnityEngine;
using Mivoza;

public class JumpingProTrainingGame : TrainingGame
{
    public float xpRate;
    private float xpDistanceMultiplier;
    private bool dead;

    protected override void Start()
    {
        base.Start();
        xpDistanceMultiplier = 1;
    }
    
    public void AddXpForFlumeGroup(FlumeGroup group)
    {
        if (!playing) 
            return;
        // XP is piece count × distance multiplier × xpRate, doubled for gold groups, times
        // gameLevel remapped from 0..4 to 1..2.
        AddXp(group.GetFlumes().Count * xpDistanceMultiplier * xpRate * (group.gold ? 2 : 1) * ExtensionMethods.Remap(gameLevel, 0, 4, 1, 2), JumpingProDuck.instance.rb.position + Vector3.up * 0.5f, false, 1, 0.5f);
        // The multiplier rises 0.1 per group while below 1.5.
        if (xpDistanceMultiplier < 1.5f)
            xpDistanceMultiplier += 0.1f;
    }

    public void AddRingXp()
    {
        if (!playing)
            return;
        AddXp(5, JumpingProDuck.instance.rb.position + Vector3.up * 0.5f, false, 1, 0.5f);
    }

    public void EndGame()
    {
        // The dead flag makes repeat calls no-ops; the camera stops following, and GameOver runs a
        // second later.
        if(dead)
            return;
        dead = true;
        CameraFinder.main.GetComponent<JumpingProCamera>().enabled = false;
        print("game over!");
        Co.Wait(1)
            .Then(() =>
            {
                print("really game over");
                GameOver(false);
            });
    }
}
