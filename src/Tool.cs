/*
 * A tool that a building lends out. isFree marks whether it is on hand, and its sprite follows the
 * saved Flock upgrade level that matches its type.
 */
using UnityEngine;

[System.Serializable]
public class Tool
{
    public enum ToolType { WateringCan, Gloves, Rake, Nothing, Plunger, Hatchet, Pickaxe, Hammer}

    public ToolType type;
    public Sprite[] sprite;

    internal bool isFree;

    /// <summary>
    /// Nothing has no upgrade of its own and falls through to FancyFountain.
    /// </summary>
    AbstractUpgrade.UpgradeType ConvertToolType()
    {
        return type switch
        {
            ToolType.WateringCan => AbstractUpgrade.UpgradeType.WateringCan,
            ToolType.Gloves => AbstractUpgrade.UpgradeType.GardeningGloves,
            ToolType.Rake => AbstractUpgrade.UpgradeType.Rake,
            ToolType.Plunger => AbstractUpgrade.UpgradeType.Plunger,
            ToolType.Hatchet => AbstractUpgrade.UpgradeType.Hatchet,
            ToolType.Pickaxe => AbstractUpgrade.UpgradeType.Pickaxe,
            ToolType.Hammer => AbstractUpgrade.UpgradeType.Hammer,
            _ => AbstractUpgrade.UpgradeType.FancyFountain,
        };
    }

    internal int level => SaveData.profile.theFlock.GetAbstractUpgrade(ConvertToolType()).GetLevel();
    

    public Tool(ToolType newType)
    {
        type = newType;
        isFree = true;
    }

    public void ToolPickedUp() => isFree = false;
    public void ToolReturned() => isFree = true;
    public bool IsToolFree() => isFree;

    /// <summary>
    /// Indexes by level, so sprite needs an entry for every level the upgrade can reach; level 2
    /// gives sprite[2].
    /// </summary>
    public Sprite GetSprite() => sprite[level];
    
}
