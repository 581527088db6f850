/*
 * Serializable record of an upgrade type and its grade. Upgrade moves the grade from Rusty to
 * Hardwood to Gold. GetLevel maps those grades to 0–2, and ConvertTool maps tool types to upgrade
 * types.
 */
using System;
using Sirenix.OdinInspector;

[Serializable]
public class AbstractUpgrade
{
    [Serializable]
    public enum UpgradeType
    {
        Pickaxe,
        Hatchet,
        WateringCan,
        Rake,
        Plunger,
        Hammer,
        GardeningGloves,
        MownGrass,
        PaintedBuildings,
        Fence,
        FancyFountain,
        FishingRod,
    }
    
    [Serializable]
    public enum UpgradeGrade
    {
        Rusty,
        Hardwood,
        Gold,
        // the grade a tool has before it is upgraded
        None = Rusty
    }
    
    public bool useAbstractClass;
    public UpgradeType upgradeType;
    public UpgradeGrade grade;

    public AbstractUpgrade(UpgradeType upgradeType)
    {
        this.upgradeType = upgradeType;
        grade = UpgradeGrade.Rusty;
    }

    /// <summary>
    /// Returns false only when the grade is already Gold. Otherwise it raises the grade one step
    /// and returns true. A grade value outside the three falls through every branch and returns
    /// true unchanged.
    /// </summary>
    public bool Upgrade()
    {
        if (grade == UpgradeGrade.Rusty)
        {
            grade = UpgradeGrade.Hardwood;
        }
        else if (grade == UpgradeGrade.Hardwood)
        {
            grade = UpgradeGrade.Gold;
        }
        else if (grade == UpgradeGrade.Gold)
        {
            return false;
        }

        return true;
    }

    public int GetLevel()
    {
        return grade switch
        {
            UpgradeGrade.Rusty => 0,
            UpgradeGrade.Hardwood => 1,
            UpgradeGrade.Gold => 2,
            _ => throw new ArgumentOutOfRangeException()
        };
    }
    
    /// <summary>
    /// Any tool type not listed throws. Upgrade types such as Fence or FishingRod have no tool
    /// mapped to them.
    /// </summary>
    public static UpgradeType ConvertTool(Tool.ToolType toolType)
    {
        return toolType switch
        {
            Tool.ToolType.WateringCan => UpgradeType.WateringCan,
            Tool.ToolType.Gloves => UpgradeType.GardeningGloves,
            Tool.ToolType.Rake => UpgradeType.Rake,
            Tool.ToolType.Plunger => UpgradeType.Plunger,
            Tool.ToolType.Hatchet => UpgradeType.Hatchet,
            Tool.ToolType.Pickaxe => UpgradeType.Pickaxe,
            Tool.ToolType.Hammer => UpgradeType.Hammer,
            _ => throw new ArgumentOutOfRangeException(nameof(toolType), toolType, null)
        };
    }
}
