/*
 * Supplies upgrade items with their text and icons from per-category resources. Each subclass
 * names a JSON text asset and an addressable icon key. The base class parses that JSON again on
 * every name, description or level-description request and takes the entry at the item's id
 * position. GetMaxLevel is derived from the number of level descriptions. Icons load
 * asynchronously and reach the caller through a callback. Tools and cooking-pot upgrades add a
 * mutable upgradeNumber to their icon key, so that field has to be set before GetIcon is called.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Mivoza;

[System.Serializable]
public abstract class UpgradeItem : Item
{
    /// <summary>
    /// Only the two-argument constructor sets this; the one-argument constructor leaves it false.
    /// </summary>
    public bool isMultiBuy;

    protected abstract string GetIconName();
    protected abstract UpgradeInfo GetInfo();
    /// <summary>
    /// The entry is picked by array position, not by its id field: id 3 reads the fourth element.
    /// An id at or past the array length throws IndexOutOfRangeException.
    /// </summary>
    protected UpgradeInfo GetInfo(string textAssetName)
    {
        return JsonUtility.FromJson<UpgradeInfos>(ResourcesCache.LoadTextAsset(textAssetName).text).upgradeInfos[id];
    }


    public abstract int GetCount();

    /// <summary>
    /// Parses the named text as ItemInfos and returns the length of its itemInfos array.
    /// </summary>
    protected int GetCount(string textAssetName)
    {
        return JsonUtility.FromJson<ItemInfos>(ResourcesCache.LoadTextAsset(textAssetName).text).itemInfos.Length;
    }
    public override string GetName()
    {
        return GetInfo().name;
    }

    public override string GetDescription()
    {
        return GetInfo().description;
    }

    public string[] GetUpgradeDescriptions()
    {
        return GetInfo().upgradeDescriptions;
    }

    /// <summary>
    /// Level 0 has its own description, so four descriptions give a max level of 3, and an empty
    /// array gives -1.
    /// </summary>
    public int GetMaxLevel()
    {
        return GetUpgradeDescriptions().Length - 1;
    }

    /// <summary>
    /// In the editor, an invalid load handle is logged and the callback never runs. Otherwise the
    /// callback gets the sprite when Addressables completes, which can be after this method has
    /// returned.
    /// </summary>
    public void GetIcon(Action<Sprite> then) {
        if (Application.isEditor)
        {
            if (!Addressables.LoadAssetAsync<Sprite>(GetIconName()).IsValid())
            {
                Debug.Log("Could not load icon: " + GetIconName() + ". Make sure the icon exists in the project and has the correct addressable key");
                return;
            }
        }
        Addressables.LoadAssetAsync<Sprite>(GetIconName()).Completed += (handle => { then(handle.Result); });
    }

    protected UpgradeItem(int id) : base(id) { }

    protected UpgradeItem(int id, bool isMultiBuy) : base(id)
    {
        this.isMultiBuy = isMultiBuy;
    }
}

[System.Serializable]
public class CookingPotUpgrade : UpgradeItem
{
    /// <summary>
    /// UpgradeUIItem.CreateUI sets this to the displayed level before it requests the icon, so each
    /// level can show its own sprite.
    /// </summary>
    public int upgradeNumber = 0;

    /// <summary>
    /// Reads the same MiscUpgradeInfo text asset as MiscUpgrade but builds its own level-specific
    /// icon key.
    /// </summary>
    protected override UpgradeInfo GetInfo() => GetInfo("MiscUpgradeInfo");
    public override int GetCount() => GetCount("MiscUpgradeInfo");
    /// <summary>
    /// Id and level are joined with no separator: id 1 with upgradeNumber 2 gives
    /// "MiscUpgradeInfo12", and id 12 with level 0 gives the same key.
    /// </summary>
    protected override string GetIconName() => string.Format("MiscUpgradeInfo{0}{1}", id, upgradeNumber);

    public CookingPotUpgrade(int id, bool isMultiBuy) : base(id, isMultiBuy) { }
}
[System.Serializable]
public class DecorationUpgrade : UpgradeItem
{
    protected override UpgradeInfo GetInfo() => GetInfo("DecorationUpgradeInfo");
    public override int GetCount() => GetCount("DecorationUpgradeInfo");
    protected override string GetIconName() => "DecorationUpgradeInfo" + id;

    public DecorationUpgrade(int id, bool isMultiBuy) : base(id, isMultiBuy) { }
}

[System.Serializable]
public class DiamondUpgrade : UpgradeItem
{
    protected override UpgradeInfo GetInfo() => GetInfo("DiamondUpgradeInfo");
    public override int GetCount() => GetCount("DiamondUpgradeInfo");
    protected override string GetIconName() => "DiamondUpgradeInfo" + id;

    public DiamondUpgrade(int id, bool isMultiBuy) : base(id, isMultiBuy) { }
}

[System.Serializable]
public class FarmingUpgrade : UpgradeItem
{
    protected override UpgradeInfo GetInfo() => GetInfo("FarmingUpgradeInfo");
    public override int GetCount() => GetCount("FarmingUpgradeInfo");
    protected override string GetIconName() => "FarmingUpgradeInfo" + id;

    public FarmingUpgrade(int id, bool isMultiBuy) : base(id, isMultiBuy) { }
}

[System.Serializable]
public class HousingUpgrade : UpgradeItem
{
    protected override UpgradeInfo GetInfo() => GetInfo("HousingUpgradeInfo");
    public override int GetCount() => GetCount("HousingUpgradeInfo");
    protected override string GetIconName() => "HousingUpgradeInfo" + id;

    public HousingUpgrade(int id, bool isMultiBuy) : base(id, isMultiBuy) { }
}

[System.Serializable]
public class MiscUpgrade : UpgradeItem
{
    protected override UpgradeInfo GetInfo() => GetInfo("MiscUpgradeInfo");
    public override int GetCount() => GetCount("MiscUpgradeInfo");
    protected override string GetIconName() => "MiscUpgradeInfo" + id;

    public MiscUpgrade(int id, bool isMultiBuy) : base(id, isMultiBuy) { }
}

[System.Serializable]
public class PathUpgrade : UpgradeItem
{
    protected override UpgradeInfo GetInfo() => GetInfo("PathUpgradeInfo");
    public override int GetCount() => GetCount("PathUpgradeInfo");
    protected override string GetIconName() => "PathUpgradeInfo" + id;

    public PathUpgrade(int id, bool isMultiBuy) : base(id, isMultiBuy) { }
}

[System.Serializable]
public class ResourcesUpgrade : UpgradeItem
{
    protected override UpgradeInfo GetInfo() => GetInfo("ResourcesUpgradeInfo");
    public override int GetCount() => GetCount("ResourcesUpgradeInfo");
    protected override string GetIconName() => "ResourcesUpgradeInfo" + id;

    public ResourcesUpgrade(int id, bool isMultiBuy) : base(id, isMultiBuy) { }
}

[System.Serializable]
public class ShopsTrainingCentreUpgrade : UpgradeItem
{
    protected override UpgradeInfo GetInfo() => GetInfo("ShopsTrainingCentreUpgradeInfo");
    public override int GetCount() => GetCount("ShopsTrainingCentreUpgradeInfo");
    /// <summary>
    /// The icon key prefix differs from the text asset name used for this category.
    /// </summary>
    protected override string GetIconName() => "IconUpgradeAndTraining" + id;

    public ShopsTrainingCentreUpgrade(int id, bool isMultiBuy) : base(id, isMultiBuy) { }
}

[System.Serializable]
public class ToolsUpgrade : UpgradeItem
{
    /// <summary>
    /// CreateUI sets this from the displayed level; it is part of the icon key below.
    /// </summary>
    public int upgradeNumber = 0;

    protected override UpgradeInfo GetInfo() => GetInfo("ToolsUpgradeInfo");
    public override int GetCount() => GetCount("ToolsUpgradeInfo");
    /// <summary>
    /// Id 2 at level 3 gives "ToolsUpgradeInfo23".
    /// </summary>
    protected override string GetIconName() => string.Format("ToolsUpgradeInfo{0}{1}", id, upgradeNumber);

    public ToolsUpgrade(int id, bool isMultiBuy) : base(id, isMultiBuy) { }
}
