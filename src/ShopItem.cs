/*
 * Adds data-file lookups and icon loading to Item. Each subclass names its JSON text asset and
 * icon key, and the info is parsed from that asset on every call, so name, description and price
 * each parse it again. Icons load through Addressables and are kept in a static cache shared by
 * all shop items.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.AddressableAssets;

[Serializable]
public abstract class ShopItem : Item
{
    protected abstract ItemInfo GetInfo();
    public abstract int GetCount();
    protected abstract string GetIconName();
    public int price => GetPrice();
    static Dictionary<string, Sprite> cachedIcons = new Dictionary<string, Sprite>();
    protected ItemInfo GetInfo(string textAssetName)
    {
        var infos = JsonUtility.FromJson<ItemInfos>(Mivoza.ResourcesCache.LoadTextAsset(textAssetName).text);
        // An id past the end yields placeholder info instead of throwing.
        if (infos.itemInfos.Length - 1 < id) return new ItemInfo() { name = "N/A", description = "Item ID doesnt exist" };
        return infos.itemInfos[id];
    }
    protected int GetCount(string textAssetName) => JsonUtility.FromJson<ItemInfos>(Mivoza.ResourcesCache.LoadTextAsset(textAssetName).text).itemInfos.Length;
    public override string GetName() => GetInfo().name;
    public override string GetDescription() => GetInfo().description;
    public int GetPrice() => GetInfo().price;
    public void GetIcon(Action<Sprite> then)
    {
        if (Application.isEditor)
        {
            if (!Addressables.LoadAssetAsync<Sprite>(GetIconName()).IsValid())
            {
                Debug.Log("Could not load icon: " + GetIconName() + ". Make sure the icon exists in the project and has the correct addressable key");
                return;
            }
        }
        if (cachedIcons.ContainsKey(GetIconName()))
        {
            then(cachedIcons[GetIconName()]);
            return;
        }
        // Each uncached call starts its own load. The callback runs first, and TryAdd keeps the
        // first result if two loads for one key finish.
        Addressables.LoadAssetAsync<Sprite>(GetIconName()).Completed += handle =>
        {

            then(handle.Result);
            cachedIcons.TryAdd(GetIconName(), handle.Result);
        };
    }
    protected ShopItem(int id) : base(id) { }
}
