/*
 * Sideways speed a HotAirBalloon gains for each physics step it stays inside this object's
 * trigger.
 */
using UnityEngine;

public class Wind : MonoBehaviour
{
	public float windSpeed;
}
