/*
 * One list row that offers a recipe for a building. LoadBuildingItem fills the label and cost grid
 * and connects the row's toggle. The selection state is always read back from the building rather
 * than kept in the row. A toggle change is written to the building and reported to the recipe
 * select panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecipeSelectItem : ListItem
{
    public Recipe recipe;

    public ToggleClickDetector toggle;

    public Building building;

    public HoverListener externalResourceHoverListener;
    public GameObject externalResourceIndicator;
    public Image externalResourceItemType;
    public Text externalResourceItemCount;
   
    /// <summary>
    /// An unknown recipe type only logs a warning, which leaves recipe and building unset;
    /// UpdateSelectionState then does nothing for this row.
    /// </summary>
    public void LoadBuildingItem(Building b, RecipeType recipeType)
    {
        Recipe r = Crafting.GetRecipe(recipeType);
        if(r == null)
        {
            Debug.LogWarning("Could not find base recipe " + recipeType);
            return;
        }
        recipe = r;
        building = b;

        // Infinite research shows and costs the next level. For example, knowledge level 2
        // displays level 3, and a new Recipe replaces the base one with the level-3 cost as its
        // input.
        if (r.isInfiniteResearch)
        {
            ItemType upgradeItem = r.cachedOutput[0].itemType;
            int currentLevel = Research.LevelOfKnowledge(upgradeItem) + 1;
            buttonText.text = TextDisplay.LabelForLeveledKnowledge(upgradeItem, currentLevel);
            Recipe dynamicRecipe = new Recipe(recipeType);
            dynamicRecipe.LoadDynamicInput(Research.CostForLeveledResearch(recipeType, currentLevel));
            recipe = dynamicRecipe;
        } else
        {
            buttonText.text = TextDisplay.LabelForRecipe(recipe);
        }
        costGrid.clickResponder = this;
        costGrid.LoadBuildingRecipe(recipe, b);

        // The toggle is visible only for buildings that allow several recipes at once.
        toggle.gameObject.SetActive(b.allowMultipleRecipes);
        // The handlers are added on every call, and this class never removes them.
        toggle.toggleChangeDelegate += OnRecipeToggleChanged;

        toggle.onHoverDelegate += OnHoveredChildElement;

        externalResourceIndicator.SetActive(false);
    }

    public void UpdateSelectionState()
    {
        if (null != recipe)
        {
            // Relies on building having been set by LoadBuildingItem; a recipe left null by a
            // failed load skips the check.
            bool selectionState = building.IsRecipeTypeAssigned(this.recipe.type);
            SetSelectionState(selectionState);
        }
    }

    public override void SetSelectionState(bool nextState)
    {
        base.SetSelectionState(nextState);
        toggle.SetToggleState(nextState);
    }

    public override void SetDisabledState(bool nextState)
    {
        base.SetDisabledState(nextState);
        // A disabled row hides its toggle, so locked and completed rows cannot be toggled.
        toggle.SetVisible(!isDisabled);
    }

    /// <summary>
    /// The toggle value becomes this recipe's assigned state on the building, and the panel then
    /// turns off auto-manage and refreshes every row.
    /// </summary>
    public void OnRecipeToggleChanged(bool value)
    {
        bool wasSelected = value;
        building.SetActiveRecipe(this.recipe.type, wasSelected);
        Menu.Instance.recipeSelectPanel.OnToggledRecipeItem(this);
    }

    public void OnHoveredExternalResource(bool state)
    {

    }
}
