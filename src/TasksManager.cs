/*
 * Builds one TaskSlot per id in taskIds, which subclasses must fill before Start, and stacks the
 * slots 185 units apart in the container. It also wires controller navigation. The close button
 * leads down to the first slot's reward button, and each slot leads up to the previous slot's
 * reward button and down to the next one's.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

public class TasksManager : MonoBehaviour
{
    public Transform taskContainer;
    public GameObject taskPrefab;
    public ButtonMivoza closeButton;

    protected List<int> taskIds;

    private List<TaskSlot> taskSlots = new List<TaskSlot>();

    protected virtual void Start()
    {
        var i = 0;
        
        foreach (var taskId in taskIds)
        {
            var taskGameObject = Instantiate(taskPrefab, taskContainer, false);

            var taskSlot = taskGameObject.GetComponent<TaskSlot>();
            taskSlot.Init(taskId);

            // The offset uses childCount - 2, so with one existing child the first slot sits at 0
            // and each later slot 185 lower.
            taskSlot.transform.SetLocalPosY((taskContainer.childCount - 2) * -185);

            taskSlots.Add(taskSlot);

            if (i == 0)
            {
                taskSlot.SetSelectOnUp(closeButton);
            }
            else
            {
                // Navigation targets are the reward buttons, not the slots themselves.
                taskSlot.SetSelectOnUp(taskSlots[i - 1].rewardButtonBg.GetComponent<ButtonMivoza>());
            }

            i++;
        }

        for (var j = 0; j < taskSlots.Count - 1; j++)
        {
            taskSlots[j].SetSelectOnDown(taskSlots[j + 1].rewardButtonBg.GetComponent<ButtonMivoza>());
        }

        closeButton.SetSelectOnDown(taskSlots[0].rewardButtonBg.GetComponent<ButtonMivoza>());
    }

    private void Update()
    {
    }

    public void Close()
    {
        PopupManager.Close(false);
    }
}
