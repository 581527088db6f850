/*
 * Raises a plinth carrying a chest through saved positions as the player beats the ducks Flink and
 * Spranvic, then lets them open the chest once for a tournament ticket. Start counts those defeats
 * (0 to 2) and places the plinth at the saved progress. If the count is above the saved progress
 * and the chest is still shut, it plays a fixed-camera cutscene that slides the plinth to its new
 * spot and then hands over to a race duck's dialogue. The chest can be opened only at progress 2,
 * by pressing Select inside its trigger or by clicking it. A click from outside the trigger first
 * walks the duck to the chest.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;
using UnityEngine.VFX;
using static Mivoza.Co;
using UI;
using static SaveData;

namespace Overworld {
    public class TreasureChestPlinth : MonoBehaviour {
        public Transform plinth;
        public Transform chest;
        public Collider chestTrigger;
        public VisualEffect plinthDustVFX;

        public Vector3 cutsceneCamPosition;
        public Vector3 cutsceneCamRotationEuler;

        public AudioClip pillarPushAudio;
        public AudioClip rockCrumbleAudio;

        public List<Vector3> plinthPositions;

        /// <summary>
        /// Reads and writes the profile's saved quest progress directly, so every assignment here
        /// is saved; it indexes plinthPositions, which needs entries 0 to 2.
        /// </summary>
        int plinthProgress {
            get => profile.loversSpringQuestProgress;
            set => profile.loversSpringQuestProgress = value;
        }

        bool cutsceneInProgress;
        bool chestInteractable;

        DrawHighlight chestHighlight;

        void Awake() {
        }


        void Start() {
            // Number of the two tracked ducks already beaten, 0 to 2; compared with the saved
            // progress to decide whether the cutscene is due.
            int currentProgress = 0;
            if (HasDefeatedDuck(Duck.Id.Flink)) {
                currentProgress++;
            }

            if (HasDefeatedDuck(Duck.Id.Spranvic)) {
                currentProgress++;
            }

            chestHighlight = chest.GetComponent<DrawHighlight>();
            // Offset kept fixed so the chest rides on top of the plinth wherever the plinth is
            // moved.
            var plinthToChest = chest.position - plinth.position;

            plinth.localPosition = plinthPositions[plinthProgress];
            chest.position = plinth.position + plinthToChest;
            // The cutscene turns the plinth 180° per step, so progress 1 rests half-turned and
            // progress 2 comes back round to 0°.
            if (plinthProgress == 1) {
                plinth.Rotate(Vector3.up, 180);
                chest.Rotate(Vector3.up, 180);
            }

            if (!profile.loversSpringChestOpened && currentProgress > plinthProgress) {
                cachedRaceDuckId = OverworldMainDuck.GetCachedRaceDuckId(); // cache this on scene load, so dialogue can read it later
                OverworldMainDuck.ClearCachedRaceDuck();
                var cam = CameraFinder.main;
                cam.GetComponent<WorldCamera>().enabled = false;
                OverworldHUD.instance.Hide();
                cam.transform.position = cutsceneCamPosition;
                cam.transform.rotation = Quaternion.Euler(cutsceneCamRotationEuler);
                OverworldNpcManager.instance.dialogueInProgress = true;
                OverworldDuckMovement.instance.ToggleMovement(false);
                Co.WaitOneFrame().Then(() => OverworldDuckMovement.instance.ToggleMovement(false)); // HACK, this is for race movement destination reset
                // Captured before the next line overwrites the saved progress, which is this
                // getter's source.
                var plinthStartPosition = plinthPositions[plinthProgress];
                plinthProgress = currentProgress;
                chestInteractable = false;
                cutsceneInProgress = true;

                // Re-applies the cutscene camera pose every frame until the transition callback
                // clears cutsceneInProgress.
                DoUntil(() => !cutsceneInProgress,
                    () => {
                        cam.transform.position = cutsceneCamPosition;
                        cam.transform.rotation = Quaternion.Euler(cutsceneCamRotationEuler); // HACK... doesn't work without this here
                    });

                // Over these 2 s at 90°/s, plinth and chest turn 180°, which matches the resting
                // half-turn at progress 1.
                var t = 2f;
                plinthDustVFX.Play();
                Wait(1).Then(() => { SFX.PlayClip(pillarPushAudio, false); })
                    .Animate(t, f => {
                        plinth.localPosition = Vector3.Lerp(plinthStartPosition, plinthPositions[currentProgress], f);
                        plinth.Rotate(Vector3.up, Time.deltaTime * 90);
                        chest.position = plinth.position + plinthToChest;
                        chest.Rotate(Vector3.up, Time.deltaTime * 90);
                    }, Co.Ease.Linear)
                    .Then(() => {
                        plinthDustVFX.Stop(); })
                    .Wait(2)
                    .Then(() => Transition.ToAction(() => {
                        OverworldNpcManager.instance.dialogueInProgress = false;
                        cam.GetComponent<WorldCamera>().enabled = true;
                        cutsceneInProgress = false;
                        Co.Wait(0.5f).Then(() => {
                            OverworldHUD.instance.StopHiding();
                            OverworldManager.instance.raceDucks.FirstOrDefault(duck=>duck.areaRaceDuckId == cachedRaceDuckId)?.StartDialogue();
                        });
                    }, Transition.Type.curtains))
                    .Wait(1)
                    .Then(() => {
                        // Movement comes back here only when no dialogue opened; otherwise it
                        // stays off.
                        if (!Dialogue.instance) {
                            OverworldDuckMovement.instance.ToggleMovement(true);
                        }
                    });
            }

            SetChestTrigger();


            // An opened chest loads with its lid already at the -120° that OpenChest turns it to.
            if (profile.loversSpringChestOpened) {
                chest.GetChild(0).transform.Rotate(Vector3.right, -120);
            }

            // Saves the current defeat count even when no cutscene ran, so the next load compares
            // against it.
            plinthProgress = currentProgress;
        }

        /// <summary>
        /// Stays -1 unless the cutscene caches a race duck id on load.
        /// </summary>
        int cachedRaceDuckId = -1;

        void Update() {
            // No chest input while the cutscene or any dialogue runs.
            if (cutsceneInProgress || OverworldNpcManager.instance.dialogueInProgress) {
                return;
            }

            if (chestInteractable) {
                if (GameInputManager.GetKeyDown(GameInputManager.Control.Select)) {
                    OpenChest();
                }
            }

            ProcessChestClicks();
        }

        void SetChestTrigger() {
            // The chest trigger works only at the final progress, 2.
            chestTrigger.enabled = plinthProgress == 2;

            // Entering the trigger makes the chest interactable only while it is still shut and no
            // cutscene is running.
            chest.gameObject.OnTriggerEnter(coll => {
                if (coll.gameObject.CompareTag("Player") && !profile.loversSpringChestOpened && !cutsceneInProgress) {
                    chestInteractable = !profile.loversSpringChestOpened;
                }
            });

            chest.gameObject.OnTriggerExit(coll => {
                if (coll.gameObject.CompareTag("Player")) {
                    chestInteractable = false;
                }
            });
        }

        public void OnChestPointerEnter() {
            Debug.Log("chest pointer enter");
            // Hover highlights only when the chest can be reached, meaning progress is 2.
            if (chestTrigger.enabled) {
                chestHighlight.WhiteHighlight();
            }
        }

        public void OnChestPointerExit() {
            Debug.Log("chest pointer exit");
            if (chestTrigger.enabled) {
                chestHighlight.RemoveWhiteHighlight();
            }
        }

        /// <summary>
        /// Hover and clicks are allowed only with no popup, no context menu, no dialogue and the
        /// mouse off the UI.
        /// </summary>
        bool allowHover => !PopupManager.popupShowing && !ContextMenu.isShowing && !OverworldNpcManager.instance.dialogueInProgress && !OverworldDuckMovement.instance.IsMouseOverUI();

        void ProcessChestClicks() {
            if (profile.loversSpringChestOpened) {
                return;
            }

            // RaycastAll still finds the chest when other colliders lie in front of it along the
            // ray.
            var rayHits = Physics.RaycastAll(CameraFinder.main.ScreenPointToRay(Input.mousePosition));
            // The duck is out of range, so a click sends it to a point one unit toward -z from the
            // chest, and OpenChest runs on arrival.
            if (!chestInteractable) {
                if (rayHits.Any(hit => hit.transform == chest) && plinthProgress == 2 && allowHover) {
                    chestHighlight.WhiteHighlight();
                    if (GameInputManager.GetKeyUp(GameInputManager.Control.LeftMouse)) {
                        OverworldDuckMovement.instance.SetDestinationAndPerformAction(chest.transform.position - Vector3.forward, OpenChest);
                    }
                }
                else {
                    chestHighlight.RemoveWhiteHighlight();
                }
            } else {
                // The duck is in range, so the chest stays highlighted and a click on it opens it
                // at once.
                if (!allowHover) { return; }
                chestHighlight.WhiteHighlight();
                if (rayHits.Any(hit => hit.transform == chest)) {
                    if (GameInputManager.GetKeyUp(GameInputManager.Control.LeftMouse)) {
                        OpenChest();
                    }
                }
            }
        }

        void OpenChest() {
            // Guards against opening twice, for example a key press and a click in the same
            // stretch.
            if (profile.loversSpringChestOpened) {
                return;
            }
            OverworldDuckMovement.instance.ToggleMovement(false);
            // Gives the ticket and sets the save flags before the lid animation starts, so the
            // reward does not depend on the animation finishing.
            Inventory.AddItem(SpecialItem.TournamentTicketForArea(WorldMap.Area.TheFlock));
            GetOverworldArea(WorldMap.Area.SpringMeadows).collectedTournamentTicket = true;
            profile.loversSpringChestOpened = true;
            var chestLid = chest.GetChild(0);
            // The lid turns -120°/s for 1 s, about -120° in total. The ease curve only changes f,
            // which the rotation ignores. Movement returns after the popup has both appeared and
            // closed.
            Mivoza.Co.Animate(1, f => chestLid.transform.Rotate(Vector3.right, Time.deltaTime * -120), Mivoza.Co.Ease.In)
                .Then(() => PopupManager.AddToQueue(new NewThing().InitItem(new SpecialItem(7))))
                .WaitUntil(() => PopupManager.popupShowing)
                .WaitUntil(() => !PopupManager.popupShowing)
                .Then(() => OverworldDuckMovement.instance.ToggleMovement(true));
        }
    }
}
