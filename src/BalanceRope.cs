/*
 * Sets up a tightrope section of a race. In the editor it rebuilds an end trigger child and draws
 * gizmos for the start, the end and four lane lines. At play time, once the race initialises, it
 * hooks up the end trigger and instantiates one rope graphic for each duck's lane offset. A duck
 * entering this object's collider switches to balancing and gets start and end points along its
 * offset. GetProgress reports how far it is between them, and the end trigger switches it back to
 * running.
 */
using System;
using UnityEngine;
using Mivoza;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
public class BalanceRope : MonoBehaviour {
    public bool snapToCurve = true;
    public Curve curve;
    public bool canFall = true;
    public float noFallingAfter = 0.8f;

    [HideInInspector]
    public Transform endTrigger;

    [HideInInspector]
    public Vector3 endTriggerPosition;

    public GameObject graphicPrefab;

    /// <summary>
    /// Destroys every child, rope graphics included, then recreates the end trigger as the only
    /// child at endTriggerPosition. The trigger copies this object's BoxCollider size, so that
    /// component must exist, and its center is shifted 0.75 along local x.
    /// </summary>
    void RefreshChildren() {
        while (transform.childCount > 0) {
            DestroyImmediate(transform.GetChild(0).gameObject);
        }

        GameObject endTriggerObject = new GameObject("Balancing Rope End");
        endTrigger = endTriggerObject.transform;
        endTrigger.parent = transform;
        endTrigger.transform.localPosition = endTriggerPosition;

        var endTriggerCollider = endTrigger.gameObject.AddComponent<BoxCollider>();
        endTriggerCollider.size = GetComponent<BoxCollider>().size;
        endTriggerCollider.center = Vector3.right * 0.75f;
        endTriggerCollider.isTrigger = true;
    }

    void Awake() {
        if (Application.isPlaying) {
            // Deferred until race init so that raceDucks is filled. Child 0 is taken as the end
            // trigger before any rope instances are added after it.
            Race.instance.onInit += (() => {
                endTrigger = transform.GetChild(0);
                endTrigger.gameObject.OnTriggerEnter(OnEndTriggerEnter);

                foreach (var raceDuck in Race.instance.raceDucks) {
                    DrawRope(raceDuck.offset);
                }
            });
        }
    }

    void Update() { }

    /// <summary>
    /// Moves the given transform to the nearest point on any of the curves and applies that curve's
    /// rotation there. closestCurve starts as the first curve, so curves must not be empty.
    /// </summary>
    void SnapToCurve(Curve[] curves, Transform transform, out Curve closestCurve) {
        // Starting at the largest float puts this far away, so the first curve's point always
        // counts as closer.
        Vector3 closestPos = Vector3.one * float.MaxValue;
        Quaternion closestRot = Quaternion.identity;
        closestCurve = curves[0];
        foreach (var item in curves) {
            var point = item.GetClosestPoint(transform.position);
            if (Vector3.Distance(transform.position, point)
                < Vector3.Distance(transform.position, closestPos)) {
                closestPos = point;
                closestRot = item.EvaluateRotation(item.GetClosestNormalisedDistance(closestPos, false));
                closestCurve = item;
            }
        }

        transform.position = closestPos;
        transform.rotation = closestRot;
    }

    void OnDrawGizmos() {
        if (!endTrigger) RefreshChildren();
        Gizmos.color = new Color(1f, 0.5f, 0f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(GetComponent<BoxCollider>().center,
            GetComponent<BoxCollider>().size);
        Gizmos.matrix = endTrigger.localToWorldMatrix;
        Gizmos.DrawWireCube(Vector3.zero,
            endTrigger.GetComponent<BoxCollider>().size);
        Gizmos.matrix = Matrix4x4.identity;
        GizmosExtensions.DrawLabel("Balance point (start)", transform.position, 16, "white");
        GizmosExtensions.DrawLabel("Balance point (end)", endTrigger.position, 16, "white");

        // Four lane lines one unit apart, offset sideways along local forward from -1.5 to 1.5.
        DrawLine(-1.5f);
        DrawLine(-0.5f);
        DrawLine(0.5f);
        DrawLine(1.5f);
    }

    void DrawLine(float offset) {
        Gizmos.DrawLine(transform.position + transform.rotation * Vector3.forward * offset,
            endTrigger.position + endTrigger.rotation * Vector3.forward * offset);
    }

    void DrawRope(float offset) {
        var ropeInstance = Instantiate(graphicPrefab, transform);
        ropeInstance.transform.localPosition = Vector3.zero;

        ropeInstance.transform.GetChildren().Extract(out Transform blockA, out Transform blockB, out Transform line);
        blockA.position = transform.position + transform.rotation * Vector3.forward * offset;
        blockA.rotation = transform.rotation;

        blockB.position = endTrigger.position + endTrigger.rotation * Vector3.forward * offset;
        blockB.rotation = endTrigger.rotation;
        // Turns the end block around so it faces back toward the start block.
        blockB.Rotate(Vector3.up, 180);

        line.position = blockA.position;
        // Z scale is half the distance between the blocks; for example, blocks 10 apart give a
        // scale of 5.
        line.SetScaleZ((blockA.position - blockB.position).magnitude / 2f);
        line.LookAt(blockB);
    }

    void OnTriggerEnter(Collider other) {
        if (other.transform.GetComponentInParent(out RaceDuck raceDuck)) {
            raceDuck.ChangeState(RaceDuck.State.Balancing);
            var start = transform.position + transform.rotation * Vector3.forward * raceDuck.offset;
            var end = endTrigger.position + endTrigger.rotation * Vector3.forward * raceDuck.offset;
            // The target lies one unit past the lane's end point, continuing along the rope
            // direction.
            raceDuck.tightropeEndPosition = end + (end - start).normalized;
            raceDuck.tightropeStartPosition = start;
            raceDuck.currentTightrope = this;
        }
    }

    public float GetProgress(Vector3 duckPosition) {
        var d1 = (Vector3.Distance(duckPosition, transform.position) * 1);
        var d2 = (Vector3.Distance(duckPosition, endTrigger.position) * 1);

        // Uses straight-line distances; for example, 3 from the start and 1 from the end gives
        // 0.75.
        return d1 / (d1 + d2);
    }

    void OnEndTriggerEnter(Collider other) {
        // Only ducks still balancing are switched, so ducks in any other state are left alone.
        if (other.transform.GetComponentInParent(out RaceDuck raceDuck)
            && raceDuck.state == RaceDuck.State.Balancing) {
            raceDuck.ChangeState(RaceDuck.State.Running);
        }
    }
}
