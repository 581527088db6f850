/*
 * Task manager that shows the tasks listed in MallardTasks.activeTaskIds.
 */
using UnityEngine;

public class SmugglerTasksManager : TasksManager
{
    /// <summary>
    /// The task ids must be assigned before base.Start runs.
    /// </summary>
    protected override void Start()
    {
        taskIds = MallardTasks.activeTaskIds;
        base.Start();
    }
}
