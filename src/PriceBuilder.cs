/*
 * Spawns a row of cost badges from a prefab under this object, one per required item, each with an
 * icon and an "owned/needed" count that turns red when the player holds too little. ResetPriceList
 * clears the badges, AddPrice creates and lays them out, and UpdatePrices later rewrites only the
 * counts. currentPrices and priceNumbers stay parallel: the label at index i belongs to the badge
 * at index i, in creation order.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Mivoza;

public class PriceBuilder : MonoBehaviour
{
    public GameObject pricePrefab;
    public List<GameObject> currentPrices;
    public List<TextMeshProUGUI> priceNumbers;

    /// <summary>
    /// Destroys every spawned badge and replaces both lists with empty ones, so it runs before the
    /// first AddPrice for the lists to exist, and before showing another item so old badges do not
    /// pile up.
    /// </summary>
    public void ResetPriceList()
    {
        if(currentPrices != null)
            currentPrices.ForEach(Destroy);

        currentPrices = new List<GameObject>();
        priceNumbers = new List<TextMeshProUGUI>();
    }
    
    /// <summary>
    /// Each tuple is (item, quantity needed, count owned); the layout is recomputed once after all
    /// badges are added.
    /// </summary>
    public void AddPrice(List<(InventoryItem, int, int)> items)
    {
        foreach(var item in items)
            currentPrices.Add(CreatePrice(item.Item1, item.Item2, item.Item3));
        
        ArrangePrices();
    }

    public void AddPrice(UpgradeItem item, int quantity, int inventoryCount)
    {
        currentPrices.Add(CreatePrice(item, quantity, inventoryCount));
        ArrangePrices();
    }

    private GameObject CreatePrice(InventoryItem item, int quantity, int inventoryCount)
    {
        var spawnedItem = Instantiate(pricePrefab, transform);

        // The icon may arrive later through the callback, so the badge is tested first; a badge
        // destroyed by ResetPriceList in the meantime tests false and is skipped.
        item.GetIcon((Sprite sprite) => { if(spawnedItem) spawnedItem.GetComponentInChildren<UnityEngine.UI.Image>().sprite = sprite; });
        priceNumbers.Add(spawnedItem.GetComponentInChildren<TextMeshProUGUI>());
        
        SetPriceText(spawnedItem.GetComponentInChildren<TextMeshProUGUI>(), inventoryCount, quantity);

        return spawnedItem;
    }

    private GameObject CreatePrice(UpgradeItem item, int quantity, int inventoryCount)
    {
        var spawnedItem = Instantiate(pricePrefab, transform);

        item.GetIcon((Sprite sprite) => { if(spawnedItem) spawnedItem.GetComponentInChildren<UnityEngine.UI.Image>().sprite = sprite; });
        priceNumbers.Add(spawnedItem.GetComponentInChildren<TextMeshProUGUI>());
        
        SetPriceText(spawnedItem.GetComponentInChildren<TextMeshProUGUI>(), inventoryCount, quantity);

        return spawnedItem;
    }

    /// <summary>
    /// Entries are (quantity needed, count owned), matched by index to priceNumbers, so priceList
    /// needs at least as many entries as there are labels.
    /// </summary>
    public void UpdatePrices(List<(int, int)> priceList)
    {
        for(var i = 0; i < priceNumbers.Count; i++)
        {
            SetPriceText(priceNumbers[i], priceList[i].Item2, priceList[i].Item1);
        }
    }
    
    private void SetPriceText(TextMeshProUGUI label, int inventoryCount, int quantity)
    {
        var notEnough = "DE1D02".HexToColor();
        var enough = "383738".HexToColor();
        
        label.text = inventoryCount.ToNiceNumber() + "/" + quantity.ToNiceNumber();
        label.color = inventoryCount < quantity ? notEnough : enough;
        
        // Longer labels shrink by 2 points per character beyond 5: a 9-character label gets 32 -
        // (9 - 5) * 2 = 24, while 7 characters or fewer stay at 32.
        if (label.text.Length > 7)
            label.fontSize = 32 - (label.text.Length - 5) * 2;
        else
            label.fontSize = 32;
    }

    /// <summary>
    /// Only counts of 1 to 4 have a layout: one badge centred at 1.5 scale, two side by side 150
    /// units apart, three as one above two, four as a 2x2 grid. Any other count leaves badges where
    /// Instantiate placed them.
    /// </summary>
    private void ArrangePrices()
    {
        int count = currentPrices.Count;

        if(count == 1)
        {
            currentPrices[0].transform.localPosition = new Vector3(0, 0, 0);
            currentPrices[0].transform.SetScaleXYZ(1.5f);
        }

        if (count == 2)
        {
            currentPrices[0].transform.localPosition = new Vector3(-75, 0, 0);
            currentPrices[1].transform.localPosition = new Vector3(75, 0, 0);

            currentPrices[0].transform.SetScaleXYZ(1);
            currentPrices[1].transform.SetScaleXYZ(1);
        }
        
        if(count == 3)
        {
            currentPrices[0].transform.localPosition = new Vector3(0, 25, 0);
            currentPrices[1].transform.localPosition = new Vector3(-75, -25, 0);
            currentPrices[2].transform.localPosition = new Vector3(75, -25, 0);

            currentPrices[0].transform.SetScaleXYZ(1);
            currentPrices[1].transform.SetScaleXYZ(1);
            currentPrices[2].transform.SetScaleXYZ(1);
        }

        if(count == 4)
        {
            currentPrices[0].transform.localPosition = new Vector3(-75, 25, 0);
            currentPrices[1].transform.localPosition = new Vector3(75, 25, 0);
            currentPrices[2].transform.localPosition = new Vector3(-75, -25, 0);
            currentPrices[3].transform.localPosition = new Vector3(75, -25, 0);

            currentPrices[0].transform.SetScaleXYZ(1);
            currentPrices[1].transform.SetScaleXYZ(1);
            currentPrices[2].transform.SetScaleXYZ(1);
            currentPrices[3].transform.SetScaleXYZ(1);
        }
    }
}
