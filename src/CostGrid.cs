/*
 * Lays out cost and recipe icons and colours their count labels by affordability. LoadItemList and
 * LoadPlayerCost add one icon per ItemList entry into the layout grid. The two LoadBuildingRecipe
 * overloads add a recipe's inputs, externally required natural resources, production time, an
 * arrow and outputs as children of this object. Icons added to dynamicIcons are later recoloured
 * by UpdatePlayerAffordability or by the UpdateAffordability overloads, which decide per icon
 * whether the player's inventory, a building's external-resource check or the source
 * BehaviorTarget applies. LoadClickResponder routes each icon's hover and click to an optional
 * clickResponder.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CostGrid : MonoBehaviour
{
    public LayoutGroup grid;
    /// <summary>
    /// Only icons in this list are recoloured by the affordability methods; duration, arrow and
    /// output icons are never added to it.
    /// </summary>
    public List<CostIcon> dynamicIcons; //Activated and deactivated as needed
    public ItemList displayedCost;
    /// <summary>
    /// Set by LoadBuildingRecipe; not read elsewhere in this class.
    /// </summary>
    protected Recipe displayedRecipe;
    public InteractiveMenuElement clickResponder;

    public void Awake()
    {
        // Clear and the affordability methods tolerate a null list, but AddItemCount, AddIcon and
        // LoadBuildingRecipe add to it without a check.
        dynamicIcons = new List<CostIcon>();
    }

    public void Clear()
    {
        // Removes the grid's children and forgets the tracked icons; displayedCost and
        // displayedRecipe keep their values.
        Menu.ClearGrid(grid);
        if (null != dynamicIcons)
        {
            dynamicIcons.Clear();
        }
    }

    public void LoadItemList(ItemList list)
    {
        // The list must be non-null here; its entries are appended after any icons already shown.
        displayedCost = list;
        foreach(KeyValuePair<ItemType,int> i in displayedCost.items)
        {
            AddItemCount(new ItemCount(i.Key, i.Value));
        }
    }

    public void LoadPlayerCost(ItemList cost)
    {
        displayedCost = cost;
        // A null cost is stored and adds nothing.
        if(null == cost)
        {
            return;
        }

        foreach(KeyValuePair<ItemType,int> i in displayedCost.items)
        {
            // Zero or negative entries are skipped, so a cost with one entry of 5 and one of 0
            // produces a single icon showing 5.
            if (i.Value > 0)
            {
                // Marked as player-sourced so that UpdateAffordability checks the player's
                // inventory for it.
                AddItemCount(new ItemCount(i.Key, i.Value)).isSourcedFromPlayerInventory = true;
            }
        }
    }

    public CostIcon AddItemCount(ItemCount c)
    {
        // Added to the layout grid, whereas LoadBuildingRecipe parents its icons to this object's
        // own transform.
        CostIcon newIcon = Menu.Instance.AddCostIcon(grid.transform, c);
        dynamicIcons.Add(newIcon);
        LoadClickResponder(newIcon);

        return newIcon;
    }

    public CostIcon AddIcon()
    {
        // Blank icon, tracked for affordability but given no click responder.
        CostIcon newIcon = Menu.Instance.AddCostIcon(grid.transform);
        dynamicIcons.Add(newIcon);
        return newIcon;
    }

    // T is a source BehaviorTarget amongst inputs or outputs (to determine affordability)
    public void LoadBuildingRecipe(RecipeInstance recipe, BehaviorTarget t)
    {
        displayedRecipe = recipe.recipeTemplate;
        //Show input items
        foreach (ItemCount c in recipe.inputs)
        {
            // Zero-count inputs get no icon.
            if (c.count == 0)
            {
                continue;
            }
            CostIcon newIcon = Menu.Instance.AddCostIcon(transform, c);

            // Upgrade, research purchase and agent recipes take every input from the player; for
            // other recipes only currency and population-size inputs are marked player-sourced,
            // and the rest are checked against the source target.
            if(recipe.category == RecipeCategory.Upgrade)
            {
                newIcon.isSourcedFromPlayerInventory = true;
            }
            else if(recipe.category == RecipeCategory.ResearchPurchase)
            {
                newIcon.isSourcedFromPlayerInventory = true;
            }
            else if (recipe.category == RecipeCategory.Agent)
            {
                newIcon.isSourcedFromPlayerInventory = true;
            }
            else if (Item.IsCurrency(c.itemType))
            {
                newIcon.isSourcedFromPlayerInventory = true;
            }
            else if (Item.IsUtility(c.itemType) && c.itemType == ItemType.UtilityPopulationSize) //Population size does not matter toward buildable so long as it is not negative
            {
                newIcon.isSourcedFromPlayerInventory = true; //This is just a dirty trick to make the category grid ignore utility saturation
            }

            dynamicIcons.Add(newIcon);
            LoadClickResponder(newIcon);
        }

        // Natural-resource requirements use a natural-resource sprite instead of the item sprite,
        // and are flagged so that UpdateAffordability uses the target's natural-resource check.
        if (recipe.recipeTemplate.externallyRequiredResources != null)
        {
            foreach (KeyValuePair<ItemType,int> item in recipe.recipeTemplate.externallyRequiredResources.items)
            {
                ItemCount c = new ItemCount(item.Key, item.Value);
                CostIcon newIcon = Menu.Instance.AddCostIcon(transform, c);
                newIcon.itemIcon.sprite = IconManager.SpriteForNaturalResource(c.itemType);
                newIcon.isSourcedFromNaturalResources = true;
                dynamicIcons.Add(newIcon);
                LoadClickResponder(newIcon);
            }
        }

        //Show base processing time
        if (recipe.baselineProductionTime > 0)
        {
            // A duration icon is added only for a positive baseline time, and it is not tracked in
            // dynamicIcons.
            CostIcon duration = Menu.Instance.AddProductionTimeIcon(transform, recipe.baselineProductionTime);
            LoadClickResponder(duration);
        }

        //Show Arrow icon
        GameObject.Instantiate(Menu.Instance.craftArrowPrefab, transform);

        //Show Output Items
        foreach (ItemCount c in recipe.outputs)
        {
            if (c.count == 0)
            {
                continue;
            }
            CostIcon newIcon = Menu.Instance.AddCostIcon(transform, c);
            // Outputs carry the target so that hovering passes it to the item tooltip; they are
            // not tracked for affordability.
            newIcon.sourceBehaviorTarget = t;
            LoadClickResponder(newIcon);
        }
    }

    /// <summary>
    /// Builds the same layout from a Recipe template using cachedInput, craftingTime and
    /// cachedOutput; here currency inputs are not forced to the player, and Trigger recipes keep
    /// every input, population size included, on the target.
    /// </summary>
    public void LoadBuildingRecipe(Recipe recipe, BehaviorTarget t)
    {
        displayedRecipe = recipe;
        //Show input items
        foreach (ItemCount c in recipe.cachedInput)
        {
            if (c.count == 0)
            {
                continue;
            }
            CostIcon newIcon = Menu.Instance.AddCostIcon(transform, c);

            if (recipe.category == RecipeCategory.Upgrade)
            {
                newIcon.isSourcedFromPlayerInventory = true;
            }
            else if (recipe.category == RecipeCategory.ResearchPurchase)
            {
                newIcon.isSourcedFromPlayerInventory = true;
            }
            else if (recipe.category == RecipeCategory.Agent)
            {
                newIcon.isSourcedFromPlayerInventory = true;
            }
            else if(recipe.category == RecipeCategory.Trigger)
            {
                //Leave as sourced from settlement inventory
            }
            else if (Item.IsUtility(c.itemType) && c.itemType == ItemType.UtilityPopulationSize) //Population size does not matter toward buildable so long as it is not negative
            {
                newIcon.isSourcedFromPlayerInventory = true; //This is just a dirty trick to make the category grid ignore utility saturation
            }

            dynamicIcons.Add(newIcon);
            LoadClickResponder(newIcon);
        }

        if (recipe.externallyRequiredResources != null)
        {
            foreach (KeyValuePair<ItemType, int> item in recipe.externallyRequiredResources.items)
            {
                ItemCount c = new ItemCount(item.Key, item.Value);
                CostIcon newIcon = Menu.Instance.AddCostIcon(transform, c);
                newIcon.itemIcon.sprite = IconManager.SpriteForNaturalResource(c.itemType);
                newIcon.isSourcedFromNaturalResources = true;
                dynamicIcons.Add(newIcon);
                LoadClickResponder(newIcon);
            }
        }

        //Show base processing time
        if (recipe.craftingTime > 0)
        {
            CostIcon duration = Menu.Instance.AddProductionTimeIcon(transform, recipe.craftingTime);
            LoadClickResponder(duration);
        }

        //Show Arrow icon
        GameObject.Instantiate(Menu.Instance.craftArrowPrefab, transform);

        //Show Output Items
        foreach (ItemCount c in recipe.cachedOutput)
        {
            if (c.count == 0)
            {
                continue;
            }
            CostIcon newIcon = Menu.Instance.AddCostIcon(transform, c);
            newIcon.sourceBehaviorTarget = t;
            LoadClickResponder(newIcon);
        }
    }

    public void LoadClickResponder(CostIcon icon)
    {
        // Without a clickResponder, icons get neither the hover delegate nor the click target.
        if (null != clickResponder)
        {
            // The delegate is appended with +=, so loading the same icon twice subscribes the
            // responder twice.
            icon.onHoverDelegate += new InteractiveMenuElement.InteractiveMenuDelegate(clickResponder.OnHoveredChildElement);
            icon.clickResponder = this.clickResponder;
        }
    }

    public void UpdatePlayerAffordability()
    {
        if (null == dynamicIcons)
        {
            return;
        }
        foreach (CostIcon icon in dynamicIcons)
        {
            // Ignores the source flags: every tracked icon is checked against the player's
            // holdings.
            icon.SetAffordableState(GameManager.CanPlayerAfford(icon.loadedItem, icon.count));
        }
    }

    public void UpdateAffordability(BehaviorTarget sourceBehaviorTarget, bool targetState)
    {
        if (null == dynamicIcons)
        {
            return;
        }
        // For a Building source, nearby-water and fishing-tile icons use the building's own
        // external-resource check; every other icon simply takes targetState.
        foreach (CostIcon icon in dynamicIcons)
        {
            Building sourceBuilding = sourceBehaviorTarget as Building;
            if (sourceBuilding is Building)
            {
                if(icon.loadedItem == ItemType.UtilityNearbyWater || icon.loadedItem == ItemType.UtilityNearbyFishingTiles)
                {
                    icon.SetAffordableState(sourceBuilding.ExternalResourceAffordability(icon.loadedItem, icon.count));
                    continue;
                }
            }
            icon.SetAffordableState(targetState);
        }
    }

    public void UpdateAffordability(BehaviorTarget sourceBehaviorTarget)
    {
        if (null == dynamicIcons)
        {
            return;
        }
        // Checks run in order: player-sourced icons or a null target, then a building's nearby
        // water and fishing tiles, then natural resources, then the target's general CanAfford.
        // For example, a population-size input on an ordinary building recipe was flagged
        // player-sourced, so it uses CanPlayerAfford even while a building is hovered.
        foreach (CostIcon icon in dynamicIcons)
        {
            if (icon.isSourcedFromPlayerInventory || null == sourceBehaviorTarget) //Buildmanager/shift-hover will be null sourceBehaviorTarget when not hovering an actual building. Also means you haven't initialized a gameplay session yet
            {
                icon.SetAffordableState(GameManager.CanPlayerAfford(icon.loadedItem, icon.count));
                continue;
            }
            else
            {
                Building sourceBuilding = sourceBehaviorTarget as Building;
                if (sourceBuilding is Building)
                {
                    if (icon.loadedItem == ItemType.UtilityNearbyWater || icon.loadedItem == ItemType.UtilityNearbyFishingTiles)
                    {
                        icon.SetAffordableState(sourceBuilding.ExternalResourceAffordability(icon.loadedItem, icon.count));
                        continue;
                    }
                }
                if (icon.isSourcedFromNaturalResources) //Hard coded for forestry hut wood which has a different valid area
                {
                    icon.SetAffordableState(sourceBehaviorTarget.CanAffordNaturalResource(icon.loadedItem, icon.count));
                }
                else
                {
                    icon.SetAffordableState(sourceBehaviorTarget.CanAfford(icon.loadedItem, icon.count));
                }
            }
        }
    }
}
