/*
 * JSON-serializable upgrade data: a wrapper array of entries, each with id, price, name,
 * description and per-level descriptions.
 */
using UnityEngine;
using Mivoza;

[System.Serializable]
public class UpgradeInfos
{
    public UpgradeInfo[] upgradeInfos;
}

[System.Serializable]
public class UpgradeInfo
{
    public int id;
    public int price;
    public string name;
    public string description;
    public string[] upgradeDescriptions;
}
