/*
 * Lowers the castle drawbridge once at least three VolcanoInterior races are beaten, and removes
 * its NavMeshObstacle so the duck can path across. The first time, it waits for any due post-race
 * dialogue and then plays a camera cutscene that saves a flag. Later loads drop the bridge at once
 * by running the animator at a very high speed.
 */
using System.Linq;
using UI;
using UnityEngine;
using Mivoza;

namespace Overworld {
    public class VolcanoCastleDrawbridgeBlocker : MonoBehaviour {
        public Animator drawbridgeAnimator;
        public Vector3 cutsceneCameraPosition;
        public Vector3 cutsceneCameraRotationEuler;

        void Start() {
            var fireAreaSave = SaveData.GetOverworldArea(WorldMap.Area.VolcanoInterior);

            // Counts races saved as RacedAndBeaten; for example, three of them lower the bridge.
            var drawbridgeShouldLower = fireAreaSave.raceStates.Count(race => race == SaveData.RaceState.RacedAndBeaten) >= 3;
            // The obstacle blocks pathing only while the bridge is still up.
            GetComponent<UnityEngine.AI.NavMeshObstacle>().enabled = !drawbridgeShouldLower;

            Debug.Log("Races beaten: " + fireAreaSave.raceStates.Count(race => race == SaveData.RaceState.RacedAndBeaten));
            Debug.Log("Gate open: " + drawbridgeShouldLower);
            
            if (drawbridgeShouldLower && !SaveData.profile.hasDroppedCastleDrawbridge) {
                // The wait lets the scene settle, then waits for a post-race talk, when one is due, to
                // start and end, so the cutscene follows it.
                var raceTalkDue = OverworldManager.instance.raceDucks.Any(duck => duck.areaRaceDuckId == OverworldMainDuck.GetCachedRaceDuckId());
                Co.WaitForFrames(20)
                    .WaitUntil(() => !raceTalkDue || Dialogue.InProgress())
                    .Then(() => {
                        Debug.Log("Dialogue in progress!");
                    })
                    .WaitUntil(() => !Dialogue.InProgress())
                    .Then(() => {
                        Debug.Log("Dialogue not in progress!");
                        OverworldDuckMovement.instance.ToggleMovement(false);
                    })
                    .Wait(1f)
                    .Then(PlayDropDrawbridgeCutscene);
            } else if (drawbridgeShouldLower) {
                DropDrawbridgeInstantly();
            }
        }

        void PlayDropDrawbridgeCutscene() {
            Debug.Log("playing cutscene...");

            // The flag is saved when the cutscene starts, so later loads take the instant path.
            SaveData.profile.hasDroppedCastleDrawbridge = true;
            // Normal speed, so the drop plays out at its authored pace.
            drawbridgeAnimator.speed = 1;

            OverworldDuckMovement.instance.ToggleMovement(false);

            OverworldHUD.instance.Hide();

            WorldCamera.instance.enabled = false;
            CameraFinder.main.transform.position = cutsceneCameraPosition;
            CameraFinder.main.transform.rotation = Quaternion.Euler(cutsceneCameraRotationEuler);

            // The camera holds for 2 s, then sinks 8 units over 2 s. The bridge drops, rumble
            // follows 1.8 s later, and 3.2 s after that the curtains return control.
            Co.Wait(2)
                .Animate(2, f => {
                    CameraFinder.main.transform.position = cutsceneCameraPosition + Vector3.down * (8 * f);
                }, Co.Ease.InSoft)
                .Then(() => { drawbridgeAnimator.SetTrigger("DropDrawbridge"); })
                .Wait(1.8f).Then(() => { RumbleManager.Loud(); })
                .Wait(3.2f)
                .Then(() => {
                    Transition.targetScene = Game.sceneName;
                    Transition.ToAction(() => {
                        OverworldHUD.instance.StopHiding();
                        OverworldDuckMovement.instance.ToggleMovement(true);
                        WorldCamera.instance.enabled = true;
                        // Snapping puts the world camera back on its target at once, so it does
                        // not ease away from the cutscene pose.
                        WorldCamera.instance.SnapToTargetPositionAndRotation();
                    });
                });
        }

        void DropDrawbridgeInstantly() {
            Debug.Log("Dropping bridge instantly!");

            // At speed 999 the drop clip finishes almost at once, leaving the bridge already down.
            drawbridgeAnimator.speed = 999;
            drawbridgeAnimator.SetTrigger("DropDrawbridge");
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is reset; this clears the saved drop
        /// flag.
        /// </summary>
        void Reset() {
            SaveData.profile.hasDroppedCastleDrawbridge = false;
        }
    }
}
