/*
 * Fills one task row with the task's name, icon and reward, and shows whether the task is
 * complete. task and completedTaskIds are read by Init and Collect, so both must be set before
 * either runs. The reward icon stays hidden until its sprite arrives through the GetIcon callback.
 * Collect hands out the reward once, only for a completed task, and reports whether it did. The
 * navigation setters wire both buttons to the same neighbour.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class TaskSlot : MonoBehaviour {
    public TMPro.TextMeshProUGUI taskName;
    public TMPro.TextMeshProUGUI rewardCount;
    public GameObject complete;
    public GameObject incomplete;
    public GameObject helpButton;

    public Image icon;
    public Image rewardIcon;
    protected int id;
    public Sprite[] taskIcons;
    public Image rewardButtonBg;
    protected FlockTask task;
    protected List<int> completedTaskIds;
    protected bool collected;

    public virtual void Init(int taskId) {
        id = taskId;
        taskName.text = task.name;
        icon.sprite = taskIcons[id];
        // A completed row drops the custom materials from the reward images and hides help.
        if (completedTaskIds.Contains(id)) {
            complete.SetActive(true);
            incomplete.SetActive(false);
            rewardIcon.material = null;
            rewardButtonBg.material = null;
            helpButton.Deactivate();
        } else {
            complete.SetActive(false);
            incomplete.SetActive(true);
        }
        
        rewardIcon.enabled = false;
        // The cast assumes the reward is a StackableItem. Any other reward type throws here.
        rewardCount.text = ((StackableItem)task.reward).stackCount.ToString();
        task.reward.GetIcon(sprite => {
            rewardIcon.sprite = sprite;
            rewardIcon.enabled = true;
        });
    }

    public void SetSelectOnUp(Selectable target) {
        helpButton.GetComponent<ButtonMivoza>().SetSelectOnUp(target);
        rewardButtonBg.GetComponent<ButtonMivoza>().SetSelectOnUp(target);
    }
    
    public void SetSelectOnDown(Selectable target) {
        helpButton.GetComponent<ButtonMivoza>().SetSelectOnDown(target);
        rewardButtonBg.GetComponent<ButtonMivoza>().SetSelectOnDown(target);
    }

    public virtual void Help() {
        // The help popup is queued before Close is called.
        PopupManager.AddToQueue(new SingleButtonNoTitle() {
            message = task.description,
            buttonLabel = "Okay"
        });
        
        PopupManager.Close();
    }

    public void CollectButton() {
        Collect();
    }

    public virtual bool Collect() {
        // A second call, or a call for an incomplete task, returns false without adding anything.
        if (collected)
            return false;
        
        if (completedTaskIds.Contains(id) == false)
            return false;

        collected = true;
        Inventory.AddItem(task.reward);
        PopupManager.AddToQueue(new NewThing().InitItem(task.reward));
        PopupManager.Close();
        return true;
    }

    private void Update() {
        
    }
}
