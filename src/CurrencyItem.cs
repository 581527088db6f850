/*
 * Currency stack whose info and count are looked up under CurrencyInfo, and whose icon name is
 * IconCurrency plus the id, so id 2 gives IconCurrency2. The static factories fix the ids: 0
 * coins, 1 crystal feathers, 2 jelly coins, 3 diamonds.
 */
using UnityEngine;
using Mivoza;

[System.Serializable]
public class CurrencyItem : StackableItem
{
	public CurrencyItem(int id, int stackCount) : base(id, stackCount)
	{
	}

	public CurrencyItem(int id) : base(id, 1)
	{
	}

	protected override ItemInfo GetInfo()
	{
		return GetInfo("CurrencyInfo");
	}

	public override int GetCount()
	{
		return GetCount("CurrencyInfo");
	}

	protected override string GetIconName()
	{
		return "IconCurrency" + id;
	}

	public static CurrencyItem Coins(int count)
	{
		return new CurrencyItem(0, count);
	}

	public static CurrencyItem CrystalFeathers(int count)
	{
		return new CurrencyItem(1, count);
	}

	public static CurrencyItem JellyCoins(int count)
	{
		return new CurrencyItem(2, count);
	}

	public static CurrencyItem Diamonds(int count)
	{
		return new CurrencyItem(3, count);
	}
}
