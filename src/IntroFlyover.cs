/*
 * Flyover scene hooks: on Awake the component registers itself as the static instance and plays
 * wind. Its public methods play the plane or jingle sound, or move on to "The Flock" with a
 * spotlight transition.
 */
using Mivoza;
using UnityEngine;

public class IntroFlyover : MonoBehaviour
{
    public static IntroFlyover instance;

    public AudioClip windSound;
    public AudioClip planeSound;
    public AudioClip jingleSound;

    public void Awake()
    {
        instance = this;
        SFX.PlayClip(windSound);
    }

    public void NextScene()
    {
        // The tutorial flag is set before leaving so the next scene sees it.
        Tutorial.showTutorial = true;
        Transition.spotlightUvPosition = new Vector2(0.25f, 0.25f);
        Transition.ToScene("The Flock", Transition.Type.spotlight);
    }

    public void PlaneSfx()
    {
        SFX.PlayClip(planeSound);
    }

    public void JingleSfx()
    {
        SFX.PlayClip(jingleSound);
    }

}
