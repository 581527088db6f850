/*
 * A prize chest with several ways to open, each of which rolls a reward from the beginner drop
 * table before calling the base open. Open lifts the chest, opens it, closes it and lowers it on a
 * timed chain. It flags isAnimating throughout, so WaterAnimationOpen will not start its Animator
 * clip mid-chain. PlainOpen and WaterOpen skip the motion, and only PlainOpen closes by itself.
 */
using UnityEngine;
using Mivoza;

public class WaterPrizeChest : PrizeChest
{
    public bool isAnimating = false;
    public ParticleSystem splash;
    public AudioClip splashAudio;

    public void PlayParticleSystem() {
        splash.Play();
        PlaySplash();
    }

    /// <summary>
    /// The speed and unscaled arguments are ignored; the base open always gets 1 and false. The
    /// sequence is a 1.5 s elastic rise of 2 units, open, a 2.9 s wait, close, a 0.2 s wait, then a
    /// 0.4 s linear return.
    /// </summary>
    public override void Open(float speed = 1, bool unscaled = false)
    {
        var newPosition = gameObject.transform.position + (Vector3.up * 2);
        var oldPosition = gameObject.transform.position;

        isAnimating = true;

        Co.Animate(1.5f, f =>
        {
            gameObject.transform.position = f.Lerp(oldPosition, newPosition);
        }, Co.Ease.OutElastic)
            .Then(() => 
            {
                Init(BeginnerDropTable().Roll());
                base.Open(1,false);
            })
            .Wait(2.9f)
            .Then(Close)
            .Wait(0.2f)
            .Animate(0.4f, f => 
            {
                gameObject.transform.position = f.Lerp(newPosition, oldPosition);
            }, Co.Ease.Linear)
            .Then(() =>
            {
                isAnimating = false;
            });
    }

    public void PlainOpen()
    {
        Init(BeginnerDropTable().Roll());
        base.Open();
        Co.Wait(2.9f).Then(Close);
    }

    public void WaterAnimationOpen()
    {
        // Close runs even when the chest is animating; only the Animator clip is skipped in that
        // case.
        Close();
        Debug.Log($"IsAnimating {isAnimating}");
        if(isAnimating)
        { return; }

        gameObject.GetComponent<Animator>().Play("WaterChuckChest");
    }
    
    public void WaterOpen()
    {
        Init(BeginnerDropTable().Roll());
        base.Open();
    }

    public void PlaySplash() {
        // Pitch is randomized between 0.8 and 1.2 so repeated splashes sound different.
        Mivoza.SFX.PlayClip(splashAudio, transform.position).pitch = UnityEngine.Random.Range(0.8f, 1.2f);
    }
}
