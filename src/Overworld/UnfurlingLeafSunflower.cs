using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;
using Sirenix.Utilities;
using UI;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace Overworld {
    public class UnfurlingLeafSunflower : MonoBehaviour {
        public Rigidbody rb;
        public Collider interactTrigger;
        public GameObject invisibleWall;
        public DrawHighlight highlight;
        public Vector3 targetInteractPositionLocal;
        public Vector3 cutsceneCameraPosition;
        public Vector3 cutsceneCameraRotationEuler;
        public List<Avatar> cutsceneDucks;
        Animator animator;
        /// <summary>
        /// insideTrigger makes the menu open once per visit. hovered tracks the mouse. playing
        /// blocks input from the moment an unfurl attempt starts.
        /// </summary>
        bool insideTrigger;
        bool hovered;
        bool playing;

        public AudioClip slamSound;
        public AudioClip slamSoundSuccess;

        /// <summary>
        /// Nearest NavMesh point within 10 units of the local offset, used as the spot the duck
        /// walks to.
        /// </summary>
        Vector3 GetTargetInteractPosition() {
            NavMesh.SamplePosition(transform.position + targetInteractPositionLocal, out var hit, 10.0f, NavMesh.AllAreas);
            return hit.position;
        }

        void Awake() {
            animator = GetComponent<Animator>();
            insideTrigger = false;
            playing = false;

            cutsceneDucks.ForEach(duck => { duck.gameObject.SetActive(false); });

            // Because the flag is set, TryUnfurl(false) counts as a success: it drops the
            // invisible wall and snaps the animation to its end. The return skips every input
            // handler below.
            if (SaveData.profile.hasUnfurledSunflowerLeaf) {
                TryUnfurl(false);
                return;
            }

            // Hover is ignored during dialogue or an unfurl attempt.
            rb.OnMouseEnter(() => {
                if (OverworldNpcManager.instance.dialogueInProgress || playing) {
                    return;
                }

                hovered = true;
            });

            rb.OnMouseExit(() => { hovered = false; });

            // A click walks the duck toward the interact point and opens the menu 14 units above
            // the trigger.
            rb.OnMouseUpAsAButton(() => {
                if (OverworldNpcManager.instance.dialogueInProgress || playing) {
                    return;
                }

                OverworldDuckMovement.instance.SetDestination(GetTargetInteractPosition());
                ContextMenu.ShowWithoutCloseButton(interactTrigger.transform.position + Vector3.up * 14, "Rolled-Up Leaf", ("Unfurl", () => { TryUnfurl(); }));
            });

            invisibleWall.SetActive(!SaveData.profile.hasUnfurledSunflowerLeaf);
            interactTrigger.enabled = !SaveData.profile.hasUnfurledSunflowerLeaf;

            // OnTriggerStay fires every physics step, but insideTrigger keeps the menu from
            // reopening until the player has left.
            interactTrigger.gameObject.OnTriggerStay(coll => {
                if (coll.gameObject.CompareTag("Player") && !SaveData.profile.hasUnfurledSunflowerLeaf && !insideTrigger && !playing) {
                    insideTrigger = true;
                    ContextMenu.ShowWithoutCloseButton(interactTrigger.transform.position + Vector3.up * 14, "Rolled-Up Leaf", ("Unfurl", () => { TryUnfurl(); }));
                }
            });

            interactTrigger.gameObject.OnTriggerExit(coll => {
                if (coll.gameObject.CompareTag("Player") && !SaveData.profile.hasUnfurledSunflowerLeaf) {
                    insideTrigger = false;
                    ContextMenu.CloseMenu();
                }
            });
        }

        void Update() {
            // Once unfurled, the clickable body is switched off and its highlight cleared every
            // frame.
            if (SaveData.profile.hasUnfurledSunflowerLeaf) {
                highlight.RemoveWhiteHighlight();
                rb.gameObject.SetActive(false);
                return;
            }

            if (insideTrigger && GameInputManager.GetKeyDown(GameInputManager.Control.Select)) {
                TryUnfurl();
            }

            // The highlight changes only when its state differs, so the call is not repeated every
            // frame.
            if (!highlight.whiteHighlighting && (insideTrigger || hovered) && !playing) {
                highlight.WhiteHighlight();
            } else if (highlight.whiteHighlighting && (!insideTrigger && !hovered || playing)) {
                highlight.RemoveWhiteHighlight();
            }
        }

        void TryUnfurl( bool playCutscene = true ) {
            // Success needs 10 or more flock ducks, or an earlier success. The flag and wall
            // change now, before any cutscene plays.
            bool successful = SaveData.profile.flockDucks.Count >= 10 || SaveData.profile.hasUnfurledSunflowerLeaf;
            if (successful) {
                invisibleWall.SetActive(false);
                SaveData.profile.hasUnfurledSunflowerLeaf = true;
            }

            // playing is set before the curtains close so no other input starts a second attempt.
            if (playCutscene) {
                playing = true;
                Mivoza.Transition.targetScene = Game.sceneName;
                Mivoza.Transition.ToAction(() => PlayUnfurlCutscene(successful), Mivoza.Transition.Type.curtains);
            } else {
                // Layer -1 and normalized time 1 jump straight to the last frame of the unfurl
                // state.
                animator.Play("Unfurling", -1, 1);
            }
        }

        /// <summary>
        /// Shows in the editor where the duck will be sent to stand.
        /// </summary>
        void OnDrawGizmos() {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(GetTargetInteractPosition(), 0.1f);
        }

        private void PlayUnfurlCutscene(bool successful) {
            OverworldDuckMovement.instance.ToggleMovement(false);
            OverworldDuckMovement.instance.avatar.allRenderers.ForEach(renderer => renderer.enabled = false);
            OverworldHUD.instance.Hide();
            ContextMenu.CloseMenu();

            playing = true;
            insideTrigger = false;
            interactTrigger.enabled = false;

            // Camera pose saved here is restored at the end of either outcome.
            CameraFinder.main.GetComponent<WorldCamera>().enabled = false;
            var previousCameraPosition = CameraFinder.main.transform.position;
            var previousCameraRotation = CameraFinder.main.transform.rotation;

            CameraFinder.main.transform.position = cutsceneCameraPosition;
            CameraFinder.main.transform.rotation = Quaternion.Euler(cutsceneCameraRotationEuler);

            // One avatar per flock duck, capped at 10. With 12 flock ducks, 10 avatars take the
            // main duck's look and then the next 9 flock ducks' looks, since the main duck is
            // listed first and skipped among the rest.
            var activeCutsceneDucks = cutsceneDucks.Take(Mathf.Min(SaveData.profile.flockDucks.Count, 10)).ToList();
            var ducksToAnimate = new List<Duck>();
            ducksToAnimate.Add(SaveData.profile.mainDuck);
            ducksToAnimate.AddRange(SaveData.profile.flockDucks.Where(d => d.id != SaveData.profile.mainDuck.id));

            for (int i = 0; i < activeCutsceneDucks.Count; i++) {
                var duckAvatar = activeCutsceneDucks[i];
                duckAvatar.SetAppearance(ducksToAnimate[i].appearance);
                duckAvatar.gameObject.SetActive(true);
            }

            // Timeline: 1.5 s, then the slams start with a stagger of 0 to 0.2 s. After 1 s comes
            // a small shake. After 1.25 s comes a big or small shake, depending on success. After
            // 0.5 s the outcome branches.
            Co.Wait(1.5f)
                .Then(() => {
                    activeCutsceneDucks.ForEach(duck => {
                        duck.gameObject.SetActive(true);
                        Co.Wait(Random.Range(0f, 0.2f)).Then(() => duck.GetComponent<Animator>().Play("GroundSlam"));
                    });
                })
                .Wait(1f).Then(() => {
                    CameraShaker.ShakeSmall();
                    RumbleManager.QuietFast();
                    Mivoza.SFX.PlayClip(slamSound, false);
                })
                .Wait(1.25f).Then(() => {
                    if (successful) {
                        CameraShaker.ShakeLarge();
                        RumbleManager.Loud();
                        Mivoza.SFX.PlayClip(slamSoundSuccess, false);
                    } else {
                        CameraShaker.ShakeSmall();
                        RumbleManager.Quiet();
                        Mivoza.SFX.PlayClip(slamSound, false);

                    }
                })
                .Wait(0.5f)
                .Then(() => {
                    // On failure the ducks turn sad at random moments within 0.5 s. After 3 s the
                    // curtains restore the camera and the player's duck and queue a popup.
                    if (!successful) {
                        activeCutsceneDucks.ForEach(duck => {
                            Co.Wait(Random.Range(0, 0.5f)).Then(() => {
                                duck.Upset(4);
                                duck.GetComponent<Animator>().Play("ExpressionSad");
                            });
                        });
                        Co.Wait(3).Then(() => {
                            Mivoza.Transition.targetScene = Game.sceneName;
                            Mivoza.Transition.ToAction(() => {
                            activeCutsceneDucks.ForEach(duck => { duck.gameObject.SetActive(false); });
                            CameraFinder.main.transform.position = previousCameraPosition;
                            CameraFinder.main.transform.rotation = previousCameraRotation;
                            CameraFinder.main.GetComponent<WorldCamera>().enabled = true;
                            OverworldDuckMovement.instance.avatar.allRenderers.ForEach(renderer => renderer.enabled = true);
                            PopupManager.AddToQueue(new SingleButtonNoTitle {
                                message = $"The combined might of your Flock wasn't enough to lower the leaf. Try again when you've *recruited more ducks!*",
                                buttonLabel = "Okay",
                                buttonAction = () => {
                                    // The popup's button is what gives back movement and the HUD
                                    // after a failed attempt.
                                    OverworldDuckMovement.instance.ToggleMovement(true);
                                    OverworldHUD.instance.StopHiding();
                                }
                            });
                            // Clearing playing and re-enabling the trigger lets the player try
                            // again.
                            playing = false;
                            interactTrigger.enabled = true;
                        }, Mivoza.Transition.Type.curtains);
                    });
                    }
                })
                .If(() => successful)
                .Animate(0.5f, f => {
                    // Success only: for 0.5 s the ducks rise at 1 unit per second, about half a
                    // unit, while playing the fly animation.
                    activeCutsceneDucks.ForEach(duck => {
                        duck.Happy(5);
                        duck.transform.position += Vector3.up * Time.deltaTime;
                        duck.GetComponent<Animator>().Play("FlyBeginner");
                    });
                }, Mivoza.Co.Ease.Linear)
                .Then(() => {
                    // Starts the leaf's own unfurl animation; the 3.25 s wait gives it time to
                    // play before the curtains.
                    animator.SetTrigger("Unfurl");
                })
                .Wait(3.25f)
                .Then(() => {
                    // The camera and the player's duck come back behind the curtains. The HUD
                    // stays hidden until the achievement popup has closed.
                    Mivoza.Transition.targetScene = Game.sceneName;
                    Mivoza.Transition.ToAction(() => {
                        activeCutsceneDucks.ForEach(duck => { duck.gameObject.SetActive(false); });
                        CameraFinder.main.transform.position = previousCameraPosition;
                        CameraFinder.main.transform.rotation = previousCameraRotation;
                        CameraFinder.main.GetComponent<WorldCamera>().enabled = true;
                        playing = false;
                        OverworldDuckMovement.instance.avatar.allRenderers.ForEach(renderer => renderer.enabled = true);
                    }, Mivoza.Transition.Type.curtains);
                })
                .WaitUntil(() => Mivoza.Transition.transitioning)
                .WaitUntil(() => !Mivoza.Transition.transitioning)
                .Then(() => {
                    // Waits for the transition to start and then finish, so the popup appears only
                    // once the curtains have opened.
                    OverworldDuckMovement.instance.ToggleMovement(false);
                    UI.OverworldAchievementPopup.ShowForAchievement( UI.OverworldAchievementPopup.OverworldAchievement.SunflowerRavineLeafUnfurled );
                })
                .WaitUntil(() => !PopupManager.popupShowing)
                .Then(() => { OverworldDuckMovement.instance.ToggleMovement(true); OverworldHUD.instance.StopHiding(); });
        }
    }
}
