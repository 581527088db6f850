/*
 * After the base interaction, points the assigned duck's DuckAnimation at this resource.
 */
using UnityEngine;
using UnityEngine.Events;
using Mivoza;

public class GenericFlower : ResourceFlockObject
{
    protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
    {
        base.DuckInteract(duckAI, directed, extraData);
        assignedDuck.GetComponentInChildren<DuckAnimation>().resourceFlockObject = this;
    }
}
