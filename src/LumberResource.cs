/*
 * Tree resource that yields a Wood item at the hit point on each hit and reports the Lumber need
 * unless its building site is active.
 */
using UnityEngine;

public class LumberResource : Tree
{
    internal override SaveData.OverworldResource overworldResource => SaveData.OverworldResource.Lumber;
    public override FlockNeed GetFlockNeed()
    {
        if (isBuildingSiteActive) return base.GetFlockNeed();

        return FlockNeed.Lumber;
    }

    public override void SuccessfulHit(Vector3 hitPosition)
    {
        base.SuccessfulHit(hitPosition);

        CollectedItem.Create(ItemGained.ItemType.Wood, hitPosition);
    }

    protected override void Update()
    {
        base.Update();
        // This is reset after base Update every frame, so this tree's tool never counts as
        // under-leveled.
        toolUnderLeveled = false;
    }
}
