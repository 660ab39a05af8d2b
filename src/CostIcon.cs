/*
 * Icon showing an item with a count label whose text format depends on the item kind and whose
 * colour reflects affordability. Hovering shows the shared item tooltip for loadedItem and
 * sourceBehaviorTarget, and hovering out hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CostIcon : ItemIcon
{
    public Text textLabel;
    /// <summary>
    /// The raw count is kept even when the label is blank, because CostGrid's affordability checks
    /// read it.
    /// </summary>
    public int count;
    public bool isSourcedFromPlayerInventory;
    public bool isSourcedFromNaturalResources;
    public BehaviorTarget sourceBehaviorTarget;

    public void LoadCost(ItemCount cost)
    {
        this.loadedItem = cost.itemType;
        this.count = cost.count;
        this.itemIcon.sprite = IconManager.SpriteForItem(cost.itemType);
        // Order matters: these types show the plain count and return before the later general
        // utility check would blank the label.
        if (cost.itemType == ItemType.UtilityPopulationSize ||
            cost.itemType == ItemType.UtilityHappiness ||
            cost.itemType == ItemType.UtilityManaPower ||
            cost.itemType == ItemType.UtilityBuildProgress ||
            cost.itemType == ItemType.FilterSchoolKnowledge || 
            cost.itemType == ItemType.FilterFuel ||
            cost.itemType == ItemType.UtilityNearbyWater ||
            cost.itemType == ItemType.UtilityNearbyFishingTiles ||
            Item.IsPhysicalUtility(cost.itemType) ||
            Item.MatchesFilterCache(cost.itemType, ItemType.FilterPowerType) ||
            false
            )
        {
            textLabel.text = cost.count.ToString();
            return;
        }
        // Production time is formatted as a short duration rather than as a number.
        if(cost.itemType == ItemType.UtilityProductionTime)
        {
            textLabel.text = TextDisplay.FormatTimeShort(cost.count);
            return;
        }
        if(Item.IsUpgrade(cost.itemType) || Item.IsItemAgent(cost.itemType) || Item.IsUtility(cost.itemType) || Item.IsResearch(cost.itemType) || Item.IsConveyor(cost.itemType))
        {
            textLabel.text = string.Empty;
            return;
        }
        // A filter needing 1 or less shows no number, while a filter count of 3 falls through to
        // the compressed number.
        if(Item.IsFilter(cost.itemType) && cost.count <= 1)
        {
            textLabel.text = string.Empty;
            return;
        }
        textLabel.text = TextDisplay.CompressedNumber(cost.count);
    }

    public void SetAffordableState(bool affordable)
    {
        SetAffordableState(affordable ? AffordabilityState.Affordable : AffordabilityState.NotAffordable);
    }

    public void SetAffordableState( AffordabilityState affordable)
    {
        // Any state other than Affordable or Partial is drawn red; the bool overload only ever
        // produces white or red.
        if (affordable == AffordabilityState.Affordable)
        {
            textLabel.color = Color.white;
        }
        else if (affordable == AffordabilityState.Partial)
        {
            textLabel.color = Color.yellow;
        }
        else
        {
            textLabel.color = Color.red;
        }
    }

    public override void OnHover()
    {
        base.OnHover();

        Menu.Instance.itemTooltipPanel.ShowItem(loadedItem, sourceBehaviorTarget);
    }

    public override void OnHoverOut()
    {
        base.OnHoverOut();
        Menu.Instance.itemTooltipPanel.Hide();
    }

    public override string ToString()
    {
        return string.Format("[CostIcon] {0} {1}", loadedItem, textLabel.text);
    }
}
