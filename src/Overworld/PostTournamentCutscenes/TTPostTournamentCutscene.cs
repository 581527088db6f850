/*
 * Scripts a dialogue cutscene where the guard duck in amethyst refuses the player, the champion
 * duck runs in and orders entry, and then crystalDesertBlock and the champion are destroyed. A
 * diamond transition places both ducks, locks player movement and disables the guard's
 * interaction. One Co chain of fixed waits then sequences lines, expressions, shakes and the
 * champion's run. ShowDialogue sets up the dialogue box, mouth animation and voice clip for each
 * line. EndPostTournamentCutscene reloads through a second diamond transition.
 */
using UnityEngine;
using Mivoza;

namespace Overworld.PostTournamentCutscenes
{
    public class TTPostTournamentCutscene : PostTournamentCutscene
    {
        public GameObject crystalDesertBlock;
        public OverworldNpcDuck amethyst;
        
        public Vector3 cutsceneChampionStartPos;
        public Vector3 cutsceneChampionEndPos;
        public Vector3 cutscenePlayerPos;
        
        /// <summary>
        /// Bubble positions passed to Dialogue.ShowSimple as viewport positions: one for amethyst,
        /// one for the shouted line, and one for the champion's normal lines.
        /// </summary>
        private Vector2 amethystDialogueBubblePos => new Vector2(-0.15f, 0.1f);
        private Vector2 haltDialogueBubblePos => new Vector2(-0.4f, -0.3f);
        private Vector2 championDialogueBubblePos => new Vector2(-0.3f, 0.1f);

        protected override void PlayObstacleClearCutscene()
        {
            Transition.ToAction(() =>
            {
                // The base start logic runs inside the transition action, together with the
                // repositioning and the movement lock.
                base.PlayObstacleClearCutscene();

                OverworldDuckMovement.instance.ToggleMovement(false, true);
                championDuck.transform.position = cutsceneChampionStartPos;
                OverworldMainDuck.instance.transform.position = cutscenePlayerPos;
                amethyst.SetInteractability(false);
                championDuck.GetComponentInChildren<DuckAnimation>().Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
                OverworldMainDuck.instance.GetComponentInChildren<DuckAnimation>().Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
            }, Transition.Type.diamond);
            
            // The chain is not nested in the transition callback, so its timing runs from this
            // call. The first line appears after 2.5 s, and the waits add up to about 24.5 s
            // before the end.
            Co.Wait(2.5f).Then(() =>
            {
                // The last argument indexes speaker.voiceClips. Amethyst uses clips 0 to 3 and the
                // champion uses 0 to 2, so each speaker needs at least that many clips.
                ShowDialogue(amethyst, "I'm afraid I can't let you pass", amethystDialogueBubblePos, 0);
            }).Wait(1f).Then(() =>
            {
                OverworldMainDuck.instance.GetComponentInChildren<DuckAnimation>()
                    .ExpressionSad(DuckAnimation.Direction.SouthEast, () =>
                    {
                        OverworldMainDuck.instance.GetComponentInChildren<DuckAnimation>()
                            .Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
                    });
            }).Wait(1f).Then(() =>
            {
                Dialogue.Close();
            }).Wait(0.5f).Then(() =>
            {
                ShowDialogue(amethyst, "Only the *Crystal Ducks* can enter-", amethystDialogueBubblePos, 1);
            }).Wait(2f).Then(() =>
            {
                Dialogue.Close();
            }).Wait(0.5f).Then(() =>
            {
                CameraShaker.ShakeSmall();
                RumbleManager.Fast();
                // Passing shout makes the text big and adds CameraShaker.Shake inside
                // ShowDialogue, on top of the small shake here.
                ShowDialogue(championDuck, "HALT!", haltDialogueBubblePos, 0, true);
                OverworldMainDuck.instance.GetComponentInChildren<DuckAnimation>().Idle(DuckAnimation.Direction.SouthWest, DuckAnimation.IdleType.Breathe);
            }).Wait(2f).Then(() =>
            {
                Dialogue.Close();
                championDuck.GetComponentInChildren<DuckAnimation>().Run(DuckAnimation.Direction.SouthEast);
            }).Animate(1.5f, f =>
            {
                // Over 1.5 s with linear easing, the champion moves from the start position to the
                // end position.
                championDuck.transform.position = ExtensionMethods.Lerp(f, cutsceneChampionStartPos, cutsceneChampionEndPos);
            }, Co.Ease.Linear).Then(() =>
            {
                championDuck.GetComponentInChildren<DuckAnimation>().Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
            }).Wait(0.5f).Then(() =>
            {
                ShowDialogue(championDuck, "This duck... has bested me on the race track", championDialogueBubblePos, 1);
            }).Wait(1f).Then(() =>
            {
                amethyst.GetComponentInChildren<DuckAnimation>()
                    .ExpressionShocked(DuckAnimation.Direction.SouthWest, () =>
                    {
                        amethyst.GetComponentInChildren<DuckAnimation>()
                            .Idle(DuckAnimation.Direction.SouthWest, DuckAnimation.IdleType.Breathe);
                    });
            }).Wait(1f).Then(() =>
            {
                Dialogue.Close();
            }).Wait(0.5f).Then(() =>
            {
                ShowDialogue(championDuck, "Allow them entry to the *Crystal Desert,* Amethyst", championDialogueBubblePos, 2);
            }).Wait(2f).Then(() =>
            {
                Dialogue.Close();
            }).Wait(0.5f).Then(() =>
            {
                // The guard's mood is set to Happy just before it agrees.
                amethyst.mood = OverworldNpc.OverworldNpcMood.Happy;
                ShowDialogue(amethyst, "Very well, m'lady", amethystDialogueBubblePos, 2);
            }).Wait(2f).Then(() =>
            {
                Dialogue.Close();
            }).Wait(0.5f).Then(() =>
            {
                ShowDialogue(amethyst, "Adventurer, you are free to enter the *Crystal Desert* at your leisure", amethystDialogueBubblePos, 3);
            }).Wait(0.5f).Then(() =>
            {
                OverworldMainDuck.instance.GetComponentInChildren<DuckAnimation>().Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
            }).Wait(1.5f).Then(() =>
            {
                // player also looks happy
                OverworldMainDuck.instance.GetComponentInChildren<DuckAnimation>()
                    .ExpressionHappy(DuckAnimation.Direction.SouthEast, () =>
                    {
                        OverworldMainDuck.instance.GetComponentInChildren<DuckAnimation>()
                            .Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
                    });
                Dialogue.Close();
            }).Wait(3.5f).Then(() =>
            {
                // This runs about 24.5 s after the cutscene call.
                EndPostTournamentCutscene();
            });
        }

        protected override void EndPostTournamentCutscene()
        {
            // The target scene is set to the current scene name before the transition starts.
            Transition.targetScene = Game.sceneName;
            Transition.ToAction(() =>
            {
                base.EndPostTournamentCutscene();
                // The block and the champion are destroyed only after the base end logic, inside
                // the transition action.
                Destroy(crystalDesertBlock);
                Destroy(championDuck.gameObject);
            }, Transition.Type.diamond);
        }

        private void ShowDialogue(OverworldNpcDuck speaker, string dialogue, Vector2 bubbleViewportPosition,
            int voiceClipId, bool shout = false)
        {
            // Both known ducks stop their mouths first, so only the current speaker animates even
            // if an earlier line's wait has not fired yet.
            amethyst.isAnimatingMouth = false;
            championDuck.isAnimatingMouth = false;
            speaker.isAnimatingMouth = true;
            
            Dialogue.SetName(speaker.npcName);
            Dialogue.speakerHighlightColour = speaker.dialogueHighlightColour;
            Dialogue.SetTextStyle(shout ? Dialogue.TextStyle.Big : Dialogue.TextStyle.Normal);
            // The bubble is anchored to the speaker rig's screen point, computed once at the start
            // of the line.
            Dialogue.ShowSimple(dialogue, bubbleViewportPosition, 600f, 
                CameraFinder.main.WorldToScreenPoint(speaker.npcRig.transform.position));

            if (shout)
            {
                CameraShaker.Shake();
            }
            
            // voiceClipId must be a valid index into this speaker's voiceClips.
            speaker.voiceClips[voiceClipId].Play();

            // The callback first waits for the dialogue to report it is in progress, then for it
            // to finish. Without the first wait, the mouth could stop before the line has started.
            Co.WaitUntil(Dialogue.InProgress).WaitUntil(() => !Dialogue.InProgress()).Then(() =>
            {
                speaker.isAnimatingMouth = false;
            });
        }

        private void OnDrawGizmos()
        {
            // Editor-only markers: magenta for the champion's start and end positions, blue for
            // the player's position.
            Gizmos.color = Color.magenta;
            Gizmos.DrawSphere(cutsceneChampionStartPos, .1f);
            Gizmos.DrawSphere(cutsceneChampionEndPos, .1f);
            
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(cutscenePlayerPos, .1f);
        }
    }
}
