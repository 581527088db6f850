/*
 * Gives the SwimmingPro duck a one-time boost when it passes within 1.5 units of the ring. It then
 * plays bubbles, a quiet rumble and a whoosh with a random pitch between 0.9 and 1.1, and animates
 * the ring's colour and scale.
 */
using UnityEngine;
using Mivoza;

public class BoostRing : MonoBehaviour
{
    private SwimmingPro swimmingPro;
    private bool boosted;
    public ParticleSystem bubbles;
    public AudioClip whoosh;

    void Start()
    {
        swimmingPro = TrainingGame.GetInstance<SwimmingPro>();
    }

    void Update()
    {
        // Nothing ever resets boosted, so each ring fires only once.
        if (boosted) return;
        if (Vector2.Distance(swimmingPro.duckRb.position, transform.position) < 1.5f)
        {
            Boost();
        }
    }
    void Boost()
    {
        boosted = true;
        swimmingPro.Boost();
        bubbles.Play();
        RumbleManager.QuietBuzz();
        SFX.PlayClip(whoosh).pitch = Random.Range(.9f,1.1f);
        var startColour = GetComponent<Renderer>().material.GetColor("_Color");
        var startScale = transform.localScale.x;
        // The colour is interpolated between white and the starting colour over 0.5 s, while the
        // scale moves between 1x and 1.2x of the start over 0.3 s with a squash ease.
        Co.Animate(.5f, f => {
            GetComponent<Renderer>().material.SetColor("_Color",ExtensionMethods.Lerp(f,Color.white,startColour));
        });
        Co.Animate(.3f, f =>
        {
            transform.SetScaleXYZ(ExtensionMethods.Lerp(f,startScale,startScale * 1.2f));
        }, Co.Ease.Squash);
    }    
}
