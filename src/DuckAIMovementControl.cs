/*
 * Moves a duck along a grid path, one node at a time in FixedUpdate, and rests it on the ground
 * after each step. StartMoving takes a DuckTask, uses CalculatePath and the AIPathfinder to pick
 * the nearest usable destination and a route to it, and sets state to Moving. Each node reached is
 * removed from the head of the path, the current and next grid positions advance, and the duck
 * grid is refreshed. When one node is left, Stop runs the task's destinationReached callback.
 * Awake must run before the other methods, since it caches the components they use.
 */
using System;
using System.Collections.Generic;
using Shapes;
using UnityEngine;
using Mivoza;

public class DuckAIMovementControl : MonoBehaviour {
    public enum State { Moving, Stopped }
    public State state;
    public GameObject flagPrefab;
    private Vector3[] flags;
    private new Rigidbody rigidbody;
    private AIPathfinder aiPathfinder;
    private Duck duck;
    private List<GridPosition> path;
    private Color gridColour;
    private Transform duckTransform;
    private bool retryWhenNear;
    private Vector2Int currentPosition;
    private Vector2Int newPosition;
    private GridPosition currentGridPosition;
    private GridPosition newGridPosition;
    private GridPosition[] destinationGridPositions;
    internal DuckAIAnimationControl aiAnimationControl;
    private float speed;
    private new CapsuleCollider collider;
    private DuckAI duckAI;

    public float oldYPosition { get; private set; }

    private void Awake() {
        currentPosition = new Vector2Int(-220, -222);
        newPosition = new Vector2Int(-220, -222);
        flags = new Vector3[4];
        rigidbody = GetComponentInChildren<Rigidbody>();
        gridColour = Color.black;
        aiPathfinder = GetComponent<AIPathfinder>();
        duckAI = GetComponent<DuckAI>();
        aiAnimationControl = GetComponent<DuckAIAnimationControl>();
        duckTransform = rigidbody.transform;
        collider = rigidbody.GetComponent<CapsuleCollider>();
        state = State.Stopped;
    }

    private void Start() {
        KeepOnGround();
    }

    /// <summary>
    /// True when p lies beyond end, going from start to end, judged by the sign of a dot product;
    /// e.g. start (0,0,0), end (1,0,0) and p (2,0,0) give a dot of 1, so the point is passed.
    /// </summary>
    bool HasPassedPoint(Vector3 start, Vector3 end, Vector3 p) {
        return Vector3.Dot((end - start).normalized, (p - end).normalized) > 0;
    }

    DuckTask currentTask;

    /// <summary>
    /// While Moving, path must hold at least two nodes; UpdatePath and ReachedNode stop the duck
    /// once it holds one or none.
    /// </summary>
    private void FixedUpdate() {
        if(state == State.Stopped) return;

        DrawPath(path);
        int index = -1;
        // Fills the four gizmo flags from the destinations; a slot with no destination is put at
        // height 9999.
        for(int i = 0; i < flags.Length; i++) {
            index++;
            if(destinationGridPositions.Length <= index) flags[i] = new Vector3(0, 9999f, 0);
            else flags[i] = destinationGridPositions[index].worldPosition;
        }
        // Faces the next node but keeps only the yaw, so the duck does not tilt toward a node that
        // is higher or lower.
        duckTransform.LookAt(path[1].worldPosition);
        duckTransform.eulerAngles = new Vector3(0, duckTransform.eulerAngles.y, 0);
        
        var displacement = speed * Time.fixedDeltaTime;
        duckTransform.position += duckTransform.forward * displacement;
        
        // Distances are taken with y set to 0, because KeepOnGround holds the transform above the
        // nodes' world positions.
        var distance = Vector3.Distance(duckTransform.position.WithY(0), path[1].worldPosition.WithY(0));
        
        var hasPassedPoint = HasPassedPoint(path[0].worldPosition.WithY(0), path[1].worldPosition.WithY(0), duckTransform.position.WithY(0));
        // Arrival means being within half a step of the node; e.g. speed 2 and a 0.02 s step give
        // a displacement of 0.04, so arrival within 0.02.
        if (distance < displacement/2)
        {
            var pathPosition = path[1].worldPosition + new Vector3(0f, 1, 0f);
            if(path.Count < 3) duckTransform.position = pathPosition;
            else {
                var nextPosition = path[2].worldPosition + new Vector3(0, 1, 0);
                // Carries the rest of this step onto the segment toward the node after next,
                // negated when the node has not yet been passed; e.g. displacement 0.04 and
                // distance 0.01 put the duck 0.03 from the node along that segment.
                duckTransform.position = pathPosition + (nextPosition - pathPosition).normalized * ((displacement - distance) * (hasPassedPoint ? 1 : -1));
                duckTransform.LookAt(path[2].worldPosition);
                duckTransform.eulerAngles = new Vector3(0, duckTransform.eulerAngles.y, 0);
            }
            // Runs after the position is set, because it removes path[0] and may stop the duck.
            ReachedNode();
        }

        KeepOnGround();
    }
    
    private void OnDrawGizmos() {
        if(!Application.isPlaying) return;
        
        Gizmos.color = Color.yellow;
        foreach(var position in flags) Gizmos.DrawSphere(position, 0.2f);
    }

    /// <summary>
    /// Also records the grounded height in oldYPosition.
    /// </summary>
    private void KeepOnGround() {
        var position = GetGroundPosition(duckTransform.position);
        oldYPosition = position.y;
        duckTransform.position = position;
    }

    /// <summary>
    /// Casts down up to 12 units at terrain, water and flock objects; a hit with a rigidbody that
    /// is not a FlockPath is cast again at terrain and water only. With no hit, hit.point is the
    /// zero vector, so y is only the height offset.
    /// </summary>
    public Vector3 GetGroundPosition(Vector3 position) {
        Physics.Raycast(position, Vector3.down, out var hit, 12f, LayerMask.GetMask("Terrain", "Water", "FlockObject"));
        if(hit.rigidbody && hit.rigidbody.GetComponent<FlockObject>() is not FlockPath)
            Physics.Raycast(position, Vector3.down, out hit, 12f, LayerMask.GetMask("Terrain", "Water"));
        position.y = hit.point.y + collider.height * 0.84f;
        return position;
    }

    /// <summary>
    /// UpdatePath may stop the duck right away, on a failed search or a path of one node, and then
    /// the saved positions keep their old values.
    /// </summary>
    public void StartMoving(DuckTask duckTask) {
        currentTask = duckTask;
        destinationGridPositions = duckTask.destinations;
        state = State.Moving;
        UpdatePath();
        if(state == State.Stopped) return;
        currentPosition = path[0].position;
        newPosition = path[1].position;
    }

    /// <summary>
    /// Unlike Stop, this neither stops the animation nor calls any task callback.
    /// </summary>
    public void StopMoving() {
        state = State.Stopped;
        currentPosition = currentGridPosition.position;
        newPosition = currentPosition;
    }

    public void SetDuck(Duck inDuck, Vector2Int position) {
        duck = inDuck;
        aiAnimationControl.duck = inDuck;
        AlignToGrid(position);
    }

    /// <summary>
    /// Snaps to the nearest valid grid position, 1.5 units above it, then grounds the duck one
    /// frame later.
    /// </summary>
    public void AlignToGrid(Vector2Int position) {
        currentGridPosition = GetClosestValidGridPosition(FindGridPosition(position));
        duckTransform.position = currentGridPosition.worldPosition + new Vector3(0, 1.5f, 0);
        currentPosition = currentGridPosition.position;
        newPosition = currentGridPosition.position;
        newGridPosition = currentGridPosition;
        Co.WaitOneFrame().Then(KeepOnGround);
    }

    public (Vector2Int position, Vector2Int position1) GetPositions() {
        return (currentPosition, newPosition);
    }

    /// <summary>
    /// A failed search stops without destinationReached, then invokes the task's pathFindingFailed
    /// if it is set; a path of one node or none counts as arrival.
    /// </summary>
    public void UpdatePath() {
        if(state == State.Stopped) return;
        if (!FindPath()) {
            Stop(false);
            Debug.LogWarning("Path finding failed");
            currentTask.pathFindingFailed?.Invoke();
            return;
        }
        if(path == null || path.Count <= 1) Stop(true);
    }

    public void SetSpeed(float newSpeed) {
        speed = newSpeed;
    }

    void Stop(bool reachedDestination) {
        state = State.Stopped;
        aiAnimationControl.Stop();
        if(reachedDestination) currentTask.destinationReached();
    }
    /// <summary>
    /// If no destination qualifies, the first entry is kept, so the array must not be empty;
    /// distances are compared squared, which keeps the same order.
    /// </summary>
    public static AIPathfinder.PathFind CalculatePath(GridPosition[] destinationGridPositions, AIPathfinder aiPathfinder, GridPosition startGridPosition, DuckAI duckAI, out List<GridPosition> path) {
        // only pick closest position if its valid or if its full of this duck
        var destinationGridPosition = destinationGridPositions[0];
        var distance = float.PositiveInfinity;
        var duckTransformPosition = duckAI.GetTransform().position;
        foreach (var position in destinationGridPositions) {
            if(!position.isValid && position.duck != duckAI.GetDuck()) continue;
            var sqrMagnitude = (duckTransformPosition-position.worldPosition).sqrMagnitude;
            if (sqrMagnitude >= distance) continue;
            destinationGridPosition = position;
            distance = sqrMagnitude;
        }
        return aiPathfinder.TryFindPath(startGridPosition, destinationGridPosition, duckAI.GetDuck(), out path, GridPosition.InvalidType.All, duckAI);
    }

    bool FindPath() {
        return CalculatePath(destinationGridPositions, aiPathfinder, currentGridPosition, duckAI, out path) != AIPathfinder.PathFind.Failed;
    }

    /// <summary>
    /// Removes the node just reached, so path[0] becomes the current node and path[1] the next.
    /// </summary>
    void ReachedNode() {
        path.RemoveAt(0);
        if(path.Count <= 1) {
            currentGridPosition = path[0];
            newGridPosition = path[0];
            ResetSavedGridPositions();
            Stop(true);
        } else {
            currentGridPosition = path[0];
            newGridPosition = path[1];
            ResetSavedGridPositions();
        }
        duckAI.currentGrid.UpdateDuckGrid();
    }

    void ResetSavedGridPositions() {
        currentPosition = currentGridPosition.position;
        newPosition = newGridPosition.position;
    }

    public GridPosition FindGridPosition(Vector2Int position) {
        return duckAI.currentGrid.FindClosestGridPosition(position);
    }

    /// <summary>
    /// Draws each path segment for one frame in gridColour, without depth testing.
    /// </summary>
    void DrawPath(List<GridPosition> drawPath) {
        for(var i = 0; i < drawPath.Count - 1; i++) Debug.DrawLine(drawPath[i].worldPosition, drawPath[i+1].worldPosition, gridColour, Time.deltaTime, false);
    }

    public GridPosition GetNewGridPosition() {
        return newGridPosition;
    }

    public GridPosition GetOldGridPosition() {
        return currentGridPosition;
    }

    public GridPosition GetClosestValidGridPosition(GridPosition grid) {
        return aiPathfinder.FindClosestValidPosition(grid, duck);
    }
}
