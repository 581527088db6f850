/*
 * Tree resource that yields a hardwood item at the hit point on each successful hit and reports
 * the Hardwood need. While its building site is active, it hands the need back to the base tree.
 * Start must run before Update, because Update reads the upgrade grade that Start caches.
 */
using UnityEngine;

public class HardwoodResource : Tree
{
    AbstractUpgrade abstractUpgrade;

    internal override SaveData.OverworldResource overworldResource => SaveData.OverworldResource.Hardwood;
    
    protected override void Start()
    {
        base.Start();
        abstractUpgrade = SaveData.profile.theFlock.GetAbstractUpgrade(toolType);
    }

    public override FlockNeed GetFlockNeed()
    {
        if (isBuildingSiteActive) return base.GetFlockNeed();
        return FlockNeed.Hardwood;
    }

    public override void SuccessfulHit(Vector3 hitPosition)
    {
        base.SuccessfulHit(hitPosition);
        
        CollectedItem.Create(ItemGained.ItemType.Hardwood, hitPosition);
    }

    protected override void Update()
    {
        base.Update();
        if (isBuildingSiteActive)
        {
            toolUnderLeveled = false;
            return;
        }
        // The tool counts as under-leveled only while the flock's upgrade for this tree's tool
        // type is still at the Rusty grade.
        toolUnderLeveled = abstractUpgrade.grade == AbstractUpgrade.UpgradeGrade.Rusty;
    }
}
