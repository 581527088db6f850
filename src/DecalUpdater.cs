/*
 * Caches the decal's fadeScale on Awake and writes it back every LateUpdate, overriding any change
 * made to it during the frame.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Mivoza;

public class DecalUpdater : MonoBehaviour
{
	DecalProjector decal;
	float fadeScale;

	void Awake()
	{
		decal = GetComponent<DecalProjector>();
		fadeScale = decal.fadeScale;
	}

	void LateUpdate()
	{
		decal.fadeScale = fadeScale;
	}
}
