using UnityEngine;
using UnityEngine.Rendering.Universal;

public class ShadowDistance : MonoBehaviour
{
    private DecalProjector decalProjector;

    void Awake()
    {
        decalProjector = GetComponent<DecalProjector>();
    }

    void Update()
    {
        float shadowSize = 0f;

        // Casts upward up to 3 units against every layer except "Duck"; with no hit the size stays
        // 0 and the decal shrinks away.
        if (Physics.Raycast(transform.position, Vector3.up, out RaycastHit hit, 3f, ~LayerMask.GetMask("Duck")))
        {
            float distance = Vector3.Distance(hit.point, transform.position);
            // Size falls linearly from 1.8 at contact to 0 at 3 units, e.g. 1.5 units gives 0.9.
            shadowSize = Mathf.Lerp(1.8f, 0f, distance / 3f);
        }

        decalProjector.size = new Vector3(shadowSize, shadowSize, 1f);
    }
}
