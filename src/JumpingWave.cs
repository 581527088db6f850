/*
 * Grows a ring-shaped wave out from centre and kills the duck if it is caught on the ring. Init
 * sets the centre and growth speed, and each Update rebuilds the ring curve and mesh for the
 * current radius; in play mode the radius also grows until it passes maxRadius and the object is
 * destroyed.
 */
using UnityEngine;
using Mivoza;

[ExecuteInEditMode]
public class JumpingWave : MonoBehaviour {
	public Vector3 centre;
	public float radius;

	private Curve curve;
	private MeshAlongCurve meshAlongCurve;
	public JumpingBeginnerLevel3 jumpingBeginnerLevel3;
	public AnimationCurve scaleCurve;

	private void Start () {
		curve = GetComponent<Curve>();
		meshAlongCurve = GetComponent<MeshAlongCurve>();
	}

	private bool IsHittingDuck () {
		// A duck above -2.9 is in the air and passes over the wave.
		if (jumpingBeginnerLevel3.jumpingBeginnerDuck.rigidbody.position.y > -2.9f) { return false; }
		// Horizontal distance only: at radius 5, a duck 5.1 from the centre is 0.1 off the ring,
		// under colliderWidth, and is hit.
		return (Vector3.Distance(jumpingBeginnerLevel3.jumpingBeginnerDuck.rigidbody.position.WithY(centre.y), centre) - radius).Abs() < colliderWidth;
	}

	private float radiusSpeed = 1;
	private float maxRadius = 10;
	private float colliderWidth = 0.2f;

	private void OnDrawGizmos () {
		Gizmos.DrawWireSphere(centre, radius + colliderWidth);
		Gizmos.DrawWireSphere(centre, radius - colliderWidth);
		Gizmos.color = Color.red;
		Gizmos.DrawRay(centre.WithY(-2.9f), 20 * (jumpingBeginnerLevel3.jumpingBeginnerDuck.rigidbody.position.WithY(-2.9f) - centre.WithY(-2.9f)));
		Gizmos.DrawRay(centre.WithY(-50), 20 * (transform.position.WithY(-50) - centre.WithY(-50)));
	}

	private void Update () {
		UpdateCurve();

		if (!Application.isPlaying) { return; }

		radius += radiusSpeed * Time.deltaTime;

		if (radius > maxRadius) { Destroy(gameObject); }

		if (IsHittingDuck()) {
			jumpingBeginnerLevel3.KillDuck();
		}
	}

	public void UpdateCurve () {
		// The object sits at the back of the circle; the four segments end at its right, front,
		// left and back points, with control points at the corners of the square around it.
		transform.position = centre + radius * Vector3.back;
		curve.curveContainer.bezierCurves[0].endPosition = radius * (Vector3.right + Vector3.forward);
		curve.curveContainer.bezierCurves[0].anchorPosition = radius * (new Vector3(1, 0, -1) + Vector3.forward);
		curve.curveContainer.bezierCurves[1].endPosition = radius * (Vector3.forward + Vector3.forward);
		curve.curveContainer.bezierCurves[1].anchorPosition = radius * (new Vector3(1, 0, 1) + Vector3.forward);
		curve.curveContainer.bezierCurves[2].endPosition = radius * (Vector3.left + Vector3.forward);
		curve.curveContainer.bezierCurves[2].anchorPosition = radius * (new Vector3(-1, 0, 1) + Vector3.forward);
		curve.curveContainer.bezierCurves[3].endPosition = radius * (Vector3.back + Vector3.forward);
		curve.curveContainer.bezierCurves[3].anchorPosition = radius * (new Vector3(-1, 0, -1) + Vector3.forward);
		curve.ProcessUpdate();
		if (Application.isPlaying) {
			// Sections lengthen with the radius but never drop below 0.2.
			meshAlongCurve.sectionLength = (radius/10).Max(0.2f);
			meshAlongCurve.scale = scaleCurve.Evaluate(radius / maxRadius) * 0.5f;
		}
		meshAlongCurve.GenerateMesh();
	}

	public void Init (Vector3 position, float speed, JumpingBeginnerLevel3 jumpingBeginnerLevel3) {
		centre = position;
		radiusSpeed = speed;
		radius = 0.5f;
		// Parked far below until the next Update puts it on the ring.
		transform.position = Vector3.down * 100;
		this.jumpingBeginnerLevel3 = jumpingBeginnerLevel3;
	}
}
