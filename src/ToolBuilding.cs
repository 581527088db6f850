/*
 * A building that lends Tool entries to ducks. Each interaction first takes back whatever tool the
 * duck carries, then hands over the tool whose type matches extraData. It waits half a second
 * before running the base interaction and locks the building for three seconds. A directed
 * assignment keeps assignedDuck only while that duck stays on the task recorded at setup.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToolBuilding : ItemStorageBuilding
{

    public List<Tool> tools;
    bool directAssigned;
    DuckTask directAssignedTask;

    float interactionTimer;
    const float maxInteractionTimer = 3f;

    protected override void Awake()
    {
        base.Awake();

        // Every tool starts on hand when the building loads.
        tools.ForEach(x => x.ToolReturned());
        interactionTimer = maxInteractionTimer;
    }

    protected void Update()
    {
        // Drops the assigned duck once its current task is no longer the one recorded in
        // DuckInteractionSetup.
        if(directAssigned && assignedDuck && assignedDuck.taskManager.currentTask != directAssignedTask)
        {
            assignedDuck = null;
        }

        // Counts down from maxInteractionTimer after DuckInteract has locked the building.
        if(!isUsable)
        {
            interactionTimer -= Time.deltaTime;
            if(interactionTimer <= 0f)
            {
                interactionTimer = maxInteractionTimer;
                isUsable = true;
            }
        }
    }

    /// <summary>
    /// extraData is cast to ToolType by enum order, so 2 means Rake; the list must hold a tool of
    /// that type.
    /// </summary>
    Tool GetTool(int toolID)
    {
        Tool foundTool = FindTool((Tool.ToolType)toolID);
        foundTool.ToolPickedUp();
        return foundTool;
    }

    Tool FindTool(Tool.ToolType toolType)
    {
        foreach (Tool tool in tools)
        {
            if(tool.type == toolType)
            {
                return tool;
            }
        }

        return null;
    }

    /// <summary>
    /// True only while the first tool of that type is out; false when no such tool exists.
    /// </summary>
    public bool CanReturnTool(Tool.ToolType toolType)
    {
        foreach(Tool tool in tools)
        {
            if(tool.type == toolType)
            {
                return !tool.IsToolFree();
            }
        }
        return false;
    }

    public bool HasToolAvailable(Tool.ToolType toolType)
    {
        Tool foundTool = FindTool(toolType);
        return foundTool != null && foundTool.IsToolFree();
    }

    /// <summary>
    /// Only the first tool of the matching type is marked returned.
    /// </summary>
    public void ReturnTool(Tool.ToolType toolType)
    {
        foreach (Tool tool in tools)
        {
            if (tool.type == toolType)
            {
                tool.ToolReturned();
                return;
            }
        }
    }

    protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
    {
        TryTakeTool(duckAI, directed, extraData, () => base.DuckInteract(duckAI, directed, extraData));

        isUsable = false;
    }

    /// <summary>
    /// The duck's current tool goes back first, so a duck holds at most one. With extraData of -1
    /// nothing is taken, yet afterInteract still runs after 0.5.
    /// </summary>
    public void TryTakeTool(DuckAI duckAI, bool directed, int extraData, System.Action afterInteract)
    {
        if (duckAI.cropTool != null)
        {
            ReturnTool(duckAI.cropTool.type);
            duckAI.SetCropTool(null);
        }

        if (extraData > -1)
        {
            // The action targets the duck's entry in returnObjects if there is one, otherwise this
            // building.
            duckAI.taskManager.StartAction(DuckAI.State.Taking, directed, returnObjects.TryGetValue(duckAI, out AIDuckInteractable val) ? val : this, extraData);
            duckAI.LookAt(transform.position);
            duckAI.SetCropTool(GetTool(extraData));
        }

        Mivoza.Co.Wait(0.5f).Then(() => afterInteract());
    }

    protected override void DuckInteractionSetup(DuckAI duckAI, bool directed, int extraData = -1)
    {
        base.DuckInteractionSetup(duckAI, directed, extraData);

        // A directed interaction records the duck and its task. An undirected one ends any direct
        // assignment but leaves assignedDuck as it is.
        if(directed)
        {
            assignedDuck = duckAI;
            directAssignedTask = duckAI.taskManager.currentTask;
            directAssigned = true;
        }
        else if(directAssigned)
        {
            directAssignedTask = null;
            directAssigned = false;
        }
    }

    public override void MouseEnter()
    {
        GetComponentInChildren<DrawHighlight>()?.WhiteHighlight();
    }

    public override void MouseExit()
    {
        GetComponentInChildren<DrawHighlight>()?.RemoveWhiteHighlight();
    }
}
