/*
 * Each frame, billboards the object, applies an extra offset rotation, then restores any locked
 * Euler axes to the values captured in Start.
 */
using UnityEngine;
using Mivoza;

public class RotateToCamera : MonoBehaviour
{
	Transform camera;
	public Vector3 offset;
	public bool lockX, lockY, lockZ;
	float x,y,z;

	void Start ()
	{
		camera = CameraFinder.main.transform;
		if (lockX)
		{
			 x= transform.eulerAngles.x;
		}
		if (lockY)
		{
			y = transform.eulerAngles.y;
		}
		if (lockZ)
		{
			z = transform.eulerAngles.z;
		}
	
	}
	
	void Update ()
	{
		// Locked axes are restored after the offset, so the offset never changes them.
		gameObject.transform.Billboard(true);
		gameObject.transform.rotation *= Quaternion.Euler(offset);
		
		var rotation = gameObject.transform.eulerAngles;
		
		
		if (lockX)
		{
			rotation.x =x;
		}
		if (lockY)
		{
			rotation.y = y;
		}
		if (lockZ)
		{
			rotation.z = z;
		}
		
		gameObject.transform.eulerAngles = rotation;
	}
}
