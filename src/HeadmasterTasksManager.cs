/// <summary>
/// Replaces taskIds with OwlTasks.activeTaskIds before the base Start runs, so that setup works on
/// that list.
/// </summary>
public class HeadmasterTasksManager : TasksManager
{
    protected override void Start()
    {
        taskIds = OwlTasks.activeTaskIds;
        base.Start();
    }
}
