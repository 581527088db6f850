/*
 * Drives the flock information popup. It has a top ribbon of flock totals, a flock stats panel,
 * and a single-duck panel that swaps in when a duck is picked from the shared DuckChooser list.
 * Populate must run first: it fills every label once, wires the exit, back and nickname controls,
 * hands SelectDuck to DuckChooser as its selection callback, and captures the default equipment
 * icons. While the component is active, Update recomputes the flock stats about once per second.
 * SelectDuck, the back button and the nickname field all end in RefreshSelections, which rebuilds
 * controller navigation between the duck buttons and the panel controls to suit the visible panel.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UI.OnScreenMenu;
using Mivoza;
using System.Linq;
using UI;
using Sirenix.Utilities;

namespace UI
{
    public class FlockInfoPopupManager : MonoBehaviour
    {
        [Header("Top Ribbon")] public TextMeshProUGUI playerNameFlockText;
        public TextMeshProUGUI duckCount;
        public TextMeshProUGUI trainerCount;
        public TextMeshProUGUI merchantCount;
        public TextMeshProUGUI championCount;
        public Button exitButton;
        
        [Space(height: 5)][Header("Flock Stats")]
        public Color defaultStatColour;
        public Color badStatColour;
        public GameObject flockStatsSection;
        public TextMeshProUGUI wellUpgradesEarned;
        public TextMeshProUGUI availableSpaces;
        public TextMeshProUGUI occupiedSpaces;
        public TextMeshProUGUI vacantHouses;
        public TextMeshProUGUI occupiedHouses;
        public TextMeshProUGUI materialSources;
        public TextMeshProUGUI ducksInQueue;
        public TextMeshProUGUI ducksRetired;
        public TextMeshProUGUI ducksInDistress;
        public TextMeshProUGUI daysActive;
        public TextMeshProUGUI totalFeathersGenerated;
        
        [Space(height: 5)][Header("Single Duck Info")] public GameObject singleDuckStatsSection;
        public Button backToFlockStatsButton;
        public TextMeshProUGUI duckName;
        public TMP_InputField nicknameInput;
        public Image areaBanner;
        public RawImage hatIcon;
        public RawImage costumeIcon;
        public RawImage shoeIcon;
        public TextMeshProUGUI totalLevel;
        
        /// <summary>
        /// One bar per skill: bar s is initialised with the Duck.Skill whose value is s, so the
        /// array order must follow the Skill enum.
        /// </summary>
        public StatBar[] statBars;
        /// <summary>
        /// Indexed by the integer value of a duck's homeArea, so entries must follow that enum's
        /// order.
        /// </summary>
        public Sprite[] areaBannerSprites;
        
        /// <summary>
        /// Textures the equipment icons hold when Populate runs; SelectDuck puts these back for a
        /// slot that is empty or has a negative item id.
        /// </summary>
        private Texture defaultHatIcon;
        private Texture defaultCostumeIcon;
        private Texture defaultShoeIcon;
        
        /// <summary>
        /// Looked up again on every read by matching selectedDuckId against the active flock, so it
        /// reflects renames and yields null if no active duck has that id.
        /// </summary>
        private Duck selectedDuck => SaveData.profile.flockDucks.FirstOrDefault(duck => duck.id == selectedDuckId);
        private int selectedDuckId;
        /// <summary>
        /// Each of these three properties builds a new array on every read; Populate counts over
        /// them for the ribbon totals.
        /// </summary>
        private SaveData.OverworldCharacter[] trainers => new[] { SaveData.OverworldCharacter.SwimmingTrainer, SaveData.OverworldCharacter.FlyingTrainer, SaveData.OverworldCharacter.ClimbingTrainer, SaveData.OverworldCharacter.JumpingTrainer, SaveData.OverworldCharacter.BalancingTrainer };
        private SaveData.OverworldCharacter[] merchants => new[] { SaveData.OverworldCharacter.CostumeShopkeeper, SaveData.OverworldCharacter.SalonShopkeeper, SaveData.OverworldCharacter.TattooShopkeeper, SaveData.OverworldCharacter.ShoeShopkeeper, SaveData.OverworldCharacter.DyeShopkeeper, SaveData.OverworldCharacter.FoodShopkeeper, SaveData.OverworldCharacter.HatShopkeeper };
        private WorldMap.Area[] raceAreas => new[] { WorldMap.Area.SpringMeadows, WorldMap.Area.QuackbeardsCove, WorldMap.Area.ToadstoolTowers, WorldMap.Area.CrystalDesert, WorldMap.Area.SunflowerRavine, WorldMap.Area.CloudRepublic, WorldMap.Area.VolcanoInterior };
        
        /// <summary>
        /// Seconds since the last periodic refresh in Update; Populate resets it to zero.
        /// </summary>
        private float timeSinceLastRefresh;

        public void Update()
        {
            // Refreshes once the timer passes one second, then resets it; the frame's deltaTime is
            // still added after the reset, so at 60 fps a refresh lands about every 61 frames.
            if (timeSinceLastRefresh > 1f)
            {
                var buildingTilesData = ConstructionManager.instance.GetTilesData();
                // Only finished housing objects with id below 5 count as houses, and only finished
                // Resources objects count as material sources.
                var housingBuildings = SaveData.profile.theFlock.serialisedFlockObjects.Where(obj => !obj.isUnderConstruction && obj.category == UpgradeManager.UpgradeUICategory.Housing && obj.id < 5);
                var materialBuildings = SaveData.profile.theFlock.serialisedFlockObjects.Where(obj => !obj.isUnderConstruction && obj.category == UpgradeManager.UpgradeUICategory.Resources);
                
                // Here the well count comes from Well.instance.level, whereas Populate fills the
                // same label from theFlock.upgradesBought.
                wellUpgradesEarned.text = Well.instance.level.ToString();
                availableSpaces.text = buildingTilesData.availableTiles.ToString();
                occupiedSpaces.text = buildingTilesData.occupiedTiles.ToString();
                // A house is vacant when housingDuckID is negative and occupied otherwise, so the
                // two counts together equal the number of counted houses.
                vacantHouses.text = housingBuildings.Count(house => house.housingDuckID < 0).ToString();
                occupiedHouses.text = housingBuildings.Count(house => house.housingDuckID >= 0).ToString();
                materialSources.text = materialBuildings.Count().ToString();
                ducksInQueue.text = RecruitQueue.Get().Count.ToString();
                ducksRetired.text = SaveData.profile.retiredDucks.Count.ToString();
                ducksInDistress.text = SaveData.profile.flockDucks.Count(duck => duck.attributes.inDistress).ToString();
                daysActive.text = SaveData.profile.daysPassed.ToString();
                totalFeathersGenerated.text = SaveData.profile.totalCrystalFeathersGenerated.ToString();
                // The colour is chosen by comparing the rendered text, so only a count of exactly
                // zero gets the default colour.
                ducksInDistress.color = ducksInDistress.text == "0" ? defaultStatColour : badStatColour;
                // The duck chooser's attributes are updated on the same one-second cadence.
                DuckChooser.instance.UpdateAttributes();
                timeSinceLastRefresh = 0;
            }
            timeSinceLastRefresh += Time.deltaTime;
        }

        public void Populate()
        {
            // Restarting the timer delays the first Update refresh by a second, since this method
            // fills the same labels right away.
            timeSinceLastRefresh = 0;
            
            // The header name comes from the lowest-id active duck; if that id is above zero, the
            // lowest-id retired duck is used instead. For example, active ids 3 and 5 with retired
            // ids 0 and 2 pick duck 0. First throws if the list it reads is empty.
            var firstDuck = SaveData.profile.flockDucks.OrderBy(d => d.id).First();
            if (firstDuck.id > 0)
            {
                firstDuck = SaveData.profile.retiredDucks.OrderBy(d => d.id).First(); 
            }
            
            // A name ending in S gets only an apostrophe: DUCKS becomes DUCKS' FLOCK, while QUACK
            // becomes QUACK'S FLOCK.
            playerNameFlockText
                .text = firstDuck.name.ToUpper() + (firstDuck.name.ToUpper()[firstDuck.name.Length - 1] == 'S'
                    ? "' FLOCK"
                    : "'S FLOCK");
            // Shows the active duck count against a fixed 15, e.g. 7/15.
            duckCount.text = SaveData.profile.flockDucks.Count.ToString() + "/15";
            // Counts trainers whose status is anything other than Unavailable and adds one, so two
            // such trainers show 3. Merchants, by contrast, count only when their status is
            // InFlock.
            trainerCount.text = (trainers.Count(trainer => SaveData.GetCharacterStatus(trainer) != SaveData.OverworldCharacterStatus.Unavailable) + 1).ToString();
            merchantCount.text = merchants.Count(merchant => SaveData.GetCharacterStatus(merchant) == SaveData.OverworldCharacterStatus.InFlock).ToString();
            // Counts race areas whose tournament champion has been beaten.
            championCount.text = raceAreas.Count(area => SaveData.GetOverworldArea(area).beatenTournamentChampion).ToString();
            exitButton.onClick.AddListener(() => PopupManager.Close());
            
            var buildingTilesData = ConstructionManager.instance.GetTilesData();
            var housingBuildings = SaveData.profile.theFlock.serialisedFlockObjects.Where(obj => !obj.isUnderConstruction && obj.category == UpgradeManager.UpgradeUICategory.Housing && obj.id < 5);
            var materialBuildings = SaveData.profile.theFlock.serialisedFlockObjects.Where(obj => !obj.isUnderConstruction && obj.category == UpgradeManager.UpgradeUICategory.Resources);
            wellUpgradesEarned.text = SaveData.profile.theFlock.upgradesBought.ToString();
            availableSpaces.text = buildingTilesData.availableTiles.ToString();
            occupiedSpaces.text = buildingTilesData.occupiedTiles.ToString();
            vacantHouses.text = housingBuildings.Count(house => house.housingDuckID < 0).ToString();
            occupiedHouses.text = housingBuildings.Count(house => house.housingDuckID >= 0).ToString();
            materialSources.text = materialBuildings.Count().ToString();
            ducksInQueue.text = RecruitQueue.Get().Count.ToString();
            ducksRetired.text = SaveData.profile.retiredDucks.Count.ToString();
            ducksInDistress.text = SaveData.profile.flockDucks.Count(duck => duck.attributes.inDistress).ToString();
            daysActive.text = SaveData.profile.daysPassed.ToString();
            totalFeathersGenerated.text = SaveData.profile.totalCrystalFeathersGenerated.ToString();
            ducksInDistress.color = ducksInDistress.text == "0" ? defaultStatColour : badStatColour;

            // Returns from the single-duck panel to the flock stats and restores flock-mode
            // navigation.
            backToFlockStatsButton.onClick.AddListener(() =>
            {
                flockStatsSection.SetActive(true);
                singleDuckStatsSection.SetActive(false);
                RefreshSelections();
            });
            nicknameInput.onEndEdit.AddListener(newValue =>
            {
                // Input that is empty once spaces are removed is rejected, and the field is reset
                // to the current name; tabs and other whitespace are not stripped by this check.
                if (newValue.Replace(" ", "") == "")
                {
                    nicknameInput.text = selectedDuck.name;
                    return;
                }
                // Renames the duck in the active flock by id; First throws if no active duck has
                // the selected id.
                SaveData.profile.flockDucks.First(duck => duck.id == selectedDuckId).name = newValue;
                
                
                // The header is recomputed because the renamed duck may be the one it names.
                var firstDuck = SaveData.profile.flockDucks.OrderBy(d => d.id).First();
                if (firstDuck.id > 0) 
                {
                    firstDuck = SaveData.profile.retiredDucks.OrderBy(d => d.id).First(); 
                }
                
                playerNameFlockText
                    .text = firstDuck.name.ToUpper() + (firstDuck.name.ToUpper()[firstDuck.name.Length - 1] == 'S'
                    ? "' FLOCK"
                    : "'S FLOCK");
                duckName.text = newValue;
                // After the chooser refresh, navigation is rebuilt in single-duck mode, which puts
                // focus back on the renamed duck's button.
                DuckChooser.instance.RefreshAttributes();
                RefreshSelections(true);
            });
            // Hands the chooser every active duck, with SelectDuck as the callback it is given.
            DuckChooser.instance.InitAttributes(SaveData.profile.flockDucks.ToArray(), SelectDuck);
            
            // Captured before any selection has changed the icons, so these are the textures set
            // up in the scene or prefab.
            defaultHatIcon = hatIcon.texture;
            defaultCostumeIcon = costumeIcon.texture;
            defaultShoeIcon = shoeIcon.texture;

            // The popup opens on the flock stats panel with flock-mode navigation.
            flockStatsSection.SetActive(true);
            singleDuckStatsSection.SetActive(false);
            RefreshSelections();
        }
        
        
        /// <summary>
        /// Switches to the single-duck panel and fills it from the duck stored under
        /// selectedDuckId. Every field is read through selectedDuck, so the duck must be in the
        /// active flock.
        /// </summary>
        private void SelectDuck(Duck duck)
        {
            flockStatsSection.SetActive(false);
            singleDuckStatsSection.SetActive(true);
            
            Debug.Log("calling Select for " + duck.name);
            selectedDuckId = duck.id;
            Debug.Log("selected " + selectedDuck.name);
            duckName.text = selectedDuck.name;
            nicknameInput.text = selectedDuck.name;
            
            areaBanner.sprite = areaBannerSprites[(int) selectedDuck.homeArea];

            // An absent item, or one with a negative id, shows the default texture and clears the
            // material. Otherwise the material is set when TryCreateInventoryItemMaterial calls
            // back, and the texture is left as it was; costume and shoe follow the same rule.
            if (selectedDuck.appearance.hat == null || selectedDuck.appearance.hat.id < 0)
            {
                hatIcon.texture = defaultHatIcon;
                hatIcon.material = null;
            }
            else
            {
                InventoryUIManager.TryCreateInventoryItemMaterial(selectedDuck.appearance.hat, material => hatIcon.material = material);
            }
            
            if (selectedDuck.appearance.costume == null || selectedDuck.appearance.costume.id < 0)
            {
                costumeIcon.texture = defaultCostumeIcon;
                costumeIcon.material = null;
            }
            else
            {
                InventoryUIManager.TryCreateInventoryItemMaterial(selectedDuck.appearance.costume, material => costumeIcon.material = material);
            }
            
            if (selectedDuck.appearance.shoe == null || selectedDuck.appearance.shoe.id < 0)
            {
                shoeIcon.texture = defaultShoeIcon;
                shoeIcon.material = null;
            }
            else
            {
                InventoryUIManager.TryCreateInventoryItemMaterial(selectedDuck.appearance.shoe, material => shoeIcon.material = material);
            }

            totalLevel.text = selectedDuck.stats.GetTotalLevel().ToString();

            for (int s = 0; s < statBars.Length; s++)
            {
                statBars[s].Init(duck, (Duck.Skill) s);
            }
            
            // Rebuilds navigation in single-duck mode, which also selects this duck's button.
            RefreshSelections(true);
        }

        /// <summary>
        /// Rebuilds explicit navigation links. Duck buttons are taken in sortOrder and chained
        /// vertically, and the last one gets no down link, which clears any earlier link to
        /// nicknameInput. duckButtons[0] is read without a check, so at least one preview must
        /// exist.
        /// </summary>
        private void RefreshSelections(bool isSingleDuckSelected = false)
        {
            var duckButtons = DuckChooser.instance
                .GetComponentsInChildren<DuckPreview>()
                .OrderBy(preview => preview.sortOrder)
                .Select(preview => preview.GetComponent<ButtonMivoza>()).ToArray();
                
            // Exit's left link first points to the first duck; in single-duck mode SetOnLeftUI
            // repoints it to the selected duck.
            exitButton.SetSelectOnLeft(duckButtons[0]);
            duckButtons[0].SetSelectOnUp(exitButton);
            
            for (int i = 0; i < duckButtons.Length; i++)
            {
                var duckButton = duckButtons[i];
                if (i > 0) 
                {
                    duckButton.SetSelectOnUp(duckButtons[i-1]);
                }
                if (i < duckButtons.Length-1)
                {
                    duckButton.SetSelectOnDown(duckButtons[i+1]);
                }
                else
                {
                    duckButton.SetSelectOnDown(null); // reset any potential nicknameInput selections
                }
            }

            // In single-duck mode, right from any duck and down from exit lead to the back button,
            // and left from the panel controls leads to the selected duck.
            if (isSingleDuckSelected)
            {
                exitButton.SetSelectOnDown(backToFlockStatsButton);
                duckButtons.ForEach(duckButton => duckButton.SetSelectOnRight(backToFlockStatsButton));
                backToFlockStatsButton.SetSelectOnUp(exitButton);
                nicknameInput.SetSelectOnUp(backToFlockStatsButton);
                nicknameInput.SetSelectOnRight(backToFlockStatsButton);
                // The selected duck must have a preview button, because the result is used without
                // a check.
                var selectedDuck = duckButtons.ToList().Find(preview => preview.GetComponent<DuckPreview>().duck.id == selectedDuckId);
                SetOnLeftUI(selectedDuck);
                Debug.Log("selected duck id: " + selectedDuckId + ". " + selectedDuck.GetComponent<DuckPreview>().duck.name);
                selectedDuck.Select();
                // Scrolls the chooser so the selected button is in view.
                DuckChooser.instance.SnapTo(selectedDuck.GetComponent<RectTransform>(), false);
            }
            else
            {
                // In flock mode, exit and the duck list link to each other, right from any duck
                // goes to exit, and focus starts on the first duck.
                exitButton.SetSelectOnDown(duckButtons[0]);
                duckButtons.ForEach(duckButton => duckButton.SetSelectOnRight(exitButton));
                duckButtons[0].Select();
                // Snapping the chooser back to its start is deferred by 0.1 seconds through
                // Co.Wait.
                Co.Wait(0.1f).Then(() =>
                {
                    DuckChooser.instance.SnapToStart();
                });
            }
            

        }
        
        /// <summary>
        /// Points the left navigation of the back button, the nickname field and the exit button at
        /// the given button; RefreshSelections passes the selected duck's button.
        /// </summary>
        public void SetOnLeftUI(ButtonMivoza onLeft)
        {
            backToFlockStatsButton.SetSelectOnLeft(onLeft);
            nicknameInput.SetSelectOnLeft(onLeft);
            exitButton.SetSelectOnLeft(onLeft);
        }
    }
}
