using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Mivoza
{
	public static class MouseEvents
	{
		/// <summary>
		/// A ray that hits more than 10 colliders keeps only 10 of them, so the target or a blocker
		/// may be missing from the results.
		/// </summary>
		private const int maxRaycastHits = 10;
		private const int raycastDistance = 999;
		private static RaycastHit[] hitBuffer = new RaycastHit[maxRaycastHits];

		public static bool IsColliderHit(Collider targetCollider, int blockerLayerMask)
		{
			int hitCount;

			// -1 means no blocker check; any mask of 0 or above turns occlusion testing on.
			if (blockerLayerMask > -1)
			{
				// The ray tests the blocker layers and the target's own layer together, so both
				// can be compared in one cast.
				int colliderLayerMask = blockerLayerMask | (1 << targetCollider.gameObject.layer);

				hitCount = Physics.RaycastNonAlloc(CameraFinder.main.ScreenPointToRay(Input.mousePosition), hitBuffer, raycastDistance, colliderLayerMask);

				// --- BLOCKER LOGIC START ---
				List<Vector3> blockerHits = new List<Vector3>();
				bool colliderFound = false;
				Vector3 colliderHitPoint = default;

				// First pass: categorize hits
				for (int i = 0; i < hitCount; i++)
				{
					int hitLayer = hitBuffer[i].collider.gameObject.layer;

					// Check if it's a blocker
					if ((blockerLayerMask & (1 << hitLayer)) != 0 && hitBuffer[i].collider != targetCollider)
					{
						blockerHits.Add(hitBuffer[i].point);
					}

					// Check if it's our target
					if (hitBuffer[i].collider == targetCollider)
					{
						colliderFound = true;
						colliderHitPoint = hitBuffer[i].point;
					}
				}

				// If target wasn't hit, abort
				if (!colliderFound)
				{
					return false;
				}

				// Second pass: check occlusion (if any blockers were hit)
				if (blockerHits.Count == 0)
				{
					return true; // No blockers blocking us
				}

				// Find closest blocker
				float closestBlockerDist = blockerHits.Min(b => Vector3.Distance(CameraFinder.main.transform.position, b));
				float targetDist = Vector3.Distance(CameraFinder.main.transform.position, colliderHitPoint);

				// Return true if target is closer than any blocker
				return targetDist < closestBlockerDist;
				// --- BLOCKER LOGIC END ---
			}
			else
			{
				hitCount = Physics.RaycastNonAlloc(CameraFinder.main.ScreenPointToRay(Input.mousePosition), hitBuffer, raycastDistance, (1 << targetCollider.gameObject.layer));

				for (int i = 0; i < hitCount; i++)
				{
					if (hitBuffer[i].collider == targetCollider)
					{
						return true;
					}
				}
			}

			return false;
		}

		public static bool IsRigidBodyHit(Rigidbody targetRigidbody, int blockerLayerMask)
		{
			int hitCount;

			// CHECK IF BLOCKER CHECK IS NECESSARY
			if (blockerLayerMask > -1)
			{
				int rigidbodyLayerMask = blockerLayerMask | (1 << targetRigidbody.gameObject.layer);

				hitCount = Physics.RaycastNonAlloc(CameraFinder.main.ScreenPointToRay(Input.mousePosition), hitBuffer, raycastDistance, rigidbodyLayerMask);

				// USE THE RAYCAST BUFFER TO IDENTIFY BLOCKERS AND RIGIDBODY HIT.
				List<Vector3> blockerHits = new List<Vector3>();
				bool rigidbodyFound = false;
				Vector3 rigidbodyHitPoint = default;

				// CYCLE THROUGH RAYCAST RESULTS
				for (int i = 0; i < hitCount; i++)
				{
					// HIT LAYER
					int hitLayer = hitBuffer[i].collider.gameObject.layer;

					// CHECK THE HIT LAYER AGAINST BLOCKER LAYER
					if ((blockerLayerMask & (1 << hitLayer)) != 0 && hitBuffer[i].rigidbody != targetRigidbody)
					{
						blockerHits.Add(hitBuffer[i].point);
					}

					// CHECK IF WE HIT TARGET RIGIDBODY
					if (hitBuffer[i].rigidbody == targetRigidbody)
					{
						rigidbodyFound = true;
						rigidbodyHitPoint = hitBuffer[i].point;
					}
				}

				// EARLY CHECK IF WE HIT OUR TARGET
				if (!rigidbodyFound)
				{
					return false;
				}

				// CHECK IF THERE WERE ANY BLOCKERS IN THE WAY.
				if (blockerHits.Count == 0)
				{
					return true;
				}

				// FIND THE CLOSEST BLOCKER TO THE CAMERA SO WE CAN COMPARE ITS DISTANCE TO THE RIGIDBODY.
				float closestBlockerDist = blockerHits.Min(b => Vector3.Distance(CameraFinder.main.transform.position, b));
				float targetDist = Vector3.Distance(CameraFinder.main.transform.position, rigidbodyHitPoint);

				return targetDist < closestBlockerDist;
			}
			else
			{
				hitCount = Physics.RaycastNonAlloc(CameraFinder.main.ScreenPointToRay(Input.mousePosition), hitBuffer, raycastDistance, (1 << targetRigidbody.gameObject.layer));

				for (int i = 0; i < hitCount; i++)
				{
					if (hitBuffer[i].rigidbody == targetRigidbody)
					{
						return true;
					}
				}
			}

			return false;
		}

		public static bool IsRigidBodyHit(Rigidbody2D targetRigidbody, int blockerLayerMask)
		{
			// Projects the mouse to a fixed world depth of 5.5. The blocker mask is ignored for 2D
			// bodies.
			Vector3 point = CameraFinder.GetWorldMousePosition(3.5f + 2f);
			return targetRigidbody.OverlapPoint(point);
		}

		/// <summary>
		/// Hover and click state shared across every handler, keyed by GameObject. Entries are
		/// never removed, so destroyed objects stay in the dictionary.
		/// </summary>
		public static Dictionary<GameObject, MouseState> mouseStates = new Dictionary<GameObject, MouseState>();

		public class MouseState
		{
			public bool hovered;

			public bool clicked;
		}

		/// <summary>
		/// Registers a per-frame check on the object and fires the action once when hover starts.
		/// The hovered flag stops it repeating until an exit handler clears it.
		/// </summary>
		public static void OnMouseEnter(this Collider collider, System.Action action, int blockerLayerMask = -1)
		{
			collider.gameObject.Update(() =>
			{
				if (IsColliderHit(collider, blockerLayerMask))
				{
					if (!mouseStates.ContainsKey(collider.gameObject))
					{
						mouseStates.Add(collider.gameObject, new MouseState());
					}

					if (mouseStates[collider.gameObject].hovered)
					{
						// Already hovered, so the action is not fired again.
						return;
					}

					mouseStates[collider.gameObject].hovered = true;
					action?.Invoke();
				}
			});
		}

		/// <summary>
		/// Unlike OnMouseEnter, this fires every frame while the body is under the cursor.
		/// </summary>
		public static void OnMouseStay(this Rigidbody rigidbody, System.Action action, int blockerLayerMask = -1)
		{
			rigidbody.gameObject.Update(() =>
			{
				if (IsRigidBodyHit(rigidbody, blockerLayerMask))
				{
					if (!mouseStates.ContainsKey(rigidbody.gameObject))
					{
						mouseStates.Add(rigidbody.gameObject, new MouseState());
					}

					mouseStates[rigidbody.gameObject].hovered = true;
					action?.Invoke();
				}
			});
		}

		public static void OnMouseEnter(this Rigidbody rigidbody, System.Action action, int blockerLayerMask = -1)
		{
			rigidbody.gameObject.Update(() =>
			{
				if (IsRigidBodyHit(rigidbody, blockerLayerMask))
				{
					if (!mouseStates.ContainsKey(rigidbody.gameObject))
					{
						mouseStates.Add(rigidbody.gameObject, new MouseState());
					}

					if (mouseStates[rigidbody.gameObject].hovered)
					{
						return;
					}

					mouseStates[rigidbody.gameObject].hovered = true;
					action?.Invoke();
				}
			});
		}

		/// <summary>
		/// Only fires after something has set hovered; without an OnMouseEnter registration,
		/// hovered is never true and exit never fires.
		/// </summary>
		public static void OnMouseExit(this Collider collider, System.Action action, int blockerLayerMask = -1)
		{
			collider.gameObject.Update(() =>
			{
				if (!IsColliderHit(collider, blockerLayerMask))
				{
					if (!mouseStates.ContainsKey(collider.gameObject))
					{
						mouseStates.Add(collider.gameObject, new MouseState());
					}

					if (!mouseStates[collider.gameObject].hovered)
					{
						return;
					}

					mouseStates[collider.gameObject].hovered = false;
					action?.Invoke();
				}
			});
		}

		public static void OnMouseExit(this Rigidbody rigidbody, System.Action action, int blockerLayerMask = -1)
		{
			// ACT ON UPDATE
			rigidbody.gameObject.Update(() =>
			{
				// HIT CHECK
				if (!IsRigidBodyHit(rigidbody, blockerLayerMask))
				{
					// MOUSE STATE IS AN OBJECT BASED BOOLEAN HOVER CHECK.
					if (!mouseStates.ContainsKey(rigidbody.gameObject))
					{
						mouseStates.Add(rigidbody.gameObject, new MouseState());
					}

					if (!mouseStates[rigidbody.gameObject].hovered)
					{
						return;
					}

					// SET THE STATE TO FALSE
					mouseStates[rigidbody.gameObject].hovered = false;
					action?.Invoke();
				}
			});
		}

		/// <summary>
		/// Sets clicked on a press over the object. A later OnMouseUpAsAButton on the same object
		/// is what clears it.
		/// </summary>
		public static void OnMouseDown(this Collider collider, System.Action action, int blockerLayerMask = -1)
		{
			collider.gameObject.Update(() =>
			{
				// CHECK FOR CLICK 
				if (!Input.GetMouseButtonDown(0))
				{
					return;
				}

				// CHECK FOR RAYCAST HIT
				if (!IsColliderHit(collider, blockerLayerMask))
				{
					return;
				}

				// SANITY CHECK CLICK STATE
				if (!mouseStates.ContainsKey(collider.gameObject))
				{
					mouseStates.Add(collider.gameObject, new MouseState());
				}

				// ALREADY CLICKED CHECK
				if (mouseStates[collider.gameObject].clicked)
				{
					action?.Invoke();
					return;
				}

				// SET CLICK STATE
				mouseStates[collider.gameObject].clicked = true;
				action?.Invoke();
			});
		}

		public static void OnMouseUpAsAButton(this Collider collider, System.Action action, int blockerLayerMask = -1)
		{
			// Registers a down handler with no blocker mask, so a press counts even through
			// blockers. Release is then checked with the caller's mask.
			collider.OnMouseDown(null, -1);

			// ACT ON UPDATE
			collider.gameObject.Update(() =>
			{
				// CHECK FOR RELEASE
				if (!Input.GetMouseButtonUp(0))
				{
					return;
				}

				// HIT CHECK
				if (!IsColliderHit(collider, blockerLayerMask))
				{
					return;
				}

				// SANITY CHECK CLICK STATE
				if (!mouseStates.ContainsKey(collider.gameObject))
				{
					mouseStates.Add(collider.gameObject, new MouseState());
				}

				// Only a release over the object that follows a press on it fires the action. A
				// press on the object that is released elsewhere leaves clicked set, so a later
				// release over the object still fires.
				if (!mouseStates[collider.gameObject].clicked)
				{
					return;
				}

				// RESET CLICK STATE
				mouseStates[collider.gameObject].clicked = false;
				action?.Invoke();
			});
		}

		public static void OnMouseDown(this Rigidbody rigidbody, System.Action action, int blockerLayerMask = -1)
		{
			// ACT ON UPDATE
			rigidbody.gameObject.Update(() =>
			{
				// CHECK FOR CLICK
				if (!Input.GetMouseButtonDown(0))
				{
					return;
				}

				// HIT CHECK
				if (!IsRigidBodyHit(rigidbody, blockerLayerMask))
				{
					return;
				}

				// MOUSE STATE IS AN OBJECT BASED BOOLEAN CLICK CHECK.
				if (!mouseStates.ContainsKey(rigidbody.gameObject))
				{
					mouseStates.Add(rigidbody.gameObject, new MouseState());
				}

				// CHECK CLICK STATE HERE
				if (mouseStates[rigidbody.gameObject].clicked)
				{
					action?.Invoke();
					return;
				}

				// SET THE STATE TO TRUE
				mouseStates[rigidbody.gameObject].clicked = true;
				action?.Invoke();
			});
		}

		public static void OnMouseUpAsAButton(this Rigidbody rigidbody, System.Action action, int blockerLayerMask = -1)
		{
			// Same press-then-release pairing as the Collider version.
			rigidbody.OnMouseDown(null, -1);

			// ACT ON UPDATE
			rigidbody.gameObject.Update(() =>
			{
				if (!Input.GetMouseButtonUp(0)) // CHECK FOR UP CLICK
				{
					return;
				}
				if (!IsRigidBodyHit(rigidbody, blockerLayerMask))
				{
					return;
				}

				// MOUSE STATE IS AN OBJECT BASED BOOLEAN CLICK CHECK.
				if (!mouseStates.ContainsKey(rigidbody.gameObject))
				{
					mouseStates.Add(rigidbody.gameObject, new MouseState());
				}
				if (!mouseStates[rigidbody.gameObject].clicked)
				{
					return;
				}

				// SET THE STATE TO FALSE
				mouseStates[rigidbody.gameObject].clicked = false;
				action?.Invoke();
			});
		}

		public static void OnMouseDown(this Rigidbody2D rigidbody, System.Action action, int blockerLayerMask = -1)
		{
			// ACT ON UPDATE
			rigidbody.gameObject.Update(() =>
			{
				// CHECK FOR CLICK
				if (!Input.GetMouseButtonDown(0))
				{
					return;
				}

				// HIT CHECK
				if (!IsRigidBodyHit(rigidbody, blockerLayerMask))
				{
					return;
				}

				// MOUSE STATE IS AN OBJECT BASED BOOLEAN CLICK CHECK.
				if (!mouseStates.ContainsKey(rigidbody.gameObject))
				{
					mouseStates.Add(rigidbody.gameObject, new MouseState());
				}

				// CHECK CLICK STATE HERE
				if (mouseStates[rigidbody.gameObject].clicked)
				{
					action?.Invoke();
					return;
				}

				// SET THE STATE TO TRUE
				mouseStates[rigidbody.gameObject].clicked = true;
				action?.Invoke();
			});
		}

		public static void OnMouseUpAsAButton(this Rigidbody2D rigidbody, System.Action action, int blockerLayerMask = -1)
		{
			// Same press-then-release pairing; the blocker mask is unused in the 2D hit test.
			rigidbody.OnMouseDown(null, -1);

			// ACT ON UPDATE
			rigidbody.gameObject.Update(() =>
			{
				if (!Input.GetMouseButtonUp(0)) // CHECK FOR UP CLICK
				{
					return;
				}

				if (!IsRigidBodyHit(rigidbody, blockerLayerMask)) // HIT CHECK
				{
					return;
				}

				// MOUSE STATE IS AN OBJECT BASED BOOLEAN CLICK CHECK.
				if (!mouseStates.ContainsKey(rigidbody.gameObject))
				{
					mouseStates.Add(rigidbody.gameObject, new MouseState());
				}

				if (!mouseStates[rigidbody.gameObject].clicked)
				{
					return;
				}

				// SET THE STATE TO FALSE
				mouseStates[rigidbody.gameObject].clicked = false;
				action?.Invoke();
			});
		}

		public static void OnMouseEnter(this Rigidbody2D rigidbody, System.Action action, int blockerLayerMask = -1)
		{
			rigidbody.gameObject.Update(() =>
			{
				if (IsRigidBodyHit(rigidbody, blockerLayerMask))
				{
					if (!mouseStates.ContainsKey(rigidbody.gameObject))
					{
						mouseStates.Add(rigidbody.gameObject, new MouseState());
					}

					if (mouseStates[rigidbody.gameObject].hovered)
					{
						return;
					}

					mouseStates[rigidbody.gameObject].hovered = true;
					action?.Invoke();
				}
			});
		}

		public static void OnMouseExit(this Rigidbody2D rigidbody, System.Action action, int blockerLayerMask = -1)
		{
			rigidbody.gameObject.Update(() =>
			{
				if (!IsRigidBodyHit(rigidbody, blockerLayerMask))
				{
					if (!mouseStates.ContainsKey(rigidbody.gameObject))
					{
						mouseStates.Add(rigidbody.gameObject, new MouseState());
					}

					if (!mouseStates[rigidbody.gameObject].hovered)
					{
						return;
					}

					mouseStates[rigidbody.gameObject].hovered = false;
					action?.Invoke();
				}
			});
		}
	}
}
