/// <summary>
/// Sunflower resource that asks for a sunflower need once built and drops collected sunflowers at
/// each successful hit. While not a building site, it flags the tool as under-levelled whenever its
/// upgrade grade is Rusty.
/// </summary>
public class SunFlowerResource : GenericFlower
{
    internal override SaveData.OverworldResource overworldResource => SaveData.OverworldResource.Sunflower;

    private AbstractUpgrade abstractUpgrade;

    protected override void Start()
    {
        base.Start();
        // Cached once at Start, so Update reads the grade from this same upgrade object every
        // frame.
        abstractUpgrade = SaveData.profile.theFlock.GetAbstractUpgrade(toolType);
    }

    public override FlockNeed GetFlockNeed()
    {
        return isBuildingSiteActive 
            ? base.GetFlockNeed()
            : FlockNeed.Sunflower;   
    }

    public override void SuccessfulHit(UnityEngine.Vector3 hitPosition)
    {
        base.SuccessfulHit(hitPosition);
        CollectedItem.Create(ItemGained.ItemType.Sunflowers, hitPosition);
    }

    protected override void Update()
    {
        base.Update();
        if (isBuildingSiteActive)
        {
            toolUnderLeveled = false;
            return;
        }
        toolUnderLeveled = abstractUpgrade.grade == AbstractUpgrade.UpgradeGrade.Rusty;
    }
}
