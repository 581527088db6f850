/*
 * Tool building that serves the Toilet need, or Construction while its building site is active.
 * When a plunger is available, it has the duck take it (with extraData 4) and then sends the duck
 * to the first toilet that is not Open and has no important assigned duck.
 */
using UnityEngine;
using Mivoza;

public class JanitorStation : ToolBuilding
{
    public override FlockNeed GetFlockNeed()
    {
        if (isBuildingSiteActive) return FlockNeed.Construction;

        return FlockNeed.Toilet;
    }

    protected override bool FindSomethingToDo(DuckAI duckAI, bool directed, int extraData = -1, bool kickOffDuck = false)
    {
        // Set when some toilet has an important assigned duck, which triggers a second pass.
        bool mayBeVacant = false;

        if (HasToolAvailable(Tool.ToolType.Plunger))
        {
            foreach (var f in ConstructionManager.instance.spawnedFlockObjects)
            {
                if (f is ToiletFlockObject toilet)
                {
                    if (toilet.IsAssignedDuckImportant() == false && toilet.state != ToiletFlockObject.State.Open)
                    {
                        TryTakeTool(duckAI, directed, 4, () =>
                        {
                            toilet.AIDuckInteract(duckAI, directed, 4);
                        });
                        return true;
                    }
                    if (toilet.IsAssignedDuckImportant())
                    {
                        mayBeVacant = true;
                    }
                }
            }

            // The second pass runs once with kickOffDuck set, and that flag stops any further
            // recursion.
            if (mayBeVacant && !kickOffDuck)
            {
                FindSomethingToDo(duckAI, directed, extraData, true);
            }
        }
        
        return false;
    }
}
