/*
 * Mining rock that yields a Rubies item at the hit point on each hit and reports the Ruby need
 * unless its building site is active.
 */
using UnityEngine;

public class RubyResource : MiningRock
{
    internal override SaveData.OverworldResource overworldResource => SaveData.OverworldResource.Ruby;

    public override FlockNeed GetFlockNeed()
    {
        if (isBuildingSiteActive) return base.GetFlockNeed();

        return FlockNeed.Ruby;
    }

    public override void SuccessfulHit(Vector3 hitPosition)
    {
        base.SuccessfulHit(hitPosition);

        CollectedItem.Create(ItemGained.ItemType.Rubies, hitPosition);
    }

    protected override void Update()
    {
        base.Update();
        // This is cleared after base Update each frame, so this rock's tool never counts as
        // under-leveled.
        toolUnderLeveled = false;
    }
}
