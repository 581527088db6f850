/*
 * Valley key pickup. It is removed at start if already recorded, and otherwise bobs in place. On
 * the player's first touch it adds item 20, records the Valley key, queues a new-item popup and
 * freezes movement. After that popup has shown and closed, it plays lock 1's gate cutscene and
 * destroys itself.
 */
using UnityEngine;
using Mivoza;

public class CrystalDesertValleyKey : MonoBehaviour
{
    public CrystalDesertLockedGate lockedGate;
    float defaultY;
    bool collected;
    
    void Awake()
    {
        if (SaveData.HasCollectedCrystalDesertKey(SaveData.Profile.CrystalDesertKeyType.Valley))
        {
            Destroy(gameObject);
        }

        defaultY = transform.position.y;
    }

    void Update()
    {
        // Bobs 0.2 units either side of its start height, with a period of 2π/3, about 2.1 s.
        transform.position = transform.position.WithY(defaultY + Mathf.Sin(Time.time * 3) * 0.2f);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            // Repeat trigger entries before the delayed Destroy are ignored.
            if (collected) return;
            collected = true;
            GetComponent<SpriteRenderer>().enabled = false;
            Inventory.AddItem(new SpecialItem(20));
            SaveData.CollectCrystalDesertKey(SaveData.Profile.CrystalDesertKeyType.Valley);
            
            PopupManager.AddToQueue(new NewThing().InitItem(new SpecialItem(20)));
            
            OverworldHUD.instance.Hide();
            Overworld.OverworldDuckMovement.instance.ToggleMovement(false, true);
            // Waiting first for the popup to appear keeps the closed-check from passing before the
            // queued popup opens.
            Co.WaitUntil(() => PopupManager.popupShowing).WaitUntil(() => !PopupManager.popupShowing).Then(() =>
            {
                lockedGate.PlayGateUnlock(1);
                Destroy(gameObject);
            });
        }
    }
}
