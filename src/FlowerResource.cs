/*
 * A flower resource that reports the Flower need once built (building sites defer to base), spawns
 * a collected-flowers effect on each successful hit, and overwrites toolUnderLeveled with false
 * every frame after base Update.
 */
using UnityEngine;
using UnityEngine.Events;
using Mivoza;

public class FlowerResource : GenericFlower
{
    internal override SaveData.OverworldResource overworldResource => SaveData.OverworldResource.Flower;

    public override FlockNeed GetFlockNeed()
    {
        if (isBuildingSiteActive)
        {
            return base.GetFlockNeed();
        }
        return FlockNeed.Flower;
    }

    public override void SuccessfulHit(Vector3 hitPosition)
    {
        base.SuccessfulHit(hitPosition);
        CollectedItem.Create(ItemGained.ItemType.Flowers, hitPosition);
    }

    protected override void Update()
    {
        base.Update();
        toolUnderLeveled = false;
    }
}
