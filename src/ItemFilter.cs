/*
 * Tests whether an item type passes a filter built from a single required type, an optional match
 * set, or a list of sub-filters that must all match.
 */
using System.Collections.Generic;

public class ItemFilter
{
    public ItemType requiredType;
    public HashSet<ItemType> optionalMatchList;
    public List<ItemFilter> subRequirements;
    public ItemFilter(ItemType requiredType)
    {
        this.requiredType = requiredType;
    }

    public ItemFilter(List<ItemFilter> requiredFilters)
    {
        this.subRequirements = requiredFilters;
    }

    public bool MatchesFilter(ItemType item)
    {
        // Sub-filters take precedence, and an empty list matches everything; otherwise an assigned
        // optional set is used, and only then the single required type.
        if (subRequirements != null)
        {
            for (int i = 0; i < subRequirements.Count; i++)
            {
                if (!subRequirements[i].MatchesFilter(item)) return false;
            }
            return true;
        } else if(optionalMatchList != null)
        {
            return Item.MatchesFilterSet(item, optionalMatchList);
        }
        return Item.MatchesFilterCache(item,requiredType);
    }

    public override string ToString()
    {
        return string.Format("[ItemFilter]. Optional: {0} Sub:{1}", Item.PrintedItemList(optionalMatchList), Data.PrintedList(subRequirements));
    }
}
