using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class RecipeInstance : ScriptableObject {
	
	public Recipe recipeTemplate;
	public RecipeType type;
	public RecipeCategory category; //cached from template for convenience

	public ProductionState productionState;
	
	public List<ItemCount> inputs;
	public List<ItemCount> outputs;

	public float baselineProductionTime;
	public float baselineModifier;

	public float baselineProductionRate; //1/Time to make all the recipes once
	public float currentProductionTime; // how long it actually will take to make without more speed

	//work units remaining = (1 - progress)/remainingRateToComplete
	public float progress; // 0-1 

	public delegate void OnChanged();
	public OnChanged onChangedDelegate;


	public bool preserveIngredients; //it appears the game mixes two things together (input resources are preserved in freetemple, but we have things enumerated that we don't destroy
	//if this is true, the game will never erase inputs or outputs,
	//this is so we can handle things like the equipment room

	public ItemType missingPowerElement;

	[System.NonSerialized]
	public bool cancelRestart; //used to cancel triggering a recipe again after it finished completion (used in unlocking the Druidry)
	                           //This is a terrible hack to achieve the functionality


	//factory
	public static RecipeInstance Create(Recipe r) {
        // Callers must handle a null return when no template is given.
        if (r == null) {
            Debug.LogError("Null recipe template");
            return null;
        }
        RecipeInstance rec = ScriptableObject.CreateInstance<RecipeInstance>();

        rec.AssignTemplate(r);

        rec.inputs = new List<ItemCount>();
        rec.outputs = new List<ItemCount>();

        rec.inputs.AddRange(r.cachedInput);
        rec.outputs.AddRange(r.cachedOutput);

        rec.progress = 0f;
        rec.productionState = ProductionState.None;
        rec.CalculateProductionSpeed();


        return rec;
    }

	public void ClearInstanceItems() {
        inputs.Clear();
        outputs.Clear();
    }

    public void AssignTemplate(Recipe r) {
        recipeTemplate = r;
        type = r.type;
        category = r.category;
        preserveIngredients = r.type == RecipeType.OmniTempleConsumeRequestedItems || r.isInfiniteResearch;
    }

	public void ResetToBaseState() {
        cancelRestart = false;
        productionState = ProductionState.None;
        progress = 0f;
        CalculateProductionSpeed();
        // Jobs that preserve ingredients keep their current inputs and outputs and fire no change
        // notification.
        if (!preserveIngredients) {
            ClearInstanceItems();
            inputs.AddRange(recipeTemplate.cachedInput);
            outputs.AddRange(recipeTemplate.cachedOutput);
            OnItemsChanged();
        }
    }

    public void OnItemsChanged() {
        if (onChangedDelegate != null) onChangedDelegate();
    }

    public override string ToString() {
        return string.Format("Rec: {0} {1} {2} p:{3} ps:{4}", type, Data.PrintedList(inputs), Data.PrintedList(outputs), progress, productionState);
    }

    //units might be like 8/10 or 0.2 

    public float WorkUnitCapacityRemaining() {
        if (baselineProductionRate <= 0f) {
            return 1f - progress;
        }
        return ((1f - progress) / baselineProductionRate);
    }

    /// <summary>
    /// Progress advances by amount times the rate, so with a 4-second recipe at multiplier 1 (rate
    /// 0.25) applying 2 work units adds 0.5. Progress may pass 1 and is not clamped; reaching 1
    /// marks the job Complete.
    /// </summary>
    public void ApplyWorkUnits(float amount) {
        progress += amount * baselineProductionRate;
        if (progress >= 1f) {
            productionState = ProductionState.Complete;
        }
    }

    /// <summary>
    /// Derives the rate as 1/craftingTime, scaled by baselineModifier for recipes needing nearby
    /// fishing tiles and then by the research or production multiplier. Example: craftingTime 10,
    /// multiplier 2 gives rate 0.2 and currentProductionTime 5. A null template or non-positive
    /// time leaves both rate and time at 0.
    /// </summary>
    public void CalculateProductionSpeed() {
        if (recipeTemplate == null) {
            baselineProductionTime = 0f;
            baselineProductionRate = 0f;
            return;
        }

        baselineProductionTime = recipeTemplate.craftingTime;

        if (baselineProductionTime <= 0f) {
            baselineProductionRate = 0f;
        }
        else {
            baselineProductionRate = 1f/ baselineProductionTime;
            // baselineModifier is only applied here; if it is still 0 the rate becomes 0 and the
            // job never progresses.
            if(recipeTemplate.externallyRequiredResources != null && recipeTemplate.externallyRequiredResources.Contains(ItemType.UtilityNearbyFishingTiles)) {
                baselineProductionRate *= this.baselineModifier;
            }
            if (category == RecipeCategory.Research) {
                baselineProductionRate *= Crafting.researchSpeedMultiplier;
            }
            else if (category == RecipeCategory.DefaultItem) {
                baselineProductionRate *= Crafting.globalProductionMultiplier;
            }
        }

        if (baselineProductionRate > 0f) {
            currentProductionTime = 1f / baselineProductionRate;
        }
        else {
            currentProductionTime = 0f;
        }
    }

    /// <summary>
    /// Replaces all inputs with the list's contents; outputs are left alone.
    /// </summary>
    public void LoadDynamicInput(ItemList list) {
        inputs.Clear();
        foreach(var kvp in list.items) {
            inputs.Add(new ItemCount(kvp.Key, kvp.Value));
        }
    }

    public string PrintedInputs() {
        return Data.PrintedList(inputs);
    }

    //moved getting the correct recipeTemplate here
    public void PostProcessLoad() {
        Recipe fetchedRec = Crafting.GetRecipe(type);

        if (fetchedRec == null) {
            Debug.LogError("Unable to find crafting template for " + type);
            return;
        }
        AssignTemplate(fetchedRec);
        CalculateProductionSpeed();
    }

}
