/*
 * A duck character stands in the overworld only after the Quackbeard's Cove tournament champion is
 * beaten and the owl tasks are all complete. Every frame it runs an idle squash and random blinks,
 * and it shows a speech bubble until the mallard tasks are activated. LateUpdate pins a pulsing
 * alert image over it on the alert's canvas. The alert shows when tasks are activated and some
 * active task id is also in the completed list. A click starts the intro tutorial on the first
 * visit. After that it offers Tasks and Shop from a context menu, or opens the shop directly once
 * every task is complete.
 */
using System.Linq;
using Overworld;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class MallardSmugglerFlock : InGameTrainer
{
    public new Rigidbody rigidbody;
    public Avatar avatar;

    public GameObject tutorialPrefab;

    public GameObject alert;
    public Vector3 alertOffset;
    public Sprite bodySprite;
    public Sprite bodySpriteOutlined;
    public SpriteRenderer bodyRenderer;

    public SpriteRenderer eyeLids;

    public Transform graphic;

    float timeUntilBlink;

    public override void Start()
    {
        // When either unlock is missing, both the character and its alert object are destroyed.
        // The return keeps the bubble from being set up.
        if (!SaveData.GetOverworldArea(WorldMap.Area.QuackbeardsCove).beatenTournamentChampion || !OwlTasks.allComplete)
        {
            Destroy(gameObject);
            Destroy(alert);
            return;
        }
        bubbleText.text = "Pssst, come here!";
        // The bubble is sized to the text bounds plus 30 units of padding on each axis.
        bubbleContainer.sizeDelta = bubbleText.textBounds.size + new Vector3(30, 30);
    }

    public override void Update()
    {
        base.Update();

        canShowBubble = !SaveData.profile.mallardTasksActivated;

        timeUntilBlink -= Time.deltaTime;
        // Countdown to the next blink. When it drops below zero it is reset to 2–5 seconds and the
        // lids show for 0.15 seconds. The wait is unscaled, so a blink still ends while time is
        // paused.
        if (timeUntilBlink < 0)
        {
            timeUntilBlink = Random.Range(2f, 5f);
            eyeLids.enabled = true;
            Co.Wait(0.15f).Then(() => eyeLids.enabled = false).Unscaled();
        }

        // Breathing effect: the Y scale is lerped between 0.95 and 1.05 by a sine of level time.
        graphic.SetScaleY((Time.timeSinceLevelLoad * 2).Sin01().Lerp(0.95f, 1.05f));
    }

    bool isAlertVisible;

    protected override void LateUpdate()
    {
        base.LateUpdate();

        // Skips the alert work while the character is inactive in the hierarchy.
        if (!transform.gameObject.activeInHierarchy) { return; }

        // The LINQ scan runs only every twenty frames. Between refreshes, the Tasks and Shop menu
        // actions can clear isAlertVisible, and it stays cleared until the next refresh.
        Limiter.DoEveryTwentyFrames(() => isAlertVisible = SaveData.profile.mallardTasksActivated && MallardTasks.activeTaskIds.Any(x => MallardTasks.completedMallardTaskIds.Contains(x)));
        alert.transform.localPosition = (Vector3)alert.GetComponentInParent<Canvas>().WorldToCanvasPosition(transform.position + alertOffset);
        // Pulses the alert by ±10% on real time, so it keeps moving when time scale is zero.
        alert.transform.SetScaleXYZ(1f + Mathf.Sin(Time.realtimeSinceStartup * 5f) * 0.1f);
        // The alert is also hidden while the flock camera is in its Stairs state or while dialogue
        // is running.
        alert.GetComponent<Image>().enabled = FlockCamera.instance.state != FlockCamera.State.Stairs && !Dialogue.InProgress() && isAlertVisible;
    }

    public void OnCharacterClick()
    {
        if (!SaveData.profile.mallardTasksActivated)
        {
            Instantiate(tutorialPrefab);
            // Dialogue sort order 11 sits above the empty popup's order 10, so the tutorial's
            // lines draw over it. SmugglerTasks is queued after the empty popup. The tutorial's
            // last step closes a popup with PopupManager.Close(false).
            Dialogue.canvasSortOrder = 11;
            PopupManager.AddToQueue(new EmptyPopup() { canvasSortOrder = 10 });
            PopupManager.AddToQueue(new SmugglerTasks());
            return;
        }
        if (MallardTasks.allComplete)
        {
            PopupManager.AddToQueue(new SmugglerShop());
            return;
        }
        ContextMenu.Show(transform.position, "Mallard Smuggler",
        ("Tasks", () =>
        {
            isAlertVisible = false;
            PopupManager.AddToQueue(new SmugglerTasks());
        }),
        ("Shop", () =>
        {
            // Fewer than 5 completed tasks keeps the shop shut. Instead, a tutorial runs with
            // isShopClosedMessage set before its steps begin.
            if (MallardTasks.completedMallardTaskIds.Count < 5)
            {
                Instantiate(tutorialPrefab).GetComponent<MallardTaskTutorial>().isShopClosedMessage = true;
                Dialogue.canvasSortOrder = 11;
                PopupManager.AddToQueue(new EmptyPopup() { canvasSortOrder = 10 });
            }
            else
            {
                PopupManager.AddToQueue(new SmugglerShop());
            }
            isAlertVisible = false;
        })
        );
    }

    public void ShowHighlight()
    {
        bodyRenderer.sprite = bodySpriteOutlined;
    }

    public void HideHighlight()
    {
        bodyRenderer.sprite = bodySprite;
    }
}
