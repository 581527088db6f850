/*
 * Small static helpers: the camera's mouse world position, a coin flip and a random rotation.
 */
using UnityEngine;

namespace Mivoza {
	public class MousePos {
		public static Vector3 worldPos => CameraFinder.main.GetWorldMousePosition();
	}

	public static class RandomExtended {
		public static bool RandomBool() {
			// The int overload excludes the maximum, so the result is 0 or 1.
			return Random.Range(0, 2) == 1;
		}
	}
	
	public static class QuaternionExtended{
		/// <summary>
		/// Each Euler angle is an integer from -360 to 359.
		/// </summary>
		public static Quaternion Random() {
			return Quaternion.Euler(
				UnityEngine.Random.Range(-360, 360), 
				UnityEngine.Random.Range(-360, 360), 
				UnityEngine.Random.Range(-360, 360)
			);
		}
	}
}
