/*
 * Turns the bubble and foam spawn counts of the water trail's VisualEffect to 4 and 10 while the
 * DuckAnimation on this object is swimming, and back to zero otherwise.
 */
using UnityEngine;
using UnityEngine.VFX;

public class SwimmingParticles : MonoBehaviour
{
    [SerializeField] GameObject waterTrail;
    VisualEffect vfx;

    bool particleEnabled;

    // Start is called before the first frame update
    void Start()
    {
        waterTrail.SetActive(false);
        vfx = waterTrail.GetComponent<VisualEffect>();

    }

    // Update is called once per frame
    void Update()
    {
        var animations = GetComponent<DuckAnimation>();
        // particleEnabled makes these calls run only when the animation switches into or out of
        // Swim, not every frame.
        if (!particleEnabled && animations.currentAnimationType == DuckAnimation.AnimationType.Swim)
        {
            vfx.SetFloat("bubbleSpawnCount", 4f);
            vfx.SetFloat("foamSpawnCount", 10);
            particleEnabled = true;
        }
        else if (particleEnabled && animations.currentAnimationType != DuckAnimation.AnimationType.Swim)
        {
            vfx.SetFloat("bubbleSpawnCount", 0);
            vfx.SetFloat("foamSpawnCount", 0);
            particleEnabled = false;
        }
    }

}
