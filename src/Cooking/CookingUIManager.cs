/*
 * Runs the cooking popup. The player fills a shared pot, one entry per ingredient slot, from five
 * crops and five fish. This happens by hand on the Make tab or by picking a known recipe on the
 * Recipes tab. Cook then plays a staged reveal, and the servings go to ducks or the inventory.
 * Update runs every frame to ease the panel container and panel fades, and to grow the middle
 * section for a multi-cook button. UpdateUI, UpdateMakeSection, UpdateRecipesSection and
 * UpdatePotSection rebuild the view from pot, activeIngredient and activeTab. After cooking, each
 * served portion is counted down until ResetPopupAfterCooking runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivoza;

namespace Cooking
{
    public partial class CookingUIManager : MonoBehaviour
    {
        /// <summary>
        /// Together with showMiddlePanel and showRightPanel, this picks the container's target x in
        /// targetX and the alpha each panel fades towards in Update.
        /// </summary>
        public bool showLeftPanel = true;
        /// <summary>
        /// When set, the close, Recipes, Cookbook and minus handlers do nothing and only crop 0 can
        /// be picked. The pot also stops at 5 items, and Cook only runs with exactly one pot entry
        /// holding a stack of 3.
        /// </summary>
        public bool tutorial = false;
        
        /// <summary>
        /// UpdateIngredientCounts reads this object's child Images (skipping the first) and its
        /// child texts by index 0 to 9, in the same crop-then-fish order as allIngredients.
        /// </summary>
        public GameObject ingredientCountsContainer;
        
        public ButtonMivoza closeButton;
        public RectTransform leftSection;
        public RectTransform middleSection;
        
        public ButtonMivoza recipesTabButton;
        public ButtonMivoza makeTabButton;
        public ButtonMivoza cookbookTabButton;

        public CanvasGroup leftPanel;
        public CanvasGroup middlePanel;
        public CanvasGroup rightPanel;

        [Header("Make Section")]
        [Space(5)]
        public GameObject makeSection;
        public GameObject makeSectionIngredientsContainer;
        /// <summary>
        /// UpdateMakeSection fills indexes 0 to 4 with crops 0 to 4 and indexes 5 to 9 with fish 0
        /// to 4. UpdatePotSection gives indexes 3, 7 and 9 a right-hand link to the cook button.
        /// </summary>
        public ItemDisplay[] itemDisplays;
        public TMP_Dropdown makeSectionSortDropdown;
        public TextMeshProUGUI upgradeNeededText;
        public ButtonMivoza addIngredientButton;
        public ButtonMivoza bagButton;
        public GameObject makeText;
        
        [Header("Recipes Section")]
        [Space(5)]
        public GameObject recipesSection;
        public ButtonMivoza makeAMealButton;
        public GameObject recipesScrollView;
        public GameObject recipesScrollViewHighlight;
        public GameObject recipeSectionRecipesContainer;
        public TMP_Dropdown recipesSectionSortDropdown;
        public GameObject recipeItemDisplayPrefab;
        public GameObject recipeText;
        
        [Header("Cookbook Section")]
        [Space(5)]
        public GameObject cookbookSection;
        public GameObject cookbookText;
                
        [Header("Pot Section")]
        [Space(5)]
        public GameObject makeMode;
        public GameObject recipeMode;
        public GameObject recipeMakeShared;
        public GameObject cookedMode;
        /// <summary>
        /// Slot i shows pot[i], so the slot count bounds how many distinct ingredients the pot can
        /// hold. Each slot's second child Image (index 1) shows the icon, and its child text shows
        /// the stack count.
        /// </summary>
        public List<GameObject> ingredientSlots;
        public ButtonMivoza cookButton;
        
        [Header("Other")]
        [Space(5)]
        public RectTransform rightBox;
        public DuckChooser duckChooser;
        
        private Image recipeIcon;
        public Image recipeBackingCircle;
        private TextMeshProUGUI recipeTitle;
        private TextMeshProUGUI recipeDescription;
        private TextMeshProUGUI recipeXpGained;
        
        private Image ingredientIcon;
        private TextMeshProUGUI ingredientTitle;
        private ButtonMivoza plusIngredientButton;
        private ButtonMivoza minusIngredientButton;
        private TextMeshProUGUI addedToInventoryText;
        
        private Vector3 rightBoxStartPosition;
        float resetFocusAfterCookingDistance;
        private FlockBuildingDataFinder dataFinder;

        /// <summary>
        /// Chooses which section is active and which branch UpdatePotSection takes. Cook switches
        /// it to Cooking at the end of its reveal and stores the earlier value in previousTab.
        /// </summary>
        internal Tab activeTab = Tab.Make;
        /// <summary>
        /// The inventory item picked on the Make tab. ClickIngredient, the Cancel handler in Update
        /// and SelectAfterCooking compare it with == against each ItemDisplay's item.
        /// </summary>
        private Ingredient activeIngredient;
        
        private Meal activeMeal;
        /// <summary>
        /// Servings left after cooking. Each duck feed or add-to-inventory click takes one, and
        /// reaching zero clears activeMeal and starts the reset.
        /// </summary>
        private int activeMealQuantity;
        /// <summary>
        /// Keyed by duck id; each list gains one entry per meal fed to that duck, including repeats
        /// of the same meal.
        /// </summary>
        private Dictionary<int, List<Meal>> mealsFedToDucks;
        
        /// <summary>
        /// The pot keeps its own stack counts, separate from the inventory, until Cook removes that
        /// many items. On the Recipes tab a recipe click replaces the whole list with that recipe's
        /// ingredients.
        /// </summary>
        internal List<Ingredient> pot;
        public bool showMiddlePanel = false;
        public bool showRightPanel = false;
        
        public Transform container;
        public RopeAnimationUI chooseDuckPanel;
        
        /// <summary>
        /// Set in Awake, so it points at the most recently awakened manager.
        /// </summary>
        public static CookingUIManager instance;
        /// <summary>
        /// Makes OpenCookbook run only once, so repeated Select presses on the Cookbook tab queue
        /// the popups a single time.
        /// </summary>
        private bool exitingToBook;

        /// <summary>
        /// Builds a new list on every read: crops 0 to 4, then fish 0 to 4. Each entry carries the
        /// current inventory stack, or 0 when the item is absent. UpdateIngredientCounts reads it
        /// three times per index, and each read queries the inventory again.
        /// </summary>
        private List<Ingredient> allIngredients
        {
            get
            {
                return new List<Ingredient>()
                {
                    new Crop(0, Inventory.GetItem<Crop>(0)?.stackCount ?? 0),
                    new Crop(1, Inventory.GetItem<Crop>(1)?.stackCount ?? 0),
                    new Crop(2, Inventory.GetItem<Crop>(2)?.stackCount ?? 0),
                    new Crop(3, Inventory.GetItem<Crop>(3)?.stackCount ?? 0),
                    new Crop(4, Inventory.GetItem<Crop>(4)?.stackCount ?? 0),
                   
                    new Fish(0, Inventory.GetItem<Fish>(0)?.stackCount ?? 0),
                    new Fish(1, Inventory.GetItem<Fish>(1)?.stackCount ?? 0),
                    new Fish(2, Inventory.GetItem<Fish>(2)?.stackCount ?? 0),
                    new Fish(3, Inventory.GetItem<Fish>(3)?.stackCount ?? 0),
                    new Fish(4, Inventory.GetItem<Fish>(4)?.stackCount ?? 0)
                };
            }
        }
        
        /// <summary>
        /// Creates new Meal objects from the profile's unlocked ids on every access. Code that
        /// checks membership against it, as Cook does, therefore compares ids.
        /// </summary>
        private List<Meal> unlockedMeals => SaveData.profile.unlockedRecipes.Select(recipeId => new Meal(recipeId)).ToList();

        /// <summary>
        /// Maps four combinations of visible panels to fixed x offsets. Left alone gives 460, left
        /// and middle give 240, middle alone gives -245, and middle and right give -490. Any other
        /// mix, such as all three or none, gives 0.
        /// </summary>
        private float targetX
        {
            get
            {
                if (showLeftPanel && !showMiddlePanel && !showRightPanel)
                {
                    return 460;
                }

                if (showLeftPanel && showMiddlePanel && !showRightPanel)
                {
                    return 240;
                }

                if (!showLeftPanel && showMiddlePanel && !showRightPanel)
                {
                    return -245;
                }

                if (!showLeftPanel && showMiddlePanel && showRightPanel)
                {
                    return -490;
                }

                return 0;
            }
        }
        
        private void Awake()
        {
            // Exposes this manager through the static field as soon as it exists.
            instance = this;
        }

        private void ResetPosition()
        {
            // Puts the popup back at its parent's origin.
            transform.localPosition = Vector3.zero;
        }

        public void PlusIngredientClicked()
        {
            // The pot is capped at 10 items in total across all entries. For example, stacks of 4
            // and 6 block any further add.
            if (pot.Sum(ingredient => ingredient.stackCount) >= 10) return;
            // Other refusals: no ingredient chosen, a pot level below the ingredient's
            // requirement, or a new ingredient when every slot already holds something else. It
            // also refuses when the pot already has as many of this ingredient as the inventory
            // stack, or already holds 5 items in tutorial mode.
            if (activeIngredient == null || GetCookingPotLevel() < activeIngredient.GetLevelRequiredForCooking() || pot.Count > ingredientSlots.Count || (pot.Count == ingredientSlots.Count && pot.All(potIngredient => potIngredient.name != activeIngredient.name)) || pot.FirstOrDefault(x => x.name == activeIngredient.name)?.stackCount >= activeIngredient.stackCount || (tutorial && pot.Sum(ingredient => ingredient.stackCount) >= 5)) return;
            // Pot entries are matched by name rather than by instance, because the pot holds its
            // own copies.
            var potIngredient = pot.FirstOrDefault(potIngredient => potIngredient.name == activeIngredient.name);
            if (potIngredient == null)
            {
                // A new entry is a fresh Crop or Fish with stack 1, so the inventory item itself
                // is never put in the pot.
                if (activeIngredient is Crop crop)
                {
                    potIngredient = new Crop(activeIngredient.id, 1);
                    pot.Add(potIngredient);
                }
                else
                {
                    potIngredient = new Fish(activeIngredient.id, 1);
                    pot.Add(potIngredient);
                }
            }
            else
            {
                potIngredient.stackCount += 1;
            }
            
            // The refresh has to run before the slot is looked up so the new entry's icon and
            // count are already drawn.
            UpdatePotSection();

            // The slot index is the entry's position in pot, the same mapping UpdatePotSection
            // uses when drawing slots.
            var ingredientSlot = ingredientSlots[pot.IndexOf(potIngredient)];
            // Briefly scales the count text up to 1.3 with a squash ease to mark the change.
            Co.Animate(0.2f, f =>
            {
                ingredientSlot.GetComponentInChildren<TextMeshProUGUI>().transform.SetScaleXY(1 + f * 0.3f);
            }, Co.Ease.Squash);
        }
        
        void Update()
        {
            if (GameInputManager.GetKeyDown(GameInputManager.Control.Menu))
            {
                // The Menu key goes through the close button's listeners instead of closing the
                // popup directly.
                closeButton.onClick.Invoke();
            }

            // The tab label whose button currently has focus is drawn at 1.2 scale; the others
            // stay at 1.
            makeText.transform.SetScaleXYZ(EventSystem.current.currentSelectedGameObject == makeTabButton.gameObject ? 1.2f : 1f);
            recipeText.transform.SetScaleXYZ(EventSystem.current.currentSelectedGameObject == recipesTabButton.gameObject ? 1.2f : 1f);
            cookbookText.transform.SetScaleXYZ(EventSystem.current.currentSelectedGameObject == cookbookTabButton.gameObject ? 1.2f : 1f);
            
            recipesScrollViewHighlight.SetActive(EventSystem.current.currentSelectedGameObject == recipesScrollView);
            
            // Every frame, each ItemDisplay under the container is told whether it currently holds
            // focus.
            makeSectionIngredientsContainer.GetComponentsInChildren<ItemDisplay>().ForEach(item =>
            {
                if (EventSystem.current.currentSelectedGameObject == item.gameObject)
                {
                    item.Selected();
                }
                else
                {
                    item.Unselected();
                }
            });

            // cook button back to selected 
            if (activeTab == Tab.Make && GameInputManager.GetKeyDown(GameInputManager.Control.Cancel))
            {
                var current = EventSystem.current.currentSelectedGameObject;
                // Cancel pressed on the cook, add or minus button sends focus back to the display
                // holding the chosen ingredient.
                if ((current == cookButton.gameObject || current == addIngredientButton.gameObject || current == minusIngredientButton.gameObject) && activeIngredient != null)
                {
                    itemDisplays.ToList().Find(item => item.item != null && item.item == activeIngredient)?.GetComponent<ButtonMivoza>().Select();
                }
            }
            
            // Select on the Cookbook tab leaves for the cookbook popup; the flag in OpenCookbook
            // stops repeats.
            if (activeTab == Tab.Cookbook && GameInputManager.GetKeyDown(GameInputManager.Control.Select))
            {
                OpenCookbook();
            }
            
            // SmoothDamp with a 0.1 s smoothing time eases the container towards targetX.
            // containerVelocity carries the damping state from frame to frame and must not be
            // reset between calls.
            container.SetLocalPosX(Mathf.SmoothDamp(container.localPosition.x, targetX, ref containerVelocity, 0.1f));

            // Each panel uses its own velocity component (x, y, z), so the three fades run
            // independently.
            leftPanel.alpha = Mathf.SmoothDamp(leftPanel.alpha, showLeftPanel ? 1 : 0, ref panelAlphaVelocities.x, 0.1f);
            middlePanel.alpha = Mathf.SmoothDamp(middlePanel.alpha, showMiddlePanel ? 1 : 0, ref panelAlphaVelocities.y, 0.1f);
            rightPanel.alpha = Mathf.SmoothDamp(rightPanel.alpha, showRightPanel ? 1 : 0, ref panelAlphaVelocities.z, 0.1f);
            
            // cookAllSetting is the 0-to-1 target for heightValue. It is 1 only on the Recipes tab
            // with a selected meal whose MaxMealCount exceeds 1.
            var cookAllSetting = 0;
            if (activeTab == Tab.Recipes && selectedMeal != null && selectedMeal.MaxMealCount() > 1)
            {
                cookAllSetting = 1;
                // For example, a MaxMealCount of 3 shows COOK x3.
                cookAllLabel.text = "COOK x" + selectedMeal.MaxMealCount();
                cookAllLabel.enabled = true;
                cookAllLabel.alpha = 1;
            }
      
            // heightValue eases between 0 and 1 and drives the middle section height from 840 up
            // to 960 (900 at 0.5). It also drives the cook-all button's alpha.
            heightValue = Mathf.SmoothDamp(heightValue, cookAllSetting, ref heightValueVelocity, 0.1f);
            middleSection.sizeDelta = new Vector2(middleSection.sizeDelta.x, heightValue.Lerp(840, middleSectionMaxHeight));
            
            cookAllButton.alpha = heightValue.Lerp(0, 1);
            // The button is deactivated once heightValue falls to 0.01 or below, so a nearly
            // collapsed button cannot be clicked.
            cookAllButton.gameObject.SetActive(heightValue > 0.01f);

            // On a gamepad, losing focus entirely puts it back on the Recipes tab button.
            if (GameInputManager.usingGamepad && EventSystem.current.currentSelectedGameObject == null)
            {
                recipesTabButton.Select();
            }
        }

        public void OpenCookbook()
        {
            // Only the first call goes through; later calls return at once.
            if (exitingToBook) return;

            exitingToBook = true;
            // Queues the cookbook popup first and a fresh cooking popup second, then closes this
            // one.
            PopupManager.AddToQueue(new CookbookPopup());
            PopupManager.AddToQueue(new CookingUI());
            PopupManager.Close(false);
        }

        /// <summary>
        /// A new dropdown choice rebuilds the Make section.
        /// </summary>
        public void OnMakeSectionSortValueChanged()
        {
            UpdateMakeSection();
        }
        
        /// <summary>
        /// A new dropdown choice rebuilds the Recipes section.
        /// </summary>
        public void OnRecipesSectionSortValueChanged()
        {
            UpdateRecipesSection();
        }

        /// <summary>
        /// Refreshes the counts and shows only the active tab's section. The Make section, and with
        /// it the pot, is always rebuilt. The recipe list, which destroys and recreates every
        /// entry, is rebuilt only when the Recipes tab is active.
        /// </summary>
        void UpdateUI()
        {
            UpdateIngredientCounts();
            
            makeSection.SetActive(activeTab == Tab.Make);
            recipesSection.SetActive(activeTab == Tab.Recipes);
            cookbookSection.SetActive(activeTab == Tab.Cookbook);

            UpdateMakeSection();
            if (activeTab == Tab.Recipes)
            {
                UpdateRecipesSection();
            }
        }

        void UpdateIngredientCounts()
        {            
            // Skip(1) drops the first Image found so that images[i] lines up with texts[i].
            // Inactive children are included in both searches.
            var images = ingredientCountsContainer.GetComponentsInChildren<Image>(true).Skip(1).ToArray();
            var texts = ingredientCountsContainer.GetComponentsInChildren<TextMeshProUGUI>(true);

            for (int i = 0; i < 10; i++)
            {
                // Counts use two digits, so 7 shows as 07. Items with a zero stack draw their text
                // and icon at half alpha.
                texts[i].text = allIngredients[i].stackCount.ToString("00");
                texts[i].color = Color.white.WithAlpha(allIngredients[i].stackCount == 0 ? 0.5f : 1);
                images[i].color = Color.white.WithAlpha(allIngredients[i].stackCount == 0 ? 0.5f : 1);
            }
        }

        /// <summary>
        /// Rebinds all ten displays. Empty ones are greyed and lose their click listeners, while
        /// the others get their item and a click that picks it. Listeners are removed before adding
        /// because this runs on every refresh and would otherwise pile up duplicate handlers.
        /// </summary>
        void UpdateMakeSection()
        {
            for (int i = 0; i < 5; i++)
            {
                if (Inventory.GetCount(new Crop(i)) == 0)
                {
                    itemDisplays[i].quantityText.text = "0";
                    itemDisplays[i].GreyOut();
                    itemDisplays[i].GetComponent<ButtonMivoza>().onClick.RemoveAllListeners();
                }
                else
                {
                    // The inventory item itself is captured, so a later click compares it and
                    // reads its live stack count.
                    var ingredient = Inventory.GetItem<Crop>(i);
                    itemDisplays[i].UpdateItem(ingredient);
                    // The Image component is captured here, but its sprite is read only when the
                    // click fires.
                    var image = itemDisplays[i].image;

                    itemDisplays[i].GetComponent<ButtonMivoza>().onClick.RemoveAllListeners();
                    itemDisplays[i].GetComponent<ButtonMivoza>().onClick.AddListener(() => { ClickIngredient(ingredient, image.sprite);} );
                }
            }
            
            for (int i = 0; i < 5; i++)
            {
                if (Inventory.GetCount(new Fish(i)) == 0)
                {
                    // Fish fill displays 5 to 9, offset by the five crop displays.
                    itemDisplays[i + 5].quantityText.text = "0";
                    itemDisplays[i + 5].GreyOut();
                    itemDisplays[i + 5].GetComponent<ButtonMivoza>().onClick.RemoveAllListeners();
                }
                else
                {
                    var ingredient = Inventory.GetItem<Fish>(i);
                    itemDisplays[i + 5].UpdateItem(ingredient);
                    var image = itemDisplays[i + 5].image;

                    itemDisplays[i + 5].GetComponent<ButtonMivoza>().onClick.RemoveAllListeners();
                    itemDisplays[i + 5].GetComponent<ButtonMivoza>().onClick.AddListener(() => { ClickIngredient(ingredient, image.sprite);} );
                }
            }
            
            foreach (var itemDisplay in itemDisplays)
            {
                // Assigning onSelect replaces any earlier handler. Focusing any display shows the
                // middle panel, but only when the pot already holds something.
                itemDisplay.GetComponent<ButtonMivoza>().onSelect = () =>
                {
                    if (pot.Count != 0)
                    {
                        showMiddlePanel = true;
                    }
                };
            }

            UpdatePotSection();
            
            UpdateKeyboardNavigation();
        }

        /// <summary>
        /// The sprite is stored even when the same ingredient is clicked again. Only a change of
        /// ingredient runs the shrink, the refresh and the elastic regrow. UpdatePotSection runs at
        /// the midpoint, so the title and icon change while scaled to zero.
        /// </summary>
        void ClickIngredient(Ingredient ingredient, Sprite iconSprite)
        {
            if (tutorial)
            {
                if (ingredient is not Crop || ingredient.id != 0)
                {
                    return;
                }
            }
            // An empty stack cannot be picked, so it never becomes activeIngredient from a click.
            if (ingredient.stackCount == 0) return;
            ingredientIconSprite = iconSprite;
            if (activeIngredient == ingredient) return;
            
            activeIngredient = ingredient;
            Co.Animate(0.15f, f =>
            {
                ingredientTitle.transform.SetScaleXY(1 - f);
                ingredientIcon.transform.SetScaleXY(1 - f);
            }, Co.Ease.In).Then(UpdatePotSection).Animate(0.2f, f =>
            {
                ingredientTitle.transform.SetScaleXY(f);
                ingredientIcon.transform.SetScaleXY(f);
            }, Co.Ease.OutElastic);
            
            showMiddlePanel = true;
        }

        /// <summary>
        /// Pot level dominates the score (level times 10000), plus xp. A recipe missing anything
        /// has its score negated, and one above the current pot level loses another 100000. For
        /// example, level 2 with 30 xp scores 20030 when makeable and -20030 when missing an
        /// ingredient, so makeable recipes sort first.
        /// </summary>
        int GetOrderScore(Meal meal)
        {
            var score = meal.requirements.cookingPotLevel * 10000f;
            score += meal.xpGained;

            if (meal.GetIngredients().Any(IsMissingIngredient))
            {
                score = -score;
            }
            
            if (GetCookingPotLevel() < meal.requirements.cookingPotLevel)
            {
                score -= 100000;
            }

            return score.RoundToInt();
        }

        void UpdateRecipesSection()
        {
            // Clears the Make-tab choice so the pot section does not keep showing a stale
            // ingredient.
            activeIngredient = null;
            
            var orderedUnlockedMeals = unlockedMeals.OrderByDescending(GetOrderScore).ToList();
            // Old entries are destroyed before new ones are added. Destroy completes at the end of
            // the frame, so the keyboard hookup at the end waits until the child count matches the
            // new list.
            recipeSectionRecipesContainer.GetComponentsInChildren<RecipeItemDisplay>().ForEach(recipe => Destroy(recipe.gameObject));
            var index = 0;
            
            var recipeOptions = new List<ButtonMivoza>();
            foreach (var meal in orderedUnlockedMeals)
            {
                var recipeItem = Instantiate(recipeItemDisplayPrefab, recipeSectionRecipesContainer.transform);
                var recipeDisplay = recipeItem.GetComponent<RecipeItemDisplay>();
                // Entries start at half alpha and rise to full alpha only when no ingredient is
                // missing.
                recipeItem.GetComponent<CanvasGroup>().alpha = 0.5f;

                recipeOptions.Add(recipeItem.GetComponent<ButtonMivoza>());

                index++;
                
                bool missingIngredient = false;
                
                foreach (var ingredient in meal.GetIngredients())
                {
                    if (IsMissingIngredient(ingredient))
                    {
                        missingIngredient = true;
                        break;
                    }
                }

                if (!missingIngredient)
                {
                    recipeItem.GetComponent<CanvasGroup>().alpha = 1;
                }
                
                // A recipe that cannot be made gets an empty click handler. A makeable one, when
                // clicked, fades its detail text out, copies the recipe's ingredients into pot,
                // fills the title, description, xp, colour and icon, refreshes the pot and scales
                // back in.
                recipeDisplay.PopulateFromMeal(meal, missingIngredient ? m => { } : m =>
                {
                    // Update text with a nice delay
                    Co.Animate(0.15f, f =>
                    {
                        recipeTitle.transform.SetScaleXY(1 - f);
                        recipeDescription.transform.SetScaleXY(1 - f);
                        recipeXpGained.transform.SetScaleXY(1 - f);
                        recipeIcon.transform.SetScaleXY(1 - f);
                    }, Co.Ease.In).Then(() =>
                    {
                        // Replacing pot with the recipe's list lets UpdatePotSection match this
                        // recipe and set selectedMeal.
                        pot = m.GetIngredients();
                        recipeTitle.text = m.GetName();
                        recipeDescription.text = m.GetDescription();
                        // xp is floored for display, so 12.7 shows as +12xp.
                        recipeXpGained.text = $"+{m.xpGained.FloorToInt()}xp";
                        recipeBackingCircle.color = recipeItem.GetComponent<RecipeItemDisplay>().bgColor;
                        m.GetIcon(sprite => { recipeIcon.sprite = sprite; });
                        UpdatePotSection();
                    }).Animate(0.2f, f =>
                    {
                        recipeTitle.transform.SetScaleXY(f);
                        recipeDescription.transform.SetScaleXY(f);
                        recipeXpGained.transform.SetScaleXY(f);
                        recipeIcon.transform.SetScaleXY(f);
                    }, Co.Ease.OutElastic);

                    showMiddlePanel = true;
                });
            }

            // Setup controller selected stuff for recipes
            for (int i = 0; i < recipeOptions.Count; i++)
            {
                // Entries sit in a grid of four columns. For example, index 6 is row 1, column 2,
                // so its up link goes to index 2 and its left link to index 5.
                var column = i % 4;
                var row = Mathf.FloorToInt(i / 4f);

                if (i == 0)
                {
                    // The first entry is reached by moving down from the make-a-meal button.
                    makeAMealButton.SetSelectOnDown(recipeOptions[i]);
                }
                if (row == 0)
                {
                    recipeOptions[i].SetSelectOnUp(makeAMealButton);
                }

                if (row > 0)
                {
                    recipeOptions[i].SetSelectOnUp(recipeOptions[i - 4]);
                }
                
                if (i < recipeOptions.Count - 5)
                {
                    recipeOptions[i].SetSelectOnDown(recipeOptions[i + 4]);
                }
                
                // Left-edge entries link left to the Recipes tab, and right-edge entries link
                // right to the cook button. The neighbour links set below then apply to inner
                // cells.
                if (column == 0)
                {
                    recipeOptions[i].SetSelectOnLeft(recipesTabButton);
                }
                
                if (column == 3)
                {
                    recipeOptions[i].SetSelectOnRight(cookButton);
                }
                
                // Try to select the right one
                if (column < 3 && i < recipeOptions.Count - 1)
                {
                    // Links right to the next entry unless this is the last column or the last
                    // entry.
                    recipeOptions[i].SetSelectOnRight(recipeOptions[i + 1]);
                }
                if (column > 0)
                {
                    recipeOptions[i].SetSelectOnLeft(recipeOptions[i - 1]);
                }

                if (i == recipeOptions.Count - 1)
                {
                    // The last entry always links right to the cook button, even when it ends a
                    // row early.
                    recipeOptions[i].SetSelectOnRight(cookButton);
                }
            }
            
            // Hook up the left-to-right
            if (recipeOptions.Any())
            {
                // Moving left from the cook button lands on the last recipe entry.
                cookButton.SetSelectOnLeft(recipeOptions.Last());
            }
            
            Co.DoForDuration(1f, () =>
            {
                recipesSection.GetComponentInChildren<AdditionalScroll>().GetComponent<Scrollbar>().value = 0;
            });
            
            UpdatePotSection();

            // Waits until the destroyed entries are gone and only the new ones remain before
            // wiring keyboard navigation.
            Co.WaitUntil(() => recipeSectionRecipesContainer.GetComponentsInChildren<RecipeItemDisplay>().Length == orderedUnlockedMeals.Count).Then(UpdateKeyboardNavigation);
        }

        /// <summary>
        /// Returns true when the pot level is too low for the ingredient, when the inventory lacks
        /// it, or when the inventory stack is below the amount asked for. For example, a recipe
        /// needing 3 of crop 2 with 2 in the bag counts as missing.
        /// </summary>
        private bool IsMissingIngredient(Ingredient ingredient)
        {
            if (ingredient.GetLevelRequiredForCooking() > GetCookingPotLevel())
            {
                return true;
            }

            // The ContainsItem check comes first, so the stack lookups after it run only for items
            // the inventory holds.
            return !Inventory.ContainsItem(ingredient) ||
                   ingredient is Crop crop && Inventory.GetItem<Crop>(ingredient.id).stackCount < ingredient.stackCount ||
                   ingredient is Fish fish && Inventory.GetItem<Fish>(ingredient.id).stackCount < ingredient.stackCount;
        }

        /// <summary>
        /// Hides the cooked view first. On the Make tab it shows the chosen ingredient and enables
        /// or dims plus, minus and cook. On the Recipes tab it names the unlocked recipe the pot
        /// matches exactly. Both paths then draw pot[i] into slot i and blank slots from pot.Count
        /// up to 4.
        /// </summary>
        void UpdatePotSection()
        {
            cookedMode.SetActive(false);

            if (activeTab == Tab.Make)
            {
                makeMode.SetActive(true);
                recipeMode.SetActive(false);
                ingredientIcon.enabled = activeIngredient != null;
                ingredientTitle.enabled = activeIngredient != null;
                
                if (activeIngredient != null)
                {
                    ingredientTitle.text = activeIngredient.name;
                    ingredientIcon.sprite = ingredientIconSprite;
                }
                
                // An upgrade is needed only when an ingredient is chosen and its level requirement
                // exceeds the pot level.
                var isUpgradeNeeded = activeIngredient != null && GetCookingPotLevel() < activeIngredient.GetLevelRequiredForCooking();
                
                upgradeNeededText.gameObject.SetActive(isUpgradeNeeded);
                plusIngredientButton.gameObject.SetActive(!isUpgradeNeeded);
                minusIngredientButton.gameObject.SetActive(!isUpgradeNeeded);
                cookButton.GetComponent<CanvasGroup>().alpha = isUpgradeNeeded ? 0.25f : 1;

                // Mostly mirrors the refusals in PlusIngredientClicked, so the plus button dims
                // when a press would do nothing. The ?? -1 makes an ingredient not yet in the pot
                // count as below any stack of zero or more.
                var validPlusIngredientOption = pot.Sum(ingredient => ingredient.stackCount) < 10 && activeIngredient != null && activeIngredient.stackCount > 0 && GetCookingPotLevel() >= activeIngredient.GetLevelRequiredForCooking() && (pot.Count < ingredientSlots.Count || (pot.Count == ingredientSlots.Count && pot.Any(potIngredient => potIngredient.name == activeIngredient.name))) && (pot.FirstOrDefault(x => x.name == activeIngredient.name)?.stackCount ?? -1) < activeIngredient.stackCount;
                plusIngredientButton.GetComponent<Image>().color = validPlusIngredientOption ? Color.white : Color.white.WithAlpha(0.5f);

                // Minus is valid only when the chosen ingredient is already in the pot and the pot
                // level allows it.
                var validMinusIngredientOption = activeIngredient != null && GetCookingPotLevel() >= activeIngredient.GetLevelRequiredForCooking() && pot.Any(potIngredient => potIngredient.name == activeIngredient.name);
                minusIngredientButton.GetComponent<Image>().color = validMinusIngredientOption ? Color.white : Color.white.WithAlpha(0.5f);

                // Fix up the selection
                itemDisplays[3].GetComponent<ButtonMivoza>().SetSelectOnRight(isUpgradeNeeded ? null : cookButton);
                // Displays 3, 7 and 9 lose their right link to the cook button while an upgrade is
                // needed.
                itemDisplays[7].GetComponent<ButtonMivoza>().SetSelectOnRight(isUpgradeNeeded ? null : cookButton);
                itemDisplays[9].GetComponent<ButtonMivoza>().SetSelectOnRight(isUpgradeNeeded ? null : cookButton);
                if (activeIngredient != null)
                {
                    // Moving left from the cook button returns to the display of the chosen
                    // ingredient.
                    cookButton.SetSelectOnLeft(itemDisplays.ToList().Find(item => item.item != null && item.item == activeIngredient)?.GetComponent<ButtonMivoza>());
                }
            }
            else if (activeTab == Tab.Recipes)
            {
                makeMode.SetActive(false);
                recipeMode.SetActive(true);
                cookButton.GetComponent<CanvasGroup>().alpha = 1;

                Meal meal = null;
                // Both the pot and each recipe are sorted by a key that puts crops at 0 to 4 and
                // fish at 5 to 9. This way a pot filled in any order can be compared position by
                // position.
                var orderedPot = pot.OrderBy(x => x.id + (x is Fish ? 5 : 0)).ToList();
                
                foreach (var m in unlockedMeals)
                {
                    // Recipes with no requirements, or above the current pot level, are never
                    // matched.
                    if (m.requirements == null || m.requirements.cookingPotLevel > GetCookingPotLevel()) continue; 
                    
                    var orderedMealIngredients = m.GetIngredients().OrderBy(x => x.id + (x is Fish ? 5 : 0)).ToList();
                    var matches = true;

                    // Recipes with a different number of entries are skipped, and meal stays unset
                    // for them.
                    if (orderedPot.Count == orderedMealIngredients.Count)
                    {
                        for (var i = 0; i < orderedMealIngredients.Count; i++)
                        {
                            // Both the name and the stack count must agree. For example, 2 of crop
                            // 1 does not match a recipe asking for 3.
                            if (orderedMealIngredients[i].name != orderedPot[i].name || !Equals(orderedMealIngredients[i].stackCount, orderedPot[i].stackCount))
                            {
                                matches = false;
                                break;
                            }
                        }

                        if (matches)
                        {
                            meal = m;
                            break;
                        }
                    }
                }

                if (meal == null)
                {
                    // With no match, Meal.unknown is shown and becomes selectedMeal.
                    meal = Meal.unknown;
                }
                
                recipeTitle.text = meal.GetName();
                recipeDescription.text = meal.GetDescription();
                recipeXpGained.text = $"+{meal.xpGained.FloorToInt()}xp";
                meal.GetIcon(sprite => { recipeIcon.sprite = sprite; });
                
                selectedMeal = meal;
            }
            
            for (int i = 0; i < pot.Count; i++)
            {
                var ingredient = pot[i];
                var slot = ingredientSlots[i];
                
                // The icon arrives through a callback, so slot is captured fresh on each
                // iteration. Child Image 1 holds the icon.
                ingredient.GetIcon(sprite =>
                {
                    slot.GetComponentsInChildren<Image>(true)[1].gameObject.SetActive(true);
                    slot.GetComponentsInChildren<Image>(true)[1].sprite = sprite;
                });
                slot.GetComponentInChildren<TextMeshProUGUI>(true).gameObject.SetActive(true);
                slot.GetComponentInChildren<TextMeshProUGUI>(true).text = ingredient.stackCount.ToString();
            }

            // Slots past the pot's entries have their icon and count hidden.
            for (int i = pot.Count; i < 4; i++)
            {
                var fakepot = ingredientSlots[i];
                fakepot.GetComponentsInChildren<Image>(true)[1].gameObject.SetActive(false);
                fakepot.GetComponentInChildren<TextMeshProUGUI>(true).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Removes count batches of the pot from the inventory, records the meal id, unlocks it if
        /// new and empties the pot. Then two animation chains run side by side: one dips the music
        /// around the cooking sound, the other runs the reveal. The reveal ends with activeTab set
        /// to Cooking and the first duck preview focused, while ingredient icons drop into the pot.
        /// </summary>
        void Cook(int count)
        {
            if (pot.Count == 0) return;
            // In tutorial mode only a single entry with a stack of 3 can be cooked.
            if (tutorial && (pot.Count != 1 || pot[0].stackCount != 3)) return;

            // The meal is worked out from the pot contents and the pot level, not taken from
            // selectedMeal.
            var meal = Meal.FromIngredients(pot, GetCookingPotLevel());

            SaveData.profile.AddCookingId(meal.id);

            activeIngredient = null;
            
            foreach (var ingredient in pot)
            {
                // Each entry is removed count times its stack; for example, 2 of crop 1 with count
                // 3 removes 6.
                Inventory.RemoveItems(ingredient, ingredient.stackCount * count);
            }

            // A copy keeps the contents after pot.Clear, for the serving count and the falling
            // icons.
            var cookedPot = new List<Ingredient>();
            cookedPot.AddRange(pot);
            pot.Clear();
            UpdateIngredientCounts();
            
            if (activeTab == Tab.Make)
            {
                UpdateMakeSection();
            }
            
            // The close button stays hidden while the cooked sequence runs.
            closeButton.gameObject.SetActive(false);

            activeMeal = meal;
            var newRecipe = false;

            // Only ids below 20 are added to the unlocked list, and only when not already present.
            // The check compares ids because unlockedMeals builds new Meal objects each time.
            if (activeMeal.id < 20 && unlockedMeals.All(m => m.id != meal.id))
            {
                SaveData.profile.unlockedRecipes.Add(activeMeal.id);
                newRecipe = true;
            }
            
            // For ids 20 to 29 the servings equal the first pot entry's stack, so 4 of one crop
            // gives 4. Otherwise they equal count.
            if (activeMeal.id is >= 20 and <= 29)
            {
                activeMealQuantity = cookedPot[0].stackCount;
            }
            else
            {
                activeMealQuantity = count;
            }
            
            addedToInventoryText.enabled = false;
            resetFocusAfterCookingDistance = rightBox.transform.position.x - (rightBox.rect.size.x / 2) - Screen.width / 2f;

            cookedModeUI.newRecipe.alpha = 0;
            
            // Captured now as a start value and read again later in the chain, after cookedMode
            // has been activated.
            var mealIconEndPosition = cookedModeUI.mealIcon.transform.position;
            cookedModeUI.addToInventoryButton.GetComponent<CanvasGroup>().alpha = 0;

            // Set while the meal icon is loading; the reveal waits for it to clear before
            // animating the pot.
            bool waitingForIcons = false;
            
            // After 0.5 s the music dips over 0.4 s and the cooking sound plays. Then, 3.5 s
            // later, Music.Dip is driven again over 0.5 s.
            Co.Wait(0.5f)
            .Animate(0.4f, f =>
            {
                Music.Dip(f.Lerp(1f, 0f));
            }, Co.Ease.Linear)
            .Then(() =>
            {
                SFX.PlayClip(cookingSound, false);
            }).Wait(3.5f)
            .Animate(0.5f, Music.Dip, Co.Ease.Linear);
            
            // The first step fades out the current mode and the shared pot UI over 0.2 s before
            // swapping to the cooked view.
            Co.Animate(0.2f, f =>
            {
                if (activeTab == Tab.Make)
                {
                    makeMode.GetComponent<CanvasGroup>().alpha = 1 - f;
                }

                if (activeTab == Tab.Recipes)
                {
                    recipeMode.GetComponent<CanvasGroup>().alpha = 1 - f;
                }
                
                recipeMakeShared.GetComponent<CanvasGroup>().alpha = 1 - f;
            }, Co.Ease.Linear).Then(() =>
            {
                UpdatePotSection();

                // The left section stops taking input while the cooked view is shown.
                leftSection.GetComponent<CanvasGroup>().interactable = false;
                makeMode.SetActive(false);
                recipeMode.SetActive(false);
                
                ingredientSlots.ForEach(slot => slot.SetActive(false));

                cookButton.gameObject.SetActive(false);
                cookButton.GetComponent<CanvasGroup>().alpha = 1;

                waitingForIcons = true;
                
                // Every cookedModeUI element starts hidden or at scale 0 so later steps can bring
                // each one in.
                activeMeal.GetIcon(sprite =>
                {
                    cookedModeUI.mealName.text = activeMeal.name;
                    cookedModeUI.mealDescription.text = activeMeal.description;
                    cookedModeUI.mealIcon.sprite = sprite;
                    cookedModeMealSmallIcon.sprite = sprite;
                    
                    cookedModeUI.mealName.color = cookedModeUI.mealName.color.WithAlpha(0);
                    cookedModeUI.mealDescription.color = cookedModeUI.mealDescription.color.WithAlpha(0);
                    cookedModeUI.mealQuantity.text = $"{activeMealQuantity} left!";
                    cookedModeUI.mealQuantity.color = cookedModeUI.mealQuantity.color.WithAlpha(0);
                    cookedModeUI.backingCircle.transform.SetScaleXY(0);
                    cookedModeUI.mealIcon.transform.SetScaleXY(0);
                    cookedModeMealSmallIcon.SetAlpha(0);
                    
                    // hungerRestored is shown as a floored percentage on both lines, so 0.256
                    // gives +25%.
                    cookedModeUI.energyText.text = $"+{Mathf.Floor(meal.hungerRestored * 100)}%";
                    cookedModeUI.hungerText.text = $"+{Mathf.Floor(meal.hungerRestored * 100)}%";
                    
                    cookedModeUI.energyIcon.color = cookedModeUI.energyIcon.color.WithAlpha(0);
                    cookedModeUI.hungerIcon.color = cookedModeUI.hungerIcon.color.WithAlpha(0);
                    cookedModeUI.energyText.color = cookedModeUI.energyText.color.WithAlpha(0);
                    cookedModeUI.hungerText.color = cookedModeUI.hungerText.color.WithAlpha(0);

                    cookedModeUI.descriptionBg.SetAlpha(0);
                    
                    cookedModeUI.cookingPot.color = Color.clear;
                    cookedMode.GetComponent<CanvasGroup>().alpha = 1;
                    cookedMode.SetActive(true);
                    
                    waitingForIcons = false;
                });
            }).Then(() =>
            {
                // The left side is only there to show the stuff you need to fling to cook the recipe. Seems like a contradiction to
                // keep it there while viewing the actual food, as well as the many options to choose from for duck feed.
                showLeftPanel = false;
                // With only the middle panel shown, targetX becomes -245.
                showMiddlePanel = true;
                showRightPanel = false;
            }).WaitUntil(() => waitingForIcons == false)
            
            // Start animating the cooking tool
            .Animate(0.2f, f => 
            {
                // The pot fades in over 0.2 s before its animator starts.
                cookedModeUI.cookingPot.color = Color.white.WithAlpha(f);
            }, Co.Ease.Out).Then(() =>
            {
                cookedModeUI.cookingPotAnimator.Play("CookingPot_Cooking");
            }).Wait(1.5f).Then(() =>
            {
                // Re-reads the icon's resting position now that the cooked view is active.
                mealIconEndPosition = cookedModeUI.mealIcon.transform.position;
                cookedModeUI.cookingPotAnimator.CrossFade("CookingPot_Fire", 0.01f);
            }).Wait(1f).Animate(0.5f, f =>
            {
                // The icon rises from the pot to 100 units above its resting position while
                // growing to half scale, then drops into place and reaches full scale.
                cookedModeUI.mealIcon.transform.position = f.Lerp(cookedModeUI.cookingPot.transform.position, mealIconEndPosition + Vector3.up * 100);
                cookedModeUI.mealIcon.transform.SetScaleXY(f * 0.5f);
                cookedModeUI.mealIcon.color = Color.white.WithAlpha(f);
            }, Co.Ease.Out).Animate(0.3f, f =>
            {
                cookedModeUI.mealIcon.transform.position = f.Lerp(mealIconEndPosition + Vector3.up * 100, mealIconEndPosition);
                cookedModeUI.mealIcon.transform.SetScaleXY(0.5f + f * 0.5f);
            }, Co.Ease.In).Then(() =>
            {
                // The backing colour comes from the first recipe display's per-level list. Ids
                // below 20 use index id / 4 (id 13 gives 3), and ids 20 and above use 0. Without a
                // recipe display, a fixed hex colour is used.
                var recipeDisplay = recipeSectionRecipesContainer.GetComponentInChildren<RecipeItemDisplay>();
                
                var bgColor = "7D7D7D".HexToColor();
                if (recipeDisplay)
                {
                    var colorList = recipeSectionRecipesContainer.GetComponentInChildren<RecipeItemDisplay>().backColoursByCookingPotLevel;
                    var colorIndex = activeMeal.id >= 20 ? 0 : Mathf.Floor(activeMeal.id / 4);
                    bgColor = colorList[(int)colorIndex];
                }

                cookedModeUI.backingCircle.color = bgColor;
            }).Animate(0.2f, f =>
            {
                cookedModeUI.backingCircle.transform.SetScaleXY(f);
            }, Co.Ease.OutElastic).Wait(0.3f)
            .Animate(0.2f, f => 
            {
                cookedModeUI.mealName.SetAlpha(f);
                cookedModeUI.mealDescription.SetAlpha(f);
                cookedModeUI.mealQuantity.SetAlpha(f);
                cookedModeUI.energyText.SetAlpha(f);
                cookedModeUI.hungerText.SetAlpha(f);
                cookedModeUI.energyIcon.SetAlpha(f);
                cookedModeUI.hungerIcon.SetAlpha(f);
                cookedModeUI.cookingPot.color = Color.white.WithAlpha(1 - f);
                cookedModeUI.descriptionBg.SetAlpha(f);
                cookedModeMealSmallIcon.SetAlpha(f);
            }, Co.Ease.Linear).Then(() =>
            {
                // Middle and right panels shown gives a targetX of -490, with the duck chooser in
                // view.
                showLeftPanel = false;
                showMiddlePanel = true;
                showRightPanel = true;
                chooseDuckPanel.gameObject.Activate();

                if (newRecipe)
                {
                    Co.Animate(0.4f, f =>
                    {
                        cookedModeUI.newRecipe.alpha = f;
                        cookedModeUI.newRecipe.transform.SetScaleXYZ(f.Lerp(1.5f, 1f));
                        cookedModeUI.newRecipe.transform.SetRotation(f.Lerp(-10f, 10f));
                    }, Co.Ease.In);
                }

                // Certain meal ids each set one profile flag the first time they are cooked in
                // this step.
                if (activeMeal.id == 7)
                {
                    SaveData.profile.cookedTacos = true;
                }

                if (activeMeal.id == 10)
                {
                    SaveData.profile.cookedCocktail = true;
                }

                if (activeMeal.id == 12)
                {
                    SaveData.profile.cookedPie = true;
                }

                if (activeMeal.id == 19)
                {
                    SaveData.profile.cookedPlatter = true;
                }
            }).Animate(0.2f, f =>
            {
                cookedModeUI.addToInventoryButton.GetComponent<CanvasGroup>().alpha = f;
            }, Co.Ease.Linear).Then(() =>
            {
                // Duck previews are refreshed for the meal before feeding or bagging starts.
                duckChooser.UpdateDuckPreviews(activeMeal);
                
                cookedModeUI.addToInventoryButton.onClick.RemoveAllListeners();
                cookedModeUI.addToInventoryButton.onClick.AddListener(() =>
                {
                    // Clicks are ignored while a duck is chomping or once no meal is left.
                    if (activeMeal == null || DuckPreviewCooking.chomping) return;
                    
                    Inventory.AddItem(activeMeal);
                    activeMealQuantity -= 1;

                    if (activeMealQuantity == 0)
                    {
                        activeMeal = null;
                        ResetPopupAfterCooking();
                    }
                    else
                    {
                        cookedModeUI.mealQuantity.text = $"{activeMealQuantity} left!";
                    }
                });

                // previousTab keeps Make or Recipes for later. With activeTab set to Cooking,
                // Update's tab-specific Cancel, Select and cook-all handling no longer applies.
                previousTab = activeTab;
                activeTab = Tab.Cooking;
                UpdateKeyboardNavigation();

                // The first duck preview takes focus, and the bag button and every preview link to
                // each other horizontally.
                var firstDuck = duckChooser.content.GetComponentsInChildren<DuckPreview>()[0];
                firstDuck.GetComponent<ButtonMivoza>().Select();
                
                bagButton.SetSelectOnRight(firstDuck.GetComponent<ButtonMivoza>());
                
                foreach (var preview in duckChooser.content.GetComponentsInChildren<DuckPreview>())
                {
                    preview.GetComponent<ButtonMivoza>().SetSelectOnLeft(bagButton);
                }
            });

            // count is reused from here on as the running index of dropped icons.
            count = 0;
            var total = cookedPot.Sum(x => x.stackCount);
            foreach (var ingredient in cookedPot)
            {
                for (int i = 0; i < ingredient.stackCount; i++)
                {
                    var iconObject = Instantiate(new GameObject(), cookedModeUI.cookingPot.transform);
                    var icon = iconObject.AddComponent<Image>();
                    // Each 100 by 100 icon starts at y 400 above the pot, with a random x offset
                    // from -30 up to 29.
                    icon.transform.localPosition = new Vector3(UnityEngine.Random.Range(-30, 30), 400, 0);
                    icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 100);
                    icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);
                    
                    ingredient.GetIcon(sprite =>
                    {
                        icon.sprite = sprite;
                    });

                    icon.enabled = false;
                    // Start times spread from 0.4 s towards 1.2 s by icon index; with 4 icons they
                    // start at 0.4, 0.6, 0.8 and 1.0 s.
                    var time = 0.4f + (count / (float)total) * 0.8f;
                    Co.Wait(time).Then(() => {icon.enabled = true;}).Animate(0.5f, f =>
                    {
                        // Each icon falls from 400 to 200 over 0.5 s and fades out in the second
                        // half; at f 0.75 its alpha is 0.5.
                        icon.transform.localPosition = new Vector3(icon.transform.localPosition.x, f.Lerp(400, 200));
                        if (f > 0.5f)
                        {
                            icon.color = Color.white.WithAlpha(1 - 2 * (f - 0.5f));
                        }
                    }, Co.Ease.In).Then(() =>
                    {
                        // Each icon's object is destroyed once its fall ends.
                        Destroy(iconObject);
                    });

                    count += 1;
                }
            }
        }
        
        /// <summary>
        /// The resetting flag stops a second call from queuing another reset. After 0.6 s the
        /// panels reset, and 0.4 s later focus is placed.
        /// </summary>
        void ResetPopupAfterCooking()
        {
            if (resetting) return;
            
            resetting = true;

            Co.Wait(0.6f).Then(ResetPanelsAfterCooking).Wait(0.4f).Then(SelectAfterCooking);
        }

        /// <summary>
        /// Quantity sorts by live inventory stack from high to low, Type puts crops before fish by
        /// id, and Name sorts alphabetically. Any other key returns the list unchanged.
        /// </summary>
        List<Ingredient> SortIngredients(List<Ingredient> ingredients, string sortValueString)
        {
            switch (sortValueString)
            {
                case "Quantity":
                    return ingredients.OrderByDescending(x =>
                    {
                        if (x is Crop)
                        {
                            return Inventory.GetItem<Crop>(x.id)?.stackCount ?? 0;
                        }
                        return Inventory.GetItem<Fish>(x.id)?.stackCount ?? 0;
                    }).ToList();
                case "Type":
                    return ingredients.OrderBy(x => x is Crop ? x.id : x.id + 5).ToList();
                case "Name":
                    return ingredients.OrderBy(x => x.name).ToList();
            }

            return ingredients;
        }

        /// <summary>
        /// The Ingredients key takes the first ingredient in Type order and subtracts a tenth of
        /// its stack. With the same first ingredient, recipes needing more of it come first: 3 of
        /// crop 1 scores 0.7, and 1 of crop 1 scores 0.9.
        /// </summary>
        List<Meal> SortRecipes(List<Meal> recipes, string sortValueString)
        {
            switch (sortValueString)
            {
                case "Default":
                    return recipes.OrderBy(x => x.id).ToList();
                case "Name":
                    return recipes.OrderBy(x => x.GetName()).ToList();
                case "Ingredients":
                    return recipes.OrderBy(recipe =>
                    {
                        var x = SortIngredients(recipe.GetIngredients(), "Type")[0];
                        return x.id + (x is Fish ? 5 : 0) - x.stackCount * 0.1f;
                    }).ToList();
            }

            return recipes;
        }

        /// <summary>
        /// Plays the chomp, and in the chomp callback restores sleepiness and hunger. It adds
        /// energy xp up to the duck's max, gives the same xp to six other stats for ultra-seed
        /// meals, records the meal and takes one serving.
        /// </summary>
        void FeedMealToDuck(Duck duck)
        {
            if (activeMeal == null || DuckPreviewCooking.chomping) return;

            var preview = (DuckPreviewCooking) duckChooser.GetDuckPreview(duck);
            SFX.PlayClip(chompSound);
        
            preview.Chomp(() =>
            {
                duck.attributes.AddSleepiness(activeMeal.hungerRestored);
                duck.attributes.AddHunger(activeMeal.hungerRestored);

                var maxXp = DuckChooser.MaxEnergyXp(duck, dataFinder);
                var initial = duck.stats.energy.level;
                // xp is limited to the room left below the cap: a max of 100, current 90 and a
                // meal giving 25 adds 10.
                var xpToAdd = Mathf.Min(maxXp - duck.stats.energy.xp, activeMeal.xpGained);
                duck.stats.energy.xp += xpToAdd;
                if (activeMeal.isUltraSeed)
                {
                    duck.stats.running.xp += xpToAdd;
                    duck.stats.swimming.xp += xpToAdd;
                    duck.stats.flying.xp += xpToAdd;
                    duck.stats.climbing.xp += xpToAdd;
                    duck.stats.jumping.xp += xpToAdd;
                    duck.stats.balancing.xp += xpToAdd;
                }

                if (xpToAdd > 0.01f)
                {
                    // A rise in energy level plays the level sound, otherwise the xp sound; gains
                    // of 0.01 or less stay silent.
                    SFX.PlayClip(duck.stats.energy.level > initial ? levelSound : xpSound);
                }

                // The first meal for a duck creates its list, and later meals are appended.
                if (mealsFedToDucks.ContainsKey(duck.id))
                {
                    mealsFedToDucks[duck.id].Add(activeMeal);
                }
                else
                {
                    mealsFedToDucks[duck.id] = new List<Meal>(){activeMeal};
                }
                
                activeMealQuantity -= 1;

                if (activeMealQuantity == 0)
                {
                    activeMeal = null;
                    ResetPopupAfterCooking();
                }
                else
                {
                    duckChooser.UpdateDuckPreviews(activeMeal);
                    // The child text at index 2 of cookedMode is the one updated with the servings
                    // left.
                    cookedMode.GetComponentsInChildren<TextMeshProUGUI>(true)[2].text = $"{activeMealQuantity} left!";
                }
            });
        }

        int GetCookingPotLevel()
        {
            // Never below 1, whatever the shop level lookup returns.
            return Mathf.Max(dataFinder.FindShopLevel(FlockBuildingDataFinder.Shop.CookingPot), 1);
        }

        private void UpdateKeyboardNavigation()
        {
        }
        
        /// <summary>
        /// Sprite from the last clicked ingredient display, shown on the Make side of the pot
        /// section.
        /// </summary>
        private Sprite ingredientIconSprite;
        
        private float heightValue;
        private float heightValueVelocity;
        /// <summary>
        /// Middle section height when the cook-all button is fully shown; the collapsed height is
        /// 840.
        /// </summary>
        private float middleSectionMaxHeight => 960;
        public CanvasGroup cookAllButton;
        public TextMeshProUGUI cookAllLabel;
        
        private void OnCloseClicked()
        {
            if (tutorial) return;
            PopupManager.Close(false);
        }

        /// <summary>
        /// Switching tab hides the middle panel until something new is picked.
        /// </summary>
        private void OnRecipesTabClicked()
        {
            if (tutorial) return;
            activeTab = Tab.Recipes;
            showMiddlePanel = false;
            UpdateUI();
        }

        private void OnMakeTabClicked()
        {
            activeTab = Tab.Make;
            showMiddlePanel = false;
            UpdateUI();
        }

        private void OnCookbookTabClicked()
        {
            if (tutorial) return;
            activeTab = Tab.Cookbook;
            showMiddlePanel = false;
            UpdateUI();
        }

        /// <summary>
        /// Returns to the Make tab and focuses whatever lies to the right of the Make tab button.
        /// </summary>
        private void OnMakeAMealClicked()
        {
            activeTab = Tab.Make;
            showMiddlePanel = false;
            makeTabButton.FindSelectableOnRight().Select();
            UpdateUI();
        }

        /// <summary>
        /// Refuses in tutorial mode or when the ingredient is not in the pot. Taking the last unit
        /// removes the entry, which shifts later entries one slot left.
        /// </summary>
        private void MinusIngredientClicked()
        {
            if (tutorial) return;
            if (activeIngredient == null || GetCookingPotLevel() < activeIngredient.GetLevelRequiredForCooking() || pot.Count > ingredientSlots.Count || pot.All(potIngredient => potIngredient.name != activeIngredient.name)) return;
            var potIngredient = pot.First(potIngredient => potIngredient.name == activeIngredient.name);
            potIngredient.stackCount -= 1;
            
            if (potIngredient.stackCount <= 0)
            {
                pot.Remove(potIngredient);
            }
            else
            {
                // Only an entry that remains gets the squash animation on its slot's count.
                var ingredientSlot = ingredientSlots[pot.IndexOf(potIngredient)];
                Co.Animate(0.2f, f =>
                {
                    ingredientSlot.GetComponentInChildren<TextMeshProUGUI>().transform.SetScaleXY(1 + f * 0.3f);
                }, Co.Ease.Squash);
            }
            
            UpdatePotSection();
        }

        private void OnCookClicked()
        {
            Cook(1);
        }

        /// <summary>
        /// Cooks as many batches as selectedMeal allows; UpdatePotSection sets selectedMeal on the
        /// Recipes tab.
        /// </summary>
        private void OnCookAllClicked()
        {
            Cook(selectedMeal.MaxMealCount());
        }
        
        /// <summary>
        ///  For controller support where after cooking a meal you need to select a new ingredient or recipe
        /// </summary>
        private void SelectAfterCooking()
        {
            if (activeTab == Tab.Make)
            {
                if (activeIngredient == null || activeIngredient.stackCount == 0)
                {
                    // The first display with a CanvasGroup alpha above 0.55 counts as selectable;
                    // otherwise focus falls back to the Make tab button.
                    var first = itemDisplays.ToList().Find(x => x.GetComponent<CanvasGroup>().alpha > 0.55f);
                    if (first)
                    {
                        Debug.Log("Item display");
                        first.GetComponent<ButtonMivoza>().Select();
                    }
                    else
                    {
                        Debug.Log("Make tab select");
                        makeTabButton.Select();
                    }
                }
                else
                {
                    Debug.Log("Find item display");
                    // With a chosen ingredient that still has stock, focus returns to its display.
                    itemDisplays.ToList().Find(x => x.item == activeIngredient).GetComponent<ButtonMivoza>().Select();
                }
            }
            else
            {
                // Outside the Make tab, focus goes to the make-a-meal button without a sound.
                makeAMealButton.SelectWithoutSound();
            }
        }
        
        #region Nested types
        
        /// <summary>
        /// Widgets that Cook's reveal sequence animates, plus the button that puts servings into
        /// the inventory.
        /// </summary>
        [Serializable]
        public class CookedModeUI
        {
            public Image backingCircle;
            public Image descriptionBg;
            public Image mealIcon;
            public Image energyIcon;
            public Image hungerIcon;
            public Image cookingPot;
            public TextMeshProUGUI mealName;
            public TextMeshProUGUI mealDescription;
            public TextMeshProUGUI mealQuantity;
            public TextMeshProUGUI energyText;
            public TextMeshProUGUI hungerText;
            public Animator cookingPotAnimator;
            public ButtonMivoza addToInventoryButton;
            public CanvasGroup newRecipe;
        }

        /// <summary>
        /// Cooking is set only while the post-cook view is shown.
        /// </summary>
        public enum Tab
        {
            Make,
            Recipes,
            Cooking,
            Cookbook
        }
        #endregion

        /// <summary>
        /// SmoothDamp state for the container's x position, carried between frames.
        /// </summary>
        private float containerVelocity;
        /// <summary>
        /// SmoothDamp states for the left, middle and right panel alphas, in x, y and z.
        /// </summary>
        private Vector3 panelAlphaVelocities;

        public AudioClip xpSound;
        public AudioClip levelSound;
        public AudioClip chompSound;
        public AudioClip cookingSound;

        /// <summary>
        /// The recipe the pot currently matches on the Recipes tab, or Meal.unknown; it drives the
        /// cook-all label and count.
        /// </summary>
        private Meal selectedMeal;
        public CookedModeUI cookedModeUI;
        public Image cookedModeMealSmallIcon;
        private Tab previousTab;

        private void LinkPreviewToCookButton(DuckPreview preview)
        {
            // Moving left from the preview goes to the cook button.
            preview.GetComponent<ButtonMivoza>().SetSelectOnLeft(cookButton);
        }

        /// <summary>
        /// Once set, further calls to ResetPopupAfterCooking return without queuing another reset.
        /// </summary>
        private bool resetting;
    }
}
