/*
 * A task slot bound to owl tasks. It supplies the task and completed list before base Init,
 * reopens the tasks popup after help or a collect, and gives AnimalItem(6) once every task is
 * done.
 */
using UnityEngine;
using TMPro;
using Mivoza;
using UnityEngine.UI;

public class HeadmasterTaskSlot : TaskSlot
{
    public override void Init(int taskId)
    {
        task = OwlTasks.owlTasks[taskId];
        completedTaskIds = OwlTasks.completedOwlTaskIds;

        base.Init(taskId);
    }


    public override void Help()
    {
        base.Help();
        PopupManager.AddToQueue(new HeadmasterTasks());
    }


    public override bool Collect()
    {
        // A reward is given only when the base collect succeeds.
        if (!base.Collect())
        {
            return false;
        }

        OwlTasks.GiveReward(id);

        if (!OwlTasks.allComplete)
        {
            PopupManager.AddToQueue(new HeadmasterTasks());
        }
        else
        {
            Inventory.AddItem(new AnimalItem(6));
        }

        return true;
    }
}
