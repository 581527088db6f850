/*
 * Shows a chameleon NPC's emotion through colour blending on shader properties. Awake sets the
 * static instance and starts a Neutral transition. TransitionToEmotion looks up the emotion's
 * colour in the emotions array and sets it at once as the NPC and dialogue highlight colour.
 * TransitionToColour writes the start and end colours to every renderer's material and animates
 * _Transition from 0 to 1 over 1 s.
 */
using System.Linq;
using UnityEngine;
using Mivoza;

public class Chameleon : MonoBehaviour
{
    public static Chameleon instance;
    public Overworld.OverworldNpcAnimal npc;
    public Renderer[] renderers;
    public ChameleonEmotion[] emotions;

    /// <summary>
    /// The start colour of the first transition, the one Awake triggers.
    /// </summary>
    Color colour = ExtensionMethods.HexToColor("#36D95D");

    [System.Serializable]
    public class ChameleonEmotion
    {
        public enum Emotion
        {
            Neutral,
            Happy,
            Sad,
            Shocked,
            Angry
        }

        public Color colour;
        public Emotion emotion;
    }

    void Awake()
    {
        instance = this;
        TransitionToEmotion(ChameleonEmotion.Emotion.Neutral);
    }

    public void TransitionToColour(Color endColour)
    {
        // colour changes only when a transition finishes, so one started mid-blend begins from the
        // last completed colour.
        Color startColour = colour;
        SetStartColour(startColour);
        SetEndColour(endColour);
        SetTransition(0);
        Co.Animate(1, (f) =>
        {
            SetTransition(f);
        }, Co.Ease.Linear).Then(() => {
            colour = endColour;
        });
    }

    public void TransitionToEmotion(ChameleonEmotion.Emotion emotion)
    {
        // First throws when no entry matches the emotion.
        Color endColour = emotions.First(e => e.emotion == emotion).colour;
        TransitionToColour(endColour);
        npc.dialogueHighlightColour = endColour;
        Dialogue.speakerHighlightColour = endColour;
    }

    void SetStartColour(Color colour)
    {
        foreach (var renderer in renderers)
        {
            // Going through material rather than sharedMaterial changes only this renderer's own
            // material instance.
            renderer.material.SetColor("_PreTransitionColor", colour);
        }
    }

    void SetEndColour(Color colour)
    {
        foreach (var renderer in renderers)
        {
            renderer.material.SetColor("_PostTransitionColor", colour);
        }
    }

    void SetTransition(float transition)
    {
        foreach (var renderer in renderers)
        {
            renderer.material.SetFloat("_Transition", transition);
        }
    }
}
