/*
 * Walks an object around a closed loop of points and pauses to turn at each corner. Start converts
 * localPath into world points fixed at the start position and turns to face the first point.
 * FixedUpdate moves the rigidbody toward the current target while isWalking holds. Reaching a
 * target stops walking and picks the next point cyclically along with a left or right turn
 * animation. AnimateTurn then resumes walking after 0.5 s and keeps rotating for one more second.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

namespace ClimbingBeginner.Grippables
{
    public class GeckoGrippable : MonoBehaviour
    {
        public float movementSpeed = 1f;
        public List<Vector2> localPath;
        
        private const string turnLeftAnimationTrigger = "TurnLeft";
        private const string turnRightAnimationTrigger = "TurnRight";
        
        private List<Vector2> path;
        private Vector2 currentTarget => path[currentTargetIndex];
        private int currentTargetIndex;
        private bool isWalking;
        private bool isRotating;
        private int rotationDirection;
        private Animator animator;
        private Rigidbody2D rb;
        private void Start()
        {
            // An empty path becomes a single point at the start position, so the object keeps
            // arriving where it already is.
            if (!localPath.Any())
                localPath.Add(Vector2.zero);
            path = localPath.Select(point => point + (Vector2)transform.position).ToList();
            
            animator = GetComponent<Animator>();
            rb = GetComponent<Rigidbody2D>();

            currentTargetIndex = 0;
            isWalking = true;
            isRotating = false;

            // Only the first point's direction sets the starting facing. A nonzero x turns ±90
            // degrees by its sign; otherwise a negative y turns 180.
            if (localPath[0].x != 0)
                transform.Rotate(Vector3.forward, 90 * Mathf.Sign(localPath[0].x));
            else if (localPath[0].y < 0)
                transform.Rotate(Vector3.forward, 180);
        }
        private void FixedUpdate()
        {
            if (!isWalking)
                return;

            if (isRotating)
            {
                // At 90 degrees per second over the 1 s rotation window, this adds up to roughly a
                // quarter turn.
                transform.Rotate(-Vector3.forward, 90 * rotationDirection * Time.fixedDeltaTime);
            }
            // Moves movementSpeed units per second, scaled to the physics step so each step
            // stays within the 0.05 arrival margin at default speed.
            Vector2 movement = (currentTarget - (Vector2)transform.position).normalized * movementSpeed * Time.fixedDeltaTime;
            rb.MovePosition(rb.position + movement);
            if (((Vector2)transform.position - currentTarget).magnitude < 0.05f)
            {
                OnReachTarget();
            }
        }
        private void LateUpdate()
        {
            rb.angularVelocity = 0f;
            rb.rotation = 0f;
        }
        private void OnReachTarget()
        {
            isWalking = false;
            currentTargetIndex += 1;
            currentTargetIndex %= path.Count();
            // Compares the distance to the new target from here with the distance from a point 0.1
            // ahead along transform.right. If stepping right gets closer, the left trigger is
            // chosen; otherwise the right one is.
            string triggerParameter = (currentTarget - (Vector2)transform.position).magnitude >
                                      (currentTarget - ((Vector2)transform.position + (Vector2)transform.right * 0.1f)).magnitude
                ? turnLeftAnimationTrigger
                : turnRightAnimationTrigger;
            animator.SetTrigger(triggerParameter);
            // Right gives -1 and left gives +1, which is the sign FixedUpdate applies to the
            // rotation.
            rotationDirection = triggerParameter == turnRightAnimationTrigger ? -1 : 1;
            AnimateTurn();
        }
        private void AnimateTurn()
        {
            Co.Wait(0.5f).Then(() =>
                {
                    animator.ResetTrigger(turnLeftAnimationTrigger);
                    animator.ResetTrigger(turnRightAnimationTrigger);
                    isWalking = true;
                    isRotating = true;
                }).Wait(1f)
                .Then(() => isRotating = false);
        }
        
        private void OnDrawGizmos()
        {
            foreach (Vector2 point in localPath)
            {
                // IndexOf finds the first match, so duplicate points each draw from the first
                // copy's successor. The segment from the last point back to the first is green.
                Vector2 nextPoint = localPath[(localPath.IndexOf(point) + 1) % localPath.Count] + (Vector2)transform.position;
                Gizmos.color = Color.blue;
                if (localPath.IndexOf(point) == localPath.Count - 1)
                    Gizmos.color = Color.green;
                    
                Gizmos.DrawLine(point + (Vector2)transform.position, nextPoint);
                
                Gizmos.color = Color.white;
                Gizmos.DrawSphere(point + (Vector2)transform.position, 0.1f);
            }
        }
    }
}
