/*
 * Lists recipes for one building in sections: an optional auto-manage checkbox, then available,
 * locked and completed research recipes. ShowBuilding clears the list and the three type lists,
 * sorts the building's potential recipes into them by category and adds a spacer plus rows for
 * each non-empty list. It then shows the panel and syncs the rows with the building. Any manual
 * pick turns auto-manage off. After each change the building reassesses its recipe production
 * states and the action button panel redraws.
 */
using System.Collections.Generic;
using UnityEngine;

public class RecipeSelectPanel : MenuListPanel
{
    Building displayedBuilding;
    List<RecipeType> availableRecipes = new List<RecipeType>();
    List<RecipeType> lockedRecipes = new List<RecipeType>();
    List<RecipeType> completedRecipes = new List<RecipeType>();

    CheckboxListItem autoManageCheckboxItem;
    

    public void ShowBuilding(Building b)
    {
        displayedBuilding = b;

        if (null != listItems)
        {
            ClearListItems();
        }

        // Reset so that UpdateButtonSelection cannot match a checkbox row left over from a
        // previously shown building.
        autoManageCheckboxItem = null;

        if (null == availableRecipes)
        {
            availableRecipes = new List<RecipeType>();
        }
        else
        {
            availableRecipes.Clear();
        }

        if (null == lockedRecipes)
        {
            lockedRecipes = new List<RecipeType>();
        }
        else
        {
            lockedRecipes.Clear();
        }

        if(null == completedRecipes)
        {
            completedRecipes = new List<RecipeType>();
        } else
        {
            completedRecipes.Clear();
        }

        // When present, the checkbox is the first row, ahead of every section spacer.
        if (b.allowAutoManageRecipes)
        {
            autoManageCheckboxItem = (CheckboxListItem)GetListItem(Menu.Instance.checkboxItemPrefab);
            autoManageCheckboxItem.SetSelectionState(b.isAutoManagingRecipes);
            autoManageCheckboxItem.toggle.toggleChangeDelegate += OnAutoManageToggleChanged;
            autoManageCheckboxItem.buttonText.text = TextDisplay.Text("AutoManageRecipes");
        }

        // The call order sets the row order within each section: research recipes first, then
        // utility, then default items.
        LoadAvailableRecipesFromCategory(RecipeCategory.Research);
        LoadAvailableRecipesFromCategory(RecipeCategory.Utility);
        LoadAvailableRecipesFromCategory(RecipeCategory.DefaultItem);
       

        if (availableRecipes.Count > 0)
        {

           
            AddSpacer(TextDisplay.Text("MenuAvailableRecipes"));
            foreach (RecipeType r in availableRecipes)
            {

                RecipeSelectItem item = (RecipeSelectItem)GetListItem();
                item.LoadBuildingItem(displayedBuilding, r);
            }
        }

        if (lockedRecipes.Count > 0)
        {
            AddSpacer(TextDisplay.Text("MenuLockedRecipes"));
         
            foreach (RecipeType r in lockedRecipes)
            {

                RecipeSelectItem item = (RecipeSelectItem)GetListItem();
                item.LoadBuildingItem(displayedBuilding, r);
                // Locked rows are disabled and get a lock icon that holds the recipe type.
                item.SetDisabledState(true);

                GameObject lockedIcon = Instantiate<GameObject>(Menu.Instance.lockedIconPrefab, item.transform);
                LockedIcon lockedComponent = lockedIcon.GetComponent<LockedIcon>();
                lockedComponent.loadedObject = r;
            }
        }

        if (completedRecipes.Count > 0)
        {
            AddSpacer(TextDisplay.Text("MenuCompletedResearch"));
            foreach(RecipeType researchRecipeType in completedRecipes)
            {

                RecipeSelectItem item = (RecipeSelectItem)GetListItem();
                item.LoadBuildingItem(displayedBuilding, researchRecipeType);
                // Completed research rows are disabled and get no lock icon.
                item.SetDisabledState(true);

            }
        }
        
        Show();

        // Runs after the rows exist so each one reflects the building's current assignment.
        UpdateButtonSelection();
    }

    void UpdateButtonSelection()
    {
        if(null != listItems && null != displayedBuilding)
        {
            foreach(ListButton li in listItems)
            {
                // The checkbox is matched by reference because it is not a RecipeSelectItem.
                if(li is RecipeSelectItem)
                {
                    ((RecipeSelectItem)li).UpdateSelectionState();
                } else if(li == autoManageCheckboxItem)
                {
                    autoManageCheckboxItem.SetSelectionState(displayedBuilding.isAutoManagingRecipes);
                }
            }
        }
    }

    public void OnAutoManageToggleChanged(bool nextValue)
    {
        displayedBuilding.isAutoManagingRecipes = nextValue;
        // Turning auto-manage on selects the default recipes and refreshes everything; turning it
        // off only clears the flag and keeps the current assignment.
        if (nextValue)
        {
            displayedBuilding.SelectDefaultRecipes();
            UpdateButtonSelection();
            displayedBuilding.AssessAllRecipeProductionStates();
            Menu.Instance.actionButtonPanel.Redraw();
        }
    }

    /// <summary>
    /// Appends to the panel's lists rather than returning a result, so ShowBuilding must clear them
    /// first. The building's available and potential lists are fetched on each of the three calls.
    /// </summary>
    void LoadAvailableRecipesFromCategory(RecipeCategory category)
    {
        List<RecipeType> availableRecipeTypes = displayedBuilding.AvailableRecipeTypes();

        List<RecipeType> potentialRecipes = Crafting.PotentialRecipeTypesForBuilding(displayedBuilding.type);
        foreach (RecipeType r in potentialRecipes)
        {
           
            // The result is used without a null check, so every potential type must have a recipe.
            Recipe recipe = Crafting.GetRecipe(r);
            if (recipe.category == category)
            {
                // Availability is checked first, so a research recipe that is both available and
                // completed goes into the available section.
                if (availableRecipeTypes.Contains(r))
                {
                    availableRecipes.Add(r);
                } else
                {
                    // Disabled recipes appear in no section. Research recipes go to completed, or
                    // to locked unless they are infinite or hidden while locked; every other
                    // category goes to locked.
                    if (recipe.enabled)
                    {
                        if (recipe.category == RecipeCategory.Research)
                        {
                            if(Research.IsCompleted(r))
                            {
                                completedRecipes.Add(r);
                            } else if (!recipe.isInfiniteResearch && !recipe.hideWhenLocked)
                            {
                                lockedRecipes.Add(r);
                            }
                        } else
                        {
                            lockedRecipes.Add(r);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Marks this panel as a modal overlay.
    /// </summary>
    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }

    public void OnToggledRecipeItem(RecipeSelectItem recipeSelectItem)
    {
        // A toggle from a row's checkbox also counts as a manual pick, so it turns auto-manage
        // off.
        displayedBuilding.isAutoManagingRecipes = false;
        UpdateButtonSelection();
        displayedBuilding.AssessAllRecipeProductionStates();
        Menu.Instance.actionButtonPanel.Redraw();
    }

    protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
    {
        if (!(selectedItem is RecipeSelectItem) || null == displayedBuilding)
        {
            return;
        }

        displayedBuilding.isAutoManagingRecipes = false;

        RecipeSelectItem element = (RecipeSelectItem)selectedItem;

        // With Shift held, the click adds or removes just this recipe and refreshes only this row.
        // A plain click makes the single-argument SetActiveRecipe call and then refreshes every
        // row.
        if(CustomCursor.Instance.userInput.isShiftButtonDown)
        {
            bool wasSelected = displayedBuilding.IsRecipeTypeAssigned(element.recipe.type);
            displayedBuilding.SetActiveRecipe(element.recipe.type, !wasSelected);
            element.UpdateSelectionState();
        } else
        {
            displayedBuilding.SetActiveRecipe(element.recipe.type);
            UpdateButtonSelection();
        }

       
        displayedBuilding.AssessAllRecipeProductionStates();
        Menu.Instance.actionButtonPanel.Redraw();

    }
}
