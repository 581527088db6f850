/*
 * Keeps the player off a trigger area unless the main duck wears shoes. While the player is inside
 * and no popup is showing, a negative shoe id freezes movement, plays a zap sound and animation,
 * and under a curtain transition moves the rigidbody to the nav mesh point near
 * teleportOutPosition. After the transition a popup explains why, and its button restores
 * movement. The teleporting flag stays set from the zap until that button is pressed, so Update
 * does not fire the sequence again meanwhile.
 */
namespace Overworld
{
    using UnityEngine;
    using UnityEngine.AI;
    using Mivoza;

    public class ShoeCheckBarrier : MonoBehaviour
    {
        public Vector3 teleportOutPosition;
        public AudioClip zapSound;

        bool insideTrigger;
        bool teleporting;

        void Start()
        {
            insideTrigger = false;
            teleporting = false;
        }

        void OnTriggerEnter(Collider other)
        {
            if(other.gameObject.CompareTag("Player"))
            {
                insideTrigger = true;
            }
        }

        void OnTriggerExit(Collider other)
        {
            if(other.gameObject.CompareTag("Player")) { insideTrigger = false; }
        }

        void Update()
        {
            if(!insideTrigger || teleporting) { return; }

            var shoe = SaveData.profile.mainDuck.appearance.shoe;
            // Waiting for no popup keeps the zap from starting while another popup is already
            // open.
            if(shoe.id < 0 && !PopupManager.popupShowing)
            {
                teleporting = true;
                OverworldDuckMovement.instance.ToggleMovement(false, true);
                Co.WaitForFrames(5)
                    .Then(OverworldDuckMovement.instance.duckAnimation.NoShoesElectrocution);
                SFX.PlayClip(zapSound, false);

                Transition.targetScene = Game.sceneName;
                Transition.ToAction(() =>
                {
                    // teleport player to their previous position
                    NavMesh.SamplePosition(teleportOutPosition, out var hit, 1f, NavMesh.AllAreas);
                    // The result of SamplePosition is not checked; 0.57 up lifts the rigidbody
                    // above the sampled ground point, the same lift Tightrope uses.
                    OverworldDuckMovement.instance.rb.position = hit.position + (Vector3.up * 0.57f);
                },
                Transition.Type.curtains);

                Co.WaitUntil(() => !Transition.transitioning).
                    Then(() =>
                {
                    OverworldDuckMovement.instance.duckAnimation.Idle(DuckAnimation.Direction.SouthWest, DuckAnimation.IdleType.Breathe);
                    PopupManager.AddToQueue(new SingleButtonNoTitle()
                    {
                        message = "You can't walk on this thunder cloud without some shoes to protect your feet!",
                        buttonLabel = "Okay",
                        buttonAction = () =>
                        {
                            OverworldDuckMovement.instance.ToggleMovement(true, true);
                            OverworldDuckMovement.instance.duckAnimation.Idle(DuckAnimation.Direction.SouthWest, DuckAnimation.IdleType.Breathe);
                            teleporting = false;
                        }
                    });
                });
            }
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(teleportOutPosition, 0.2f);
        }
    }
}
