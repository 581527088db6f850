/*
 * Requests a jump on every physics step the player stays inside the ramp's end trigger: a big jump
 * for boost ramps, a regular one otherwise. Jump ignores repeats while the duck is still rising.
 */
using UnityEngine;
using Mivoza;

namespace BalancingPro
{
    public class BalancingProRamp : MonoBehaviour
    {
        public GameObject rampEndCollider;
        public bool boostRamp;


        private void Start() {
            rampEndCollider.OnTriggerStay(other => {
                if(other.gameObject.CompareTag("Player"))
                {
                    if(boostRamp)
                        BalancingProDuck.instance.BigJump();
                    else
                        BalancingProDuck.instance.Jump();
                }
            });
        }
    }
}
