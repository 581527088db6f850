/*
 * A hexagon platform that sinks and resurfaces. Start picks a random mesh and a random turn. Drop
 * wobbles the hexagon for the given delay and then sinks the inner part by 6 units. Rise moves the
 * platform, adds a coin and raises it back up. Splashes play as the inner part passes -4. The
 * dropped flag makes repeated Drop calls do nothing until Rise runs.
 */
using System;
using UnityEngine;
using Mivoza;
using TMPro;

public class HexagonPlatform : MonoBehaviour
{
    public Transform inside;
    public Transform hexagon;

    public Mesh[] meshes;

    public bool dropped;

    public ParticleSystem splashParticles;
    public AudioClip splashSound;


    private void Start()
    {
        hexagon.GetComponent<MeshFilter>().mesh = meshes.Random();
        // The random angle is rounded to a multiple of 60 degrees, one of the hexagon's own
        // orientations.
        inside.localEulerAngles = Vector3.up * (UnityEngine.Random.value * 360).Round(60);
    }

    private void Update()
    {

    }

    void Splash()
    {
        splashParticles.Play();
        SFX.PlayClip(splashSound).pitch = UnityEngine.Random.Range(0.8f, 1.2f);
    }

    public void Drop(float delay)
    {
        if(dropped)
        {
            return;
        }

        dropped = true;

        Debug.Log("Dropping with delay " + delay, gameObject);

        Co.Animate(delay, f =>
        {
            hexagon.Float3D(Vector3.zero, 0, f.Lerp(0, 15), -1, f.Lerp(0.1f, 2));
        }, Co.Ease.Linear)
        .Then(() =>
        {
            // The wobble tilt is cleared before sinking so the hexagon goes down level.
            hexagon.localEulerAngles = Vector3.zero;
        })
        .Animate(0.4f, f =>
        {
            inside.SetLocalPosY(f.Lerp(0, -6));
        }, Co.Ease.In);

        // The splash comes from polling for the inner part passing -4, not from the animation
        // ending.
        Co.WaitUntil(() =>
        {
            return inside.localPosition.y < -4;
        }).Then(() =>
        {
            Splash();
        });
    }

    public void Rise(Vector3 position)
    {
        var coinObject = ResourcesCache.Instantiate("Coin");
        coinObject.transform.parent = inside.transform;
        coinObject.transform.localPosition = new Vector3(0, 1, 0);

        dropped = false;

        transform.position = position;
        // Starts 6 units down so the rise animation begins from the sunk position.
        inside.transform.localPosition = Vector3.down * 6;

        Splash();

        Co.Animate(0.4f, f =>
        {
            inside.SetLocalPosY(f.Lerp(-6, 0));
        }, Co.Ease.Out);

        Co.WaitUntil(() =>
        {
            return inside.localPosition.y > -4;
        }).Then(() =>
        {
            Splash();
        });
    }
}
