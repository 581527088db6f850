/*
 * Makes an undefeated duck guard stop the player. Entering alertTrigger freezes movement, pops an
 * alert icon with a sound, auto-walks the player to the talking spot and starts dialogue. When the
 * dialogue ends, it walks the player to a NavMesh point near pushBackTargetLocal. The whole chain
 * is one Co sequence whose WaitUntil steps poll the player's distance and the isTalking flag. Once
 * SaveData marks the race duck defeated, the obstacle is off, the overhead icon stays and no
 * trigger is hooked.
 */
using UnityEngine;
using UnityEngine.AI;
using Mivoza;

namespace Overworld
{
    public class OverworldNpcDuckGuard : OverworldNpcDuck
    {
        public Collider       alertTrigger;
        public GameObject     alertIcon;
        public AudioClip      alertAudio;
        public Vector3        pushBackTargetLocal;
        private float initialAlertIconScale;
        
        protected override void Start()
        {
            if (!Application.isPlaying)
                return;
            
            // base.Start must run first: it sets up the avatar, eye offset and overhead icon that
            // this method then keeps or destroys.
            base.Start();
            
            Debug.Log(npcName + ": " + OverworldNpcManager.GetDialogueFileSuffixForNpc(npcName));

            // While undefeated, the NavMeshObstacle keeps navigation from pathing through the
            // guard.
            var isDefeated = SaveData.HasDefeatedDuck(areaRaceDuckId);
            GetComponent<NavMeshObstacle>().enabled = !isDefeated;
            
            // The icon starts hidden at scale 0 and pops up to 0.2 when the alert plays.
            initialAlertIconScale = 0.2f;
            alertIcon.transform.SetScaleXY(0);
            
            if (!isDefeated)
            {
                // The undefeated guard starts its own dialogue, so its talk icon is removed.
                Destroy(overheadIcon.gameObject);
                alertTrigger.gameObject.OnTriggerEnter(other =>
                {
                    if (other.gameObject.CompareTag("Player"))
                    {
                        // The player's state is set to Disabled and movement is switched off
                        // before any animation, so input cannot interrupt the sequence.
                        OverworldDuckMovement.instance.state = OverworldDuckMovement.State.Disabled;
                        OverworldDuckMovement.instance.ToggleMovement(false, true);

                        // The idle pose is applied 0.1s later, after movement has stopped.
                        Co.Wait(0.1f).Then(() => OverworldDuckMovement.instance.duckAnimation.Idle(OverworldDuckMovement.instance.duckAnimation.currentDirection,
                            DuckAnimation.IdleType.Breathe));
                        
                        // show alert icon, play alert sound and walk player towards the duck guard
                        alertAudio.PlayClip();
                        // Timing: 0.2s pop, 0.8s hold, 0.3s shrink, so the player starts walking
                        // 1.3s after entering the trigger.
                        Co.Animate(0.2f, f => alertIcon.transform.SetScaleXY(f * initialAlertIconScale), Co.Ease.OutElastic)
                            .Wait(0.8f)
                            .Animate(0.3f, f => alertIcon.transform.SetScaleXY((1 - f) * initialAlertIconScale), Co.Ease.In)
                            .Then(() =>
                            {
                                OverworldDuckMovement.instance.ToggleMovement(true, true);
                                OverworldDuckMovement.instance.AutoMovement();
                                MovePlayerToTalkingPosition();
                            })
                            .WaitUntil(() => Vector3.Distance(OverworldDuckMovement.instance.rb.position, playerDestination) < 0.5f)
                            .Then(() =>
                            {
                                // Reached once the player is within 0.5 units of
                                // playerDestination. The two waits that follow need isTalking to
                                // turn true and then false, so the push-back cannot fire before
                                // the dialogue has begun.
                                isInteractable = true;
                                OverworldNpcManager.instance.dialogueInProgress = true;
                                StartDialogue();
                            })
                            .WaitUntil(() => isTalking)
                            .WaitUntil(() => !isTalking)
                            .Then(() =>
                            {
                                // when end dialogue, walk player away from duck guard
                                NavMesh.SamplePosition(transform.position + pushBackTargetLocal, out var navMeshHit, 2, NavMesh.AllAreas);
                                // navMeshHit is the nearest NavMesh point within 2 units of the
                                // guard position plus pushBackTargetLocal.
                                OverworldDuckMovement.instance.AutoMovement();
                                OverworldDuckMovement.instance.SetDestinationAndPerformAction(navMeshHit.position, () =>
                                {
                                    Co.Wait(0.1f).Then(() =>
                                    {
                                        // After arrival and a 0.1s wait, the state returns to
                                        // Disabled while movement is toggled back on.
                                        OverworldDuckMovement.instance.state = OverworldDuckMovement.State.Disabled;
                                        OverworldDuckMovement.instance.ToggleMovement(true, true);
                                    });
                                });
                            });
                        
                        // movement is disabled until other conditions are met
                    }
                });
            }
        }
        
        /// <summary>
        /// Draws a red sphere at the push-back target so it can be placed in the scene view.
        /// </summary>
        protected override void OnDrawGizmos()
        {
            base.OnDrawGizmos();

            Gizmos.color = Color.red;
            Gizmos.DrawSphere(transform.position + pushBackTargetLocal, 0.1f);
        }
    }
}
