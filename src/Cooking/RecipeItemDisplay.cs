/*
 * Shows one recipe as a selectable button built from a Meal. It sets the icon, a back colour
 * chosen by the meal's cooking pot level, and the xp it gives. It then rebuilds the row of
 * ingredient icons with their stack counts. Each frame the icon gets a private bordered material
 * only while this object is the EventSystem's selected object.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.Utilities;
using Mivoza;
using TMPro;

namespace Cooking
{
    public class RecipeItemDisplay : MonoBehaviour
    {
        public GameObject ingredientPrefab;
        public Image recipeIcon;
        public Image backingBoard;
        public TextMeshProUGUI inventoryQuantity;
        public GameObject ingredientsContainer;
        public Color[] backColoursByCookingPotLevel;

        private bool readyToOutline;
        private Material material;
        Meal meal;

        void Start()
        {
            // Copies the material so that setting _ShowBorder does not change other icons that
            // share it; the icon has no material until it is selected.
            material = new Material(recipeIcon.material);
            recipeIcon.material = null;
        }

        void Update()
        {
            recipeIcon.material = EventSystem.current.currentSelectedGameObject == gameObject ? material : null;

            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                recipeIcon.materialForRendering.SetInt("_ShowBorder",1);
            }
        }

        public void PopulateFromMeal(Meal meal, System.Action<Meal> onClick)
        {
            this.meal = meal;
            backingBoard.color = bgColor;

            meal.GetIcon((sprite)=>
            {
                recipeIcon.sprite = sprite;
            });

            GetComponent<Button>().onClick.AddListener(()=>
            {
                onClick(meal);
            });

            var item = Inventory.GetItem<Meal>(meal.id);

            // The xp is floored, so 12.7 is shown as "+12xp".
            inventoryQuantity.text = "+" + meal.xpGained.FloorToInt() + "xp";

            var ingredients = meal.GetIngredients();

            // Skip(1) drops the container's own RectTransform, which comes first, so only earlier
            // ingredient entries are destroyed.
            ingredientsContainer.GetComponentsInChildren<RectTransform>().Skip(1).ForEach((child)=>
            {
                Destroy(child.gameObject);
            });

            foreach (var ingredient in ingredients)
            {
                GameObject ingredientObject = Instantiate(ingredientPrefab,ingredientsContainer.transform);
                ingredientObject.GetComponentInChildren<TextMeshProUGUI>().text=ingredient.stackCount.ToString();

                ingredient.GetIcon((sprite)=>
                {
                    ingredientObject.GetComponentInChildren<Image>().sprite = sprite;
                });
            }
        }

        public Color bgColor
        {
            get
            {
                // The colour array needs an entry for every cooking pot level a meal can require;
                // white is used before any meal is set.
                return meal != null ? backColoursByCookingPotLevel[meal.requirements.cookingPotLevel]: Color.white;
            }
        }
    }

}
