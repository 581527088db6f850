/*
 * Displays one seed slot. Start copies the icon material so that toggling the border affects only
 * this slot, and links the border to the parent button's select and deselect. UpdateSprite sets
 * the seed, and UpdateCount shows the count and a short name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SeedDisplay : MonoBehaviour
{
    public Image image;
    
    public TextMeshProUGUI quantityText;
    public TextMeshProUGUI nameText;

    [SerializeField] public Seed currentSeed;

    void Start()
    {
        // Without this copy, SetInt would change the shared material for every slot.
        image.material = new Material(image.material);
        ShowBorder(false);
        GetComponentInParent<ButtonMivoza>().onSelect += () => ShowBorder(true);
        GetComponentInParent<ButtonMivoza>().onDeselect += () => ShowBorder(false);
    }

    void ShowBorder(bool show)
    {
        image.material.SetInt("_ShowBorder", show ? 1 : 0);
    }

    public void UpdateSprite(Sprite sprite, Seed newSeed)
    {
        image.sprite = sprite;
        currentSeed = newSeed;
    }

    public void UpdateCount(int count)
    {
        // Pads to two digits: 7 shows as "07", while 123 stays "123".
        quantityText.text = count.ToString("00");
        // Uses the first word of the seed name, so "Carrot Seed" shows as "Carrot". It is blank at
        // zero count or with no seed.
        nameText.text = count > 0 && currentSeed != null ? currentSeed.name.Split(' ')[0] : "";
    }

    public void WhatSeed()
    {
        Debug.Log($"name: {currentSeed.name} id {currentSeed.id} count {currentSeed.stackCount}");
    }
}
