/*
 * Feeds player input to the archery duck's movement each frame. Horizontal input is negated and
 * sent as movement along z. While disableControls is set, a zero vector is sent instead, so the
 * duck stops. Start gives the real arm the fake arm's material.
 */
using UnityEngine;
using Mivoza;

public class DuckControlArchery : MonoBehaviour
{
	public static DuckControlArchery instance;
	public SkinnedMeshRenderer fakeArm;
	public SkinnedMeshRenderer realArm;

	[HideInInspector] public bool disableControls;

	DuckMovementArchery duckMovement => DuckMovementArchery.instance;
	 
	void Start()
	{
		// Only the first instance to start is kept.
		if (instance == null)
			instance = this;

		realArm.material = fakeArm.material;
	}


	void Update()
	{
		if (disableControls)
		{
			duckMovement.PlayerInput(Vector3.zero);
			return;
		}

		var distanceToBackWall = Vector3.Distance(duckMovement.rigidbody.position, ArcheryManager.instance.backWall.transform.position);
		var distanceToFrontWall = Vector3.Distance(duckMovement.rigidbody.position, ArcheryManager.instance.frontWall.transform.position);

		var horizontal = -GameInputManager.HorizontalMain();

		duckMovement.PlayerInput(new Vector3(0, 0, horizontal));
	}
}
