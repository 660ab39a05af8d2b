using System.Collections.Generic;

/// <summary>
/// The definition of one recipe: what it takes and gives, how long it runs, and what unlocks it.
/// Crafting keeps one per type (a copy of the default in Data with the rule set's overrides);
/// RecipeInstance is the running job made from it.
/// </summary>
public class Recipe
{
	/// <summary>
	/// Purchase recipes sit this far past their research recipe in RecipeType, beyond every named
	/// member.
	/// </summary>
	public const int PurchaseOffset = 1000;

	public RecipeType type;
	public RecipeCategory category;
	public bool enabled;
	public readonly ItemList inputs;
	public readonly ItemList outputs;
	/// <summary>
	/// Natural resources (and nearby utilities such as fishing tiles) that must lie around the
	/// building; they are not taken from any inventory.
	/// </summary>
	public readonly ItemList externallyRequiredResources;
	public float craftingTime;
	/// <summary>All must be met for the recipe to be unlocked (Research.IsRecipeUnlocked).</summary>
	public readonly List<Requirement> requirements;
	public string overrideLocalizationKey;
	public bool isManuallyTriggered;
	public bool hideWhenLocked;
	public bool suppressNotification;

	// Metadata, rebuilt from inputs and outputs by FinalizeMetadata.
	public bool isInfiniteResearch;
	public readonly List<ItemCount> cachedInput;
	public readonly List<ItemCount> cachedOutput;
	public readonly HashSet<ItemType> uniqueInputs;
	public readonly HashSet<ItemType> uniqueOutputs;

	/// <summary>
	/// An empty, enabled recipe of the given type.
	/// </summary>
	public Recipe(RecipeType t)
	{
		type = t;
		category = RecipeCategory.DefaultItem;
		enabled = true;
		inputs = new ItemList();
		outputs = new ItemList();
		externallyRequiredResources = new ItemList();
		requirements = new List<Requirement>();
		cachedInput = new List<ItemCount>();
		cachedOutput = new List<ItemCount>();
		uniqueInputs = new HashSet<ItemType>(new ItemEqualityComparer());
		uniqueOutputs = new HashSet<ItemType>(new ItemEqualityComparer());
	}

	/// <summary>
	/// Rebuilds the cached input and output lists (in list order, zero counts kept) and the unique
	/// sets from inputs and outputs. Call after any change to them.
	/// </summary>
	public void FinalizeMetadata()
	{
		cachedInput.Clear();
		uniqueInputs.Clear();
		foreach (KeyValuePair<ItemType, int> kvp in inputs.items)
		{
			cachedInput.Add(new ItemCount(kvp.Key, kvp.Value));
			uniqueInputs.Add(kvp.Key);
		}

		cachedOutput.Clear();
		uniqueOutputs.Clear();
		foreach (KeyValuePair<ItemType, int> kvp in outputs.items)
		{
			cachedOutput.Add(new ItemCount(kvp.Key, kvp.Value));
			uniqueOutputs.Add(kvp.Key);
		}

		// A research recipe whose knowledge can be gained again and again.
		isInfiniteResearch = category == RecipeCategory.Research && cachedOutput.Count > 0 && Item.IsInfiniteResearch(cachedOutput[0].itemType);
	}

	/// <summary>
	/// Makes this recipe a one-off variant of its type's current definition (a leveled research or
	/// the next upgrade level): category, outputs, time, requirements and flags come from the
	/// definition in Crafting, and the given list replaces the inputs.
	/// </summary>
	public void LoadDynamicInput(ItemList list)
	{
		Recipe definition = Crafting.GetRecipe(type);
		if (definition != null && definition != this)
		{
			CopyFrom(definition);
		}
		inputs.Clear();
		inputs.AddList(list);
		FinalizeMetadata();
	}

	/// <summary>
	/// The label of what the recipe makes (its first output), or the recipe type's own text when it
	/// makes nothing.
	/// </summary>
	public string GenericLabel()
	{
		if (cachedOutput.Count > 0)
		{
			return TextDisplay.LabelForItem(cachedOutput[0].itemType);
		}
		return TextDisplay.Text("Recipe" + type);
	}

	/// <summary>
	/// A separate copy: later changes to either recipe's lists don't reach the other. Requirements
	/// are shared, as they hold no state.
	/// </summary>
	public Recipe DeepCopy()
	{
		Recipe result = new Recipe(type);
		result.CopyFrom(this);
		return result;
	}

	void CopyFrom(Recipe other)
	{
		type = other.type;
		category = other.category;
		enabled = other.enabled;
		craftingTime = other.craftingTime;
		overrideLocalizationKey = other.overrideLocalizationKey;
		isManuallyTriggered = other.isManuallyTriggered;
		hideWhenLocked = other.hideWhenLocked;
		suppressNotification = other.suppressNotification;

		inputs.Clear();
		inputs.AddList(other.inputs);
		outputs.Clear();
		outputs.AddList(other.outputs);
		externallyRequiredResources.Clear();
		externallyRequiredResources.AddList(other.externallyRequiredResources);
		requirements.Clear();
		requirements.AddRange(other.requirements);

		FinalizeMetadata();
	}
}
