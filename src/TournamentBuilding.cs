/*
 * Shows an "Enter" context menu for a building entrance when the overworld duck stands within 1.5
 * units of entrancePosition, and highlights the building while it does. Update checks the distance
 * every frame, and it toggles the menu and highlight only when the near/far state changes. A left
 * click on this object's rigidbody walks the duck to the entrance instead. Choosing Enter stores
 * the entrance as the duck's cached position and loads the "Tournament" scene.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using static WorldMap;
using Mivoza;
using Overworld;
using System.Linq;

public class TournamentBuilding : MonoBehaviour
{
	public Vector3 contextMenuSpawnOffset => Vector3.up * 4f;
	public Vector3 entrancePosition;
	public List<DrawHighlight> highlighters;

	private Rigidbody rigidbody;
	private bool canEnter;

	private void Awake()
	{
		rigidbody = GetComponent<Rigidbody>();
		canEnter = false;
	}

	private void Update()
	{
		if (canEnter && GameInputManager.GetKeyUp(GameInputManager.Control.Select))
			ContextMenu.ShowWithoutCloseButton(entrancePosition + contextMenuSpawnOffset, "Tournament Building", ("Enter", Enter));

		// This is recomputed every frame, but only a change from the previous frame's state opens
		// or closes the menu, so the menu isn't rebuilt while the duck stays put.
		var currentCanEnter = Vector3.Distance(entrancePosition, OverworldDuckMovement.instance.rb.position) < 1.5f;
		if (currentCanEnter != canEnter)
		{
			canEnter = currentCanEnter;
			if (canEnter)
			{
				ContextMenu.ShowWithoutCloseButton(entrancePosition + contextMenuSpawnOffset, "Tournament Building", ("Enter", Enter));
				OnMouseEnter();
			} else {
				ContextMenuBase.CloseMenu();
				OnMouseExit();
			}
		}

		if (GameInputManager.GetKeyUp(GameInputManager.Control.LeftMouse) && !OverworldNpcManager.instance.dialogueInProgress
			&& !OverworldDuckMovement.instance.IsMouseOverUI())
		{
			RaycastHit[] raycastHits = Physics.RaycastAll(CameraFinder.main.ScreenPointToRay(Input.mousePosition));
			// A hit on the UI layer swallows the click, so world objects behind UI elements don't
			// react to it.
			if (raycastHits.Any(hit => hit.collider.gameObject.layer ==  LayerMask.NameToLayer("UI")))
				return;

			foreach (RaycastHit raycastHit in raycastHits)
			{
				if (raycastHit.rigidbody && raycastHit.rigidbody == rigidbody)
				{
					Click();
					return;
				}
			}
		}
	}

	private void OnMouseEnter()
	{
		if (OverworldNpcManager.instance.dialogueInProgress) return;
		highlighters.ForEach(highlighter => highlighter.WhiteHighlight());
	}

	private void OnMouseExit()
	{
		// The highlight stays while the duck is still at the entrance, even after the pointer
		// leaves the building.
		if (Vector3.Distance(entrancePosition, OverworldDuckMovement.instance.rb.position) > 1.5f) highlighters.ForEach(highlighter => highlighter.RemoveWhiteHighlight());
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(entrancePosition, 0.2f);
	}

	private void Click()
	{
		if (Vector3.Distance(entrancePosition, OverworldDuckMovement.instance.rb.position) < 1.5f)
		{
			ContextMenuBase.CloseMenu();
			ContextMenu.ShowWithoutCloseButton(entrancePosition + contextMenuSpawnOffset, "Tournament Building", ("Enter", Enter));
		}
		// The highlight clears on the next key or mouse press after a click, unless the duck is at
		// the entrance.
		Co.WaitUntil(() => GameInputManager.GetKeyDown(GameInputManager.Control.AnyKeyboardMouse)).Then(() => OnMouseExit());
		// This takes the nearest navmesh point within 1 unit of the entrance, so the duck is sent
		// to a point it can walk to.
		NavMesh.SamplePosition(entrancePosition, out NavMeshHit hit, 1, NavMesh.AllAreas);
		OverworldDuckMovement.instance.SetDestination(hit.position);
	}

	private void Enter()
	{
		Overworld.OverworldMainDuck.instance.CachePosition(entrancePosition);
		Transition.ToScene("Tournament");
	}
}
