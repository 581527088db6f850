/*
 * An obstacle that loops a motion forever: whenever no cycle is running, Update starts a linear
 * Co.Animate pass lasting animationSpeed. That pass drives an action chosen once in Awake.
 * ForwardBackward rotates about X, tints the material between the safe and dangerous colours, and
 * enables the ball collider only mid-swing. LeftRight rotates about Z. UpDown moves along the up
 * axis from the starting position and plays particles once per cycle when the progress passes
 * particleTrigger.
 */
using UnityEngine;
using Mivoza;

namespace FlyingBeginner
{
    public class Pendulum : Obstacle
    {
        public enum PendulumDirection
        {
          ForwardBackward,
          LeftRight,
          UpDown
        }

        [SerializeField] private float upDownHeight = 5f;
        [SerializeField] private float animationSpeed = 3f;
        [SerializeField] private float particleTrigger = 0.67f;
        [SerializeField] GameObject objMaterial;
        [SerializeField] Color safeColour;
        [SerializeField] Color dangerousColour;
        [SerializeField] ParticleSystem particleSystem;
        bool triggered = false;

        public Collider2D ballCollider;
        public PendulumDirection pendulumDirection;
        public float swingCycleOffset;
        public AnimationCurve forwardBackwardAnimationCurve;
        public AnimationCurve leftRightAnimationCurve;
        public AnimationCurve upDownAnimationCurve;

        private bool animationCycleInProgress;
        private System.Action<float> animationCycleAction;
        private Vector3 initialPosition;

        private void Awake()
        {
            // Set in Awake, which runs when the loader instantiates the level, so its activation
            // pass sees this level.
            this.minimumGameLevel = 3;
            animationCycleInProgress = false;
            // The action is built once, so later changes to pendulumDirection have no effect,
            // while the curves and fields it reads are sampled on each call.
            animationCycleAction = GetAnimationCycleAction();
            // UpDown offsets from this position, so the object should be in its rest place at
            // Awake.
            initialPosition = transform.position;
        }

        private void Update()
        {
            if (!animationCycleInProgress)
            {
                // The flag is set before the pass starts and cleared in its Then, so only one
                // cycle runs at a time and the next Update starts the next one.
                animationCycleInProgress = true;
                Co.Animate(this.animationSpeed, animationCycleAction, Co.Ease.Linear)
                  .Then(() =>
                  {
                      animationCycleInProgress = false;
                  });
            }
        }

        private System.Action<float> GetAnimationCycleAction()
        {
            switch (pendulumDirection)
            {
                case PendulumDirection.ForwardBackward:
                    {
                        return (float linearF) =>
                        {
                            // swingCycleOffset shifts the sample point; what happens past the
                            // curve's last key depends on the curve's wrap mode.
                            float f = forwardBackwardAnimationCurve.Evaluate(linearF + swingCycleOffset);
                            // PingPong times 2 peaks at the middle: f = 0.25 gives 0.5, f = 0.5
                            // gives 1 (fully dangerous colour), f = 0.75 gives 0.5 and f = 1 gives
                            // 0.
                            float y = Mathf.Clamp(Mathf.PingPong(f, 0.5f) * 2, 0, 1);
                            Color colorN = Color.Lerp(safeColour, dangerousColour, y);
                            colorN.a = 0.1f;
                            // Reading .material gives this renderer its own material instance, so
                            // the tint does not spread to other renderers that share the asset.
                            objMaterial.GetComponent<MeshRenderer>().material.SetColor("_Color", colorN);

                            // The ball can hit the player only while f is between 0.4 and 0.7.
                            ballCollider.enabled = f >= 0.4f && f <= 0.7f;

                            this.transform.rotation = Quaternion.Euler(f.Lerp(-45, 45), 0, 0);
                        };
                    }

                case PendulumDirection.LeftRight:
                    {
                        return (float linearF) =>
                        {
                            float f = leftRightAnimationCurve.Evaluate(linearF + swingCycleOffset);
                            this.transform.rotation = Quaternion.Euler(0, 0, f.Lerp(-45, 45));
                        };
                    }

                case PendulumDirection.UpDown:
                    {
                        return (float linearF) =>
                        {
                            float f = upDownAnimationCurve.Evaluate(linearF + swingCycleOffset);
                            transform.position = initialPosition + (transform.up * f * upDownHeight);

                            // Particles are handled only when objMaterial is assigned.
                            if (objMaterial != null) 
                            {
                                // triggered latches after the first frame above the trigger, for
                                // example 0.67, so Play fires once per cycle and re-arms once the
                                // progress drops below it again.
                                if (linearF > particleTrigger && !triggered)
                                {
                                    particleSystem.Play();
                                    triggered = true;
                                }
                                else if (linearF < particleTrigger) 
                                {
                                    triggered = false;
                                }
                            }
                        };
                    }
            }

            // This fallback does nothing for any direction not matched above.
            return (_) => { };
        }
    }
}
