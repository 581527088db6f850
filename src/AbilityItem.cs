/*
 * Stackable item that reads its info and count under the "AbilityItemInfo" key and builds its icon
 * name as "IconAbility" plus id, so id 7 gives "IconAbility7".
 */
using System;
using UnityEngine;

[Serializable]
public class AbilityItem : StackableItem
{
    protected override ItemInfo GetInfo() => GetInfo("AbilityItemInfo");

    public override int GetCount() => GetCount("AbilityItemInfo");

    protected override string GetIconName()
    {
        return "IconAbility" + id;
    }
    
    public AbilityItem(int id, int stackCount) : base(id, stackCount)
    {
    }

    public AbilityItem(int id) : base(id, 1)
    {
    }

    public AbilityItem() : base(0, 1)
    {
    }
}
