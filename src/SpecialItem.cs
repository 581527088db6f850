/*
 * Stackable special items whose info, count and icon come from the "SpecialItemInfo" data and
 * "IconSpecial" prefix.
 */
using System;
using UnityEngine;
using Mivoza;

[System.Serializable]
public class SpecialItem : StackableItem
{
    protected override ItemInfo GetInfo() => GetInfo("SpecialItemInfo");

    public override int GetCount() => GetCount("SpecialItemInfo");

    /// <summary>
    /// E.g. id 7 gives "IconSpecial7".
    /// </summary>
    protected override string GetIconName() => "IconSpecial" + id;

    public SpecialItem(int id) : base(id, 1) { }
    
    public SpecialItem(int id, int stackCount) : base(id, stackCount) { }

    /// <summary>
    /// Ticket ids sit 5 above the area's enum value, e.g. area value 2 gives a single SpecialItem
    /// with id 7.
    /// </summary>
    public static SpecialItem TournamentTicketForArea(WorldMap.Area area) => new((int)area + 5);
}
