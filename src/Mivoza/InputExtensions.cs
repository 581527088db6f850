/*
 * Gives mouse-based input helpers: two virtual buttons that split the screen into left and right
 * halves, and a click test that passes only when the button is released near where it went down.
 * Update records the press position on a single component that is created on demand and kept
 * across scene loads.
 */
using UnityEngine;

namespace Mivoza
{
	public class InputExtensions : MonoBehaviour
	{
		public class VirtualButton
		{
			public System.Func<bool> isPressedFunc;

			public bool isPressed { get { return isPressedFunc(); } }

			public System.Func<bool> wasPressedFunc;

			public bool wasPressedThisFrame { get { return wasPressedFunc(); } }

			public System.Func<bool> wasReleasedFunc;

			public bool wasReleasedThisFrame { get { return wasReleasedFunc(); } }
		}

		private static InputExtensions _instance;

		private static InputExtensions instance
		{
			get
			{
				// The component is created on first access to instance, which in this class
				// happens only inside GetMouseUpAsAButton.
				if (!_instance)
				{
					GameObject go = new GameObject("Input Helper");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<InputExtensions>();
				}

				return _instance;
			}
		}

		public static VirtualButton leftSide = new VirtualButton()
		{
			isPressedFunc = () =>
			{ return Input.GetMouseButton(0) && viewportPos.x < 0.5f; },

			wasPressedFunc = () =>
			{ return Input.GetMouseButtonDown(0) && viewportPos.x < 0.5f; },

			wasReleasedFunc = () =>
			{ return Input.GetMouseButtonUp(0) && viewportPos.x < 0.5f; },
		};

		public static VirtualButton rightSide = new VirtualButton()
		{
			isPressedFunc = () =>
			{ return Input.GetMouseButton(0) && viewportPos.x > 0.5f; },

			wasPressedFunc = () =>
			{ return Input.GetMouseButtonDown(0) && viewportPos.x > 0.5f; },

			wasReleasedFunc = () =>
			{ return Input.GetMouseButtonUp(0) && viewportPos.x > 0.5f; },
		};

		private static Vector2 viewportPos
		{
			get
			{
				// Gives the mouse position as a fraction of screen size; at x 960 on a 1920-wide
				// screen this is 0.5, which counts for neither button because both sides use
				// strict comparisons.
				return new Vector2(Input.mousePosition.x / Screen.width.ToFloat(), Input.mousePosition.y / Screen.height.ToFloat());
			}
		}

		private Vector2 lastMouseDownScreenPosition;

		public static bool GetMouseUpAsAButton()
		{
			return Input.GetMouseButtonUp(0) && Vector2.Distance(Input.mousePosition, instance.lastMouseDownScreenPosition) < 2;
		}

		void Update()
		{
			if (Input.GetMouseButtonDown(0))
			{
				lastMouseDownScreenPosition = Input.mousePosition;
			}
		}
	}
}
