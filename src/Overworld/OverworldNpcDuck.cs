/*
 * Runs a duck-shaped overworld NPC in play mode. At Start it syncs its Duck data with the child
 * Avatar, chooses and tints the overhead talk icon from race and save state, and hooks the
 * interact trigger's exit. While the NPC is interactable, Update steers the head shader's
 * _Eye_Offset toward the player's duck each frame. ResetEyeOffset eases the offset back to the
 * value read at Start once the player leaves. OverworldNpcManager reads the race fields when it
 * launches a race.
 */
using Sirenix.Utilities;
using UI.Notifications;
using UnityEngine;
using Mivoza;
using Random = UnityEngine.Random;
namespace Overworld
{
    /// <summary>
    /// Running in edit mode is why Start and Update both return early unless the application is
    /// playing.
    /// </summary>
    [ExecuteInEditMode]
    public class OverworldNpcDuck : OverworldNpc
    {
        public enum Expression { Happy, Suspicious, Shocked, Sad, ThrowKey }
        
        public Duck       duck;
        public bool  isRaceDuck;
        public bool recruitable = true;
        public bool  isTicketDuck;
        public bool  isTournamentGameDuck;
        public int   areaRaceDuckId;
        [TextArea(3, 5)]
        public string raceTaunt;
        public RaceConfig raceConfig;

        private Vector2 defaultEyeOffset;
        
        /// <summary>
        /// Hue comes from the avatar's body colour at saturation 0.9. Value is 0.7 when
        /// bodyColourId is 15 and 0.9 otherwise, the same formula the manager uses for the player's
        /// highlight colour.
        /// </summary>
        private Color GetDialogueHighlightColour()
        {
            var isBlack = duck.appearance.bodyColourId == 15;
            return Color.HSVToRGB(avatar.appearance.bodyColour.Hue(), 0.9f, isBlack ? 0.7f : 0.9f);
        }

        /// <summary>
        /// Looked up on every access, not cached.
        /// </summary>
        public Avatar avatar => GetComponentInChildren<Avatar>();
        
        protected override void Start()
        {
            if (!Application.isPlaying)
                return;
            
            base.Start();
            
            defaultEyeOffset = headRenderer.material.GetVector("_Eye_Offset");

            // The appearance is then overwritten from the avatar, so the Duck later passed to the
            // pre-race screen matches what is rendered.
            if (string.IsNullOrEmpty(duck.name) || duck.name == "Unnamed Duck")
                duck.name = npcName;
            duck.appearance = avatar.appearance;
            
            if (overheadIcon != null)
            {
                var iconInner = overheadIcon.GetChild(0).GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Image>();
                if (isRaceDuck)
                {
                    var isDefeated = SaveData.HasDefeatedDuck(areaRaceDuckId);
                    if (!isDefeated && !isTournamentGameDuck)
                        iconInner.color = OverworldNpcManager.instance.GetRaceIconColor(duck);
                    // Icon index: 2 for a defeated race duck, 3 for a tournament duck, 1 for any
                    // other race duck. Only undefeated non-tournament race ducks get the manager's
                    // level-based tint.
                    GraphicsCache.GetOverworldTalkIcon(isDefeated ? 2 : (isTournamentGameDuck ? 3 : 1), texture => { iconInner.sprite = texture.ToSprite(); });
                }
                else
                {
                    GraphicsCache.GetOverworldTalkIcon(isTournamentGameDuck ? 3 : 0, texture => { iconInner.sprite = texture.ToSprite(); });
                    
                }
            }
            
            // defaultEyeOffset is read above before this hook is added, so the reset always has a
            // target to lerp back to.
            CollisionHelper.OnTriggerExit(interactTriggerRadius, ResetEyeOffset);
        }

        protected void Update()
        {
            if (!Application.isPlaying)
                return;
            
            base.Update();
            
            if (isInteractable)
                UpdateEyeOffset();
        }

        private void UpdateEyeOffset()
        {
            var mousePos = CameraFinder.main.WorldToScreenPoint(mainDuckAvatar.transform.position);
            var thisPos =  CameraFinder.main.WorldToScreenPoint(npcRig.position);
            
            var delta = mousePos - thisPos;
            if (xScaleDirection < 0)
                delta = delta.FlipX();
            
            var fraction = delta.x / delta.y;

            // sign chooses the root of (1+f²)y² − 0.4y − 0.0375 = 0 that matches above or below.
            // Example: player straight above (f = 0, sign 1) gives y = (0.4 + √0.31)/2 ≈ 0.478 and
            // x = 0, then y is halved to ≈ 0.239; straight below gives y ≈ −0.078, which is not
            // halved.
            var sign = delta.y > 0 ? 1 : -1;
            
            // quadratic equation
            var y = (0.4 + sign * Mathf.Sqrt(0.16f + 0.15f * (1 + fraction * fraction))) / (2 * (1 + fraction * fraction));
            // x keeps the delta's x:y ratio at half scale. Only upward offsets are halved, so the
            // eyes travel further downward than upward.
            var x = (y * fraction) / 2;
            if (y > 0)
                y /= 2;
            
            // SmoothDamp with a 0.05s smoothing time, starting from the current shader value,
            // moves the eyes one step toward the target each frame.
            var offsetVelocity = Vector2.zero;
            headRenderer.material.SetVector("_Eye_Offset", Vector2.SmoothDamp(headRenderer.material.GetVector("_Eye_Offset"), new Vector2((float)x, (float)y), ref offsetVelocity, 0.05f));
        }
        
        private void ResetEyeOffset(Collider other)
        {
            // Only the player leaving triggers the reset, a 0.2s linear lerp from the current
            // offset to the offset read at Start.
            if (other.gameObject.CompareTag("Player"))
            {
                var initialEyeOffset = headRenderer.material.GetVector("_Eye_Offset");
                Co.Animate(0.2f, f =>
                {
                    headRenderer.material.SetVector("_Eye_Offset", f.Lerp((Vector2)initialEyeOffset, defaultEyeOffset));
                }, Co.Ease.Linear);
            }
        }

        protected override void AddNpcHighlight()
        {
            // New highlights are suppressed during popups and dialogue. Removal is not gated, so
            // an existing highlight can still be cleared.
            if (PopupManager.popupShowing || OverworldNpcManager.instance.dialogueInProgress)
                return;
            
            if (avatar)
                avatar.SetHighlight(true);
        }

        protected override void RemoveNpcHighlight()
        {
            if (avatar)
                avatar.SetHighlight(false);
        }
    }
}
