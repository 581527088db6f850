/// <summary>
/// Lets the grid ask one duck to plan its route again after tiles changed.
/// </summary>
public class PathFinding
{
    DuckAIMovementControl duckAIMovementControl;

    public void Start(DuckAIMovementControl inDuckAIMovementControl)
    {
        duckAIMovementControl = inDuckAIMovementControl;
    }

    public void UpdatePath()
    {
        duckAIMovementControl.UpdatePath();
    }
}
