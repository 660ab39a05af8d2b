/*
 * Tracks a house's supply level for each satisfaction category as ProgressValueHappiness objects
 * and drains them over game time. Awake must run before ConfigureHouse, because it creates the
 * maps with ItemEqualityComparer. ConfigureHouse then adds one progress object for each category
 * not yet tracked. Each object is held once in resourceValues and shared in physicalItemLookup, so
 * depleting it through one map shows through the other.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemConsumer : MonoBehaviour
{
    // score data
    public Dictionary<ItemType,ProgressValueHappiness> resourceValues;
    /// <summary>
    /// Maps each category key to the same object held in resourceValues, and for filter categories
    /// also every physical item under the filter; GetSupplyValue reads from here.
    /// </summary>
    public Dictionary<ItemType, ProgressValueHappiness> physicalItemLookup;
    int maxConsumptionIndex;
    /// <summary>
    /// Set by DepleteSupply: true only when some unlocked value reported a change in the latest
    /// call, and false after a paused call.
    /// </summary>
    public bool didStateChange;
    HashSet<ItemType> consumptionAttempts;

    private void Awake()
    {
        resourceValues = new Dictionary<ItemType, ProgressValueHappiness>(new ItemEqualityComparer());
        physicalItemLookup = new Dictionary<ItemType, ProgressValueHappiness>(new ItemEqualityComparer());
        consumptionAttempts = new HashSet<ItemType>(new ItemEqualityComparer());
    }

    public void ConfigureHouse()
    {
		// Initializes the satisfaction categories that are not yet tracked.

        foreach(var pair in Crafting.satisfactionData)
        {
            SatisfactionCategory cat = pair.Value;
            // Categories already tracked are skipped, so calling ConfigureHouse again keeps
            // existing progress objects and their values.
            if (!resourceValues.ContainsKey(cat.requestedGoodsCategory))
            {
                AddHappinessProgress(cat);
            }
        }
    }

    public ProgressValueHappiness GetSupplyValue(ItemType goodsType)
    {
        ProgressValueHappiness p;
        if(physicalItemLookup.TryGetValue(goodsType,out p))
        {
            return p;
        }
        // Null when the item falls under no tracked category.
        return null;
    }

    private void AddHappinessProgress(SatisfactionCategory category)
    {
        ProgressValueHappiness happyProgress = new ProgressValueHappiness(category);
        resourceValues[category.requestedGoodsCategory] = happyProgress;
        if (Item.IsFilter(category.requestedGoodsCategory))
        {
            physicalItemLookup[category.requestedGoodsCategory] = happyProgress;
            // Each physical item reached recursively through the filter points to this one object,
            // so supplying any of them counts for the category; if two categories cover one item,
            // the one processed later wins.
            foreach (var i in Crafting.PhysicalItemsInRecursiveFilter(category.requestedGoodsCategory))
            {
                physicalItemLookup[i] = happyProgress;
            }
        } else
        {
            physicalItemLookup[category.requestedGoodsCategory] = happyProgress;
        }
    }

    /// <summary>
    /// Creates a tracked value for a bare item type at zero supply, with its maximum set by
    /// GameManager.housesAffectMarketDecay, and shares it in physicalItemLookup the same way as the
    /// category overload.
    /// </summary>
    private void AddHappinessProgress(ItemType filterType)
    {
        ProgressValueHappiness happyProgress = new ProgressValueHappiness(filterType);
        resourceValues[filterType] = happyProgress;
		happyProgress.InitializeValue(0);   // initialize at zero supply
        if (GameManager.housesAffectMarketDecay)
        {
            happyProgress.maxValue = 5;
        } else
        {
            happyProgress.maxValue = 1;
        }

        if (Item.IsFilter(filterType))
        {
            physicalItemLookup[filterType] = happyProgress;
            foreach(var i in Crafting.PhysicalItemsInRecursiveFilter(filterType))
            {
                physicalItemLookup[i] = happyProgress;
            }
        } else
        {
            physicalItemLookup[filterType] = happyProgress;
        }
    }

    public void DepleteSupply()
    {
        didStateChange = false;
        // While paused no depletion happens and didStateChange stays false.
        if (TimeManager.isPaused)
        {
            return;
        }
        DepleteHouseSupply(TimeManager.deltaGameTime);
    }

    void DepleteHouseSupply(float delta)
    {
        didStateChange = false;

        foreach (var happiness in resourceValues)
        {

            // Locked values are skipped before Deplete is called, so they never drain.
            if (!happiness.Value.isLocked && happiness.Value.Deplete(delta))
            {
                didStateChange = true;
            }
        }
    }

    public void ClearStateData()
    {
        foreach (var happiness in resourceValues)
        {
            // Resets every tracked value to zero without removing entries, so physicalItemLookup
            // keeps pointing at the same objects.
            happiness.Value.InitializeValue(0);
        }
    }
}
