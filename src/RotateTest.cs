/*
 * Spins its transform by rotationSpeed degrees per second and, on start, logs the item count of a
 * new hat shop.
 */
using System.Linq;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RotateTest : MonoBehaviour
{
	public Vector3 rotationSpeed;

	void Start(){
		var shop = new Shop<Hat>();
		print("Hat count in shop is "+shop.items.Count);
	}

	void Update(){
		transform.eulerAngles += rotationSpeed * Time.deltaTime;
	}
}
