/*
 * Serves as a base for a scripted tutorial, with an animated character who speaks through the
 * shared Dialogue system. Subclasses override NextStep to run each step and assign
 * stepCompleteCondition. Update polls that condition every frame and advances when it returns
 * true, so NextStep must set it before the first Update. ShowDialogueSmall slides the character in
 * at the top or bottom of the screen, plays the voice clip for tutorialStep and fades in a dark
 * gradient, and HideDialogue reverses this. The mouth flaps while text is scrolling.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Mivoza;
using Random = UnityEngine.Random;

public class MenuTutorial : MonoBehaviour
{
    public string characterName = "Mona the mouse";
    public Sprite[] mouthOptions;
    public Image mouth;
    public Image eyeLids;
    [FormerlySerializedAs("mona")] public Transform character;
    /// <summary>
    /// Also used as the index into voiceClips, so it must stay within that array.
    /// </summary>
    public int tutorialStep;
    public Arrow arrow;
    /// <summary>
    /// Starts at 0, so the first frame with a positive delta triggers a blink.
    /// </summary>
    private float timeUntilBlink;
    public Vector3 testArrowPos;
    protected Func<bool> stepCompleteCondition;
    private int mouthId;
    /// <summary>
    /// When true, the character is mirrored vertically and its slide positions are negated, placing
    /// it at the top of the screen.
    /// </summary>
    private bool upperMode;
    public Image darkGradient;
    public Color textHighlightColour = ExtensionMethods.HexToColor("E36A6A");
    public bool changingExpression;
    /// <summary>
    /// When true, the slide-out phase of ChangeExpression takes zero time, because the character is
    /// already off screen.
    /// </summary>
    private bool firstExpression = true;
    private VoiceClip activeVoiceClip;
    public VoiceClip[] voiceClips;


    void Start()
    {
        Dialogue.SetName(characterName);
        // The sort order is set here and again at the end of every Update.
        Dialogue.canvasSortOrder = 11;
        Dialogue.speakerHighlightColour = textHighlightColour;
        NextStep();
        darkGradient.SetAlpha(0);
        character.SetLocalPosY(-1300);
    }

    public virtual void NextStep()
    {
        
    }

    protected virtual void Update()
    {
        arrow.Update();
        // The eyelids show for 0.15 seconds, then the next blink is scheduled 2–5 seconds later.
        timeUntilBlink -= Time.deltaTime;
        if (timeUntilBlink < 0)
        {
            timeUntilBlink = Random.Range(2f, 5f);
            eyeLids.enabled = true;
            Co.Wait(.15f).Then(() => eyeLids.enabled = false).Unscaled();
        }
        var debugaxis = character.GetChild(0);
        float timeSinceStart = Time.timeSinceLevelLoad;
        
        character.SetLocalRotation(Mathf.Sin(timeSinceStart * 4) * 1);
        // Gives a ±1.5% vertical breathing wobble, with the sign flipped in upper mode to keep the
        // mirroring.
        character.SetScaleY((1 + Mathf.Sin(timeSinceStart * 5) * .015f) * (upperMode ? -1 : 1));
        if (stepCompleteCondition())
        {
            NextStep();
        }
        Dialogue.canvasSortOrder = 11;
    }

    [Serializable]
    public class Arrow
    {
        public GameObject gameObject;
        public Image image;
        public Vector3 canvasPosition;

        public void Show(Vector3 canvasPosition)
        {
            this.canvasPosition = canvasPosition;
            gameObject.SetActive(true);
            image.SetAlpha(0);
            // The arrow appears transparent, then fades to full alpha over 0.2 seconds after a 0.5
            // second delay.
            Co.Wait(.5f).Animate(.2f, f => image.SetAlpha(f));
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Update()
        {
            // The absolute sine bounces the arrow between 0 and 50 units above its anchor, never
            // below it.
            gameObject.transform.localPosition = canvasPosition + Vector3.up * Mathf.Sin(Time.time * 5).Abs() * 50;
        }
    }
    
    /// <summary>
    /// Reschedules itself every 0.05–0.15 seconds while text scrolls, cycling through the sprites
    /// by mouthId modulo their count, then rests on sprite 0.
    /// </summary>
    private void AnimateMouth()
    {
        Co.Wait(Random.Range(.05f, .15f)).Then(() =>
        {
            mouthId++;
            mouth.sprite = mouthOptions[mouthId % mouthOptions.Length];
            if (Dialogue.IsTextScrolling())
            {
                AnimateMouth();
            }
            else
            {
                mouth.sprite = mouthOptions[0];
            }
        });
    }

    protected void ShowDialogueSmall(string dialogue, bool upper = false, float yOffset = 0, float scroll = 0)
    {
        ChangeExpression(upper);
        PlayVoiceClip(tutorialStep);
        Dialogue.ShowSimple(dialogue, new Vector2(.08f, ((upper ? .36f : -.4f) + yOffset)), 800, CameraFinder.main.ViewportToScreenPoint(new Vector3(.3f, upper ? .85f : .1f)));
        // The fade-in runs only when the gradient is nearly transparent, so consecutive lines
        // don't restart it.
        if (darkGradient.color.a < .01f)
        {
            Co.Animate(.5f, f => darkGradient.SetAlpha(f.Lerp(0, .5f)), Co.Ease.Linear);
        }
    }

    protected void HideDialogue()
    {
        Co.Animate(.2f, f =>
        {
            character.SetLocalPosY(f.Lerp(-540, -1300) * (upperMode ? -1 : 1));
            darkGradient.SetAlpha(f.Lerp(.5f, 0));
        }, Co.Ease.In);
        // The next ChangeExpression skips its slide-out, since the character has just left the
        // screen here.
        firstExpression = true;
        Dialogue.Close();
    }
    
    private void ChangeExpression(bool upper = false)
    {
        changingExpression = true;
        // Runs in three phases: slide out using the old mode's sign, switch the mode and positions
        // at the midpoint, then slide back in using the new sign. The gradient is rotated 180
        // degrees for upper mode. Mouth animation starts only after the character has arrived.
        Co.Animate(firstExpression ? 0 : .2f, f => character.SetLocalPosY(f.Lerp(-540, -1300) * (upperMode ? -1 : 1)), Co.Ease.In).Then(() =>
        {
            firstExpression = false;
            upperMode = upper;
            character.SetScaleY(upper ? -character.localScale.y : character.localScale.y);
            character.SetLocalPosY(upper ? 540 : -540);
            Dialogue.scale = 1f;
            darkGradient.transform.SetLocalPosY(upper ? 540 : -540);
            darkGradient.transform.SetRotation(upper ? 180 : 0);
        }).Animate(.2f, f => character.SetLocalPosY(f.Lerp(-1300, -540) * (upperMode ? -1 : 1)), Co.Ease.Out)
            .Then(() =>
            {
                changingExpression = false;
                AnimateMouth();
            });
    }
    
    private void PlayVoiceClip(int step)
    {
        // The previous clip is stopped first so voices never overlap between steps.
        if (activeVoiceClip != null)
        {
            SFX.StopClip(activeVoiceClip.clip);
        }
        activeVoiceClip = voiceClips[step];
        try
        {
            // A null entry in voiceClips is skipped. Any exception is logged and rethrown.
            activeVoiceClip?.Play();
        }
        catch (Exception e)
        {
            Debug.LogError($"Audio source cant play {e}");
            throw;
        }
       
    }
}
