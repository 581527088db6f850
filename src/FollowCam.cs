/*
 * Smoothly moves this object toward the target plus an offset with SmoothDamp. Start captures the
 * offset from the starting positions and sets the damping time to 0.2. The flags choose whether
 * Update, FixedUpdate or LateUpdate does the moving. AddOffset shifts the goal relative to the
 * original offset.
 */
using UnityEngine;
using Mivoza;

public class FollowCam : MonoBehaviour
{
    public Transform target;
    
    [HideInInspector] public Vector3 offset;
    [HideInInspector] public GameObject[] lookAtObjects;
    [HideInInspector] public float smoothDampSpeed;
    public float maxSpeed = Mathf.Infinity;
    public bool useFixedUpdate;
    public bool useLateUpdate;
    public bool useMaxSpeed;
    
    private Vector3 originalOffset;
    private Vector3 velocity;
    
    void Start()
    {
        offset = transform.position - target.position;
        originalOffset = offset;
        // This overrides any value set before Start, since the field is hidden in the inspector.
        smoothDampSpeed = 0.2f;
    }
    
    void Update()
    {
        // If both flags are set, Update, FixedUpdate and LateUpdate all return early and the
        // object does not move.
        if (useFixedUpdate || useLateUpdate) return;
        
        transform.position = Vector3.SmoothDamp(
            transform.position, 
            target.transform.position + offset, 
            ref velocity, 
            smoothDampSpeed, 
            maxSpeed);
    }
    
    void FixedUpdate()
    {
        if (!useFixedUpdate || useLateUpdate) return;
        
        transform.position = Vector3.SmoothDamp(
            transform.position,
            target.transform.position + offset, 
            ref velocity, 
            smoothDampSpeed, 
            maxSpeed, 
            Time.fixedDeltaTime);
    }
    
    void LateUpdate()
    {
        if (!useLateUpdate || useFixedUpdate) return;
        
        transform.position = Vector3.SmoothDamp(
            transform.position, 
            target.transform.position + offset, 
            ref velocity, 
            smoothDampSpeed, 
            maxSpeed);
    }
    
    public void AddOffset(Vector3 additionVector)
    {
        // Replaces rather than accumulates: two calls with (0, 1, 0) still leave the offset one
        // unit above the original.
        offset = originalOffset + additionVector;
    }
}
