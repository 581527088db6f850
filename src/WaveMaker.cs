/*
 * CreateWave animates a slammer, then launches a wave. The cog spins 1000 degrees while the
 * slammer rises 2 units over one second, and both snap back in 0.2 s. At the end, a JumpingWave is
 * spawned just below this object, particles and rumble fire and a splash plays. The animating flag
 * drops calls made while a wave is in progress.
 */
using UnityEngine;
using Mivoza;

public class WaveMaker : MonoBehaviour
{
    public GameObject wavePrefab;
    public GameObject slammer;
    public GameObject coin;

    [HideInInspector]
    public float waveSpeed = 2;

    public JumpingBeginnerLevel3 jumpingBeginnerLevel3;

    private float yPos;
    public bool animating;

    public AudioClip splashSound;

    void Start()
    {
        // The resting height is recorded once and used as the base for both the rise and the
        // return.
        yPos = slammer.transform.localPosition.y;
    }

    public void CreateWave()
    {
        if (animating) { return; }
        // Cleared only in the final Then, so calls made during the 1.2 s animation are ignored.
        animating = true;

        var cog = slammer.GetChild(0);
        float currentYRotation = cog.transform.eulerAngles.y;
        float newRotation = currentYRotation + 1000;

        Co.Animate(1, f =>
        {
            cog.transform.eulerAngles = cog.transform.eulerAngles.WithY(f.Lerp(currentYRotation, newRotation));
            slammer.transform.SetLocalPosY(f.Lerp(yPos, yPos + 2));
        }, Co.Ease.InOut)
        .Animate(0.2f, f => {
            cog.transform.eulerAngles = cog.transform.eulerAngles.WithY(f.Lerp(newRotation, currentYRotation));
            slammer.transform.SetLocalPosY(f.Lerp(yPos + 2, yPos));
        }, Co.Ease.In)
        .Then(() => {
            // The wave starts 0.9 units below this object and receives the current waveSpeed and
            // the level reference.
            Instantiate(wavePrefab).GetComponent<JumpingWave>().Init(transform.position + Vector3.down * 0.9f, waveSpeed, jumpingBeginnerLevel3);
            GetComponentInChildren<ParticleSystem>().Play();
            RumbleManager.Fast();
            animating = false;
            
            var s = Mivoza.SFX.PlayClip(this.splashSound, transform.position);
            // Pitch varies between 0.9 and 1.1 so repeated splashes do not sound identical.
            s.pitch = Random.Range(0.9f, 1.1f);
        });
    }
}
