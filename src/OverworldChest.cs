/*
 * A one-time treasure chest. Its ChestId name is saved in openedChests, and Start reopens the lid
 * for chests already opened. Update highlights the chest when the player is in range, or when it
 * is hovered and proximity isn't required, and a select press opens it. Open records the chest,
 * plays a sound, animates the lid, and grants the prize when the animation ends.
 */
using Overworld;
using UI;
using UnityEngine;
using Mivoza;

public class OverworldChest : MonoBehaviour
{
    public Transform lid;

    bool opened, hovered, nearby;

    public enum ChestId
    {
        Toadstool,
        MazeCoins,
        MazeJellyCoins,
        MazeHat,
        MazeCostume,
    }

    public ChestId chestId;

    public float triggerDistance = 2f;

    public bool requireNearbyToOpen;

    public AudioClip openSound;

    void Start()
    {
        // Saved by enum name, so renaming a ChestId member loses its saved opened state.
        opened = SaveData.profile.openedChests.Contains(chestId.ToString());
        if (opened)
        {
            // -45 degrees on X, the same end angle as the open animation.
            lid.localEulerAngles = Vector3.right * -45;
        }
    }

    void Open()
    {
        // Guards against a second open, which would save a duplicate entry and grant the prize
        // twice.
        if (opened) { return; }
        SaveData.profile.openedChests.Add(chestId.ToString());
        SFX.PlayClip(openSound);
        opened = true;
        // LerpUnclamped lets OutElastic overshoot past -45 and settle back. The prize is given
        // only after the lid finishes.
        Co.Animate(0.5f, f => lid.localEulerAngles = Vector3.right * f.LerpUnclamped(0, -45), Co.Ease.OutElastic).Then(GivePrize);
    }

    void GivePrize()
    {
        // Ids without an arm fall back to one unit of currency 0.
        InventoryItem item = chestId switch
        {
            ChestId.Toadstool => SpecialItem.TournamentTicketForArea(WorldMap.Area.ToadstoolTowers),
            ChestId.MazeCoins => new CurrencyItem(0, 25),
            ChestId.MazeJellyCoins => new CurrencyItem(2, 3),
            ChestId.MazeHat => new Hat(18),
            ChestId.MazeCostume => new Costume(3),
            _ => new CurrencyItem(0, 1)
        };
        Inventory.AddItem(item);
        PopupManager.AddToQueue(new NewThing().InitItem(item));
    }

    void Update()
    {
        nearby = Vector3.Distance(OverworldDuckMovement.instance.rb.position, transform.position) < triggerDistance;
        // This reduces to nearby or (hovered and not requireNearbyToOpen). A hover alone opens the
        // chest only when proximity isn't required.
        if (!opened && (nearby || (hovered && (nearby || !requireNearbyToOpen))))
        {
            GetComponent<DrawHighlight>().WhiteHighlight();
            if (GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse))
            {
                Open();
            }
        }
        else GetComponent<DrawHighlight>().RemoveWhiteHighlight();
    }

    void OnMouseEnter()
    {
        hovered = true;
    }

    void OnMouseExit()
    {
        hovered = false;
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, triggerDistance);
    }
}
