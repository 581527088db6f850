using System.Collections.Generic;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

namespace Cooking
{
    public partial class CookingUIManager
    {
        private void Start()
        {
            pot = new List<Ingredient>();
            mealsFedToDucks = new Dictionary<int, List<Meal>>();
            dataFinder = GetComponent<FlockBuildingDataFinder>();
            rightBoxStartPosition = rightBox.localPosition;

            // The parts no serialized field holds are the screen's children of the same names.
            recipeIcon = FindChild<Image>(nameof(recipeIcon));
            recipeTitle = FindChild<TextMeshProUGUI>(nameof(recipeTitle));
            recipeDescription = FindChild<TextMeshProUGUI>(nameof(recipeDescription));
            recipeXpGained = FindChild<TextMeshProUGUI>(nameof(recipeXpGained));
            ingredientIcon = FindChild<Image>(nameof(ingredientIcon));
            ingredientTitle = FindChild<TextMeshProUGUI>(nameof(ingredientTitle));
            plusIngredientButton = FindChild<ButtonMivoza>(nameof(plusIngredientButton));
            minusIngredientButton = FindChild<ButtonMivoza>(nameof(minusIngredientButton));
            addedToInventoryText = FindChild<TextMeshProUGUI>(nameof(addedToInventoryText));

            closeButton.onClick.AddListener(OnCloseClicked);
            recipesTabButton.onClick.AddListener(OnRecipesTabClicked);
            makeTabButton.onClick.AddListener(OnMakeTabClicked);
            cookbookTabButton.onClick.AddListener(OnCookbookTabClicked);
            makeAMealButton.onClick.AddListener(OnMakeAMealClicked);
            plusIngredientButton.onClick.AddListener(PlusIngredientClicked);
            minusIngredientButton.onClick.AddListener(MinusIngredientClicked);
            cookButton.onClick.AddListener(OnCookClicked);
            cookAllButton.GetComponent<ButtonMivoza>().onClick.AddListener(OnCookAllClicked);

            // The ducks are listed while the chooser is still shown, so its sort dropdown is set up; the panel then
            // stays hidden until a meal is cooked.
            duckChooser.InitCooking(SaveData.profile.flockDucks.ToArray(), FeedMealToDuck, false);
            duckChooser.content.GetComponentsInChildren<DuckPreview>().ForEach(LinkPreviewToCookButton);
            chooseDuckPanel.gameObject.Deactivate();

            UpdateUI();
        }

        T FindChild<T>(string childName) where T : Component
        {
            return transform.RecursiveFindChild(childName).GetComponent<T>();
        }

        /// <summary>
        /// Puts the panels back the way Cook found them: the tab from before cooking, the left
        /// side and its controls, the pot section, and no duck chooser or cooked meal.
        /// </summary>
        void ResetPanelsAfterCooking()
        {
            activeTab = previousTab;

            showLeftPanel = true;
            showMiddlePanel = false;
            showRightPanel = false;
            chooseDuckPanel.gameObject.Deactivate();

            closeButton.gameObject.SetActive(true);
            leftSection.GetComponent<CanvasGroup>().interactable = true;
            recipeMakeShared.GetComponent<CanvasGroup>().alpha = 1;
            makeMode.GetComponent<CanvasGroup>().alpha = 1;
            recipeMode.GetComponent<CanvasGroup>().alpha = 1;
            ingredientSlots.ForEach(slot => slot.SetActive(true));
            cookButton.gameObject.SetActive(true);

            UpdateUI();
            UpdatePotSection();
            UpdateKeyboardNavigation();

            resetting = false;
        }
    }
}
