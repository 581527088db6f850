/*
 * After the base interaction, it points the assigned duck's child DuckAnimation at this rock.
 */
using UnityEngine;
using Mivoza;

public class MiningRock : ResourceFlockObject
{
    protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
    {
        base.DuckInteract(duckAI, directed, extraData);
        assignedDuck.GetComponentInChildren<DuckAnimation>().resourceFlockObject = this;
    }
}
