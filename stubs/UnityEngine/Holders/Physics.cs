// Stand-in for UnityEngine's physics: rigidbodies, colliders, joints, collisions, Physics/Physics2D queries (plain: no simulation, queries hit nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum ForceMode2D { Force }
    public enum RigidbodyType2D { Dynamic, Kinematic }
    public enum QueryTriggerInteraction { UseGlobal, Collide }
    public enum RigidbodyConstraints2D { None }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionY = 1, FreezePositionZ = 2, FreezeRotationX = 4, FreezeRotationY = 8, FreezeRotationZ = 16
    }

    public partial class PhysicMaterial : Object { }
    public partial class PhysicsMaterial2D : Object { }

    // Position and rotation are the transform's; AddForce changes velocity at once (Force and
    // Acceleration over one fixed step); nothing moves the body afterwards.
    public partial class Rigidbody : Component
    {
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float mass { get; set; } = 1f;
        public LayerMask excludeLayers { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / mass); break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
        /// <summary>
        /// The position is ignored, so no torque results; Unity also spins the body when the force
        /// acts off its centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);
        /// <summary>
        /// Sets the transform at once; Unity moves a kinematic body there during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 position) => this.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;
    }

    public partial class Rigidbody2D : Component
    {
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
        public float rotation
        {
            get => transform.eulerAngles.z;
            set { var e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
        }
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public RigidbodyType2D bodyType { get; set; }
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }

        /// <summary>
        /// Mass is not used and every mode adds force times the fixed step; Unity divides a
        /// ForceMode2D.Force by the body's mass.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) => velocity += force * Time.fixedDeltaTime;
        /// <summary>
        /// Does nothing in this stub, while Unity changes the angular velocity.
        /// </summary>
        public void AddTorque(float torque) { }
        public void MovePosition(Vector2 position) => this.position = position;
        public void MoveRotation(float angle) => rotation = angle;
        /// <summary>
        /// Always false in this stub; Unity tests the point against the body's colliders.
        /// </summary>
        public bool OverlapPoint(Vector2 point) => false;
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public LayerMask excludeLayers { get; set; }
        // A box's bounds are real (the flock's walkable grid is read from them, unrotated); other shapes are a point.
        public Bounds bounds => this is BoxCollider box
            ? new Bounds(transform.TransformPoint(box.center), Vector3.Scale(box.size, transform.lossyScale))
            : new Bounds(transform.position, Vector3.zero);
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>
        /// Returns the given position unchanged; Unity returns the nearest point on the collider's
        /// surface.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => position;
        /// <summary>
        /// Never hits in this stub, while Unity casts the ray against this collider alone.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }

    public partial class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    public partial class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
    }

    public partial class MeshCollider : Collider { }

    public partial class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        /// <summary>
        /// Returns the given position unchanged; Unity returns the nearest point on the collider.
        /// </summary>
        public Vector2 ClosestPoint(Vector2 position) => position;
    }

    public partial class BoxCollider2D : Collider2D { }

    public partial class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];
    }

    public partial class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
    }

    public partial class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
    }

    public partial class SpringJoint2D : AnchoredJoint2D
    {
        public bool autoConfigureDistance { get; set; } = true;
        public float frequency { get; set; }
        public float dampingRatio { get; set; }
        public float distance { get; set; }
    }

    public partial class HingeJoint2D : AnchoredJoint2D { }

    public partial struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider otherCollider { get; set; }
    }

    public partial struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
    }

    public partial class Collision
    {
        public GameObject gameObject { get; set; }
        public Rigidbody rigidbody { get; set; }
        public Transform transform => gameObject != null ? gameObject.transform : null;
        public Vector3 relativeVelocity { get; set; }
        public Vector3 impulse { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
        public int GetContacts(ContactPoint[] contacts)
        {
            int n = System.Math.Min(contacts.Length, this.contacts.Length);
            System.Array.Copy(this.contacts, contacts, n);
            return n;
        }
        public int GetContacts(List<ContactPoint> contacts)
        {
            contacts.Clear();
            contacts.AddRange(this.contacts);
            return contacts.Count;
        }
    }

    public partial class Collision2D
    {
        public GameObject gameObject { get; set; }
        public Vector2 relativeVelocity { get; set; }
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
        public ContactPoint2D GetContact(int index) => contacts[index];
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public partial struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Collider2D collider { get; set; }
        public Rigidbody2D rigidbody { get; set; }
    }

    // Nothing is ever hit.
    public static partial class Physics
    {
        const int DefaultRaycastLayers = -5;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => false;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { hitInfo = default; return false; }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => new RaycastHit[0];
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { hitInfo = default; return false; }
    }

    public static partial class Physics2D
    {
        const int DefaultRaycastLayers = -5;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => default;
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => new RaycastHit2D[0];
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => default;
    }
}
