/*
 * A building with an interior. Entering triggers the DuckAIEnter child, then moves the camera
 * inside and pauses visuals, either immediately or through a cog-zoom transition, and records a
 * visible duck in ducksInside. QuickEnter does the same without a transition once construction is
 * finished, choosing the duck whose id matches the training centre's stored duck. ExitBuilding
 * reverses this through a spotlight transition, realigning each recorded duck to the main grid at
 * the entrance and then emptying the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

public class EnterableFlockObject : FlockBuilding {
	public List<DuckAI> ducksInside;

	protected override void Awake() {
		base.Awake();
		ducksInside = new List<DuckAI>();
	}

	public override void EnterBuilding(DuckAI duckAI) {
		GetComponentInChildren<DuckAIEnter>(true).OnEnter(duckAI);
		if (!duckAI) {
			MoveIndoors(null, true);
		} else {
			MoveIndoors(duckAI, true);
		}
	}
	
	public void QuickEnter() {
		// Waits one extra frame after construction finishes before entering.
		Co.WaitUntil(() => ConstructionManager.instance.finishedConstruction).WaitForFrames(1).Then(() => {
			DuckAI duckAI = null;
			if (TrainingCentre.insideDuck != null && TrainingCentre.insideDuck.id != -1) {
				// An id of -1 means no duck; Single throws unless exactly one flock duck has the
				// id.
				duckAI = TheFlockManager.instance.duckAIs.Single(x => x.GetDuck().id == TrainingCentre.insideDuck.id);
			}
			GetComponentInChildren<DuckAIEnter>(true).OnEnter(duckAI);
			MoveIndoors(duckAI, false);
		});
	}
	
	public void MoveIndoors(DuckAI duckAI, bool useTransition) {
		TheFlockManager.instance.SetState(TheFlockManager.State.Idle);
		Transition.spotlightUvPosition = new Vector2(0.25f, 0.25f);
		if (!useTransition) {
			Switch();
		} else {
			Transition.ToAction(Switch , Transition.Type.cogZoom);
		}
		
		void Switch() {
			FlockCamera.instance.MoveToInterior();
			
			FlockCamera.instance.transform.eulerAngles = Vector3.right * 20;

			TimeManager.instance.pauseVisuals = true;

			// Only a non-null, visible duck is tracked, so ExitBuilding realigns only those.
			if (duckAI && duckAI.isDuckVisible) {
				ducksInside.Add(duckAI);
				duckAI.movement.StartMoving(false);
			}
		}
	}

	public virtual void ExitBuilding() {
		Debug.Log("EXIT");
		TrainingCentre.cameraInside = false;
		TrainingCentre.insideDuck = null;

		TheFlockManager.instance.SetState(TheFlockManager.State.Idle);
		Transition.spotlightUvPosition = new Vector2(0.25f, 0.25f);
		Transition.ToAction(() => {
				TimeManager.instance.pauseVisuals = false;
				FlockCamera.instance.ReturnToFreeCamera(0.5f, true, true);

				foreach (var duckAI in ducksInside) {
					duckAI.currentGrid = currentGrid;
					duckAI.movement.AlignToNewGrid(entrance.position);
					duckAI.movement.isOffMainGrid = false;
					duckAI.movement.StartMoving(false);
				}
				GetComponentInChildren<DuckAIEnter>(true).gameObject.SetActive(false);
				// Replaced after the loop, so the loop never iterates a list that is being
				// changed.
				ducksInside = new List<DuckAI>();
			},
			Transition.Type.spotlight
		);
	}
}
