/*
 * Shows a floating pickup that adds a special item to the inventory the first time the player
 * touches it. Awake destroys the pickup at once when HideIf returns true; otherwise the pickup
 * bobs around its starting height. Collecting it hides the sprite, queues a new-item popup, and
 * stops player movement and hides the HUD. After the popup has appeared and then closed, the
 * pickup is destroyed and movement and the HUD are restored.
 */
using UnityEngine;
using Mivoza;

public class OverworldSpecialItem : MonoBehaviour
{
    public int itemId;

    private float defaultY;

    private bool collected;

    protected virtual void Awake()
    {
        if (HideIf())
        {
            Destroy(gameObject);
            return;
        }

        defaultY = transform.position.y;
        collected = false;
    }

    private void Update()
    {
        // The pickup bobs 0.2 above and below its start height, with a period of 2π/3, about 2.09
        // seconds.
        transform.position = transform.position.WithY(defaultY + Mathf.Sin(Time.time * 3f) * 0.2f);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player") && !collected)
        {
            // The collected flag blocks repeat entries while the pickup waits for the popup,
            // because the object is destroyed only after the popup closes.
            collected = true;
            
            GetComponent<SpriteRenderer>().enabled = false;
            
            Inventory.AddItem(new SpecialItem(itemId));
            PopupManager.AddToQueue(new NewThing().InitItem(new SpecialItem(itemId)));

            OverworldHUD.instance.Hide();
            Overworld.OverworldDuckMovement.instance.ToggleMovement(false);

            Co.WaitUntil(() => PopupManager.popupShowing).WaitUntil(() => !PopupManager.popupShowing).Then(() =>
            {
                Destroy(gameObject);
                Overworld.OverworldDuckMovement.instance.ToggleMovement(true);
                OverworldHUD.instance.StopHiding();
            });
        }
    }

    protected virtual void OnCollect()
    {
        
    }

    protected virtual bool HideIf()
    {
        return false;
    }
}
