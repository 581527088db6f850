/*
 * Drives a retirement screen with two duck lists, the flock and the retired ducks, and moves ducks
 * between them through confirmation popups. Choosing a duck first queues a new Retirement popup at
 * the front, then pushes a confirmation or refusal in front of it, and then closes the current
 * popup. The confirmation therefore shows next and the retirement screen comes back after it. Any
 * confirmed move sets a static flag, so Close reloads the current scene instead of only closing
 * the popup.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mivoza;

public class RetirementManager : MonoBehaviour
{
    /// <summary>
    /// Static so it survives this screen being closed and reopened between confirmations; only
    /// Close clears it.
    /// </summary>
    static bool changesMade;
    public RopeAnimationUI flockTitle, retireTitle;

    public DuckChooser flockDuckChooser;
    public DuckChooser retireDuckChooser;
    
    public TextMeshProUGUI flockDuckCount, housesCount, retiredDuckCount;
    public ButtonMivoza closeButton;
    
    void RetireDuck(Duck duck)
    {
        // A duck that is not in the flock gets only a debug print and no popup.
        if (!SaveData.profile.flockDucks.Contains(duck))
        {
            print("You cannot retire this duck, they're not in your flock!");
            return;
        }
        
        PopupManager.AddToFrontOfQueue(new Retirement());
        
        // A flock of three or fewer cannot shrink: with 3 ducks retiring is refused, and with 4 it
        // is allowed, leaving 3.
        if (SaveData.profile.flockDucks.Count <= 3)
        {
            PopupManager.AddToFrontOfQueue(new SingleButtonNoTitle()
            {
                message = "You cannot retire this duck, your flock isn't big enough",
                buttonLabel = "Okay"
            });
            PopupManager.Close(false);
            return;
        }

        PopupManager.AddToFrontOfQueue(new TwoButtonTitle()
        {
            title = "Are you sure?",
            message = $"Retire *{duck.name}?* You can always unretire them later",
            rightButtonLabel = "Retire",
            leftButtonLabel = "Cancel",
            rightButtonAction = () =>
            {
                changesMade = true;
                SaveData.profile.flockDucks.Remove(duck);
                SaveData.profile.retiredDucks.Add(duck);
                // Each equipped slot, meaning an id of 0 or above, is released: the matching
                // inventory item, if held, has its equipped duck id set to -1, and the duck's slot
                // id becomes -1. The same steps repeat for costume and shoe.
                if (duck.appearance.hat.id >= 0)
                {
                    if (Inventory.ContainsItem(new Hat(duck.appearance.hat.id)))
                    {
                        Inventory.GetItem<Hat>(duck.appearance.hat.id).equippedDuckId = -1;
                    }
                    duck.appearance.hat.id = -1;
                }

                if (duck.appearance.costume.id >= 0)
                {
                    if (Inventory.ContainsItem(new Costume(duck.appearance.costume.id)))
                    {
                        Inventory.GetItem<Costume>(duck.appearance.costume.id).equippedDuckId = -1;
                    }
                    duck.appearance.costume.id = -1;
                }
                    
                if (duck.appearance.shoe.id >= 0)
                {
                    if (Inventory.ContainsItem(new Shoe(duck.appearance.shoe.id)))
                    {
                        Inventory.GetItem<Shoe>(duck.appearance.shoe.id).equippedDuckId = -1;
                    }
                    duck.appearance.shoe.id = -1;
                }
            }
              
        });
        PopupManager.Close(false);
    }

    void UnretireDuck(Duck duck)
    {
        if (!SaveData.profile.retiredDucks.Contains(duck))
        {
            print("You cannot unretire this duck, they're not retired!");
            return;
        }
        
        PopupManager.AddToFrontOfQueue(new Retirement());
        
        // The flock holds at most 15, matching the count label; at 15 unretiring is refused.
        if (SaveData.profile.flockDucks.Count >= 15)
        {
            PopupManager.AddToFrontOfQueue(new SingleButtonNoTitle()
            {
                message = "You cannot unretire this duck, there's not enough space in your flock",
                buttonLabel = "Okay"
            });
            PopupManager.Close(false);
            return;
        }

        PopupManager.AddToFrontOfQueue(new TwoButtonTitle()
        {
            title = "Are you sure?",
            message = $"Unretire *{duck.name}?* You can always retire them later",
            rightButtonLabel = "Unretire",
            leftButtonLabel = "Cancel",
            rightButtonAction = () =>
            {
                changesMade = true;
                SaveData.profile.retiredDucks.Remove(duck);
                SaveData.profile.flockDucks.Add(duck);
            }
        });
        PopupManager.Close(false);
    }
    
    /// <summary>
    /// Fills the lists, then shows the two titles one after another, 0.5 s and then a further 0.1 s
    /// later.
    /// </summary>
    public void Init()
    {
        Refresh();
        Co.Wait(0.5f).Then(() => flockTitle.gameObject.Activate()).Wait(0.1f).Then(() => retireTitle.gameObject.Activate());
    }

    void Update()
    {
    }

    /// <summary>
    /// Rebuilds both choosers from the profile lists on every call, then wires controller
    /// navigation between them.
    /// </summary>
    void Refresh()
    {
        flockDuckCount.text = SaveData.profile.flockDucks.Count + "/15";
        // Shows ? when no flock manager instance exists.
        housesCount.text = TheFlockManager.instance ? TheFlockManager.instance.emptyHouseCount.ToString() : "?";
        retiredDuckCount.text = SaveData.profile.retiredDucks.Count.ToString();
        
        flockDuckChooser.InitEquippedItems(SaveData.profile.flockDucks.ToArray(), RetireDuck, true);
        retireDuckChooser.InitEquippedItems(SaveData.profile.retiredDucks.ToArray(), UnretireDuck, true);
        // When there are retired ducks, every flock entry links right to the first retired entry
        // and the first flock entry links up to the close button; with none, this loop sets no
        // links.
        flockDuckChooser.GetComponentsInChildren<DuckPreview>().ForEach(duck =>
        {
            if(SaveData.profile.retiredDucks.Count > 0)
            {
                duck.GetComponent<ButtonMivoza>().SetSelectOnRight(retireDuckChooser.GetComponentInChildren<DuckPreview>().GetComponent<ButtonMivoza>());
                if (duck == flockDuckChooser.GetComponentsInChildren<DuckPreview>()[0])
                {
                    duck.GetComponent<ButtonMivoza>().SetSelectOnUp(closeButton);
                }
            }
        });
        // Each retired entry links left to the first flock entry, and the first retired entry
        // links up to close; with no retired ducks this loop visits nothing.
        retireDuckChooser.GetComponentsInChildren<DuckPreview>().ForEach(duck =>
        {
            duck.GetComponent<ButtonMivoza>().SetSelectOnLeft(flockDuckChooser.GetComponentInChildren<DuckPreview>().GetComponent<ButtonMivoza>());
            if (duck == retireDuckChooser.GetComponentsInChildren<DuckPreview>()[0])
            {
                duck.GetComponent<ButtonMivoza>().SetSelectOnUp(closeButton);
            }
        });
        // These steps take the first flock preview, so focus and the later snap both start on the
        // first flock duck.
        closeButton.SetSelectOnDown(flockDuckChooser.GetComponentInChildren<DuckPreview>().GetComponent<ButtonMivoza>());
        flockDuckChooser.GetComponentInChildren<DuckPreview>().GetComponent<ButtonMivoza>().Select();
        Co.Wait(0.1f).Then(() =>
        {
            flockDuckChooser.SnapTo(flockDuckChooser.GetComponentInChildren<DuckPreview>().GetComponent<RectTransform>(), false);
        });
    }

    /// <summary>
    /// After any confirmed move, the flag is reset and the current scene reloads; otherwise only
    /// the popup closes.
    /// </summary>
    public void Close()
    {
        if (changesMade)
        {
            changesMade = false;
            Transition.ToScene(Game.sceneName);
            return;
        }
        PopupManager.Close(false);
    }
}
