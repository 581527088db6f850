/*
 * Drives a prize chest: it picks a reward from weighted drop tables, grants it, animates the lid
 * and shows a prize bubble that tracks the chest on a UI canvas. SetUIValues hooks up the bubble
 * widgets. Init stores the prize and resets the lid and bubble. Open refuses to run before Init;
 * it adds the prize to the inventory and plays a chained lid, sound and bubble animation.
 * Random.Range amounts are drawn when a table is built, and TrainingDropTable chooses a table by
 * what the inventory lacks. LateUpdate keeps the bubble over the chest.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mivoza;
using static Mivoza.ExtensionMethods;
using static Mivoza.Co;
using Sirenix.Utilities;
using Random = UnityEngine.Random;

public class PrizeChest : MonoBehaviour
{
    public Transform lid;

    /// <summary>
    /// Assigned only in Init and passed to Inventory.AddItem by Open.
    /// </summary>
    private StackableItem prizeItem;
    /// <summary>
    /// Item to show what the player will receive
    /// </summary>
    public Transform prizeBubbleContainer;
    public RawImage icon;
    public TextMeshProUGUI itemName;
    public TextMeshProUGUI quantity;

    public AudioClip openSound;
    public AudioClip prizeSound;

    public Vector3 bubbleOffset = new Vector3(0, 0.5f);
    /// <summary>
    /// When false, LateUpdate hides the bubble's first grandchild and stops positioning the bubble.
    /// </summary>
    internal bool followObject = true;
    public bool opened;
    /// <summary>
    /// Set by Init. Open logs and returns while it is false.
    /// </summary>
    bool initialised;
    /// <summary>
    /// Keeps the bubble inside a fixed canvas rectangle in LateUpdate.
    /// </summary>
    public bool clampUi = true;

    /// <summary>
    /// Copies the bubble widgets out of a PrizeChestUI. Call it before Init, which writes to these
    /// fields.
    /// </summary>
    public void SetUIValues(TrainingGame.PrizeChestUI prizeChestUI)
    {
        this.prizeBubbleContainer = prizeChestUI.prizeBubbleContainer;
        this.icon = prizeChestUI.icon;
        this.itemName = prizeChestUI.itemName;
        this.quantity = prizeChestUI.quantity;
    }

    public void Init(StackableItem prizeItem)
    {
        this.opened = false;
        initialised = true;
        lid.localEulerAngles = Vector3.zero;
        this.prizeItem = prizeItem;
        // Scale 0 hides the bubble until Open grows it back.
        prizeBubbleContainer.SetScaleXYZ(0);
        itemName.text = prizeItem.name;
        quantity.text = prizeItem.stackCount.ToString();

        // The icon texture is set whenever GetIcon invokes this callback, not necessarily before
        // Init returns.
        prizeItem.GetIcon(sprite =>
        {
            icon.texture = sprite.texture;
        });
    }

    /// <summary>
    /// Plays the open sound and swings the lid only; unlike Open, it neither sets opened nor grants
    /// the prize. Dividing by speed shortens it, so speed 2 gives 0.25 seconds.
    /// </summary>
    public void AnimateOpening(float speed = 1)
    {
        SFX.PlayClip(openSound);
        Co.Animate(0.5f / speed, f =>
        {
            lid.localEulerAngles = Vector3.right * Lerp(f, 0, -50f);
        }, Co.Ease.OutElastic);
    }

    public virtual void Open(float speed = 1, bool unscaledTime = false)
    {
        // A chest opens once per Init, and not while a popup is showing.
        if (opened || PopupManager.popupShowing) { return; }
        if (!initialised)
        {
            print("Cannot open chest - it hasn't been initialised");
            return;
        }

        print("opening");
        SFX.PlayClip(openSound);
        opened = true;

        // The prize is granted up front, before any animation runs.
        Inventory.AddItem(prizeItem);

        const float ANIM_TIME = 0.5f;
        // The chain runs in order: the lid swings to -50 degrees about x, the prize sound plays,
        // the bubble scales and fades in over 0.2/speed seconds, it stays for 2/speed seconds, and
        // then it scales and fades out.
        Co.Animate(ANIM_TIME / speed, f =>
         {
             lid.localEulerAngles = Vector3.right * Lerp(f, 0, -50f);
         },
         Co.Ease.OutElastic)
        .Then(() =>
        {
            SFX.PlayClip(prizeSound);
        })
        // Show popup
        .Animate(0.2f / speed, f =>
         {
             prizeBubbleContainer.SetScaleXYZ(f);
             prizeBubbleContainer.GetComponent<CanvasGroup>().alpha = f;
         },
         Co.Ease.Out)
        // Hide popup
        .Wait(2 / speed)
        .Animate(0.2f / speed, f =>
         {
             // The unscaled flag is assigned on the object returned by this last Animate call,
             // using the caller's unscaledTime.
             prizeBubbleContainer.SetScaleXYZ(1 - f);
             prizeBubbleContainer.GetComponent<CanvasGroup>().alpha = 1 - f;
         }, Co.Ease.In).unscaled = unscaledTime;
    }

    /// <summary>
    /// Returns the lid from -50 to 0 degrees in a fixed 0.2 seconds. It leaves opened set, so the
    /// chest cannot be reopened until Init runs again.
    /// </summary>
    public void Close()
    {
        const float ANIM_TIME = 0.2f;
        Co.Animate(ANIM_TIME, f =>
         {
             lid.localEulerAngles = Vector3.right * Lerp(f, -50, 0);
         },
         Co.Ease.Linear);
    }

    public DropTable<StackableItem> BeginnerDropTable()
    {
        return TrainingDropTable(true);
    }

    public DropTable<StackableItem> ProDropTable()
    {
        return TrainingDropTable(false);
    }

    /// <summary>
    /// The checks run in order and the first shortfall wins: fewer than 5 of currency 1, no Meal,
    /// fewer than 5 of material 2, then no Seed. Only when all four are covered does it reach the
    /// mixed table.
    /// </summary>
    private DropTable<StackableItem> TrainingDropTable(bool beginner)
    {
        // no crystal feathers, pls get 5 first.
        if (Inventory.GetCount(new CurrencyItem(1)) < 5)
        {
            return CrystalFeathersDropTable(beginner);
        }
        // MUST HAVE A MEAL, SHOULD BUY A MEAL FARM.
        if (Inventory.GetCount<Meal>() < 1)
        {
            return FoodDropTable(beginner);
        }

        // no materials, pls get 5 first.
        if (Inventory.GetCount(new MaterialItem(2)) < 5)
        {
            // A single entry with weight 100 means a roll yields 5 of material 2.
            return new DropTable<StackableItem>
            (
                (new MaterialItem(2, 5), 100f)
            );
        }

        // MUST HAVE A SEED, SHOULD BUY A SEED FARM.
        if (Inventory.GetCount<Seed>() < 1)
        {
            return SeedsDropTable(beginner);
        }
        // Each sub-table is rolled once here, so this table holds six already chosen items with
        // equal weight 1, one per category.
        return new DropTable<StackableItem>
        (
            (CrystalFeathersDropTable(beginner).Roll(), 1),
            (CurrencyDropTable(beginner).Roll(), 1),
            (MaterialsDropTable(beginner).Roll(), 1),
            (FoodDropTable(beginner).Roll(), 1),
            (SeedsDropTable(beginner).Roll(), 1),
            (IngredientsDropTable(beginner).Roll(), 1)
        );
    }

    private DropTable<StackableItem> CrystalFeathersDropTable(bool beginner)
    {
        if (beginner)
        {
            // Unity's integer Random.Range excludes its maximum, so the beginner amount is 1 to 5
            // and the pro amount is 10 to 50.
            return new DropTable<StackableItem>
            (
                (new CurrencyItem(1, Random.Range(1, 6)), 100)
            );
        }
        else
        {
            return new DropTable<StackableItem>
            (
                (new CurrencyItem(1, Random.Range(10, 51)), 100)
            );
        }
    }

    private DropTable<StackableItem> CurrencyDropTable(bool beginner)
    {
        if (beginner)
        {
            // Currency 0 outweighs a single currency 2 by 10 to 1 in both variants; only the
            // currency 0 amount differs.
            return new DropTable<StackableItem>
            (
                (new CurrencyItem(0, Random.Range(10, 31)), 10),
                (new CurrencyItem(2, 1), 1)
            );
        }
        else
        {
            return new DropTable<StackableItem>
            (
                (new CurrencyItem(0, Random.Range(50, 101)), 10),
                (new CurrencyItem(2, 1), 1)
            );
        }
    }

    private DropTable<StackableItem> MaterialsDropTable(bool beginner)
    {
        if (beginner)
        {
            // Beginners get only the first three materials. The pro table adds materials 3 to 5
            // with falling weights.
            return new DropTable<StackableItem>
           (
               (new MaterialItem(0, Random.Range(1, 11)), 10),
               (new MaterialItem(1, Random.Range(1, 6)), 5),
               (new MaterialItem(2, Random.Range(1, 4)), 2)
           );
        }
        return new DropTable<StackableItem>
        (
            (new MaterialItem(0, Random.Range(5, 11)), 10),
            (new MaterialItem(1, Random.Range(1, 6)), 10),
            (new MaterialItem(2, Random.Range(1, 4)), 10),
            (new MaterialItem(3, Random.Range(1, 4)), 5),
            (new MaterialItem(4, Random.Range(1, 4)), 3),
            (new MaterialItem(5, Random.Range(1, 4)), 1)
        );
    }

    private DropTable<StackableItem> FoodDropTable(bool beginner)
    {
        if (beginner)
        {
            // Beginner weights total 43, one of which is a rare meal rolled in advance from
            // RareFoodDropTable. The pro table totals 76 with the same single rare entry.
            return new DropTable<StackableItem>
            (
                (new Meal(20),  10),
                (new Meal(21),  5),
                (new Meal(22),  2),

                (new Meal(25), 10),
                (new Meal(26), 5),
                (new Meal(34, Random.Range(1, 6)),  10),
                (RareFoodDropTable().Roll(), 1)
            );
        }
        else
        {
            return new DropTable<StackableItem>
            (
                (new Meal(20, 4),    10),
                (new Meal(21, 3),    10),
                (new Meal(22, 2),    10),
                (new Meal(23, 1),     5),
                (new Meal(24, 1),     2),

                (new Meal(25, 3),    10),
                (new Meal(26, 3),    10),
                (new Meal(27, 1),     5),
                (new Meal(28, 1),     2),
                (new Meal(29, 1),     1),
                (new Meal(34, Random.Range(5, 21)),  10),

                (RareFoodDropTable().Roll(), 1)
            );
        }
    }

    private DropTable<StackableItem> RareFoodDropTable()
    {
        // Twenty meals, ids 0 to 19, each with weight 1.
        return new DropTable<StackableItem>
        (
            (new Meal(00), 1),
            (new Meal(01), 1),
            (new Meal(02), 1),
            (new Meal(03), 1),
            (new Meal(04), 1),
            (new Meal(05), 1),
            (new Meal(06), 1),
            (new Meal(07), 1),
            (new Meal(08), 1),
            (new Meal(09), 1),
            (new Meal(10), 1),
            (new Meal(11), 1),
            (new Meal(12), 1),
            (new Meal(13), 1),
            (new Meal(14), 1),
            (new Meal(15), 1),
            (new Meal(16), 1),
            (new Meal(17), 1),
            (new Meal(18), 1),
            (new Meal(19), 1)
        );
    }

    private DropTable<StackableItem> SeedsDropTable(bool beginner)
    {
        if (beginner)
        {
            // Weights 12, 8 and 4 favour seed 0. The pro table raises the common amounts to 5 to
            // 10 and adds seeds 3 and 4.
            return new DropTable<StackableItem>
            (
                (new Seed(0, Random.Range(1, 6)), 12),
                (new Seed(1, Random.Range(1, 6)), 8),
                (new Seed(2, Random.Range(1, 6)), 4)
            );
        }

        return new DropTable<StackableItem>
        (
            (new Seed(0, Random.Range(5, 11)), 10),
            (new Seed(1, Random.Range(5, 11)), 10),
            (new Seed(2, Random.Range(5, 11)), 10),
            (new Seed(3, Random.Range(1, 6)), 5),
            (new Seed(4, Random.Range(1, 6)), 3)
        );
    }

    private DropTable<StackableItem> IngredientsDropTable(bool beginner)
    {
        if (beginner)
        {
            // Crops and fish share one table, with beginner amounts of 1 to 5. The pro table adds
            // crops 3 and 4 and fish 2 to 4, and fish 4 is limited to 1 or 2.
            return new DropTable<StackableItem>
           (
               (new Crop(0, Random.Range(1, 6)), 12),
               (new Crop(1, Random.Range(1, 6)), 8),
               (new Crop(2, Random.Range(1, 6)), 4),

               (new Fish(0, Random.Range(1, 6)), 10),
               (new Fish(1, Random.Range(1, 6)), 5)
           );
        }
        return new DropTable<StackableItem>
        (
            (new Crop(0, Random.Range(5, 11)), 10),
            (new Crop(1, Random.Range(5, 11)), 10),
            (new Crop(2, Random.Range(5, 11)), 10),
            (new Crop(3, Random.Range(1, 6)), 5),
            (new Crop(4, Random.Range(1, 6)), 3),

            (new Fish(0, Random.Range(5, 11)), 10),
            (new Fish(1, Random.Range(5, 11)), 10),
            (new Fish(2, Random.Range(1, 6)), 5),
            (new Fish(3, Random.Range(1, 6)), 5),
            (new Fish(4, Random.Range(1, 3)), 3)
        );
    }

    private void LateUpdate()
    {
        if (!followObject)
        {
            // With following off, the bubble's first grandchild is hidden and the bubble keeps its
            // last position.
            prizeBubbleContainer.GetChild(0).GetChild(0).gameObject.SetActive(false);
            return;
        }
        if (!prizeBubbleContainer) { return; }
        // The chest's world position plus bubbleOffset is converted to a position on the bubble's
        // parent canvas.
        prizeBubbleContainer.transform.localPosition = prizeBubbleContainer.GetComponentInParent<Canvas>().WorldToCanvasPosition(transform.position + bubbleOffset);
        // Saved before clamping, so the check below can tell whether the clamp moved the bubble.
        var position = prizeBubbleContainer.transform.localPosition;

        if (clampUi)
        {
            prizeBubbleContainer.localPosition = prizeBubbleContainer.localPosition.Clamp(new Vector3(-842, -521, 0), new Vector3(627, 213, 0));
        }
        // A shift of more than one unit means the projected point lay outside the clamp rectangle,
        // so the first grandchild is hidden; otherwise it is shown.
        if ((position - prizeBubbleContainer.localPosition).magnitude > 1f)
        {
            prizeBubbleContainer.GetChild(0).GetChild(0).gameObject.SetActive(false);
        }
        else
        {
            prizeBubbleContainer.GetChild(0).GetChild(0).gameObject.SetActive(true);
        }
    }
}
