/*
 * Holds one duck AI task: destinations, AI and move states, callbacks for reaching a destination,
 * finishing and path-finding failure, whether the player directed it, an optional interactable
 * target and an integer extra value. After construction only ResetTarget changes it.
 */
using System;
using UnityEngine;

public class DuckTask {
	public GridPosition[] destinations { get; private set; }
	public DuckAI.State state { get; private set; }
	public Movement.MoveState moveState { get; private set; }
	public Action taskFinished { get; private set; }
	public Action destinationReached { get; private set; }
	public Action pathFindingFailed { get; private set; }
	public bool wasDirected { get; private set; }
	public AIDuckInteractable target { get; private set; }
	public int extraData { get; private set; }
	
	/// <summary>
	/// The destination-reached callback comes before the finished callback here, unlike the
	/// property order, so callers must follow this parameter order.
	/// </summary>
	public DuckTask(GridPosition[] inDestinations, DuckAI.State inState, Movement.MoveState inMoveState, System.Action inDesignationReached, System.Action finishedAction, System.Action inPathFindingFailed, bool inWasDirected, AIDuckInteractable inTarget, int inExtraData) {
		destinations = inDestinations;
		state = inState;
		taskFinished = finishedAction;
		destinationReached = inDesignationReached;
		moveState = inMoveState;
		pathFindingFailed = inPathFindingFailed;
		wasDirected = inWasDirected;
		target = inTarget;
		extraData = inExtraData;
	}

	public void ResetTarget() {
		target = null;
	}
}
