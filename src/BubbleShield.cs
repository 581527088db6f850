/*
 * Pickup that grants the SwimmingPro shield. It removes itself at game levels below 3, and it is
 * only drawn and tested while the camera is below y = 0. When the duck comes within 2 units, the
 * pickup slides to the duck over 0.1 s, then enables the shield and destroys itself.
 */
using UnityEngine;
using Mivoza;

public class BubbleShield : MonoBehaviour
{
    public AudioClip collectSound;
    private bool collected;

    void Start()
    {
        if (TrainingGame.instance.gameLevel < 3)
            Destroy(gameObject);
    }

    private void Update()
    {
        if (collected) return;
        bool visible = CameraFinder.position.y < 0;
        foreach (var r in GetComponentsInChildren<Renderer>(true)) r.enabled = visible;
        if (!visible) return;

        if (Vector2.Distance(duckPos, transform.position) < 2f) Collect();
        
        // Once a shield is already active, any uncollected bubble less than 20 units right of the
        // camera is removed.
        if(TrainingGame.GetInstance<SwimmingPro>().shieldEnabled && transform.position.x < CameraFinder.position.x + 20)
            Destroy(gameObject);
    }

    private static Vector2 duckPos => TrainingGame.GetInstance<SwimmingPro>().duckRb.position;

    private void Collect()
    {
        SFX.PlayClip(collectSound);
        // Set before the slide starts, so Update stops testing distance while the bubble moves.
        collected = true;
        var startPos = transform.position;
        Co.Animate(.1f, f =>
        {
            transform.position = ExtensionMethods.Lerp(f,startPos,(Vector3)duckPos);
        }, Co.Ease.InOut).Then(() =>
        {
            TrainingGame.GetInstance<SwimmingPro>().shieldEnabled = true;
            TrainingGame.GetInstance<SwimmingPro>().shield.SetActive(true);
            Destroy(gameObject);
        });
    }
}
