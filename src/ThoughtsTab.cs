/*
 * Lists a duck's thoughts in a scroll view, one prefab instance per thought, rebuilt on each
 * UpdateMenu, and scrolls it with the vertical input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class ThoughtsTab : Tab {
    
    public GameObject contentsObject;
    public GameObject largeThoughtPrefab;
    public GameObject smallThoughtPrefab;
    public GameObject noThoughtsText;
    public Scrollbar scrollBarVertical;
    List<GameObject> spawnedItems;
    List<ScrollSectionText> spawnedText;

    public override void UpdateMenu(Duck duck, DuckMenu duckMenu) {
        UpdateScrollText(duck.thoughts.thoughts.Select(x => x.GetText()).ToArray());
    }

    public void UpdateScrollText(string[] texts) {
        ResetItems();
        
        foreach(var text in texts) {
            // Texts longer than 22 characters get the large prefab.
            var thought = Instantiate(text.Length > 22 ? largeThoughtPrefab : smallThoughtPrefab, contentsObject.transform);
            var sectionText = thought.GetComponent<ScrollSectionText>();
            spawnedText.Add(sectionText);
            sectionText.SetText(text);
            spawnedItems.Add(thought);
        }
        
        // hack to see if we need to turn on/off the scroll bar
        Co.WaitOneFrame().Then(() =>
        {
            // The content size is read a frame later, once layout has run; content taller than 375
            // turns the scrollbar on.
            scrollBarVertical.interactable = contentsObject.GetComponent<RectTransform>().sizeDelta.y > 375;
        });
        
        // when we open up this tab, we need to scroll to the top
        Co.DoForDuration(0.5f, () => scrollBarVertical.value = 1);

        noThoughtsText.SetActive(texts.Length == 0);
    }

    void ResetItems() {
        if(spawnedItems != null) foreach(var item in spawnedItems) Destroy(item);
        spawnedItems = new List<GameObject>();
        spawnedText = new List<ScrollSectionText>();
    }

    private void Update() {
        // The per-frame step shrinks as the list grows, lerping from 0.1 at one item toward 0.01
        // at 15, times the negated input; e.g. 8 items give t 0.5 and a step of 0.055.
        scrollBarVertical.value += GameInputManager.VerticalMain() * -(((float)spawnedItems.Count).InverseLerp(1, 15).Lerp(0.1f, 0.01f));
    }
}
