/*
 * Animates a shop character and voices its lines. Update bobs and wobbles it around its starting
 * position using noise, while self-rescheduling Co chains drive the blinking and mouth movement.
 * Speak waits for scene transitions to finish, then calls the virtual ShowNextMessage, which is
 * empty here. A subclass calls ShowMessage with the text, and ShowMessage schedules the next
 * ShowNextMessage, so lines follow one another until the voice clips run out.
 */
using UnityEngine;
using Mivoza;

public class ShopCharacter : MonoBehaviour
{
    Vector3 startPosition;

    public float bobSpeed, bobDistance, wobbleSpeed, wobbleAmount, armWobbleSpeed, armWobbleAmount;
    public SpriteRenderer eyesOpen, eyesClosed, mouth;
    public Transform arm;
    public Sprite[] mouthOptions;
    int mouthId;
    protected int messageId;
    int voiceClipId;
    public VoiceClip[] voiceClips;
    public virtual void Start()
    {
        startPosition = transform.position;
        Blink();
        Speak();
    }
    public virtual void Speak()
    {
        Dialogue.scale = 1.25f;
        Dialogue.canvasSortOrder = 1;
        var sceneName = Game.sceneName;
        // The first message waits until no transition is running and the scene is still the one
        // Speak was called in.
        Co.WaitUntil(() => !Mivoza.Transition.transitioning && Game.sceneName == sceneName)
               .Then(ShowNextMessage);
    }
    protected void ShowMessage(string message)
    {
        print("Show Message");
        Dialogue.scale = 1.25f;
        Dialogue.ShowSimple(message, new Vector2(-0.175f, -0.3f), 500, default, Dialogue.TextStyle.Normal);
        // Once every voice clip has been used, the line still shows, but no clip plays, no mouth
        // animation starts and no further message is scheduled.
        if (voiceClips.Length <= voiceClipId) return;
        voiceClips[voiceClipId].Play();
        voiceClipId++;
        // The next line comes 1 s after this one, then after the text stops scrolling, then 3 s
        // more.
        Co.Wait(1f)
        .WaitUntil(() => !Dialogue.IsTextScrolling())
        .Wait(3f)
               .Then(ShowNextMessage);
        Co.Wait(0.5f)
        .Then(AnimateMouth);
    }

    public virtual void ShowNextMessage()
    {

    }

    public void AnimateMouth()
    {
        print("Animate mouth");
        Co.Wait(UnityEngine.Random.Range(0.05f, 0.15f))
        .Then(() =>
        {
            mouthId++;
            // Sprites cycle by modulo: with 3 sprites, mouthId 4 shows sprite 1. The mouth returns
            // to sprite 0 once scrolling ends.
            mouth.sprite = mouthOptions[mouthId % mouthOptions.Length];
            if (Dialogue.IsTextScrolling()) AnimateMouth();
            else mouth.sprite = mouthOptions[0];
        });
    }
    void Blink()
    {
        Co.Wait(UnityEngine.Random.Range(2f, 5f))
        .Then(() =>
        {
            // The null checks let either eye renderer be left unassigned.
            if (eyesOpen) eyesOpen.enabled = false;
            if (eyesClosed) eyesClosed.enabled = true;
        })
        .Wait(0.15f)
        .Then(() =>
        {
            if (eyesOpen) eyesOpen.enabled = true;
            if (eyesClosed) eyesClosed.enabled = false;
            Blink();
        });
    }

    void Update()
    {
        // Offsets are added to the position saved in Start, so the bobbing does not drift from
        // frame to frame.
        transform.position = startPosition + (Vector3)Noise.Offset2D(bobSpeed, bobDistance);
        transform.SetRotation(Noise.Offset(wobbleSpeed, wobbleAmount));
        arm.SetLocalRotation(Noise.Offset(armWobbleSpeed, armWobbleAmount));
    }
}
