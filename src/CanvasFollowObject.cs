/*
 * Each frame, the UI element is placed on the screen point of followObject plus offset. With
 * wobble on, Perlin noise sampled at differently offset times jitters X and Y by up to 2 screen
 * units and sets rotation between -2 and 2.
 */
using Mivoza;
using UnityEngine;

public class CanvasFollowObject : MonoBehaviour
{
	public Transform followObject;
	public Vector3 offset;
	public bool wobble;
	private Vector2 objectPosition;
	private const float wobbleSeed = 0.1f;

	private void Update()
	{
		objectPosition =
			CameraFinder.main.WorldToScreenPoint(followObject.transform.position + offset);

		if (!wobble)
		{
			transform.position = objectPosition;
			return;
		}
		
		transform.SetPosX(Mathf.PerlinNoise(Time.time+wobbleSeed, Time.time+wobbleSeed)
			.Lerp(objectPosition.x-2, objectPosition.x+2));
		
		transform.SetPosY(Mathf.PerlinNoise(Time.time+0.15f, Time.time+0.2f)
			.Lerp(objectPosition.y-2, objectPosition.y+2));
		
		transform.SetRotation(Mathf.PerlinNoise(Time.time+0.25f, Time.time+0.3f)
			.Lerp(-2, 2));
	}
}
