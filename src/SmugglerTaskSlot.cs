/*
 * Binds a task slot to the Mallard tasks before base setup. Help queues a SmugglerTasks popup, and
 * so does a successful Collect after it gives the reward, unless all tasks are complete.
 */
using UnityEngine;

public class SmugglerTaskSlot : TaskSlot
{
    public override void Init(int taskId)
    {
        task = MallardTasks.mallardTasks[taskId];
        completedTaskIds = MallardTasks.completedMallardTaskIds;
        base.Init(taskId);
    }

    public override void Help()
    {
        base.Help();
        Mivoza.PopupManager.AddToQueue(new SmugglerTasks());
    }

    public override bool Collect()
    {
        if (!base.Collect()) return false;
        MallardTasks.GiveReward(id);
        if (!MallardTasks.allComplete)
        {
            Mivoza.PopupManager.AddToQueue(new SmugglerTasks());
        }
        return true;
    }
}
