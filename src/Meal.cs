/*
 * Treats a meal as a stackable item whose integer id selects its behaviour. Ids below 20 are
 * recipes from a fixed table that gives a minimum cooking-pot level and an ingredient list, and
 * their hunger and XP values are computed from that table. FromIngredients maps ingredient stacks
 * to an id by comparing sorted unit lists against each recipe in table order, and falls back to
 * ids 20–32 when nothing matches. GetIngredients does the reverse, collapsing a recipe into
 * stacks, and MaxMealCount checks those stacks against the inventory. Other ids get fixed hunger
 * and XP values.
 */
using System.Linq;
using Mivoza;
using System;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Random = UnityEngine.Random;
public class Meal : StackableItem
{
    /// <summary>
    /// Only these two kinds exist, and any ingredient that is not a Crop is treated as Fish when a
    /// meal is matched.
    /// </summary>
    public enum IngredientType
    {
        Crop,
        Fish,
    }
    /// <summary>
    /// The minimum pot level plus one tuple per ingredient unit, so a repeated tuple means that
    /// ingredient is needed more than once.
    /// </summary>
    public class Requirements
    {
        public int cookingPotLevel;
        /// <summary>
        /// Defaults to an empty array, so a Requirements object built without ingredients still has
        /// a non-null list.
        /// </summary>
        public (IngredientType, int)[] ingredients = Array.Empty<(IngredientType, int)>();
    }

    /// <summary>
    /// Builds a new instance on each access. Id 33 has no branch of its own, so it falls through to
    /// the default hunger and XP values.
    /// </summary>
    public static Meal unknown { get { return new Meal(33); } }
    /// <summary>
    /// The array index is the meal id. Ingredient counts run from 2 to 5, item ids from 0 to 4 and
    /// pot levels from 0 to 4, which are the input ranges the Remap calls below expect. The order
    /// of tuples inside an entry does not matter, because FromIngredients sorts both sides before
    /// comparing.
    /// </summary>
    private static Requirements[] requirementsList = new Requirements[20]
       {
            new Requirements{cookingPotLevel = 0, ingredients = new [] {(IngredientType.Crop, 0), (IngredientType.Crop, 0), (IngredientType.Crop, 0),}},
            new Requirements{cookingPotLevel = 0, ingredients = new [] {(IngredientType.Crop, 0), (IngredientType.Crop, 1),}},
            new Requirements{cookingPotLevel = 0, ingredients = new [] {(IngredientType.Crop, 0), (IngredientType.Crop, 2),}},
            new Requirements{cookingPotLevel = 0, ingredients = new [] {(IngredientType.Fish, 0),(IngredientType.Fish, 0),(IngredientType.Crop, 2),}},
            new Requirements{cookingPotLevel = 1, ingredients = new [] {(IngredientType.Fish, 1),(IngredientType.Fish, 1), (IngredientType.Crop, 1), (IngredientType.Crop, 1),}},
            new Requirements{cookingPotLevel = 1, ingredients = new [] {(IngredientType.Crop, 0), (IngredientType.Crop, 1), (IngredientType.Crop, 2),}},
            new Requirements{cookingPotLevel = 1, ingredients = new [] {(IngredientType.Crop, 2), (IngredientType.Crop, 2), (IngredientType.Crop, 2), (IngredientType.Crop, 1),}},
            new Requirements{cookingPotLevel = 1, ingredients = new [] {(IngredientType.Crop, 1), (IngredientType.Crop, 1), (IngredientType.Crop, 1), (IngredientType.Crop, 0),}},
            new Requirements{cookingPotLevel = 2, ingredients = new [] {(IngredientType.Fish, 2), (IngredientType.Crop, 2), (IngredientType.Crop, 0), (IngredientType.Crop, 0),}},
            new Requirements{cookingPotLevel = 2, ingredients = new [] {(IngredientType.Crop, 2), (IngredientType.Crop, 2), (IngredientType.Crop, 3),}},
            new Requirements{cookingPotLevel = 2, ingredients = new [] {(IngredientType.Crop, 3), (IngredientType.Crop, 3), (IngredientType.Crop, 3), (IngredientType.Crop, 1),}},
            new Requirements{cookingPotLevel = 2, ingredients = new [] {(IngredientType.Fish, 0), (IngredientType.Fish, 1), (IngredientType.Fish, 2), (IngredientType.Crop, 0)}},
            new Requirements{cookingPotLevel = 3, ingredients = new [] {(IngredientType.Crop, 1), (IngredientType.Crop, 1), (IngredientType.Crop, 4), (IngredientType.Crop, 4), }},
            new Requirements{cookingPotLevel = 3, ingredients = new [] {(IngredientType.Crop, 3), (IngredientType.Crop, 3), (IngredientType.Crop, 0), (IngredientType.Crop, 2),}},
            new Requirements{cookingPotLevel = 3, ingredients = new [] {(IngredientType.Crop, 1), (IngredientType.Crop, 1), (IngredientType.Crop, 0), (IngredientType.Crop, 2),}},
            new Requirements{cookingPotLevel = 3, ingredients = new [] {(IngredientType.Fish, 3), (IngredientType.Fish, 3), (IngredientType.Crop, 0), (IngredientType.Crop, 2),}},
            new Requirements{cookingPotLevel = 4, ingredients = new [] {(IngredientType.Fish, 1), (IngredientType.Fish, 2), (IngredientType.Fish, 3), (IngredientType.Fish, 4)}},
            new Requirements{cookingPotLevel = 4, ingredients = new [] {(IngredientType.Crop, 4),(IngredientType.Crop, 4), (IngredientType.Crop, 0), (IngredientType.Crop, 2), (IngredientType.Fish, 3), }},
            new Requirements{cookingPotLevel = 4, ingredients = new [] {(IngredientType.Fish, 4),(IngredientType.Fish, 4), (IngredientType.Crop, 1), (IngredientType.Crop, 3), (IngredientType.Crop, 4)}},
            new Requirements{cookingPotLevel = 4, ingredients = new [] {(IngredientType.Fish, 4),(IngredientType.Fish, 1), (IngredientType.Fish, 1), (IngredientType.Crop, 3), (IngredientType.Crop, 3),}},
       };
    /// <summary>
    /// Never returns null. An id past the table logs a message and gets an empty Requirements with
    /// pot level 0 and no ingredients.
    /// </summary>
    public Requirements requirements
    {
        get
        {
            if (id < requirementsList.Length)
            {
                return requirementsList[id];
            }
            Debug.Log("Failing to get requirements for meal with id " + id);
            return new Requirements();
        }
    }
    /// <summary>
    /// Recomputed on every access.
    /// </summary>
    public float hungerRestored { get { return GetHungerRestored(); } }
    public float xpGained { get { return GetXpGained(); } }

    public bool isUltraSeed { get { return id == 36; } }
    /// <summary>
    /// For recipes, the result is the sum of three remapped terms: pot level 0–4 onto 0–0.2,
    /// ingredient count 2–5 onto 0.2–0.4, and average ingredient id 0–4 onto 0.1–0.4.
    /// </summary>
    private float GetHungerRestored()
    {
        if (id < 20)
        {
            var f1 = requirements.cookingPotLevel.Remap(0, 4, .0f, .2f);
            var f2 = requirements.ingredients.Length.Remap(2, 5, 0.2f, .4f);
            var f3 = requirements.ingredients.Average(i => i.Item2).Remap(0, 4, .1f, .4f);
            return f1 + f2 + f3;
        }
        if (id < 30)
        {
            // Single-ingredient meals scale with id % 5. For example, id 22 and id 27 both give
            // 0.1 × 3 = 0.3.
            return .1f * (id % 5 + 1);
        }
        if (id < 32)
        {
            return .2f;
        }
        if (id == 34) // void-bite
        {
            return .1f;
        }
        if (id == 35) // cornucopiiiiiiiia
        {
            return .1f;
        }
        if (id == 36) // Ultra Seed
        {
            return .1f;
        }
        // Ids 32 and 33 and any unlisted id end here.
        return .3f;
    }
    private int GetXpGained()
    {
        if (id < 20)
        {
            // The pot level is squared in integer arithmetic before the float division. Level 3
            // gives 1 + 9/2 = 5.5, so the first term of the sum is 55 XP.
            var levelBonus = 1f + requirements.cookingPotLevel * requirements.cookingPotLevel / 2f;
            var amountBonus = requirements.ingredients.Length * 5;
            var valueBonus = requirements.ingredients.Average(i => i.Item2).Remap(0, 4, 10, 50);
            return (10 * Mathf.Max(levelBonus, 1) + amountBonus + valueBonus).RoundToInt();
        }
        if (id < 30)
        {
            // Quadratic in id % 5. Id 20 gives 5 × 1² = 5, and id 24 gives 5 × 5² = 125.
            return (5f * Mathf.Pow(id % 5 + 1, 2f)).RoundToInt();
        }
        if (id < 32)
        {
            return 10;
        }
        if (id == 34) // void-bite
        {
            return 0;
        }

        if (id == 35)
        {
            return 20;
        }
        // Ids 32, 33 and 36 share this default.
        return 20;
    }

    /// <summary>
    /// Each stack is expanded into one tuple per unit. Both the found list and every recipe are
    /// sorted with the same key, then compared position by position. Recipes that need a higher pot
    /// level, or have a different unit count, are skipped. The first matching recipe in table order
    /// wins.
    /// </summary>
    public static Meal FromIngredients(List<Ingredient> ingredients, int cookingPotLevel)
    {
        var foundIngredients = new List<(IngredientType, int)>();
        foreach (var ingredient in ingredients)
        {
            for (int i = 0; i < ingredient.stackCount; i++)
            {
                foundIngredients.Add((ingredient is Crop ? IngredientType.Crop : IngredientType.Fish, ingredient.id));
            }
        }
        // The sort key puts crops by id ahead of fish, whose id is offset by 5. For example,
        // stacks of fish 0 ×2 and crop 2 ×1 sort to crop2, fish0, fish0, which equals recipe 3
        // sorted the same way.
        foundIngredients = foundIngredients.OrderBy(x => x.Item1 == IngredientType.Crop ? x.Item2 : x.Item2 + 5).ToList();
        for (int ri = 0; ri < requirementsList.Length; ri++)
        {
            var requirement = requirementsList[ri];
            if (requirement.cookingPotLevel > cookingPotLevel)
            {
                continue;
            }
            var recipeIsMatch = true;
            var recipeIngredientArray = requirement.ingredients.OrderBy(x => x.Item1 == IngredientType.Crop ? x.Item2 : x.Item2 + 5).ToArray();
            if (recipeIngredientArray.Length != foundIngredients.Count)
            {
                continue;
            }
            for (int i = 0; i < recipeIngredientArray.Count(); i++)
            {
                if (recipeIngredientArray[i].Item2 != foundIngredients[i].Item2 || recipeIngredientArray[i].Item1 != foundIngredients[i].Item1)
                {
                    recipeIsMatch = false;
                    break;
                }
            }
            if (recipeIsMatch)
            {
                // IndexOf finds the entry by reference, so this is the same as ri.
                return new Meal(requirementsList.ToList().IndexOf(requirement));
            }
        }
        // The fallbacks check the number of stacks, not units. Three of crop 1 in one stack that
        // match no recipe give 20 + 1 = 21, and a single fish 2 stack gives 27. An empty list
        // matches no recipe, and All is true on an empty sequence, so it returns 30.
        if (ingredients.Count == 1)
        {
            return new Meal(20 + ingredients[0].id + (ingredients[0] is Fish ? 5 : 0));
        }
        else if (foundIngredients.All(x => x.Item1 == IngredientType.Crop))
        {
            return new Meal(30);
        }
        else if (foundIngredients.All(x => x.Item1 == IngredientType.Fish))
        {
            return new Meal(31);
        }
        else
        {
            return new Meal(32);
        }
    }

    /// <summary>
    /// Collapses repeated tuples into stacks in order of first appearance. Recipe 0 becomes one
    /// Crop with id 0 and a stack count of 3. An id outside the table yields an empty list.
    /// </summary>
    public List<Ingredient> GetIngredients()
    {
        if (requirements == null)
        {
            return new List<Ingredient>();
        }
        var foundIngredients = new List<Ingredient>();
        foreach (var requirement in requirements.ingredients)
        {
            // A match needs both the same id and the same concrete class, so a crop and a fish
            // sharing an id stay separate.
            var foundIngredient = foundIngredients.FirstOrDefault((x) => x.id == requirement.Item2 && (x is Crop && requirement.Item1 == IngredientType.Crop || x is Fish && requirement.Item1 == IngredientType.Fish));
            if (foundIngredient == null)
            {
                if (requirement.Item1 == IngredientType.Crop)
                {
                    foundIngredients.Add(new Crop(requirement.Item2, 1));
                }
                else
                {
                    foundIngredients.Add(new Fish(requirement.Item2, 1));
                }
            }
            else
            {
                // Increments the stack built in this method, not any inventory item.
                foundIngredient.stackCount++;
            }
        }
        return foundIngredients;
    }

    /// <summary>
    /// Gets the cookbook icon ofr this meal
    /// </summary>
    [Obsolete]
    public void GetCookbookIcon(Action<Sprite> then)
    {
        // In the editor, this starts a load under the GetIconName key and stops without calling
        // the callback if that handle is invalid. The actual load that feeds the callback uses the
        // cookbook key.
        if (UnityEngine.Application.isEditor)
        { 
            if (!Addressables.LoadAssetAsync<Sprite>(GetIconName()).IsValid())
            {
                Debug.Log("Could not load icon: CookbookRecipeIcon" + id + ". Make sure the icon exists in the project and has the correct addressable key");
                return;
            }
        }
        Addressables.LoadAssetAsync<Sprite>("CookbookRecipeIcon" + id).Completed += handle =>
        {
            then(handle.Result);
        };
    }
    /// <summary>
    /// Werk uit wat die maksimum aantal setes is wat jy in jou inventaris het
    /// </summary>
    public int MaxMealCount()
    {
        // For each required stack, the owned count is integer-divided by the needed count, and the
        // smallest result wins. Owning 7 of crop 0 for recipe 0, which needs 3, gives 2.
        var requiredIngredients = GetIngredients();
        var ownedIngredients = Inventory.GetItems<Ingredient>();
        List<int> maxCounts = new List<int>();
        foreach (var item in requiredIngredients)
        {
            // Any required ingredient with no owned stack of the same id and kind makes the answer
            // 0 at once. Only the first matching owned stack is counted.
            if (ownedIngredients.All(i => !(i.id == item.id && (i is Crop == item is Crop))))
            {
                return 0;
            }
            var o = ownedIngredients.FirstOrDefault(i => i.id == item.id && (i is Crop == item is Crop));
            if (o != null)
            {
                var count = o.stackCount / item.stackCount;
                maxCounts.Add(count);
            }
        }
        // Reached for ids with no recipe, whose ingredient list is empty.
        if(maxCounts.Count == 0) {
            return 0;
        }
        return maxCounts.Min();
    }
    protected override ItemInfo GetInfo()
    {
        return GetInfo("MealInfo");
    }
    protected override string GetIconName()
    {
        return "IconMeal" + id;
    }
    public override int GetCount()
    {
        return GetCount("MealInfo");
    }
    /// <summary>
    /// A single-argument construction makes a stack of one.
    /// </summary>
    public Meal(int id) : base(id, 1) { }
    public Meal(int id, int stackCount) : base(id, stackCount) { }
}
