/*
 * Treats trophies as stackable items whose id is a Trophy enum value. Item info and count are
 * looked up through "TrophyItemInfo", and the icon name is "Trophy" followed by the id.
 */
using System;
using UnityEngine;
using Sirenix.Serialization;
using Sirenix.OdinInspector;

[Serializable]
public class TrophyItem : StackableItem
{
	/// <remarks>
	/// DO NOT CHANGE THE ORDER OF THESE VALUES
	/// </remarks>
	public enum Trophy
	{
		/// <summary>
		/// CreateTrophy turns these values into item ids and GetIconName into icon names, so
		/// renumbering changes which trophy an id refers to.
		/// </summary>
		BalancingBeginner = 0,
		BalancingPro = 1,
		BoatLife = 2,
		ClimbingBeginner = 3,
		ClimbingPro = 4,
		CloudRepublic = 5,
		Completionist = 6,
		Cooking = 7,
		CrystalDesert = 8,
		Farming = 9,
		Fishing = 10,
		FlyingBeginner = 11,
		FlyingPro = 12,
		JumpingBeginner = 13,
		JumpingPro = 14,
		QuackBeardCove = 15,
		RunningBeginner = 16,
		RunningPro = 17,
		SpringMeadows = 18,
		SunflowerRavine = 19,
		SwimmingBeginner = 20,
		SwimmingPro = 21,
		ToadstoolTowers = 22,
		VolcanoSummit = 23,
		VolcanoTown = 24
	}
	
	// Date locked in
	public string dateAchieved;

	/// <summary>
    /// Refreshes the date achieved with today.
    /// </summary>
    public void UpdateTimeAchieved()
	{
		// Stored as a short date string in the current culture's format, so the text can differ
		// between locales.
		dateAchieved = DateTime.Today.Date.ToString("d");
	}

	public static TrophyItem CreateTrophy(Trophy trophy)
	{
		return new TrophyItem((int)trophy, 1);
	}

	protected override ItemInfo GetInfo()
	{
		return GetInfo("TrophyItemInfo");
	}

    public override int GetCount()
    {
        return GetCount("TrophyItemInfo");
    }

    protected override string GetIconName()
	{
		return "Trophy" + id;
	}

	public TrophyItem(int id) : base(id, 1) { }

	public TrophyItem(int id, int stackCount) : base(id, 1) { }
}
