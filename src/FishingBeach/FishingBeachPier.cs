/*
 * Shows the fishing beach pier only once the Crystal Desert post-tournament cutscene has been
 * viewed, and swaps which NavMesh surface is active so navigation matches whether the pier is
 * there. The first time the pier is active and the profile has not yet recorded it as built, the
 * code sets that flag and plays a scripted carpenter conversation. That conversation caches the
 * player position, locks movement and the world camera over several frames, and starts the
 * carpenter's dialogue. It then waits for the dialogue to finish and hides the carpenter inside a
 * transition action. In every other case the carpenter is hidden at once.
 */
using Overworld;
using UnityEngine;
using UnityEngine.AI;
using Unity.AI.Navigation;
using Mivoza;

namespace FishingBeach
{
    public class FishingBeachPier : MonoBehaviour
    {
        public OverworldNpc bensonTheBear;

        public OverworldNpcDuck carpenterDuck;
        public Vector3 carpenterConversationPlayerPosition;

        public NavMeshSurface defaultNavMeshSurface;
        public NavMeshSurface navMeshSurfaceWithPier;

        void Awake()
        {
            bool onceCrystalDesertPostTournamentBossCompleted = SaveData.GetOverworldArea(WorldMap.Area.CrystalDesert).postTournamentCutsceneViewed;
            defaultNavMeshSurface.gameObject.SetActive(!onceCrystalDesertPostTournamentBossCompleted);
            navMeshSurfaceWithPier.gameObject.SetActive(onceCrystalDesertPostTournamentBossCompleted);
            // The object may switch itself off here while Awake keeps running, so the activeSelf
            // check below always equals the cutscene flag.
            gameObject.SetActive(onceCrystalDesertPostTournamentBossCompleted);

            if (gameObject.activeSelf && !SaveData.profile.hasBuiltFishingBeachPier)
            {
                ShowCarpenterConversation();
            }
            else
            {
                carpenterDuck.gameObject.SetActive(false);
            }
        }

        void ShowCarpenterConversation()
        {
            // The flag is set before the frame-delayed chain starts, so any later Awake that reads
            // it takes the else branch and hides the carpenter.
            SaveData.profile.hasBuiltFishingBeachPier = true;

            gameObject.SetActive(true);
            carpenterDuck.gameObject.SetActive(true);

            OverworldMainDuck.instance.CachePosition(carpenterConversationPlayerPosition);

            // Movement and the camera are locked one frame later, again 20 frames after that, and
            // again 5 frames after that; each pass switches them off anew in case anything
            // re-enabled them in between.
            Co.WaitOneFrame()
            .Then(() =>
            {
                OverworldDuckMovement.instance.ToggleMovement(false, true);
                WorldCamera.instance.enabled = false;
            })
            .WaitForFrames(20)
            .Then(() =>
            {
                var passDuck = OverworldDuckMovement.instance;

                passDuck.ToggleMovement(false, true);
                passDuck.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
                carpenterDuck.GetComponentInChildren<DuckAnimation>().Idle(DuckAnimation.Direction.SouthWest, DuckAnimation.IdleType.ArmSwing);

                WorldCamera.instance.enabled = false;

                Dialogue.canExit = false;

                // Any current interactable NPC is cleared first so the carpenter becomes the one
                // the player duck talks to.
                OverworldMainDuck.instance.ResetInteractableNpc();
                OverworldMainDuck.instance.TrySetInteractableNpc(carpenterDuck);
                // The first WaitUntil below checks for this flag being true, and the second waits
                // for it to turn false, which is how the chain detects the end of the
                // conversation.
                OverworldNpcManager.instance.dialogueInProgress = true;
                carpenterDuck.MovePlayerToTalkingPosition(null);

                Co.WaitForFrames(5)
                .Then(() =>
                {
                    WorldCamera.instance.enabled = false;
                    carpenterDuck.StartDialogue();
                })
                .WaitUntil(() => OverworldNpcManager.instance.dialogueInProgress)
                .WaitUntil(() => !OverworldNpcManager.instance.dialogueInProgress)
                .Then(() =>
                {
                    // Dialogue.canExit stays false for the whole conversation and is restored only
                    // here, after the dialogue flag has cleared.
                    Mivoza.Transition.ToAction(() =>
                    {
                        Dialogue.canExit = true;

                        carpenterDuck.overheadIcon.gameObject.SetActive(false);
                        carpenterDuck.gameObject.SetActive(false);
                    });
                });
            });
        }
    }
}
