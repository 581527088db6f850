/*
 * A ring that boosts once, on the first Player trigger entry. It calls FlyingPro.OnSeedCollect,
 * buzzes and plays a sound. It then fades the ring from white back to its own colour over 0.5 s,
 * while a squash ease scales it toward 1.2 times its size over 0.3 s.
 */
using UnityEngine;
using Mivoza;

public class FlyingProBoostRing : MonoBehaviour
{
    public GameObject ring;
    public AudioClip collectSound;
    
    private FlyingPro flyingPro;
    private bool boosted;

    private void Start()
    {
        flyingPro = TrainingGame.GetInstance<FlyingPro>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!boosted && other.CompareTag("Player"))
        {
            boosted = true;
            flyingPro.OnSeedCollect();
            RumbleManager.Buzz();
            SFX.PlayClip(collectSound);
            var startColour = ring.GetComponent<Renderer>().material.GetColor("_Color");
            var startScale = ring.transform.localScale.x;
            Co.Animate(0.5f, f =>
            {
                ring.GetComponent<Renderer>().material.SetColor("_Color", f.Lerp(Color.white, startColour));
            }, Co.Ease.Linear);
            Co.Animate(0.3f, f =>
            {
                ring.transform.SetScaleXYZ(f.Lerp(startScale, startScale * 1.2f));
            }, Co.Ease.Squash);
        }
    }
}
