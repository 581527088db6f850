using UnityEngine;
using Mivoza;

namespace Cooking
{
    public partial class CookingUIManager
    {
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
