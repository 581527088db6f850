/*
 * Sets the "_Colour" of one material slot on this mesh to follow the time of day: off during Day
 * and on at any other time. Start sets the starting colour and registers a TimeManager callback.
 * When night falls, the callback turns the light on instantly, by flickering, or with a 3-second
 * fade, after a random delay of up to 6 s. When day returns, it turns the light off after up to 1
 * s. Nothing runs while the tutorial is shown.
 */
using System.Collections;
using UnityEngine;
using Mivoza;

public class TurnOnLights : MonoBehaviour
{
    public enum mode
    {
        Instant,
        FlickerOn,
        SlowWarmUp
    }

    /// <summary>
    /// Index into the renderer's materials array; Unity gives back per-renderer instances, so only
    /// this object's light changes.
    /// </summary>
    [SerializeField] private int materialNo;
    private Material material;
    /// <summary>
    /// Holds the pending turn-on or turn-off routine so that the next time change can stop it
    /// first.
    /// </summary>
    private IEnumerator coroutine;
    [SerializeField, ColorUsage(true, true)] private Color lightOff;
    [SerializeField, ColorUsage(true, true)] private Color lightOn;
    [SerializeField, ColorUsage(true, true)] private Color flickerLight;
    public mode setMode;

    void Start()
    {
        if(Tutorial.showTutorial) return;
        material = GetComponent<MeshRenderer>().materials[materialNo];
        if (TimeManager.instance.currentTime != TimeManager.DayPart.Day)
        {
            material.SetColor("_Colour", lightOn);
        }
        else
        {
            material.SetColor("_Colour", lightOff);
        }
        TimeManager.instance.AddOnTimeChanged(daypart =>
        {
            // Coroutines cannot be started on an inactive object, so an inactive light switches
            // straight to its final colour instead.
            if (!gameObject.activeInHierarchy)
            {
                if(daypart != TimeManager.DayPart.Day)
                {
                    QuickTurnLightOn();
                }
                else
                {
                    QuickTurnLightOff();          
                }
                return;
            }
            if(daypart != TimeManager.DayPart.Day)
            {
                if(coroutine != null) StopCoroutine(coroutine);
                switch(setMode)
                {
                    case mode.Instant:
                        coroutine = TurnLightOn(UnityEngine.Random.Range(0f, 6f));
                        StartCoroutine(coroutine);
                        break;
                    case mode.FlickerOn:
                        coroutine = FlickerLightOn(UnityEngine.Random.Range(0f, 6f));
                        StartCoroutine(coroutine);
                        break;
                    case mode.SlowWarmUp:
                        // The fade is not stored in coroutine, so the StopCoroutine calls above do
                        // not affect it.
                        Co.Animate(3f, f =>
                        {
                            material.SetColor("_Colour", Color.Lerp(lightOff, lightOn, f));
                        }, Co.Ease.Linear).Wait(UnityEngine.Random.Range(0f, 6f));
                        break;
                }
            }
            else
            {
                if(coroutine != null) StopCoroutine(coroutine);
                coroutine = TurnLightOff(UnityEngine.Random.Range(0f, 1f));
                StartCoroutine(coroutine);
            }
        });
    }

    IEnumerator TurnLightOn(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        QuickTurnLightOn();
    }

    void QuickTurnLightOn()
    {
        material.SetColor("_Colour", lightOn);
    }

    void QuickTurnLightOff()
    {
        material.SetColor("_Colour", lightOff);
    }

    /// <summary>
    /// Three flickers with random on and off times, between 0.05–0.3 s lit and 0.02–0.2 s dark,
    /// before the light settles on lightOn.
    /// </summary>
    IEnumerator FlickerLightOn(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        for (int i = 0; i < 3; i++)
        {
            material.SetColor("_Colour", flickerLight);
            yield return new WaitForSeconds(Random.Range(0.05f, 0.3f));
            material.SetColor("_Colour", lightOff);
            yield return new WaitForSeconds(Random.Range(0.02f, 0.2f));
        }
        material.SetColor("_Colour", lightOn);
    }

    IEnumerator TurnLightOff(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        QuickTurnLightOff();
    }
}
