/*
 * The headmaster character in the flock scene, built on InGameTrainer. Start removes it and its
 * alert when there are fewer than two flock ducks or the tasks are finished. Otherwise it shows a
 * greeting bubble. Update changes the text once every owl task is done and controls whether the
 * bubble may show. LateUpdate keeps a pulsing alert above it while any active task is complete. A
 * click queues the tasks popup, preceded by a tutorial the first time.
 */
using UnityEngine;
using Mivoza;
using System.Linq;
using TMPro;
using UnityEngine.UI;

public class HeadmasterFlock : InGameTrainer
{
    public Rigidbody rigidbody;
    public Avatar avatar;
    public GameObject tutorialPrefab;

    public GameObject alert;
    public Vector3 alertOffset;

    public override void Start()
    {
        if(SaveData.profile.flockDucks.Count < 2)
        {
            Destroy(gameObject);
            Destroy(alert);
            return;
        }

        // && binds tighter than ||, so removal happens when (all owl tasks are complete and
        // training-centre upgrade 1 is built) or mallard tasks are active.
        if (OwlTasks.allComplete && SaveData.IsBuilt(UpgradeManager.UpgradeUICategory.ShopsTrainingCenter, 1) || SaveData.profile.mallardTasksActivated)
        {
            Destroy(alert);
            Destroy(gameObject);
            return;
        }

        animator.Play("IdleBob");
        bubbleText.text = "Hey, over here!";
        // base.Start is not called, so this replaces the trainer's usual bubble setup. The text
        // bounds are padded by 30.
        bubbleContainer.sizeDelta = bubbleText.textBounds.size + new Vector3(30, 30);

        avatar.duckAnimation.animator.Play("IdleBob");
        avatar.highlightZOffset = 0.05f;
        avatar.front.highlightZOffset = 0.05f;
    }

    bool isAlertVisible;

    public override void Update()
    {
        base.Update();

        if (OwlTasks.allComplete)
        {
            bubbleText.text = "Your final task: build me a school!";
        }

        // The bubble is allowed before owl tasks start and again once all are complete. The base
        // Update reads canShowBubble only when skill is Energy.
        canShowBubble = !SaveData.profile.owlTasksActivated || OwlTasks.allComplete;
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        if(!transform.gameObject.activeInHierarchy)
        {
            return;
        }

        // Scanning active tasks for a completed one is done through the limiter instead of on
        // every frame.
        Limiter.DoEveryTwentyFrames(() =>
        {
            isAlertVisible = OwlTasks.activeTaskIds.Any(x => OwlTasks.completedOwlTaskIds.Contains(x));
        });

        alert.transform.localPosition = (Vector3)alert.GetComponentInParent<Canvas>().WorldToCanvasPosition(transform.position + alertOffset);

        alert.transform.SetScaleXYZ(1 + Mathf.Sin(Time.realtimeSinceStartup * 5) * 0.1f);
        // The alert image is hidden while the camera is on the stairs, during dialogue, or when no
        // active task is complete.
        alert.GetComponent<Image>().enabled = FlockCamera.instance.state != FlockCamera.State.Stairs && !Dialogue.InProgress() && isAlertVisible;
    }

    public void OnCharacterClick()
    {
        if (OwlTasks.allComplete)
        {
            return;
        }

        if (ContextMenu.isShowing)
        {
            return;
        }

        if (PopupManager.popupShowing)
        {
            return;
        }

        // On the first visit, dialogue is drawn at sort order 11, above an empty popup at 10. That
        // empty popup is queued ahead of the tasks popup.
        if (!SaveData.profile.owlTasksActivated)
        {
            Instantiate(tutorialPrefab);

            Dialogue.canvasSortOrder = 11;
            PopupManager.AddToQueue(new EmptyPopup { canvasSortOrder = 10 });
        }

        // Hides the alert at once. The limiter recomputes it later.
        isAlertVisible = false;

        PopupManager.AddToQueue(new HeadmasterTasks());
    }

    public void ShowHighlight()
    {
        avatar.SetHighlight(true);
    }

    public void HideHighlight()
    {
        avatar.SetHighlight(false);
    }
}
