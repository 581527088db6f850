/*
 * Lets code subscribe delegates to a GameObject's 3D and 2D collision and trigger messages by
 * adding small listener components at runtime. Each extension method finds or adds the detector
 * for one message on the GameObject and stores the delegate there. The Rigidbody and Rigidbody2D
 * overloads forward to the GameObject overload for the body's own object. Unity then sends the
 * physics message to the detector, which invokes the delegate. Collision registrations replace the
 * earlier delegate, while trigger registrations add to it, so several trigger handlers build up
 * and run in the order they were added. The file also holds small Vector3 helpers that copy a
 * vector with one component replaced.
 */
using System;
using UnityEngine;

namespace Mivoza
{
    public static class CollisionHelper
    {
        /// <summary>
        /// Get-or-add keeps at most one detector of each kind on an object; the getters that follow
        /// all use the same pattern.
        /// </summary>
        private static CollisionEnterDetector GetCollisionEnterDetector(GameObject gameObject)
        {
            if (!gameObject.GetComponent<CollisionEnterDetector>())
            {
                return gameObject.AddComponent<CollisionEnterDetector>();
            }
            else
            {
                return gameObject.GetComponent<CollisionEnterDetector>();
            }
        }

        /// <summary>
        /// 2D physics sends its own OnCollisionEnter2D message, so it needs a separate component
        /// type from the 3D one.
        /// </summary>
        private static CollisionEnterDetector2D GetCollisionEnterDetector2D(GameObject gameObject)
        {
            if (!gameObject.GetComponent<CollisionEnterDetector2D>())
            {
                return gameObject.AddComponent<CollisionEnterDetector2D>();
            }
            else
            {
                return gameObject.GetComponent<CollisionEnterDetector2D>();
            }
        }

        /// <summary>
        /// Exit detector is separate from enter so registering one message does not add a listener
        /// for the other.
        /// </summary>
        private static CollisionExitDetector GetCollisionExitDetector(GameObject gameObject)
        {
            if (!gameObject.GetComponent<CollisionExitDetector>())
            {
                return gameObject.AddComponent<CollisionExitDetector>();
            }
            else
            {
                return gameObject.GetComponent<CollisionExitDetector>();
            }
        }

        private static CollisionExitDetector2D GetCollisionExitDetector2D(GameObject gameObject)
        {
            if (!gameObject.GetComponent<CollisionExitDetector2D>())
            {
                return gameObject.AddComponent<CollisionExitDetector2D>();
            }
            else
            {
                return gameObject.GetComponent<CollisionExitDetector2D>();
            }
        }

        /// <summary>
        /// Stay detectors are added only when asked for, because each one receives a message on
        /// every physics step while contact lasts.
        /// </summary>
        private static CollisionStayDetector GetCollisionStayDetector(GameObject gameObject)
        {
            if (!gameObject.GetComponent<CollisionStayDetector>())
            {
                return gameObject.AddComponent<CollisionStayDetector>();
            }
            else
            {
                return gameObject.GetComponent<CollisionStayDetector>();
            }
        }

        private static CollisionStayDetector2D GetCollisionStayDetector2D(GameObject gameObject)
        {
            if (!gameObject.GetComponent<CollisionStayDetector2D>())
            {
                return gameObject.AddComponent<CollisionStayDetector2D>();
            }
            else
            {
                return gameObject.GetComponent<CollisionStayDetector2D>();
            }
        }
        
        /// <summary>
        /// Trigger detectors follow the same get-or-add rule, but their delegates are combined
        /// rather than replaced.
        /// </summary>
        private static TriggerEnterDetector GetTriggerEnterDetector(GameObject gameObject)
        {
            if (!gameObject.GetComponent<TriggerEnterDetector>())
            {
                return gameObject.AddComponent<TriggerEnterDetector>();
            }
            else
            {
                return gameObject.GetComponent<TriggerEnterDetector>();
            }
        }

        private static TriggerEnterDetector2D GetTriggerEnterDetector2D(GameObject gameObject)
        {
            if (!gameObject.GetComponent<TriggerEnterDetector2D>())
            {
                return gameObject.AddComponent<TriggerEnterDetector2D>();
            }
            else
            {
                return gameObject.GetComponent<TriggerEnterDetector2D>();
            }
        }

        /// <summary>
        /// Only one exit detector per object, so every exit handler registered on it shares that
        /// component.
        /// </summary>
        private static TriggerExitDetector GetTriggerExitDetector(GameObject gameObject)
        {
            if (!gameObject.GetComponent<TriggerExitDetector>())
            {
                return gameObject.AddComponent<TriggerExitDetector>();
            }
            else
            {
                return gameObject.GetComponent<TriggerExitDetector>();
            }
        }

        private static TriggerExitDetector2D GetTriggerExitDetector2D(GameObject gameObject)
        {
            if (!gameObject.GetComponent<TriggerExitDetector2D>())
            {
                return gameObject.AddComponent<TriggerExitDetector2D>();
            }
            else
            {
                return gameObject.GetComponent<TriggerExitDetector2D>();
            }
        }

        /// <summary>
        /// The component is added on the first OnTriggerStay registration and reused after that.
        /// </summary>
        private static TriggerStayDetector GetTriggerStayDetector(GameObject gameObject)
        {
            if (!gameObject.GetComponent<TriggerStayDetector>())
            {
                return gameObject.AddComponent<TriggerStayDetector>();
            }
            else
            {
                return gameObject.GetComponent<TriggerStayDetector>();
            }
        }

        /// <summary>
        /// The 2D stay detector is a separate type from the 3D one, like the other 2D detectors.
        /// </summary>
        private static TriggerStayDetector2D GetTriggerStayDetector2D(GameObject gameObject)
        {
            if (!gameObject.GetComponent<TriggerStayDetector2D>())
            {
                return gameObject.AddComponent<TriggerStayDetector2D>();
            }
            else
            {
                return gameObject.GetComponent<TriggerStayDetector2D>();
            }
        }

        /// <summary>
        /// The detector goes on the rigidbody's GameObject, not on child collider objects, so it
        /// gets only the messages Unity sends to that object.
        /// </summary>
        public static void OnCollisionEnter(this Rigidbody rigidbody, Action<Collision> action)
        {
            OnCollisionEnter(rigidbody.gameObject, action);
        }

        public static void OnCollisionEnter(this GameObject gameObject, Action<Collision> action)
        {
            // Assignment replaces any handler set before; passing null stops the callback.
            GetCollisionEnterDetector(gameObject).action = action;
        }

        public static void OnCollisionExit(this Rigidbody rigidbody, Action<Collision> action)
        {
            OnCollisionExit(rigidbody.gameObject, action);
        }

        /// <summary>
        /// Same replace-on-assign rule as enter; only the latest exit handler runs.
        /// </summary>
        public static void OnCollisionExit(this GameObject gameObject, Action<Collision> action)
        {
            GetCollisionExitDetector(gameObject).action = action;
        }

        public static void OnCollisionStay(this Rigidbody rigidbody, Action<Collision> action)
        {
            OnCollisionStay(rigidbody.gameObject, action);
        }

        /// <summary>
        /// The handler runs on every physics step during contact, so work done in it repeats each
        /// step.
        /// </summary>
        public static void OnCollisionStay(this GameObject gameObject, Action<Collision> action)
        {
            GetCollisionStayDetector(gameObject).action = action;
        }

        public static void OnCollisionEnter2D(this Rigidbody2D rigidbody, Action<Collision2D> action)
        {
            OnCollisionEnter2D(rigidbody.gameObject, action);
        }

        /// <summary>
        /// Uses the 2D detector, so it responds only to 2D physics contacts.
        /// </summary>
        public static void OnCollisionEnter2D(this GameObject gameObject, Action<Collision2D> action)
        {
            GetCollisionEnterDetector2D(gameObject).action = action;
        }

        public static void OnCollisionExit2D(this Rigidbody2D rigidbody, Action<Collision2D> action)
        {
            OnCollisionExit2D(rigidbody.gameObject, action);
        }

        /// <summary>
        /// A second call replaces the 2D exit handler set by the first.
        /// </summary>
        public static void OnCollisionExit2D(this GameObject gameObject, Action<Collision2D> action)
        {
            GetCollisionExitDetector2D(gameObject).action = action;
        }

        public static void OnCollisionStay2D(this Rigidbody2D rigidbody, Action<Collision2D> action)
        {
            OnCollisionStay2D(rigidbody.gameObject, action);
        }

        /// <summary>
        /// Fires on every 2D physics step while touching, so keep the handler light.
        /// </summary>
        public static void OnCollisionStay2D(this GameObject gameObject, Action<Collision2D> action)
        {
            GetCollisionStayDetector2D(gameObject).action = action;
        }

        public static void OnTriggerEnter(this Rigidbody rigidbody, Action<Collider> action)
        {
            OnTriggerEnter(rigidbody.gameObject, action);
        }

        public static void OnTriggerEnter(this GameObject gameObject, Action<Collider> action)
        {
            // Combined with +=, so registering the same delegate twice makes it run twice; no
            // method here removes a handler.
            GetTriggerEnterDetector(gameObject).action += action;
        }

        public static void OnTriggerExit(this Rigidbody rigidbody, Action<Collider> action)
        {
            OnTriggerExit(rigidbody.gameObject, action);
        }

        public static void OnTriggerExit(this GameObject gameObject, Action<Collider> action)
        {
            // Adds to the exit handlers already registered; they run in the order they were added.
            GetTriggerExitDetector(gameObject).action += action;
        }

        public static void OnTriggerStay(this Rigidbody rigidbody, Action<Collider> action)
        {
            OnTriggerStay(rigidbody.gameObject, action);
        }

        public static void OnTriggerStay(this GameObject gameObject, Action<Collider> action)
        {
            // Every registered stay handler runs on every physics step while the other collider
            // stays inside.
            GetTriggerStayDetector(gameObject).action += action;
        }

        public static void OnTriggerEnter2D(this Rigidbody2D rigidbody, Action<Collider2D> action)
        {
            OnTriggerEnter2D(rigidbody.gameObject, action);
        }

        public static void OnTriggerEnter2D(this GameObject gameObject, Action<Collider2D> action)
        {
            // Adds to the 2D enter handlers rather than replacing them.
            GetTriggerEnterDetector2D(gameObject).action += action;
        }

        public static void OnTriggerExit2D(this Rigidbody2D rigidbody, Action<Collider2D> action)
        {
            OnTriggerExit2D(rigidbody.gameObject, action);
        }

        public static void OnTriggerExit2D(this GameObject gameObject, Action<Collider2D> action)
        {
            // Adds to the 2D exit handlers rather than replacing them.
            GetTriggerExitDetector2D(gameObject).action += action;
        }

        public static void OnTriggerStay2D(this Rigidbody2D rigidbody, Action<Collider2D> action)
        {
            OnTriggerStay2D(rigidbody.gameObject, action);
        }

        public static void OnTriggerStay2D(this GameObject gameObject, Action<Collider2D> action)
        {
            // Adds to the 2D stay handlers, which all run on each step while overlapping.
            GetTriggerStayDetector2D(gameObject).action += action;
        }
        
        /// <summary>
        /// Returns a new vector with only X changed, e.g. (1, 2, 3).WithX(5) gives (5, 2, 3); the
        /// input is not modified.
        /// </summary>
        public static Vector3 WithX(this Vector3 vector3, float x) { return new Vector3(x, vector3.y, vector3.z); }
        /// <summary>
        /// Returns a new vector with only Y changed, e.g. (1, 2, 3).WithY(5) gives (1, 5, 3).
        /// </summary>
        public static Vector3 WithY(this Vector3 vector3, float y) { return new Vector3(vector3.x, y, vector3.z); }
        /// <summary>
        /// Returns a new vector with only Z changed, e.g. (1, 2, 3).WithZ(5) gives (1, 2, 5).
        /// </summary>
        public static Vector3 WithZ(this Vector3 vector3, float z) { return new Vector3(vector3.x, vector3.y, z); }

        /// <summary>
        /// Base type holds the shared delegate field; each subclass defines just one message
        /// method, so a component reacts only to the event it was added for.
        /// </summary>
        public class CollisionDetector : MonoBehaviour
        {
            public Action<Collision> action;
        }
        
        public class CollisionEnterDetector : CollisionDetector
        {
            /// <summary>
            /// Unity calls this private method by name; the null check covers a detector whose
            /// action was set to null.
            /// </summary>
            private void OnCollisionEnter(Collision other)
            {
                action?.Invoke(other);
            }
        }

        public class CollisionExitDetector : CollisionDetector
        {
            private void OnCollisionExit(Collision other)
            {
                action?.Invoke(other);
            }
        }

        public class CollisionStayDetector : CollisionDetector
        {
            /// <summary>
            /// Called on every physics step while the collision continues, not once per contact.
            /// </summary>
            private void OnCollisionStay(Collision other)
            {
                action?.Invoke(other);
            }
        }

        /// <summary>
        /// Separate base for 2D because 2D messages pass Collision2D instead of Collision.
        /// </summary>
        public class CollisionDetector2D : MonoBehaviour
        {
            public Action<Collision2D> action;
        }
        
        public class CollisionEnterDetector2D : CollisionDetector2D
        {
            private void OnCollisionEnter2D(Collision2D other)
            {
                action?.Invoke(other);
            }
        }

        public class CollisionExitDetector2D : CollisionDetector2D
        {
            private void OnCollisionExit2D(Collision2D other)
            {
                action?.Invoke(other);
            }
        }

        public class CollisionStayDetector2D : CollisionDetector2D
        {
            private void OnCollisionStay2D(Collision2D other)
            {
                action?.Invoke(other);
            }
        }
        
        /// <summary>
        /// Trigger base keeps a delegate that may hold several handlers, since the registration
        /// methods use +=.
        /// </summary>
        public class TriggerDetector : MonoBehaviour
        {
            public Action<Collider> action;
        }
        
        public class TriggerEnterDetector : TriggerDetector
        {
            /// <summary>
            /// A multicast invoke runs every registered handler in turn; one that throws stops the
            /// handlers after it.
            /// </summary>
            private void OnTriggerEnter(Collider other)
            {
                action?.Invoke(other);
            }
        }

        public class TriggerExitDetector : TriggerDetector
        {
            private void OnTriggerExit(Collider other)
            {
                action?.Invoke(other);
            }
        }

        public class TriggerStayDetector : TriggerDetector
        {
            /// <summary>
            /// Runs every physics step while another collider stays inside the trigger.
            /// </summary>
            private void OnTriggerStay(Collider other)
            {
                action?.Invoke(other);
            }
        }
        
        /// <summary>
        /// 2D trigger base, passing Collider2D to its handlers.
        /// </summary>
        public class TriggerDetector2D : MonoBehaviour
        {
            public Action<Collider2D> action;
        }
        
        public class TriggerEnterDetector2D : TriggerDetector2D
        {
            private void OnTriggerEnter2D(Collider2D other)
            {
                action?.Invoke(other);
            }
        }

        public class TriggerExitDetector2D : TriggerDetector2D
        {
            private void OnTriggerExit2D(Collider2D other)
            {
                action?.Invoke(other);
            }
        }

        public class TriggerStayDetector2D : TriggerDetector2D
        {
            /// <summary>
            /// Runs every physics step while a 2D collider stays inside the trigger.
            /// </summary>
            private void OnTriggerStay2D(Collider2D other)
            {
                action?.Invoke(other);
            }
        }
    }
}
