/*
 * Button offering a building's next upgrade recipe. LoadBuildingItem starts from the base recipe
 * and, if the upgrade table has an entry for the building's current level, builds a recipe with
 * that level's inputs. Update re-checks affordability every frame, but only disables the button
 * for manually triggered recipes.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class UpgradeButton : ListItem
{
    /// <summary>
    /// Not serialized by Unity; set only by LoadBuildingItem.
    /// </summary>
    [NonSerialized]
	public Recipe recipe;
    [NonSerialized]
	public Building building;

    public void Update()
    {
        UpdateAffordability();
    }

    public void LoadBuildingItem(Building b, RecipeType recipeType)
    {
        Recipe baseRecipe = Crafting.GetRecipe(recipeType);
        // On a missing base recipe it returns early, leaving any earlier recipe and building in
        // place.
        if (baseRecipe == null)
        {
            Debug.LogWarning("Could not find base recipe " + recipeType);
            return ;
        }

        recipe = baseRecipe;

        // take upgraded recipe from recipe list
        List<ItemList> upgradedWithResults;
        if (Crafting.upgradeLevels.TryGetValue(recipeType, out upgradedWithResults))
        {
            // Level 0 picks list entry 0, the first upgrade. Once the level reaches the list
            // length, the base recipe is kept.
            int currentIndex = b.LevelOfUpgrade(recipeType);
            if (currentIndex < upgradedWithResults.Count)
            {
                // the recipe is upgrade #1, so it would be at list index 0...
                Recipe next = new Recipe(recipeType);
                next.LoadDynamicInput(upgradedWithResults[currentIndex]);
                recipe = next;
            }
        }

        building = b;
        buttonText.text = TextDisplay.LabelForRecipe(recipe);
        costGrid.clickResponder = this;

        costGrid.LoadBuildingRecipe(recipe, b);
        UpdateAffordability();
    }

    public void UpdateAffordability()
    {
        if (recipe != null)
        {
            costGrid.UpdateAffordability(building);

            if (recipe.isManuallyTriggered)
            {
                SetDisabledState(!CanAffordRecipe());
            }
        }
    }

    bool CanAffordRecipe()
    {
        // Only CraftResult.Valid counts as affordable.
        return GameManager.CanAfford (recipe, building) == CraftResult.Valid;
    }
}
