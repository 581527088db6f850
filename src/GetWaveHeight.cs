/*
 * Casts a ray straight down up to 20 units against waterMask every frame, in edit mode too, and
 * stores the hit point in wave.
 */
using UnityEngine;
using UnityEngine.VFX;

[ExecuteInEditMode]
public class GetWaveHeight : MonoBehaviour
{
    VisualEffect vfx;
    public Vector3 wave;
    public LayerMask waterMask;

    void Start()
    {
        vfx = GetComponent<VisualEffect>();
    }

    void Update()
    {
        
        if (Physics.Raycast(transform.position, -Vector3.up, out var hit, 20, waterMask))
        {
            Debug.DrawRay(transform.position, -Vector3.up, Color.red);
            // When the ray misses, wave keeps the last hit point.
            wave = hit.point;
        }
    }
}
