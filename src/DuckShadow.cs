/*
 * Each LateUpdate, moves a shadow under duckCentre and scales it by the duck's height above it.
 * With physics enabled, it casts a 2D or 3D ray down up to 10 units. It places the shadow just
 * above the hit, faces it along the surface normal, and hides it when nothing is hit. Without
 * physics, it keeps its starting height.
 */
using UnityEngine;
using Mivoza;

public class DuckShadow : MonoBehaviour
{
    public bool use2DPhysics;
    public bool usePhysics = true;
    public LayerMask layerMask;
    public float offsetY;

    public Transform duckCentre;

    private float startY;
    private float startDistance;

    SpriteRenderer spriteRenderer;

    // Start is called before the first frame update
    void Start()
    {
        startY = transform.position.y;
        // The starting vertical gap is the reference height at which the shadow is full size.
        startDistance = duckCentre.position.y - transform.position.y;
        
        spriteRenderer = GetComponent<SpriteRenderer>();
    }
    
    void LateUpdate()
    {
        transform.position = duckCentre.position;
        
        if(!usePhysics) transform.SetPosY(startY);
        else
        {
            var hitSomething = false;
            if (use2DPhysics)
            {
                var hit = Physics2D.Raycast(duckCentre.position, Vector2.down, 10, layerMask);
                if (hit.collider != null)
                {
                    // The shadow sits 0.05 plus offsetY above the hit point. LookAt along the
                    // normal turns its forward axis out of the surface.
                    transform.position = (Vector3) hit.point + (Vector3.up * (0.05f + offsetY));
                    transform.LookAt(transform.position + (Vector3) hit.normal);
                    hitSomething = true;
                }
            }
            else
            {
                if (Physics.Raycast(duckCentre.position, Vector3.down, out var hit, 10, layerMask))
                {
                    transform.position = hit.point + (Vector3.up * (0.05f + offsetY));
                    transform.LookAt(transform.position + hit.normal);
                    hitSomething = true;
                }
            }
            // With nothing within 10 units, the sprite is hidden and left at duckCentre's
            // position.
            spriteRenderer.enabled = hitSomething;
        }
        
        // Height equal to startDistance gives scale 0.8, and height 10 gives 0. Example:
        // startDistance 0.5 and height 5.25 give t 0.5 and scale 0.4.
        transform.SetScaleXYZ(ExtensionMethods.InverseLerp(duckCentre.position.y - transform.position.y, startDistance, 10).Lerp(0.8f, 0));
    }
}
