/*
 * A harvestable tree whose look follows isUsable. While usable, it shows its shadow decal and
 * full-grown collider and keeps its menu at the original point. Once cut, it swaps to the cut
 * collider and moves the menu to cutMenuPoint. The swap is checked each frame only while the
 * graphic is active.
 */
using UnityEngine;

/// <summary>
/// Tree falls down when cut and has a shadow(decal) when fully grown
/// </summary>
public class Tree : ResourceFlockObject
{
    public Transform cutMenuPoint;
    Transform originalMenuPoint;
    public GameObject fullGrownCollider;
    public GameObject cutCollider;

    protected override void Awake()
    {
        base.Awake();
        // A copy of the starting menu position is stored, because menuPoint itself is moved
        // between the two points every frame.
        originalMenuPoint = new GameObject("OriginalMenuPoint").transform;
        originalMenuPoint.parent = cutMenuPoint.parent;
        originalMenuPoint.localPosition = menuPoint.localPosition;
    }

    protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
    {
        base.DuckInteract(duckAI, directed, extraData);
        // The duck's animation is given this tree so its chopping can refer back to the resource.
        assignedDuck.GetComponentInChildren<DuckAnimation>().resourceFlockObject = this;
    }

    protected override void Update()
    {
        base.Update();

        if (!graphicContainer.gameObject.activeInHierarchy)
        {
            return;
        }

        menuPoint.position = isUsable ? originalMenuPoint.position : cutMenuPoint.position;

        // SetActive runs only when the decal's state differs from isUsable. The collider checks
        // below also toggle only on a mismatch, so nothing is switched every frame.
        if (easyDecal  && easyDecal.gameObject.activeInHierarchy != isUsable)
        {
            easyDecal.gameObject.SetActive(isUsable);
        }

        if (fullGrownCollider.activeInHierarchy)
        {
            if (!isUsable)
            {
                fullGrownCollider.SetActive(isUsable);
                cutCollider.SetActive(!isUsable);
            }

        }
        else
        {
            if (isUsable)
            {
                fullGrownCollider.SetActive(isUsable);
                cutCollider.SetActive(!isUsable);
            }
        }
    }
}
