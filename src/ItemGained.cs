/*
 * Spawns floating popups, each either an item icon with a "+N" count or a thought sprite, on one
 * shared canvas created on first use. Each popup rises 100 units with a small sideways wobble,
 * fades over the second half of a one-second animation, and is then destroyed. With worldSpace
 * set, the world point is re-projected every frame, so the popup follows it as the view moves. The
 * ItemPrice overload maps the price's item to an ItemType and shows its quantity.
 */
using System;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using Mivoza;
using Random = UnityEngine.Random;
using TMPro;

public class ItemGained : MonoBehaviour
{
    /// <summary>
    /// Shared by every popup. The Unity null check recreates it if the canvas has been destroyed,
    /// for example by a scene change.
    /// </summary>
    public static Canvas canvas;
    public RawImage icon;
    public TextMeshProUGUI text;
    public CanvasGroup canvasGroup;

    /// <summary>
    /// Looked up with First, which throws if no entry matches the requested type.
    /// </summary>
    public Item[] items;

    [Serializable]
    public class Item
    {
        public ItemType itemType;
        public Texture icon;
        public Color textColour;
    }

    public enum ItemType
    {
        Wood,
        Hardwood,
        Flowers,
        Sunflowers,
        Rubies,
        Gold,
        CrystalFeathers,
        Duckroot,
        DuckrootSeed,
        Seedspice,
        SeedspiceSeed,
        Beakblossom,
        BeakblossomSeed,
        Juicespruce,
        JuicespruceSeed,
        Dazeradish,
        DazeradishSeed,
        CrystalFeather,
        Coin,
        Crane,
        Runt,
        Welp,
        Blighter,
        Lunker,
        Whopper
    }

    static public void Create(float value, ItemType itemType, Vector3 worldPosition, bool worldSpace = true, float scale = 1)
    {
        if (!canvas)
        {
            canvas = ResourcesCache.Instantiate("Simple Canvas").GetComponent<Canvas>();
            canvas.gameObject.name = "Item Gained Canvas";
        }

        var itemGained = ResourcesCache.Instantiate("Item Gained").GetComponent<ItemGained>();
        itemGained.transform.SetParent(canvas.transform, false);
        itemGained.transform.localPosition = canvas.WorldToCanvasPosition(worldPosition);
        itemGained.transform.SetScaleXYZ(scale);

        var item = itemGained.items.First((i) => i.itemType == itemType);

        itemGained.icon.texture = item.icon;
        // Positive values get a "+" prefix, and negative ones carry their own minus from the
        // rounded number. For example, 3.4 shows "+3", -5 shows "-5", and 0.3 shows "+0".
        itemGained.text.text = (value > 0 ? "+" : "") + value.RoundToInt();
        itemGained.text.color = item.textColour;

        Vector3 startPos = itemGained.transform.localPosition;
        // Alpha is min((1 - f) × 2, 1), so it stays 1 until f reaches 0.5 and then drops linearly;
        // at f = 0.75 it is 0.5. Unlike CreateThought, this chain is marked Unscaled.
        Co.Animate(1, (f) =>
        {
            if (worldSpace)
                startPos = canvas.WorldToCanvasPosition(worldPosition);

            itemGained.transform.localPosition = startPos + Vector3.up * f * 100 + Vector3.right * Mathf.Sin(f * 6) * 5;
            itemGained.canvasGroup.alpha = Mathf.Min((1 - f) * 2, 1);
        }, Co.Ease.Out)
            .Then(() => Destroy(itemGained.gameObject))
            .Unscaled();
    }

    static public void Create(ItemPrice itemPrice, Vector3 worldPosition, bool negative = true)
    {
        // negative chooses whether -1 or 1 is passed to GetQuantity.
        Create(itemPrice.GetQuantity(negative ? -1 : 1), GetType(itemPrice), worldPosition);
    }

    /// <summary>
    /// Maps the item by its class and id. Any combination not listed, including other item classes,
    /// falls back to Coin.
    /// </summary>
    static ItemType GetType(ItemPrice itemPrice)
    {
        var item = itemPrice.item;

        if (item is CurrencyItem)
        {
            if (item.id == 0) return ItemType.Coin;
            if (item.id == 1) return ItemType.CrystalFeather;
        }

        if (item is MaterialItem)
        {
            if (item.id == 0) return ItemType.Wood;
            if (item.id == 1) return ItemType.Flowers;
            if (item.id == 2) return ItemType.Hardwood;
            if (item.id == 3) return ItemType.Rubies;
            if (item.id == 4) return ItemType.Sunflowers;
            if (item.id == 5) return ItemType.Gold;
        }

        return ItemType.Coin;
    }

    /// <summary>
    /// Follows the same path as Create but shows a sprite with no text and no scale argument.
    /// </summary>
    static public void CreateThought(Sprite sprite, Vector3 worldPosition, bool worldSpace = true)
    {
        if (!canvas)
        {
            canvas = ResourcesCache.Instantiate("Simple Canvas").GetComponent<Canvas>();
            canvas.gameObject.name = "Item Gained Canvas";
        }

        var itemGained = ResourcesCache.Instantiate("Item Gained").GetComponent<ItemGained>();
        itemGained.transform.SetParent(canvas.transform, false);
        itemGained.transform.localPosition = canvas.WorldToCanvasPosition(worldPosition);

        itemGained.icon.texture = sprite.texture;

        Vector3 startPos = itemGained.transform.localPosition;
        Co.Animate(1, (f) =>
        {
            if (worldSpace)
                startPos = canvas.WorldToCanvasPosition(worldPosition);

            itemGained.transform.localPosition = startPos + Vector3.up * f * 100 + Vector3.right * Mathf.Sin(f * 6) * 5;
            itemGained.canvasGroup.alpha = Mathf.Min((1 - f) * 2, 1);
        }, Co.Ease.Out)
            .Then(() => Destroy(itemGained.gameObject));
    }
}
