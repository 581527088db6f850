/*
 * Spawns the "Pulse" resource just in front of a point, then animates it. The scale grows on an
 * ease-out curve while the shader's _Strength follows a squash curve scaled by strength. When the
 * animation ends, the material instance and the object are destroyed.
 */
using UnityEngine;
using Mivoza;

public class Pulse : MonoBehaviour
{
    static GameObject pulsePrefab;

    public static void Create(Vector3 position, float size = 5, float strength = 0.1f, float duration = 1)
    {
        var pulse = ResourcesCache.Instantiate("Pulse").transform;
        // This moves the pulse 1 to 1.1 units along -Z; the random part keeps overlapping pulses
        // at different depths.
        pulse.position = position + Vector3.back * (1 + Random.value * 0.1f);

        pulse.GetComponent<Renderer>().material.SetFloat("_Strength", 0);
        
        Co.Animate(duration, f => {
            pulse.SetScaleXY(new AnimationCurve().EaseOut().Evaluate(f) * size);
            pulse.GetComponent<Renderer>().material.SetFloat("_Strength", strength * new AnimationCurve().Squash().Evaluate(f));


        })
        .Then(() =>
        {
            // Reading .material created a per-renderer copy, and destroying the GameObject does
            // not free it, so it is destroyed explicitly.
            Destroy(pulse.GetComponent<Renderer>().material);
            Destroy(pulse.gameObject);
        });
	}
}
