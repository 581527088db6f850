/*
 * Drives the rival's fire visuals each frame. fireTilt, written by FinalRace, is passed to the
 * fire materials, mirrored for the flipped set, and also rotates the inner model. A ground ray
 * fades the glow with height, and a sine wave bobs the body; LateUpdate turns the object toward
 * the camera.
 */
using UnityEngine;
using Mivoza;

public class FireDuck : MonoBehaviour
{
    public Renderer[] fireRenderers, flippedFireRenderers;

    [Range(-0.5f, 0.5f)]
    public float fireTilt;

    public DuckAnimation fireDuckAnimation;
    public Material glowMaterial;
    void Start()
    {
        fireDuckAnimation = GetComponentInChildren<DuckAnimation>();

        fireDuckAnimation.animator.Play("IdleFloat");

        fireDuckAnimation.avatar.SetWaterLine(-999999);
    }

    public virtual void Update()
    {
        transform.GetChild(0).Float3D(Vector3.zero);

        foreach (var fireRenderer in fireRenderers)
        {
            // Renderer.material gives each renderer its own material instance, so these values do
            // not leak between renderers.
            fireRenderer.material.SetFloat("_Tilt", fireTilt);
            fireRenderer.material.SetFloat("_UnscaledTime", Time.unscaledTime);
        }

        foreach (var fireRenderer in flippedFireRenderers)
        {
            fireRenderer.material.SetFloat("_Tilt", -fireTilt);
            fireRenderer.material.SetFloat("_UnscaledTime", Time.unscaledTime);
        }

        transform.GetChild(0).GetChild(0).SetLocalRotation(fireTilt * -20);


        if(Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, 4))
        {
            // Glow is brightest with the ground about 1 unit below and fades out by 2; with no
            // ground within 4 it is cleared.
            glowMaterial.SetColor("_TintColor", Color.white.WithAlpha(hit.distance.Remap(1, 2, 0.1f, 0)));
        }
        else
        {
            glowMaterial.SetColor("_TintColor", Color.clear);
        }
        // Bobs ±0.5 around the rest height at 3 radians per second.
        float y = Mathf.Sin(Time.timeSinceLevelLoad * 3).Remap(-1, 1, -0.5f, 0.5f);

        transform.GetChild(0).SetLocalPosY(y);
    }

    void LateUpdate()
    {
        transform.Billboard();

    }
}
