/*
 * Drives a ragdoll duck built from four Rigidbody2D parts (body, two wings and feet) that launches
 * by slingshot-style aiming and hangs on objects through a spring joint. Update reads a mouse drag
 * or an upward stick, caps the aim length at 0.25, draws a predicted arc, and calls Jump on
 * release; it skips all input while the duck is airborne and off the floor. Jump drops any grip
 * and adds the same velocity to every part. Gripper calls GripWithGripperOntoObject, which adds
 * the joint, damps momentum and clears inAir so aiming works again. FixedUpdate copies physics
 * rotations onto the avatar's bones and stretches the wing graphics toward a held object.
 */
using System.Collections.Generic;
using ClimbingBeginner.Grippables;
using UnityEngine;
using Mivoza;

namespace ClimbingBeginner
{
    public class ClimbingBeginnerDuck : MonoBehaviour
    {
        public static ClimbingBeginnerDuck instance;

        public Rigidbody2D body;
        public Rigidbody2D frontWing;
        public Rigidbody2D backWing;
        public Rigidbody2D feet;

        public Gripper frontGripper;
        public Gripper backGripper;

        public Avatar duckAvatar;

        public Transform frontWingBone;
        public Transform backWingBone;

        public Transform frontElbowBone;
        public Transform backElbowBone;

        public float jumpPower = 10f;
        public float backWingOffset;
        public float frontWingOffset;

        public int guideSegmentCount = 10;
        public float velocityMultiplier = 1f;
        public float gravityMultiplier = 1f;

        public float wingGraphicScale = 2f;

        public LineRenderer jumpGuide;

        /// <summary>
        /// Cleared at the start of every Update and set by Jump, so it is true only during the
        /// frame a jump fires.
        /// </summary>
        [HideInInspector]
        public bool hasJumpedThisFrame;

        private Vector3 startMousePos;
        private bool dragging;

        private Vector3 jumpVector;

        /// <summary>
        /// Both of these are null whenever the duck holds nothing; a joint present means one
        /// gripper is holding.
        /// </summary>
        private Gripper currentGripper;
        private SpringJoint2D currentGripJoint;

        private float timeOfLastJump;

        /// <summary>
        /// Jump sets inAir and a grip clears it; onFloor follows collisions of the body with
        /// objects tagged "Floor". Aiming is allowed when either one lets it.
        /// </summary>
        private bool inAir;
        private bool onFloor;

        /// <summary>
        /// Set by QueueSuperJump and cleared by Jump, so it boosts only the next jump and its guide
        /// by 1.5.
        /// </summary>
        private bool isSuperJump;

        private Vector3 frontElbowStartPosition;
        private Vector3 backElbowStartPosition;

        public Transform frontWingGraphic;
        public Transform backWingGraphic;

        public ParticleSystem gripParticles;

        public AudioClip jumpSound;
        public AudioClip grabSound;
        public AudioClip chompSound;

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            duckAvatar.GetComponent<Animator>().Play("StandBack");
            frontElbowStartPosition = frontElbowBone.localPosition;
            backElbowStartPosition = backElbowBone.localPosition;

            isSuperJump = false;

            // These callbacks keep onFloor in step with contact against floor-tagged colliders,
            // which lets the duck aim again after landing without a grip.
            body.gameObject.OnCollisionEnter2D(delegate (Collision2D other)
            {
                if (other.gameObject.CompareTag("Floor"))
                {
                    onFloor = true;
                }
            });
            body.gameObject.OnCollisionExit2D(delegate (Collision2D other)
            {
                if (other.gameObject.CompareTag("Floor"))
                {
                    onFloor = false;
                }
            });
        }

        private void Update()
        {
            hasJumpedThisFrame = false;

            if (inAir && !onFloor)
            {
                return;
            }

            if (GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse))
            {
                // Dividing by the screen height makes drag length independent of resolution; a
                // 270-pixel drag on a 1080-pixel screen is 0.25, the cap.
                startMousePos = Input.mousePosition / Screen.height;
                dragging = true;
            }

            if (GameInputManager.GetKey(GameInputManager.Control.LeftMouse))
            {
                // The aim points from the current mouse position back to the press point, so
                // dragging down-left launches up-right.
                jumpVector = startMousePos - ((Vector3)Input.mousePosition / Screen.height);
                if (jumpVector.magnitude > 0.25f) {
                    jumpVector = jumpVector.normalized * 0.25f;
                }
                DrawJumpGuide();
            }
            else if (GameInputManager.VerticalMain().Abs() > 0.1f && GameInputManager.VerticalMain() > 0)
            {
                // Only an upward push of more than 0.1 aims with the stick. The eased stick
                // magnitude scales both axes; a full upward push with a curve value of 1 gives
                // 0.3, which the cap cuts to 0.25.
                var jumpVectorMu = Co.GetCurve(Co.Ease.In)
                    .Evaluate(GameInputManager.vector.magnitude);
                jumpVector = new Vector3(
                    GameInputManager.HorizontalMain() * 0.3f,
                    GameInputManager.VerticalMain() * 0.3f,
                    0
                ) * jumpVectorMu;
                if (jumpVector.magnitude > 0.25f) {
                    jumpVector = jumpVector.normalized * 0.25f;
                }
                DrawJumpGuide();
            }
            else
            {
                jumpGuide.enabled = false;
                // The drag aim is kept for the release frame so the mouse jump can still fire.
                if (!GameInputManager.GetKeyUp(GameInputManager.Control.LeftMouse))
                {
                    jumpVector = Vector3.zero;
                }
            }

            // The 0.02 minimum stops a click or a tiny drag from producing a feeble jump.
            if (GameInputManager.GetKeyUp(GameInputManager.Control.SelectOrLeftMouse) && jumpVector.magnitude > 0.02f)
            {
                Jump(jumpVector);
            }
        }

        private void FixedUpdate()
        {
            // The avatar sits 0.6 units below the body along the body's own down direction, and
            // its rotation offset cancels the body's spin.
            duckAvatar.transform.position = body.transform.TransformPoint(Vector3.down * 0.6f);
            duckAvatar.rotationOffset = -body.rotation;

            // Each wing bone's angle is the wing's physics rotation relative to the body, plus
            // that wing's offset.
            frontWingBone.localEulerAngles = new Vector3(
                -90 + frontWing.rotation - body.rotation + frontWingOffset,
                90,
                -90);
            backWingBone.localEulerAngles = new Vector3(
                -90 + backWing.rotation - body.rotation + backWingOffset,
                90,
                -90);

            // The elbows return to their starting local positions whenever no grip joint exists.
            if (!currentGripJoint)
            {
                frontElbowBone.localPosition = frontElbowStartPosition;
                backElbowBone.localPosition = backElbowStartPosition;
            }

            // After being placed, the avatar is pulled 0.2 units toward the camera.
            duckAvatar.transform.position += (CameraFinder.main.transform.position - duckAvatar.transform.position).normalized * 0.2f;

            // Angular velocities are limited to ±100 degrees per second on the body and both
            // wings.
            body.angularVelocity = body.angularVelocity.Clamp(-100, 100);
            frontWing.angularVelocity = frontWing.angularVelocity.Clamp(-100, 100);
            backWing.angularVelocity = backWing.angularVelocity.Clamp(-100, 100);

            UpdateWingGraphics();
        }

        /// <summary>
        /// The arc is stepped one segment at a time: each step adds the velocity to the position,
        /// then subtracts gravityMultiplier from the vertical velocity. Example with a velocity of
        /// (0,1) and gravity 1: the points are y=0, 1, 1, 0. A scaled velocity shorter than about
        /// 0.316 (squared length under 0.1) is replaced by straight up with length 1.
        /// </summary>
        void DrawJumpGuide()
        {
            jumpGuide.enabled = true;
            var pointList = new List<Vector3>();
            // The guide starts 3 units in front of the body toward the camera.
            var pos = (Vector3) body.position - CameraFinder.main.transform.forward * 3;
            var fakeVelocity = jumpVector * velocityMultiplier;
            if (isSuperJump)
            {
                fakeVelocity *= 1.5f;
            }
            if (fakeVelocity.sqrMagnitude < 0.1)
            {
                fakeVelocity = Vector3.up;
            }
            pointList.Add(pos);
            for (int i = 0; i < guideSegmentCount; i++)
            {
                pos += fakeVelocity;
                fakeVelocity += Vector3.down * gravityMultiplier;
                pointList.Add(pos);
            }

            jumpGuide.positionCount = guideSegmentCount;
            jumpGuide.SetPositions(pointList.ToArray());
        }

        void Jump(Vector2 direction)
        {
            // The grip is removed first, so the joint no longer holds the duck back from the
            // launch.
            RemoveGrip();
            var sfx = SFX.PlayClip(jumpSound, false);
            sfx.pitch = direction.magnitude.Remap(0, 1, 0.8f, 1.2f);
            if (isSuperJump)
            {
                direction *= 1.5f;
            }

            // The same velocity change goes to all four bodies so the ragdoll parts launch
            // together.
            body.velocity += direction * jumpPower;

            backWing.velocity += direction * jumpPower;
            frontWing.velocity += direction * jumpPower;

            feet.velocity += direction * jumpPower;

            timeOfLastJump = Time.time;

            // Constraints on the body are cleared so it can move and rotate freely in flight.
            body.constraints = RigidbodyConstraints2D.None;
            hasJumpedThisFrame = true;
            isSuperJump = false;

            // This blocks aiming in Update until the duck grips something or touches the floor
            // again; onFloor is cleared even if the body still touches the floor on this frame.
            inAir = true;
            onFloor = false;
        }

        void UpdateWingGraphics()
        {
            frontWingGraphic.transform.position = frontWingBone.transform.position;
            backWingGraphic.transform.position = backWingBone.transform.position;

            frontWingGraphic.Billboard(false);
            backWingGraphic.Billboard(false);

            // connectedAnchor is set to zero when gripping, so this point is the held object's
            // position, moved 0.5 units toward the camera. The wing stretches along X by that
            // distance times wingGraphicScale clamped to 1–1.5; with the default of 2, a distance
            // of 0.8 gives a scale of 1.2.
            if (currentGripJoint && currentGripper.gripperPosition == GripperPosition.FrontWing)
            {
                var otherObjectRelativeWingPos = (Vector3)currentGripJoint.connectedAnchor + currentGripJoint.connectedBody.transform.position;
                otherObjectRelativeWingPos = otherObjectRelativeWingPos.MoveTowardsCamera(0.5f);

                frontWingGraphic.transform.rotation = Quaternion.AngleAxis((frontWingBone.transform.position - otherObjectRelativeWingPos).ToAngle(false) + 180, frontWingGraphic.transform.forward) * frontWingGraphic.transform.rotation;
                var distance = Vector3.Distance(frontWingBone.transform.position, otherObjectRelativeWingPos);
                frontWingGraphic.SetScaleX(distance * wingGraphicScale.Clamp(1, 1.5f));
            }
            else
            {
                var wingRotation = frontWing.rotation;
                frontWingGraphic.transform.rotation = Quaternion.AngleAxis(wingRotation, frontWingGraphic.transform.forward) * frontWingGraphic.transform.rotation;
                frontWingGraphic.SetScaleX(1);
            }

            if (currentGripJoint && currentGripper.gripperPosition == GripperPosition.BackWing)
            {
                var otherObjectRelativeWingPos = (Vector3)currentGripJoint.connectedAnchor + currentGripJoint.connectedBody.transform.position;
                otherObjectRelativeWingPos = otherObjectRelativeWingPos.MoveTowardsCamera(0.5f);

                backWingGraphic.transform.rotation = Quaternion.AngleAxis((backWingBone.transform.position - otherObjectRelativeWingPos).ToAngle(false), backWingGraphic.transform.forward) * backWingGraphic.transform.rotation;
                var distance = Vector3.Distance(backWingBone.transform.position, otherObjectRelativeWingPos);
                backWingGraphic.SetScaleX(distance * wingGraphicScale.Clamp(1, 1.5f));
            }
            else
            {
                var wingRotation = backWing.rotation;
                backWingGraphic.transform.rotation = Quaternion.AngleAxis(wingRotation, backWingGraphic.transform.forward) * backWingGraphic.transform.rotation;
                backWingGraphic.SetScaleX(1);
            }
        }

        private float frontWingRotationVelocity;
        private float backWingRotationVelocity;

        public bool CanGrip(Grippable grippable)
        {
            // Only one grip can exist at a time.
            return currentGripper == null && grippable.canBeGripped;
        }

        public bool CanDie()
        {
            // The duck can lose only while it holds nothing and is moving downward.
            return currentGripper == null && body.velocity.y < 0;
        }

        /// <summary>
        /// The joint is added to the gripper's object and anchored at its first child, which must
        /// exist. It pulls toward the held object's origin with a short 0.05 rest distance, a
        /// frequency of 5 and a damping ratio of 0.5. The body and feet keep a quarter of their
        /// speed, and so do the wings for wing grips.
        /// </summary>
        public void GripWithGripperOntoObject(Gripper gripper, Rigidbody2D grippableRb)
        {
            currentGripper = gripper;
            var gripperPoint = gripper.transform.GetChild(0);
            currentGripJoint = gripper.gameObject.AddComponent<SpringJoint2D>();
            currentGripJoint.autoConfigureConnectedAnchor = false;
            currentGripJoint.autoConfigureDistance = false;
            currentGripJoint.connectedBody = grippableRb;
            currentGripJoint.anchor = gripperPoint.localPosition;
            currentGripJoint.connectedAnchor = Vector3.zero;
            currentGripJoint.frequency = 5;
            currentGripJoint.dampingRatio = 0.5f;
            currentGripJoint.distance = 0.05f;

            body.velocity *= 0.25f;
            feet.velocity *= 0.25f;
            
            if (gripper.gripperPosition != GripperPosition.Mouth)
            {
                backWing.velocity *= 0.25f;
                frontWing.velocity *= 0.25f;
                
                var sfx = SFX.PlayClip(grabSound, false);
                sfx.pitch = Random.Range(0.9f, 1.1f);
                
            }
            else
            {
                // For mouth grips the already-reduced velocity is moved 75% of the way toward the
                // object's velocity. Example: (4,0) becomes (1,0) after the reduction, and with
                // the object at (0,-2) the result is (0.25,-1.5).
                body.velocity = 0.75f.Lerp(body.velocity, grippableRb.velocity);
                feet.velocity = 0.75f.Lerp(feet.velocity, grippableRb.velocity);
                
                var sfx = SFX.PlayClip(chompSound, false);
                sfx.pitch = Random.Range(0.9f, 1.1f);
            }

            // Clearing inAir lets Update accept aiming input while the duck hangs.
            inAir = false;

            gripParticles.transform.position = gripperPoint.position;
            gripParticles.Play();

            RumbleManager.QuietBuzz();
        }

        public void RemoveGrip()
        {
            if (currentGripper)
            {
                currentGripper = null;
            }

            // The held object is notified through its Grippable component before the joint is
            // destroyed.
            if (currentGripJoint)
            {
                currentGripJoint.connectedBody.gameObject.GetComponent<Grippable>().OnGripExit();
                Destroy(currentGripJoint);
            }
        }

        public void QueueSuperJump()
        {
            isSuperJump = true;
        }

        void OnDrawGizmos()
        {
            if (dragging)
            {
                // Draws an editor-only line from the body along the aim while dragging.
                Gizmos.DrawLine(body.position, body.position + (Vector2)jumpVector);
            }
        }
    }
}
