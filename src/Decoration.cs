/*
 * Decoration that gives ducks happiness once built. It turns a visiting duck to face it, sends the
 * duck moving again, and offers only an Edit menu when clicked outside build mode.
 */
using System;
using UnityEngine;
using Mivoza;

public class Decoration : InteractiveFlockObject
{
    public bool randomRotation = false;
    

    protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
    {
        // Only the yaw from LookAt is kept: the saved x and z angles are restored so the duck
        // doesn't tilt toward the decoration.
        var euler = duckAI.GetTransform().eulerAngles;
        duckAI.GetTransform().LookAt(transform.position);
        duckAI.GetTransform().eulerAngles = euler.WithY(duckAI.GetTransform().eulerAngles.y);

        assignedDuck.movement.StartMoving(true);
    }

    protected override void Start()
    {
        base.Start();
        if (GetComponentInChildren<DrawHighlight>() != null)
            GetComponentInChildren<DrawHighlight>().RemoveWhiteHighlight();
        
        if(randomRotation != false)
            mainGraphic.transform.localEulerAngles = Vector3.up * new System.Random(position.x+position.z).Next(0,360);
    }

    public override void Click()
    {
        if(TheFlockManager.instance.state != TheFlockManager.State.Idle) return;
        
        if (isBuildingSiteActive)
        {
            base.Click();
            return;
        }
        ContextMenu.Show(transform.position+Vector3.up, this.name, new (string, Action)[]
        {
            ("Edit", () =>
            {
                OpenEditMenu(transform.position+Vector3.up, true);
            })
        });
    }

    public override void ObjectPlaced(Vector3Int expectedPosition, bool forced = false, bool shake = true, bool showBuildPhase = false)
    {
        base.ObjectPlaced(expectedPosition, forced, shake, showBuildPhase);
    }

    public override FlockNeed GetFlockNeed()
    {
        if (isBuildingSiteActive)
        {
            return base.GetFlockNeed();
        }
        else
        {
            return FlockNeed.Happiness;
        }
    }
}
