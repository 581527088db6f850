/*
 * Builds the smuggler shop when it starts. It lists every item in a fixed table whose unlock count
 * has been reached by the completed Mallard tasks, and gives each list entry an icon from a
 * material or an asynchronous sprite. Clicking an entry shows the item in the large display and
 * slides in the right panel once. The coin count is refreshed every frame.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using static Mivoza.Co;
using static Mivoza.ExtensionMethods;

public class SmugglerShopManager : MonoBehaviour
{
    public TextMeshProUGUI tasksLeft;
    public TextMeshProUGUI coinCount;
    public CanvasGroup rightPanel;
    public GameObject disabledScrollBar;
    public GameObject itemPrefab;
    public RectTransform scrollContents;
	public ItemLargeDisplay itemLargeDisplay;

    /// <summary>
    /// Each entry pairs the number of completed Mallard tasks needed to unlock the item with the
    /// item itself; thresholds rise in steps of 5 up to 40.
    /// </summary>
    static (int, InventoryItem)[] items =
    {
        (5, new AbilityItem(1)),
        (5, new Meal(35)),
        (5, new Seed(0)),
        (5, new Crop(0)),
        (5, new Hat(31)),
        (5, new Costume(31)),
        (5, new Fish(0)),
        (10, new Seed(1)),
        (10, new Crop(1)),
        (10, new Hat(32)),
        (10, new Fish(1)),
        (15, new AbilityItem(2)),
        (15, new Seed(2)),
        (15, new Costume(32)),
        (20, new Meal(36)),
        (20, new Crop(2)),
        (20, new Hat(34)),
        (20, new Fish(2)),
        (25, new AbilityItem(3)),
        (25, new Seed(3)),
        (25, new Costume(34)),
        (30, new Crop(3)),
        (30, new Hat(35)),
        (30, new Fish(3)),
        (35, new Seed(4)),
        (35, new Costume(35)),
        (40, new Crop(4)),
        (40, new Costume(36)),
        (40, new Fish(4)),
    };

    void Start()
    {
        // Counts the tasks left before the next multiple of five. For example, 7 completed gives 5
        // - 2 = 3, and exactly 10 completed gives 5.
        var taskCount = 5 - MallardTasks.completedMallardTaskIds.Count % 5;
        tasksLeft.text = taskCount + " task" + (taskCount == 1 ? "" : "s") + " left until new items";
		// 40 is the highest threshold in the table, so at that point nothing remains to unlock.
		if (MallardTasks.completedMallardTaskIds.Count >= 40)
		{
			tasksLeft.text = "All items unlocked";
		}

        var visibleItems = items.Where(i => MallardTasks.completedMallardTaskIds.Count >= i.Item1).ToList();
        foreach (var (_, inventoryItem) in visibleItems)
        {
            var createdItem = Instantiate(itemPrefab, scrollContents, false);
            var itemDisplay = createdItem.GetComponent<ItemDisplay>();
            itemDisplay.isSmugglerItem = true;
            itemDisplay.UpdateItem(inventoryItem);
            // When no material can be created for the item, the entry is flagged as waiting and
            // its sprite is requested through a callback instead.
            if (!InventoryUIManager.TryCreateInventoryItemMaterial(inventoryItem, material =>
            {
                itemDisplay.UpdateSprite(null, material);
            }))
            {
                itemDisplay.isWaitingForSprite = true;
                inventoryItem.GetIcon(sprite =>
                {
                    // Skips the update if the entry's image no longer exists by the time the
                    // sprite arrives.
                    if (itemDisplay.image)
                    {
                        itemDisplay.UpdateSprite(sprite, null);
                        itemDisplay.isWaitingForSprite = false;
                    }
                });
            }

            createdItem.GetComponent<ButtonMivoza>().onClick.AddListener(() =>
            {
                if (!itemDisplay.isWaitingForSprite)
                {
                    itemLargeDisplay.UpdateUI(itemDisplay.item, itemDisplay.image.material, itemDisplay.image.sprite);
                    OpenPanel();
                    return;
                }

                // A click that arrives before the sprite does is deferred until the waiting flag
                // clears, so the large display never receives an empty sprite.
                WaitUntil(() => !itemDisplay.isWaitingForSprite).Then(() =>
                {
                    itemLargeDisplay.UpdateUI(itemDisplay.item, itemDisplay.image.material, itemDisplay.image.sprite);
                    OpenPanel();
                });
            });
        }

        // Sixteen items fit without scrolling (four rows of four), so the disabled scroll bar is
        // shown instead.
        disabledScrollBar.SetActive(visibleItems.Count <= 16);
        // Gives a height of 50 plus 160 per row of four. For example, 9 items gives ceil(2.25) = 3
        // rows and a height of 530.
        scrollContents.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 50f + 160f * Mathf.Ceil(visibleItems.Count * 0.25f));
        rightPanel.alpha = 0;
        // Starts the first child 185 units to the right; OpenPanel slides it back to 0.
        transform.GetChild(0).SetLocalPosX(156 + 29);
    }

    bool panelOpen;
    void OpenPanel()
    {
		// Stops repeated clicks from restarting the fade and slide; nothing shown here resets the
		// flag.
		if (panelOpen)
		{
			return;
		}
		panelOpen = true;

		Wait(0.1f).Animate(0.2f, f =>
        {
            rightPanel.alpha = f;
            transform.GetChild(0).SetLocalPosX(Lerp(f, 156f + 29, 0));
        }, Ease.InOut);
    }

    void Update()
    {
        coinCount.text = SaveData.profile.coins.ToString();
    }

    public void CloseButton() => Mivoza.PopupManager.Close();
}
