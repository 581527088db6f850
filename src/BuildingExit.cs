/*
 * Exit point of an enterable building: a click opens an Exit context menu, and hovering adds a
 * white highlight.
 */
using UnityEngine;

public class BuildingExit : FlockInteractable
{
	public EnterableFlockObject building;

	public override void Click()
	{
		// Clicks and hover highlighting are ignored while the tutorial shows; unhighlighting is
		// not.
		if (Tutorial.showTutorial) return;

		ContextMenu.Show(transform.position, building.name, ("Exit", () => building.ExitBuilding()));
	}

	public override void DirectDuckClick()
	{
		// Walks the selected duck to one unit along world forward from the exit and passes
		// ExitBuilding as the arrival callback.
		TheFlockManager.instance.GetCurrentlySelectedDuck().movement.MoveToEntrance(gameObject.transform.position + Vector3.forward, ()=>building.ExitBuilding(), null);
	}

	public override void MouseEnter()
	{
		if (Tutorial.showTutorial) return; 
		
		GetComponentInChildren<DrawHighlight>()?.WhiteHighlight();
	}

	public override void MouseExit()
	{
		GetComponentInChildren<DrawHighlight>()?.RemoveWhiteHighlight();
	}	
}
