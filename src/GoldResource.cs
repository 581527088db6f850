/*
 * A gold rock that looks up the upgrade for its tool type in Start and reports the Gold need once
 * built. Each successful hit spawns a gold pickup. Every frame it marks the tool as underlevelled
 * while that upgrade's grade is Rusty, and clears the flag while it is a building site.
 */
using UnityEngine;
using Mivoza;

public class GoldResource : MiningRock
{
    AbstractUpgrade abstractUpgrade;

    internal override SaveData.OverworldResource overworldResource => SaveData.OverworldResource.Gold;

    protected override void Start()
    {
        base.Start();
        abstractUpgrade = SaveData.profile.theFlock.GetAbstractUpgrade(toolType);
    }

    public override FlockNeed GetFlockNeed()
    {
        if (isBuildingSiteActive)
        {
            return base.GetFlockNeed(); 
        }
        return FlockNeed.Gold;
    }

    public override void SuccessfulHit(Vector3 hitPosition)
    {
        base.SuccessfulHit(hitPosition);
        CollectedItem.Create(ItemGained.ItemType.Gold, hitPosition);
    }

    protected override void Update()
    {
        base.Update();
        if (isBuildingSiteActive)
        {
            toolUnderLeveled = false;
        }else
        {
            // Reads the upgrade fetched in Start, so it relies on Start running before the first
            // Update.
            toolUnderLeveled = abstractUpgrade.grade == AbstractUpgrade.UpgradeGrade.Rusty;
        }
    }
}
