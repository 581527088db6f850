/*
 * Drives the popup that moves seeds between a linked SeedBox and the player's inventory. Nothing
 * is drawn until LinkSeedBox is called. From then on, each frame re-reads the inventory, rebuilds
 * icons and controller navigation only when either side's number of stacks changes, and refreshes
 * the counts. Clicking a box display moves up to maxSeedStack seeds into the inventory. Clicking
 * an inventory display tops the box stack up to maxSeedStack, and Fill and Empty replay those
 * clicks over every display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;
using Mivoza;

public class SeedMenuManager : MonoBehaviour
{
    /// <summary>
    /// This is both the limit per click and the most a box stack can reach through this menu.
    /// </summary>
    public int maxSeedStack;

    public ButtonMivoza exitButton;
    public ButtonMivoza fillButton;
    public ButtonMivoza emptyButton;
    
    public SeedDisplay[] inventoryDisplays;
    public SeedDisplay[] seedDisplays;

    private SeedBox seedBox;
    private List<Seed> inventorySeeds;

    private int seedCount;
    private int seedInventoryCount;

    private void Awake()
    {
        // IsUnityNull also treats a destroyed Unity object as null, so a fresh event is made
        // before the close listener is added.
        if (exitButton.onClick.IsUnityNull())
        {
            exitButton.onClick = new();
        }
        exitButton.onClick.AddListener(() => { TheFlockManager.instance.ClosePopUp(); });
        
        // Starting at -1 makes the first linked Update build both panels.
        seedCount = -1;
        seedInventoryCount = -1;

        foreach (var seedDisplay in seedDisplays)
        {
            // Each display's click event is replaced, which drops listeners set elsewhere. The
            // foreach variable is captured per iteration, so each listener gets its own display.
            seedDisplay.GetComponent<ButtonMivoza>().onClick = new();
            seedDisplay.GetComponent<ButtonMivoza>().onClick.AddListener(() =>
            {
                SeedDisplayClicked(seedDisplay);
            });
        }

        foreach (var seedDisplay in inventoryDisplays)
        {
            seedDisplay.GetComponent<ButtonMivoza>().onClick = new();
            seedDisplay.GetComponent<ButtonMivoza>().onClick.AddListener(() =>
            {
                InventoryDisplayClicked(seedDisplay);
            });
        }
    }
    
    void Update()
    {
        if (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel))
        {
            TheFlockManager.instance.ClosePopUp();
        }

        if (seedBox)
        {
            // Check for inventory updates
            inventorySeeds = Inventory.GetItems<Seed>();
            
            // Icons and navigation are rebuilt only when the number of stacks changes, while
            // counts are refreshed every frame.
            if (seedCount != seedBox.cropSeeds.Count)
            {
                seedCount = seedBox.cropSeeds.Count;
                UpdateSeedBoxSprites();
                UpdateNavigation();
            }
            
            UpdateSeedBoxDisplay();
            
            if (seedInventoryCount != inventorySeeds.Count)
            {
                seedInventoryCount = inventorySeeds.Count;
                UpdateInventorySprites();
                UpdateNavigation();
            }
            
            UpdateInventoryDisplay();
        }
    }

    void SeedDisplayClicked(SeedDisplay seedDisplay)
    {
        // TakeSeeds returns how many seeds left the box, at most maxSeedStack, and that many
        // become a new inventory stack.
        int taken = seedBox.TakeSeeds(seedDisplay.currentSeed, maxSeedStack);
        if (taken == 0)
        {
            return;
        }
        Inventory.AddItem(new Seed(seedDisplay.currentSeed.id, taken));
        UpdateNavigation();
        UpdateSeedBoxDisplay();
    }
    
    void InventoryDisplayClicked(SeedDisplay seedDisplay)
    {
        // Space is maxSeedStack minus the box's stack: a limit of 5 with 3 stored gives 2, and an
        // id the box lacks gives the full 5.
        int seedSpace = GetSeedSpace(seedDisplay.currentSeed);
        if (seedSpace == 0)
        {
            return;
        }

        // Only the count the inventory actually removed is added to the box.
        int taken = Inventory.RemoveItems(seedDisplay.currentSeed, seedSpace);
        seedBox.AddSeeds(seedDisplay.currentSeed, taken);
        UpdateNavigation();
        UpdateInventoryDisplay();
    }

    public void Fill()
    {
        // Invokes each display's click handler, hidden ones included, so each display moves its
        // stack just as a click would.
        foreach (var seedDisplay in inventoryDisplays)
        {
            seedDisplay.GetComponent<ButtonMivoza>().onClick.Invoke();
        }
    }

    public void Empty()
    {
        foreach (var seedDisplay in seedDisplays)
        {
            seedDisplay.GetComponent<ButtonMivoza>().onClick.Invoke();
        }
    }

    public void LinkSeedBox(SeedBox inSeedBox)
    {
        seedBox = inSeedBox;
    }

    public int GetSeedSpace(Seed checkSeed)
    {
        if (checkSeed == null)
        {
            return 0;
        }

        if (seedBox.cropSeeds.TryGetValue(checkSeed.id, out Seed seed))
        {
            return maxSeedStack - seed.stackCount;
        }

        return maxSeedStack;
    }

    void UpdateInventoryDisplay()
    {
        int i = 0;
        // Pairs inventoryDisplays with inventorySeeds by position, so there must be a display for
        // every entry or indexing runs past the array.
        foreach (Seed seed in inventorySeeds)
        {
            inventoryDisplays[i].UpdateCount(Inventory.GetCount(seed));
            ++i;
        }
    }

    void UpdateInventorySprites()
    {
        int i = 0;
        foreach (Seed seed in inventorySeeds)
        {
            SeedDisplay display = inventoryDisplays[i];
            display.gameObject.SetActive(true);
            // The display stays transparent until the icon callback supplies its sprite. Displays
            // past the last entry are hidden.
            display.GetComponent<CanvasGroup>().alpha = 0;
            
            seed.GetIcon(sprite =>
            {
                display.GetComponent<CanvasGroup>().alpha = 1;
                display.UpdateSprite(sprite, seed);
            });
            ++i;
        }
        
        for (int j = i; j < inventoryDisplays.Length; j++)
        {
            inventoryDisplays[j].gameObject.SetActive(false);
        }
    }

    void UpdateSeedBoxSprites()
    {
        int i = 0;
        // Dictionary enumeration order decides which display shows which stack.
        // UpdateSeedBoxDisplay and UpdateNavigation index the displays in this same order.
        foreach (var cropDictionary in seedBox.cropSeeds)
        {
            SeedDisplay display = seedDisplays[i];
            display.gameObject.SetActive(true);
            display.GetComponent<CanvasGroup>().alpha = 0;
            
            cropDictionary.Value.GetIcon(sprite =>
            {
                display.GetComponent<CanvasGroup>().alpha = 1;
                display.UpdateSprite(sprite, cropDictionary.Value);
            });

            ++i;
        }
        
        for (int j = i; j < seedDisplays.Length; j++)
        {
            seedDisplays[j].gameObject.SetActive(false);
        }
    }

    void UpdateSeedBoxDisplay()
    {
        int i = 0;
        foreach (var cropDictionary in seedBox.cropSeeds)
        {
            seedDisplays[i].UpdateCount(cropDictionary.Value.stackCount);
            ++i;
        }
    }

    void UpdateNavigation()
    {
        // Treats the displays as a grid with indices 0 to 2 on the top row and 3 to 4 below. Its
        // edges lead to the exit button above, the empty button below and the inventory panel on
        // the left.
        for (int i = 0; i < seedBox.cropSeeds.Count; i++)
        {
            ButtonMivoza current = seedDisplays[i].GetComponent<ButtonMivoza>();
            
            // Counts only stacks above zero, and this local shadows the seedCount field.
            int seedCount = seedBox.cropSeeds.Count(kvp => kvp.Value.stackCount > 0);

            if (i > 2)
            {
                current.SetSelectOnUp(seedDisplays[i - 3].GetComponent<ButtonMivoza>());
            }
            else
            {
                current.SetSelectOnUp(exitButton);
            }
            if (i < 3)
            {
                // Down from the top row: with 5 stacks, index 2 goes to 4; otherwise it goes
                // straight below when that display exists. With 4 stacks, indices 1 and 2 both go
                // to 3, since 1 + 3 = 4 is not below 4.
                if (seedCount == 5 && i == 2)
                {
                    current.SetSelectOnDown(seedDisplays[4].GetComponent<ButtonMivoza>());
                }
                else if (i + 3 < seedCount)
                {
                    current.SetSelectOnDown(seedDisplays[i + 3].GetComponent<ButtonMivoza>());
                }
                else if (seedCount == 4)
                {
                    current.SetSelectOnDown(seedDisplays[3].GetComponent<ButtonMivoza>());
                }
                else
                {
                    current.SetSelectOnDown(emptyButton);
                }
            }
            else
            {
                current.SetSelectOnDown(emptyButton);
            }

            if (i is 0 or 1 or 3)
            {
                if (i < seedCount - 1)
                {
                    current.SetSelectOnRight(seedDisplays[i + 1].GetComponent<ButtonMivoza>());
                }
            }

            if (i is 1 or 2 or 4)
            {
                current.SetSelectOnLeft(seedDisplays[i - 1].GetComponent<ButtonMivoza>());
            }
            else if (inventorySeeds.Count > 0)
            {
                current.SetSelectOnLeft(inventoryDisplays[0].GetComponent<ButtonMivoza>());
            }
        }

        // Mirrors the box layout for the inventory panel, with the fill button below instead of
        // the empty button.
        for (int i = 0; i < inventorySeeds.Count; i++)
        {
            ButtonMivoza current = inventoryDisplays[i].GetComponent<ButtonMivoza>();
            
            int inventoryCount = inventorySeeds.Count(seed => seed.stackCount > 0);

            if (i > 2)
            {
                current.SetSelectOnUp(inventoryDisplays[i - 3].GetComponent<ButtonMivoza>());
            }
            else
            {
                current.SetSelectOnUp(exitButton);
            }
            if (i < 3)
            {
                if (inventoryCount == 5 && i == 2)
                {
                    current.SetSelectOnDown(inventoryDisplays[4].GetComponent<ButtonMivoza>());
                }
                else if (i + 3 < inventoryCount)
                {
                    current.SetSelectOnDown(inventoryDisplays[i + 3].GetComponent<ButtonMivoza>());
                }
                else if (inventoryCount == 4)
                {
                    current.SetSelectOnDown(inventoryDisplays[3].GetComponent<ButtonMivoza>());
                }
                else
                {
                    current.SetSelectOnDown(fillButton);
                }
            }
            else
            {
                current.SetSelectOnDown(fillButton);
            }

            if (i is 1 or 2 or 4)
            {
                current.SetSelectOnLeft(inventoryDisplays[i - 1].GetComponent<ButtonMivoza>());
            }
            
            // Right goes to the next display from indices 0, 1 and 3 when one follows. Otherwise
            // it crosses to the box's first display if the box holds any stacks.
            if ((i < 2 || i == 3) && i < inventoryCount - 1)
            {
                current.SetSelectOnRight(inventoryDisplays[i + 1].GetComponent<ButtonMivoza>());
            }
            else if(seedBox.cropSeeds.Count > 0)
            {
                current.SetSelectOnRight(seedDisplays[0].GetComponent<ButtonMivoza>());
            }
        }

        // These depend on the array lengths, not on how many displays are currently shown.
        fillButton.SetSelectOnUp(inventoryDisplays.Length > 0 ? inventoryDisplays[0].GetComponent<ButtonMivoza>() : exitButton);
        emptyButton.SetSelectOnUp(seedDisplays.Length > 0 ? seedDisplays[0].GetComponent<ButtonMivoza>() : exitButton);
        exitButton.SetSelectOnDown(seedDisplays.Length > 0 ? seedDisplays[0].GetComponent<ButtonMivoza>() : emptyButton);
    }
}
