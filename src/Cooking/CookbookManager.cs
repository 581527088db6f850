/*
 * Shows the cooking recipe book as a popup, first closed and then open as a two-page spread. A
 * select press pops the book open at spread 0, and arrow buttons or horizontal input turn one
 * spread at a time. Each page is rebuilt from the saved profile's unlocked recipes, and locked
 * recipes are shown as the unknown meal. A page turn spawns an animation object, and the pages are
 * swapped at set frames of that animation so the new content appears under the turning sheet.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Mivoza;

namespace Cooking
{
    /// <summary>
    /// Displays the recipe list when cooking
    /// </summary>
    public class CookbookManager : MonoBehaviour {
        public GameObject closedBook;
        public GameObject openBook;
        public GameObject bookPageTurnAnimation;
        public Transform pageTurnAnimationParent;
        public List<Sprite> pageTurnAnimationSprites;

        [Header("Left Page")]
        [Space(5)]
        public CanvasGroup leftPage;
        public GameObject cookbookIngredientPrefab;
        public TextMeshProUGUI leftPagePageNumber;
        public Image leftRecipeIcon;
        public TextMeshProUGUI leftRecipeName;
        public GameObject leftIngredientsContainer;
        public Button backArrowButton;

        [Header("Right Page")]
        [Space(5)]
        public CanvasGroup rightPage;

        public TextMeshProUGUI rightPagePageNumber;
        public Image rightRecipeIcon;
        public TextMeshProUGUI rightRecipeName;
        public GameObject rightIngredientsContainer;
        public Button nextArrowButton;

        /// <summary>
        /// Index of the open spread, 0 to pageCount-1. Each spread shows two recipes.
        /// </summary>
        private int pageNumber;
        /// <summary>
        /// These are only true once the horizontal input has come back inside ±0.5. A held stick
        /// therefore turns exactly one spread per push instead of one per frame.
        /// </summary>
        private bool canLeft;
        private bool canRight;
        private const int pageCount = 10;

        /// <summary>
        /// Builds a new list of the 20 meals, ids 0 to 19, on every access. That is two recipes for
        /// each of the ten spreads, so the left page of spread p is index 2p and the right page is
        /// 2p+1.
        /// </summary>
        private List<Meal> allRecipes {
            get {
                return new List<Meal> {
                    new Meal(0),
                    new Meal(1),
                    new Meal(2),
                    new Meal(3),
                    new Meal(4),
                    new Meal(5),
                    new Meal(6),
                    new Meal(7),
                    new Meal(8),
                    new Meal(9),
                    new Meal(10),
                    new Meal(11),
                    new Meal(12),
                    new Meal(13),
                    new Meal(14),
                    new Meal(15),
                    new Meal(16),
                    new Meal(17),
                    new Meal(18),
                    new Meal(19),
                };
            }
        }
        void Start()
        {
            // Treats the last Button found under the open book as its close button, so the order
            // of the buttons in the hierarchy matters.
            openBook.GetComponentsInChildren<Button>().Last().onClick.AddListener(()=>{
                PopupManager.Close();
            });
            backArrowButton.onClick.AddListener(GoBackOnePage);
            nextArrowButton.onClick.AddListener(GoForwardOnePage);

            // The popup always starts with the closed cover showing, and opening it is handled in
            // Update.
            closedBook.SetActive(true);
            openBook.SetActive(false);
            pageNumber = 0;
        }

        void Update()
        {
            
            if (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel))
            {
                PopupManager.Close();
            }

            if (openBook.activeSelf)
            {
                // Turns are gated by the previous frame's canLeft/canRight. A stick already past
                // the threshold when the book opened only turns once it has been released and
                // pushed again.
                if (canLeft && GameInputManager.HorizontalMain() < -0.5f)
                {
                    GoBackOnePage();
                }

                if (canRight && GameInputManager.HorizontalMain() > 0.5f)
                {
                    GoForwardOnePage();
                }
            }
            else if (GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse))
            {
                // Shrinks the cover to nothing over 0.2s, then swaps in the open book at spread 0
                // with both pages filled. It then grows the open book from 0 to full size with an
                // elastic ease.
                Co.Animate(0.2f, (f)=>{
                    closedBook.transform.SetScaleXY(1-f);
                }, Co.Ease.In).Then(()=>{
                    closedBook.SetActive(false);
                    openBook.transform.SetScaleXY(0);
                    openBook.SetActive(true);
                    pageNumber = 0;
                    UpdateOpenBook();
                }).Animate(0.2f, (f)=>{
                    openBook.transform.SetScaleXY(f);
                }, Co.Ease.OutElastic);
            }

            
            // Recomputed after the turn checks so that the next frame sees this frame's input.
            canLeft = GameInputManager.HorizontalMain() > -0.5f;
            canRight = GameInputManager.HorizontalMain() < 0.5f;
        }

        /// <summary>
        /// Updates both pages.
        /// </summary>
        void UpdateOpenBook()
        {
            UpdateLeftPage();
            UpdateRightPage();
        }

        void UpdateLeftPage()
        {
            // I need to get the active recipe from the array
            Meal recipeToShow = allRecipes[pageNumber * 2];
            // The ingredient list below is built from the real recipe before the lock check. A
            // locked recipe still lists its ingredients while its icon and name come from
            // Meal.unknown.
            var isUnlocked = SaveData.profile.unlockedRecipes.Contains(recipeToShow.id);
            // GetComponentsInChildren includes the container's own RectTransform first, so Skip(1)
            // keeps the container and destroys only the previous page's ingredient entries.
            leftIngredientsContainer.GetComponentsInChildren<RectTransform>().Skip(1).ForEach(x=>GameObject.Destroy(x.gameObject));
            // Instantiate ingredients for iteration:
            foreach(Ingredient i in recipeToShow.GetIngredients())
            {
                GameObject ingredientDisplay = Instantiate(cookbookIngredientPrefab, leftIngredientsContainer.transform);
                ingredientDisplay.GetComponentInChildren<TextMeshProUGUI>().text = "x"+i.stackCount.ToString();
                // The sprite is assigned whenever the callback runs, so icons may fill in after
                // the page is shown.
                i.GetIcon(sprite => ingredientDisplay.GetComponentInChildren<Image>().sprite = sprite);
            }
            
            if(!isUnlocked)
            {
                recipeToShow = Meal.unknown;
            }


            recipeToShow.GetCookbookIcon(sprite => leftRecipeIcon.sprite = sprite);
            leftRecipeName.text = recipeToShow.GetName();
            leftPagePageNumber.text = (2*pageNumber+1).ToString();
            // Dims the back arrow to half alpha on the first spread, where GoBackOnePage does
            // nothing.
            backArrowButton.GetComponent<Image>().color = backArrowButton.GetComponent<Image>().color.WithAlpha(pageNumber == 0 ? 0.5f : 1);
            leftPage.gameObject.SetActive(true);
        }

        void UpdateRightPage()
        {
            // I need to get the active recipe from the array
            Meal recipeToShow = allRecipes[pageNumber * 2+1];
            var isUnlocked = SaveData.profile.unlockedRecipes.Contains(recipeToShow.id);

            rightIngredientsContainer.GetComponentsInChildren<RectTransform>().Skip(1).ForEach(x=>GameObject.Destroy(x.gameObject));
            // Instantiate ingredients for iteration:
            foreach(Ingredient i in recipeToShow.GetIngredients())
            {
                GameObject ingredientDisplay = Instantiate(cookbookIngredientPrefab, rightIngredientsContainer.transform);
                ingredientDisplay.GetComponentInChildren<TextMeshProUGUI>().text = "x"+i.stackCount.ToString();
                i.GetIcon(sprite => ingredientDisplay.GetComponentInChildren<Image>().sprite = sprite);
            }
            if(!isUnlocked)
            {
                recipeToShow = Meal.unknown;
            }

            recipeToShow.GetCookbookIcon(sprite => rightRecipeIcon.sprite = sprite);
            rightRecipeName.text = recipeToShow.GetName();
            rightPagePageNumber.text = (2*pageNumber+2).ToString();
            // Dims the next arrow on the last spread (pageNumber 9), matching the guard in
            // GoForwardOnePage.
            nextArrowButton.GetComponent<Image>().color = nextArrowButton.GetComponent<Image>().color.WithAlpha(pageNumber == (pageCount-1) ? 0.5f : 1);
            rightPage.gameObject.SetActive(true);
        }

        /// <summary>
        /// Goes back one page, when the back arrow button is pressed or the input points left
        /// </summary>
        void GoBackOnePage()
        {
            // On the first spread the call is ignored, and there is no animation or redraw.
            if (pageNumber == 0) return;

            pageNumber--;
            leftPage.gameObject.SetActive(false);
            rightPage.gameObject.SetActive(false);

            var bookPageTurnAnimationObject = Instantiate(bookPageTurnAnimation, pageTurnAnimationParent);
            var pageTurnAnimation = bookPageTurnAnimationObject.GetComponent<CookbookPageTurnAnimation>();
            // Going back plays the sprites in their given order, while going forward plays them
            // reversed.
            pageTurnAnimation.StartAnimation(pageTurnAnimationSprites);

            // Setup page content while it's invisible
            UpdateLeftPage();
            // UpdateLeftPage reactivates the left page, so it is hidden again here. The old right
            // page stays visible under the sheet while the new left content waits.
            leftPage.gameObject.SetActive(false);
            rightPage.gameObject.SetActive(true);

            // At frame 2 the new left page is revealed. At frame 6 the right page is refilled and
            // hidden, and it is shown again once the animation object has been destroyed, which
            // Unity's null check on a destroyed object detects.
            Co.WaitUntil(()=>pageTurnAnimation.activeFrame>=2)
                .Then(()=>leftPage.gameObject.SetActive(true))
                .WaitUntil(()=>pageTurnAnimation.activeFrame>=6)
                .Then(()=>{
                    UpdateRightPage();
                    rightPage.gameObject.SetActive(false);
                })
                .WaitUntil(()=>!bookPageTurnAnimationObject)
                .Then(()=>rightPage.gameObject.SetActive(true));
        }

        /// <summary>
        /// Goes forward one page, when the forward arrow button is pressed or the input points right
        /// </summary>
        void GoForwardOnePage()
        {
            // On the last spread the call is ignored.
            if (pageNumber >= (pageCount-1)) return;
            pageNumber++;
            leftPage.gameObject.SetActive(false);
            rightPage.gameObject.SetActive(false);

            var bookPageTurnAnimationObject = Instantiate(bookPageTurnAnimation, pageTurnAnimationParent);
            var pageTurnAnimation = bookPageTurnAnimationObject.GetComponent<CookbookPageTurnAnimation>();
            var reversedList = new List<Sprite>();
            reversedList.AddRange(pageTurnAnimationSprites);
            reversedList.Reverse();
            pageTurnAnimation.StartAnimation(reversedList);

            // Setup page content while it's invisible
            UpdateRightPage();
            // This mirrors going back. The new right content stays hidden while the old left page
            // remains visible.
            leftPage.gameObject.SetActive(true);
            rightPage.gameObject.SetActive(false);

            // At frame 2 the new right page is revealed. At frame 6 the left page is refilled and
            // hidden, and it reappears once the animation object is destroyed.
            Co.WaitUntil(()=>pageTurnAnimation.activeFrame>=2)
                .Then(()=>rightPage.gameObject.SetActive(true))
                .WaitUntil(()=>pageTurnAnimation.activeFrame>=6)
                .Then(()=>{
                    UpdateLeftPage();
                    leftPage.gameObject.SetActive(false);
                })
                .WaitUntil(()=>!bookPageTurnAnimationObject)
                .Then(()=>leftPage.gameObject.SetActive(true));
        }
    }
}
