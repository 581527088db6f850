/*
 * Decides when travel is allowed and sends three inputs to the same travel menu. They are clicking
 * any listed rigidbody, the Player-tagged object entering this trigger, and releasing Select while
 * inside it. Hover and trigger state drive white highlighting each frame, and leaving the trigger
 * closes a menu it opened. Travel caches the arrival position and facing for OverworldMainDuck to
 * apply in the next scene, except for The Flock, then starts the transition.
 */
using UnityEngine;
using Mivoza;
using System;
using System.Collections.Generic;

namespace Overworld
{
    /// <summary>
    /// Shows a travel context menu when clicked or when the player enters the trigger.
    /// Choosing it fires NavigateToArea.
    /// </summary>
    public class OverworldNavigationZone : MonoBehaviour
    {
        public string newSceneName;
        public string newSceneNamePretty;
        public List<Rigidbody> rbs;
        public List<DrawHighlight> highlights;
        public Transition.Type transitionType = Transition.Type.curtains;

        public Vector3 contextMenuOffset = new Vector3(0, 3, 0);
        protected string buttonLabel = "Travel";

        [Space(10)]
        public bool requiresAreaComplete = false;
        public bool earlyCompletion = false;  // Early completion: allows the player to navigate to the next area before the tournament champion is beaten

        [Space(10)]
        public Vector3 playerPositionInNewScene;
        public DuckAnimation.Direction newDirection;

        bool hovered = false;
        bool insideTrigger = false;



        /// <summary>
        /// Refuses while a HUD menu or context menu is open, and during dialogue unless
        /// checkDialogue is false, as the trigger handlers pass. Zones without requiresAreaComplete
        /// always pass. Otherwise the area's tournament champion must be beaten, or earlyCompletion
        /// must be set, which then allows travel either way.
        /// </summary>
        bool CanTravel(bool checkDialogue = true)
        {
            if (HUD.isMenuOpen)
            {
                return false;
            }

            if (ContextMenu.isShowing)
            {
                return false;
            }

            if (checkDialogue && OverworldNpcManager.instance.dialogueInProgress)
            {
                return false;
            }
            bool isAreaComplete = SaveData.GetCurrentOverworldArea().beatenTournamentChampion;
            if (!requiresAreaComplete)
            {
                return true;
            }

            if (isAreaComplete && requiresAreaComplete)
            {
                return true;
            }

            if (earlyCompletion && !isAreaComplete)
                    {
                        return true;
                    }
            return false;
        }


        protected virtual void Start()
        {
            hovered = false;
            insideTrigger = false;

            rbs.ForEach(rb =>
            {
                MouseEvents.OnMouseStay(rb, () =>
                {
                    // Hover is set only when travel is possible, while exit always clears it.
                    // Highlighting can therefore stop, but not start, during dialogue, popups or
                    // the post-tournament cutscene.
                    if (!CanTravel() || OverworldNpcManager.instance.dialogueInProgress ||
                        PopupManager.popupShowing
                        || PostTournamentCutscene.playing)
                        return; // Dont want to change highlighting when the player is in an invalid state 

                    hovered = true;

                }, -1);


                MouseEvents.OnMouseExit(rb, () => hovered = false, -1);

                MouseEvents.OnMouseUpAsAButton(rb, () =>
                {
                    if (!CanTravel() || OverworldNpcManager.instance.dialogueInProgress ||
                        PopupManager.popupShowing
                        || PostTournamentCutscene.playing
                        )
                        return;

                    // Opens at the zone's position plus contextMenuOffset, titled with the pretty
                    // scene name, with one button labelled buttonLabel that calls NavigateToArea.
                    ContextMenu.ShowWithoutCloseButton(transform.position + contextMenuOffset, newSceneNamePretty, (buttonLabel, NavigateToArea));



                }, -1);
            });
            CollisionHelper.OnTriggerEnter(gameObject, coll =>
            {
                // The trigger handlers skip the dialogue check, but an open context menu still
                // blocks them.
                if (!CanTravel(false)) return;

                if (coll.gameObject.CompareTag("Player"))
                {
                    insideTrigger = true;
                    ContextMenu.ShowWithoutCloseButton(transform.position + contextMenuOffset, newSceneNamePretty, (buttonLabel, NavigateToArea));
                }
            });

            CollisionHelper.OnTriggerStay(gameObject, coll =>
            {
                if (!CanTravel(false)) return;

                // Lets the player reopen the menu from inside the trigger by releasing Select, but
                // only while no context menu is showing.
                if (coll.gameObject.CompareTag("Player") && !ContextMenuBase.showing && GameInputManager.GetKeyUp(GameInputManager.Control.Select))
                {
                    insideTrigger = true;
                    ContextMenu.ShowWithoutCloseButton(transform.position + contextMenuOffset, newSceneNamePretty, (buttonLabel, NavigateToArea));
                }
            });

            CollisionHelper.OnTriggerExit(gameObject, coll =>
            {
                // Closes the menu only if this zone's trigger had marked the player inside.
                if (coll.gameObject.CompareTag("Player") && insideTrigger)
                {
                    insideTrigger = false;
                    Debug.Log("CLOSE MENU");
                    ContextMenuBase.CloseMenu();
                }
            });
        }

        void Update()
        {
            // Only the first highlight's state is checked and all are switched together, so
            // highlight calls happen only when the state changes, not every frame.
            if (highlights.Count < 1) return;
            if (highlights[0].whiteHighlighting)
            {
                if (!hovered && !insideTrigger)
                    highlights.ForEach(h => h.RemoveWhiteHighlight());
            }
            else
            {
                if (hovered || insideTrigger)
                    highlights.ForEach(h => h.WhiteHighlight());
            }
        }

        protected virtual void NavigateToArea()
        {
            // Arriving in The Flock uses no cached location from this zone, so
            // playerPositionInNewScene and newDirection are ignored for it.
            if (newSceneName != "The Flock")
            {
                OverworldMainDuck.CacheLocation(playerPositionInNewScene, newSceneName, newDirection);
            }
            Transition.ToScene(newSceneName, transitionType);
        }
    }
}
