/*
 * Item picker used as a modal overlay: it builds a grid of item and entity icons, lets the user
 * narrow it with a search box, and reports the choice back. SetFlags decides which categories
 * appear. One of the ShowFrom… entry points stores where the result goes, either a linked
 * property, a delegate or both, and records the current selection before calling Show. Show and
 * every search edit rebuild the grid through AddListItems, which applies MatchesFilter to each
 * candidate. OnSelectedItem then writes the pick to the linked property, fires the delegate and
 * may close the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemFilterPanel : MenuListPanel
{
    public delegate void OnSelectedEntity(EntityId selectedEntity);

    public EntityId selectedEntity;
    PropertyItem<ItemType> linkedProperty;
    public OnSelectedEntity onSelectedEntity;
    bool showPhysicalItems;
    bool showCurrencies;
    bool showAllFilters;
    /// <summary>
    /// Set through SetFlags, not directly. It is reset to false in OnSelectedItem, so auto-closing
    /// lasts for one selection only.
    /// </summary>
    bool showConversionFilters;
    bool showUtilityInputs;
    bool showPopulation;
    bool showSellCategories;
    bool showSatisfactionCategories;
    bool closeOnSelect;
    bool showNaturalResources;

    public InputField searchInputField;
    public Image searchButtonImage;
    public Text searchPlaceholderText;
    string filterString;
    /// <summary>
    /// When this is not ItemType.None, AddListItems shows only this filter's recursive contents and
    /// ignores the search text and every show flag.
    /// </summary>
    public ItemType overrideFilter;

    public override void Show()
    {
        // The grid is rebuilt on each Show so that it reflects the current flags, override filter
        // and selection. Selection highlighting is applied only while icons are created.
        ClearListItems();
        AddListItems();
        base.Show();
        Menu.SetFocusOnInputField(searchInputField);
    }

    /// <summary>
    /// Every category defaults to hidden except physical items, so callers name only the categories
    /// they want.
    /// </summary>
    public void SetFlags(bool physicalItems = true, bool currencies = false, bool allFilters = false,
        bool conversionFilters = false, bool utilityInputs = false, bool population = false, 
        bool sellCategories = false, bool satisfactionCategories = false, bool closeOnSelect = false, 
        bool naturalResources = false)
    {
        showPhysicalItems = physicalItems;
        showCurrencies = currencies;
        showAllFilters = allFilters;
        showConversionFilters = conversionFilters;
        showUtilityInputs = utilityInputs;
        showPopulation = population;
        showSellCategories = sellCategories;
        showSatisfactionCategories = satisfactionCategories;
        this.closeOnSelect = closeOnSelect;
        showNaturalResources = naturalResources;
    }

    void AddListItems()
    {
        // Override path: the filter itself is added first unless the recursive set already
        // contains it. Then every member of the set is added, and the method returns early.
        if (overrideFilter != ItemType.None)
        {
            // Special filter
            HashSet<ItemType> filterSet = Crafting.ItemsAndFiltersInRecursiveFilter(overrideFilter);
            if(filterSet == null || !filterSet.Contains(overrideFilter))
            {
                AddItemIcon(overrideFilter);
            }
            if(filterSet != null)
            {
                foreach (ItemType item in filterSet)
                {
                    AddItemIcon(item);
                }
            }
            return;
        }

        // The ItemType.None entry appears only while the search box is empty, so it disappears
        // once the user types.
        if (string.IsNullOrEmpty(filterString))
        {
            AddItemIcon(ItemType.None);
        }
        if (showCurrencies)
        {
            foreach (ItemType type in Crafting.currencies)
            {
                if (MatchesFilter(type))
                {
                    AddItemIcon(type);
                }
            }
        }

        if (showPhysicalItems)
        {
            foreach (ItemType type in Crafting.physicalItemTypes)
            {
                if (MatchesFilter(type))
                {
                    AddItemIcon(type);
                }
            }
        }

        if (showUtilityInputs)
        {
            foreach (ItemType type in Crafting.utilityInputs)
            {
                if (MatchesFilter(type))
                {
                    AddItemIcon(type);
                }
            }
        }

        // Natural resources are wrapped as EntityIds and added through AddEntityIcon, so they
        // match on the entity's derived name and highlight by EntityId equality.
        if (showNaturalResources)
        {
            foreach (ItemType type in Crafting.naturalResources)
            {
                EntityId id = EntityId.FromNaturalResource(type);
                if (MatchesFilter(id))
                {
                    AddEntityIcon(id);
                }
            }
        }
            
        if (showPopulation)
        {
            // Population is added without a search check, so it stays visible whatever the user
            // types.
            AddItemIcon(ItemType.UtilityPopulationSize);
        }

        // With showAllFilters set, the whole logic-selectable list is used and the satisfaction,
        // sell and conversion subsets below are skipped.
        if (showAllFilters)
        {
            foreach (ItemType type in Crafting.logicSelectableFilters)
            {
                if (MatchesFilter(type))
                {
                    AddItemIcon(type);
                }
            }
        }
        else
        {
            if (showSatisfactionCategories)
            {
                foreach (ItemType type in Crafting.satisfactionCategories)
                {
                    if (MatchesFilter(type))
                    {
                        AddItemIcon(type);
                    }
                }
            }

            if (showSellCategories)
            {
                foreach (ItemType type in Crafting.sellCategories)
                {
                    // ItemType.None is skipped here because the empty-search case above already
                    // adds it.
                    if (type != ItemType.None && MatchesFilter(type))
                    {
                        AddItemIcon(type);
                    }
                }
            }

            if (showConversionFilters)
            {
                foreach (ItemType type in Crafting.logicSelectableFilters)
                {
                    if (Item.IsConversionFilter(type) && MatchesFilter(type))
                    {
                        AddItemIcon(type);
                    }
                }
            }
        }
    }

    bool MatchesFilter(ItemType t)
    {
        // An empty search string matches at once, without building an EntityId or looking up a
        // localized name.
        if(string.IsNullOrEmpty(filterString))
        {
            return true;
        }
        return MatchesFilter(EntityId.FromItem(t));
    }
    bool MatchesFilter(EntityId id)
    {
        if (string.IsNullOrEmpty(filterString))
        {
            return true;
        }
        // The search text is checked against the rule set's derived display name, not the enum
        // name, through LocalizationManager.Contains.
        return LocalizationManager.Contains(GameManager.Instance.ruleSet.DerivedNameForEntity(id), filterString);
    }

    public ListItem AddItemIcon(ItemType t)
    {
        ListItem itemIcon = (ListItem)GetListItem();
        itemIcon.LoadItem(t);
        itemIcon.defaultHoverText = GameManager.Instance.ruleSet.DerivedNameForEntity(EntityId.FromItem(t));
        // Sell categories take precedence: an item that is both a sell category and a dynamic
        // consumption filter gets only the sell-category suffix.
        if(Crafting.sellCategories.Contains(t))
        {
            itemIcon.defaultHoverText += " (" + TextDisplay.Text("SellCategory") + ")";
        }
        else if (Item.IsDynamicConsumptionFilter(t))
        {
            itemIcon.defaultHoverText += " (" + TextDisplay.Text("SatisfactionCategory") + ")";
        }
        // The icon is highlighted only when the current selection is an item of exactly this type.
        itemIcon.SetSelectionState(selectedEntity.type == EntityType.Item && selectedEntity.AsItem == t);
        return itemIcon;
    }

    public void AddEntityIcon(EntityId id)
    {
        ListItem itemIcon = (ListItem)GetListItem();
        // The sprite and loadedObject are set directly rather than through LoadItem, so this
        // method does not set loadedItem.
        itemIcon.iconImage.sprite = IconManager.SpriteForEntity(id);
        itemIcon.loadedObject = id;
        itemIcon.iconImage.enabled = true;
        itemIcon.defaultHoverText = GameManager.Instance.ruleSet.DerivedNameForEntity(id);
        itemIcon.SetSelectionState(selectedEntity.Equals(id));
    }

    public void ShowFromSlot(ItemSlot slot)
    {
        // Shows physical items plus all logic filters. The delegate is assigned rather than added,
        // which replaces any earlier subscriber, so callers must add their own handlers after this
        // call.
        SetFlags(true, false, true, false, false, false, false, false, false, false);
        linkedProperty = null;
        onSelectedEntity = new OnSelectedEntity(slot.AssignDesignatedType);
        selectedEntity = EntityId.FromItem(slot.designatedItemType);
        Show();
    }

    /// <summary>
    /// Uses whatever flags and override filter were last set, so the caller calls SetFlags first
    /// when it needs different categories.
    /// </summary>
    public void ShowFromDelegate(EntityId entityId, OnSelectedEntity nextDelegate)
    {
        linkedProperty = null;
        selectedEntity = entityId;
        onSelectedEntity = nextDelegate;
        Show();
    }

    public void ShowFromDelegate(ItemType currentItemType, OnSelectedEntity nextDelegate)
    {
        ShowFromDelegate(EntityId.FromItem(currentItemType), nextDelegate);
    }

    public void ShowFromPropertyItem(PropertyItem<ItemType> propertyItem)
    {
        // Clears any override filter left from an earlier use, so the normal category lists are
        // shown.
        overrideFilter = ItemType.None;
        SetFlags(true, false, true, false, false, false, false, false, false, false);
        linkedProperty = propertyItem;
        selectedEntity = EntityId.FromItem(linkedProperty.value);
        onSelectedEntity = null;
        Show();
    }

    public void ShowFromProperty(ConfigurableItem property)
    {        
        // Unlike ShowFromPropertyItem, this keeps the current flags and override filter.
        linkedProperty = property.propertyItem;
        selectedEntity = EntityId.FromItem(linkedProperty.value);
        onSelectedEntity = null;
        Show();
    }

    protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
    {
        base.OnSelectedItem(selectedItem);
        ListItem listItem = selectedItem as ListItem;
        if(linkedProperty != null)
        {
            // The linked property always receives the element's loadedItem, whether or not it also
            // carries an EntityId.
            linkedProperty.ChangeValue(listItem.loadedItem);
        }

        // The selection and delegate are updated only when the chosen element stores an EntityId
        // in loadedObject.
        if(listItem.loadedObject is EntityId)
        {
            EntityId id = (EntityId)listItem.loadedObject;
            selectedEntity = id;
            onSelectedEntity?.Invoke(selectedEntity);
        }
        if (closeOnSelect)
        {
            // Cleared before hiding, so a later Show that does not call SetFlags keeps the panel
            // open after a pick.
            closeOnSelect = false;
            Hide();
        }
    }

    protected override void OnHoverItem(InteractiveMenuElement element)
    {
        base.OnHoverItem(element);
        Menu.ShowPlayerMessage(TextDisplay.LabelForItem((element as ListItem).loadedItem));
    }
    protected override void OnHoverOutItem(InteractiveMenuElement element)
    {
        base.OnHoverOutItem(element);
        Menu.ShowPlayerMessage(null);
    }

    public void OnConfirmPressed()
    {
        Hide();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }

    public void OnSearchConfirmed()
    {
        // Key state is polled here: Return selects the result only when the search has narrowed
        // the grid to exactly one icon.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            if(listItems.Count == 1)
            {
                OnSelectedItem(listItems[0]);
                Hide();
            }
        }
        if (Input.GetKeyDown(KeyCode.Escape)) Hide();
    }

    public void OnSearchTextChanged()
    {
        // Each change rebuilds the grid from scratch, so the visible icons always match the
        // current text.
        filterString = searchInputField.text;
        ClearListItems();
        AddListItems();
    }
}
