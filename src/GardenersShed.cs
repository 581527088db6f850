/*
 * A tool building that reports Food once built and Construction while it is a building site.
 * FindSomethingToDo walks all spawned objects looking for a farming patch whose tool is available
 * here. It skips patches whose assigned duck is important, and planted patches that are already
 * watered. For the first patch it does not skip, the duck takes the tool and then works that
 * patch.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class GardenersShed : ToolBuilding
{
    public override FlockNeed GetFlockNeed()
    {
        if (!isBuildingSiteActive)
        {
            return FlockNeed.Food;
        }
        return FlockNeed.Construction;
    }

    protected override bool FindSomethingToDo(DuckAI duckAI, bool directed, int extraData = -1, bool kickOffDuck = false)
    {
        bool ignore = false;
        foreach (FlockObject flockObject in ConstructionManager.instance.spawnedFlockObjects)
        {
            Tool.ToolType tool;
            if (flockObject is FarmingPatchFlockObject farmingPatch)
            {
                tool = farmingPatch.GetToolType();
                if (!HasToolAvailable(tool))
                {
                    continue;
                }
                if (farmingPatch.IsAssignedDuckImportant() || (farmingPatch.stage == FarmingPatchFlockObject.CropStage.Planted && farmingPatch.watered))
                {
                    if (farmingPatch.IsAssignedDuckImportant())
                    {
                        ignore = true;
                    }
                    continue;
                }
                TryTakeTool(duckAI, directed, (int)tool, () =>
                {
                    farmingPatch.AIDuckInteract(duckAI, directed, (int)tool);
                });
                return true;
            }
        }

        // When the only patches skipped this way were held by important ducks, the search runs
        // once more with kickOffDuck true, which stops further retries. The retry's result is not
        // used, so this path still returns false.
        if (ignore && !kickOffDuck)
        {
            FindSomethingToDo(duckAI, directed, extraData, true);
        }

        return false;
    }
}
