/*
 * Spins the object at a fixed rate per axis, setting the angles each frame from total elapsed time
 * plus the starting angles instead of adding per-frame steps.
 */
using UnityEngine;
using Mivoza;

public class RotateSimple : MonoBehaviour
{
	public Vector3 speed;

	private Vector3 startRotation ;
	
	// Use this for initialization
	void Start()
	{
		startRotation = transform.localEulerAngles;
	}
	
	void Update()
	{
		transform.localEulerAngles = speed * Time.time + startRotation;
	}
}
