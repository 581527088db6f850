/*
 * Holds per-scene overworld state as a singleton. Awake records the area in the save profile and
 * shows or hides each configured character NPC based on its saved status. It then collects the
 * race ducks under npcsContainer, hiding recruitable ones already recruited. OverworldMainDuck
 * reads raceDucks in its Start, which runs after this Awake for objects present at load.
 * OpenInventory pauses the overworld until the inventory popup's button is clicked. Character
 * availability compares OverworldCharacter enum order with the training center's shop level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Highlighters;

using Mivoza;
using UI.OnScreenMenu;
using Sirenix.Utilities;
using Unity.VisualScripting;

namespace Overworld
{
    public class OverworldManager : MonoBehaviour
    {
        public static OverworldManager instance;

        public WorldMap.Area area;

        public float waterLevel;

        public GameObject npcsContainer;


        [Serializable]
        public struct OverworldCharacterNpc { public SaveData.OverworldCharacter character; public GameObject npc; }
        public List<OverworldCharacterNpc> characterNpcs;

        /// <summary>
        /// Holds each OverworldNpcDuck that is active under npcsContainer at Awake and has
        /// isRaceDuck set. Ducks that Awake then deactivates as already recruited stay in the list,
        /// so a lookup by id still finds them.
        /// </summary>
        [HideInInspector] public List<OverworldNpcDuck> raceDucks;

        [HideInInspector] public bool paused = false;


        private void Awake()
        {
            instance = this;
            SaveData.profile.currentArea = area;

            // Runs before race ducks are collected. IsCharacterInOverworld can also change a
            // character's saved status to InFlock as a side effect.
            characterNpcs.ForEach(characterNpc => characterNpc.npc.SetActive(IsCharacterInOverworld(characterNpc.character)));

            var overworldNpcDucks = npcsContainer.GetComponentsInChildren<OverworldNpcDuck>().ToArray();

            raceDucks = new List<OverworldNpcDuck>();
            overworldNpcDucks.ForEach(duck =>
            {
                if (duck.isRaceDuck)
                {
                    raceDucks.Add(duck);
                }
                if (duck.isRaceDuck && duck.recruitable && SaveData.HasRecruitedDuck(duck.areaRaceDuckId))
                    duck.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Sets paused and freezes the menu, then queues the inventory popup. It polls until
        /// popup.window is non-null (IsUnityNull also treats destroyed objects as null) before
        /// hooking the window's first Button to undo both.
        /// </summary>
        public void OpenInventory()
        {
            paused = true;
            OnScreenMenuManager.instance.FreezeMenu();
            InventoryUI popup = new();
            PopupManager.AddToQueue(popup);

            Co.WaitUntil(() => !popup.window.IsUnityNull())
                .Then(() => popup.window.GetComponentInChildren<Button>().onClick.AddListener(
                    () =>
                    {
                        paused = false;
                        OnScreenMenuManager.instance.UnfreezeMenu();
                    }
                ));
        }

        /// <summary>
        /// Rejects locked characters and those already in the flock. Characters from Chicken upward
        /// and from Duck downward in enum order are always allowed. Those in between need a
        /// training center level strictly above their enum value, so a character with value 3 needs
        /// level 4 or more.
        /// </summary>
        public bool CanCharacterMoveToFlock(SaveData.OverworldCharacter character)
        {
            if (SaveData.GetCharacterStatus(character) == SaveData.OverworldCharacterStatus.Locked) return false;
            if (SaveData.GetCharacterStatus(character) == SaveData.OverworldCharacterStatus.InFlock) return false;

            // You can always summon the main duck and animal companions
            if (character >= SaveData.OverworldCharacter.Chicken) return true;
            if (character <= SaveData.OverworldCharacter.Duck) return true;

            // You can move unlocked healers and rogues to the flock in any shop that has their trainer
            return FlockBuildingDataFinder.instance.FindShopLevel(FlockBuildingDataFinder.Shop.TrainingCenter) > (int)character;
        }

        /// <summary>
        /// Decides whether a character's NPC stays active in the scene. Locked returns true,
        /// InFlock returns false, and any other status returns true. For Unlocked, a character
        /// whose enum value is below the training center level is moved to InFlock in the save data
        /// and hidden. Otherwise the else branch always returns true, since the character is then
        /// at or above the level.
        /// </summary>
        private bool IsCharacterInOverworld(SaveData.OverworldCharacter character)
        {
            switch (SaveData.GetCharacterStatus(character))
            {
                case SaveData.OverworldCharacterStatus.Locked:
                    return true;
                case SaveData.OverworldCharacterStatus.Unlocked:
                    {
                        Debug.Log($"{character} is unlocked");
                        Debug.Log($"{(int)character}");
                        Debug.Log($"TC level: {FlockBuildingDataFinder.instance.FindShopLevel(FlockBuildingDataFinder.Shop.TrainingCenter)}");
                        // You need to buy the training center to put healers or rogues in the flock
                        if (character < (SaveData.OverworldCharacter)FlockBuildingDataFinder.instance.FindShopLevel(FlockBuildingDataFinder.Shop.TrainingCenter))
                        {
                            SaveData.SetCharacterStatus(character, SaveData.OverworldCharacterStatus.InFlock);
                            Debug.Log($"Moving {character} to Flock");
                            return false;
                        }
                        else
                        {
                            return character >= SaveData.OverworldCharacter.Chicken || !(character < (SaveData.OverworldCharacter)FlockBuildingDataFinder.instance.FindShopLevel(FlockBuildingDataFinder.Shop.TrainingCenter));
                        }

                    }
                case SaveData.OverworldCharacterStatus.InFlock:
                    return false;
            }
            return true;
        }
    }
}
