/*
 * Places and uses the landing targets of a race jump. In the editor, AddLandingPoint builds up to
 * five child landing points, each snapped onto the nearest track curve a little further along, and
 * OnDrawGizmos previews the arc to each one. At runtime a duck entering the trigger is switched to
 * its jumping state with this trigger stored on it, and GetLandingPoint maps its jumping skill to
 * a landing point, with more skill landing further on.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

[ExecuteInEditMode]
public class JumpTrigger : MonoBehaviour {
	public bool isTutorial;

	public bool snapToCurve;
	public Gradient heatMap;
	public Curve curve;

	public bool enableOnlyOnCertainRace;
	public int enabledRaceId;

	public int shortcutLandingPointCount;

	[System.Serializable]
	public class LandingPoint {
		public RaceDuck.Jump jumpSize;
		public Transform transform;
		public Color color;

		public Curve curve;

		public BezierCurve jumpCurve;

		public void CalculateJumpCurve (Vector3 startPosition) {
			Vector3 A = startPosition;
			Vector3 C = transform.position;
			jumpCurve.startPosition = A;
			jumpCurve.endPosition = C;
			// The control point is the midpoint raised by the jump length, so a jump 10 units long
			// gets an anchor 10 units above its middle.
			jumpCurve.anchorPosition = (A + C) / 2 + Vector3.up * (C - A).magnitude;
		}

		public BezierCurve GetOffsetCurve (float offsetAmount, Vector3 startPosition) {
			Quaternion rotation = curve.EvaluateRotation(curve.GetClosestNormalisedDistance(transform.position));
			Vector3 A = startPosition;
			// Same arc shape, but the end is shifted along the track direction by offsetAmount,
			// and a new curve is returned with jumpCurve left as it is.
			Vector3 C = transform.position + rotation * Vector3.forward * offsetAmount;
			Vector3 B = (A + C) / 2 + Vector3.up * (C - A).magnitude;
			return new BezierCurve(A, C, B);
		}
	}

	public List<LandingPoint> landingPoints;

	private void RemoveLandingPoint (int index) {
		DestroyImmediate(landingPoints[index].transform.gameObject);
		landingPoints.RemoveAt(index);
	}

	public void AddLandingPoint () {
		// Indexes 0 to 4 are allowed, so there are at most five points; the index sets the jump
		// size and the heat map colour at 0, 0.25, 0.5, 0.75 and 1.
		if (landingPoints.Count > 4) { return; }
		Color color = heatMap.Evaluate(landingPoints.Count / 4f);
		RaceDuck.Jump size = (RaceDuck.Jump)landingPoints.Count;

		GameObject point = new GameObject(size + " landing point");
		point.transform.parent = transform;
		point.transform.localPosition = Vector3.zero;

		Curve[] curves = GetComponentInParent<RaceSettings>().GetComponentsInChildren<Curve>();
		Curve closestCurve;
		SnapToCurve(curves, point.transform, out closestCurve);
		float d = closestCurve.GetClosestNormalisedDistance(point.transform.position) * closestCurve.length;
		// Successive points sit 3.5, 5.5, 7.5, 9.5 and 11.5 units along the curve past the
		// trigger's nearest position.
		point.transform.position = closestCurve.EvaluateDistance(d + 3.5f + (2 * landingPoints.Count));
		landingPoints.Add(new LandingPoint { color = color, transform = point.transform, jumpSize = size, curve = closestCurve });
	}

	public LandingPoint GetLandingPoint (float skillPoints) {
		int index = GetLandingPointId(skillPoints);
		return landingPoints[index];
	}

	private int GetLandingPointId (float skillPoints) {
		// Each 300 skill points moves one landing point further, and any larger result is clamped
		// to the last entry.
		return Mathf.Min((skillPoints / 300).FloorToInt(1), landingPoints.Count - 1);
	}

	private void Update () {
	}

	private void SnapToCurve (Curve[] curves, Transform transform, out Curve closestCurve) {
		Vector3 snappedPoint = Vector3.one * float.MaxValue;
		Quaternion snappedRotation = Quaternion.identity;
		// The first candidate starts infinitely far away so the first curve always wins; the array
		// needs at least one curve.
		closestCurve = curves[0];
		foreach (Curve curve in curves) {
			Vector3 curvePoint = curve.GetClosestPoint(transform.position);
			if (Vector3.Distance(transform.position, curvePoint) < Vector3.Distance(transform.position, snappedPoint)) {
				snappedPoint = curvePoint;
				snappedRotation = curve.EvaluateRotation(curve.GetClosestNormalisedDistance(snappedPoint));
				closestCurve = curve;
			}
		}
		transform.position = snappedPoint;
		transform.rotation = snappedRotation;
	}

	private void OnDrawGizmos () {
		Gizmos.color = Color.cyan;
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube(GetComponent<BoxCollider>().center, GetComponent<BoxCollider>().size);
		Gizmos.matrix = Matrix4x4.identity;
		float i = 3.5f;
		foreach (LandingPoint point in landingPoints) {
			point.CalculateJumpCurve(transform.position);
			Gizmos.color = point.color;
			for (float t = 0; t < 1; t += 0.1f) {
				Gizmos.DrawLine(point.jumpCurve.Evaluate(t), point.jumpCurve.Evaluate((t + 0.1f)));
			}
			// A solid sphere marks a point within 0.5 of its expected distance (3.5, 5.5, ...),
			// and a wire sphere marks one that has been moved.
			if ((point.transform.localPosition.magnitude - i).Abs() < 0.5f) {
				Gizmos.DrawSphere(point.transform.position, 0.5f);
			} else {
				Gizmos.DrawWireSphere(point.transform.position, 0.5f);
			}
			i += 2;
		}
		string text = "Jump Point";
		int undone = 5 - landingPoints.Count;
		if (undone > 0) {
			text += $"<color=red><size=12>\n(Missing {undone} landing points)</size></color>";
		}
		GizmosExtensions.DrawLabel(text, transform.position, 16, "white");
	}

	private void OnTriggerEnter (Collider other) {
		// In a tutorial, a duck with no jumping skill is also ignored.
		if (enableOnlyOnCertainRace && Race.id != enabledRaceId) { return; }
		
		if (other.transform.GetComponentInParent(out RaceDuck duck)) {
			if (isTutorial && duck.duck.stats.jumping.skillPoints <= 0) { return; }
			
			duck.currentJumpTrigger = this;
			duck.ChangeState(RaceDuck.State.Jumping);
			if (Tournament.inQualifiers && duck == Race.instance.playerDuck) {
				// The last shortcutLandingPointCount indexes count as shortcut landings, e.g. a
				// count of 2 means indexes 3 and 4; the flag clears once the duck leaves the
				// jumping state.
				if (GetLandingPointId(duck.duck.stats.jumping.skillPoints) > (4 - shortcutLandingPointCount)) {
					Fruitflop.instance.jumpingOntoShortcut = true;
					Co.WaitUntil(() => duck.state != RaceDuck.State.Jumping).Then(() => Fruitflop.instance.jumpingOntoShortcut = false);
				}
			}
		}
	}
}
