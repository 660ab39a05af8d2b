/*
 * Builds and positions a tooltip that follows the mouse and describes an item, building, entity or
 * arbitrary object. Every Show method first calls ResetDisplay, which destroys the rows from the
 * last display, moves the panel to the cursor and picks a pivot. It then calls Show and fills the
 * icon, label and description. ShowItem goes on to append header and row prefabs for harvest
 * source, producers, filter contents, house sale value and research unlocks. Each row is
 * instantiated through GetNewItem or AddTooltipHeader and recorded in listItems, so the next reset
 * can destroy it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class ItemTooltipPanel : MenuPanel
{
   public Transform rootTransform;
   /// <summary>
   /// Its pivot and offset are set by SetPivot, so the tooltip body opens away from the nearest
   /// screen edge.
   /// </summary>
   public RectTransform layoutGroupAnchorRect;
   public ItemType displayedItem;

   public Image itemIcon;
   public Text itemLabel;
   public Text itemDescription;

   public GameObject headerPrefab;
   public GameObject listItemPrefab;

   public GridLayoutGroup gridGroup;

   /// <summary>
   /// Holds every header and row instantiated for the current display, including grid cells, so
   /// ResetDisplay can destroy them all.
   /// </summary>
   public List<ItemTooltipListItem> listItems;

   /// <summary>
   /// The root follows the cursor every frame, but the pivot is only recomputed when a new display
   /// starts.
   /// </summary>
   private void Update()
   {
      AdjustPosition();
   }

   private void AdjustPosition()
   {
      rootTransform.position = Input.mousePosition;
   }

   /// <summary>
   /// Takes the root's local position after it has been moved to the mouse. For example, (-300, 50)
   /// gives pivot (0, 1) and offset (10, -10), so the panel opens to the right of and below the
   /// cursor.
   /// </summary>
   public void SetPivot(Vector3 position)
   {
      float xPivot;
      float x;

      // Only a point more than 100 units left of the parent origin flips the panel to open
      // rightwards; everything else opens to the left.
      if (position.x < -100)
      {
         xPivot = 0;
         x = 10;
      }
      else
      {
         xPivot = 1;
         x = -10;
      }

      float yPivot;
      float y;

      // In the upper half the panel hangs below the cursor; otherwise it sits above it with a
      // larger offset.
      if (position.y > 0)
      {
         yPivot = 1;
         y = -10;
      }
      else
      {
         yPivot = 0;
         y = 20;
      }

      layoutGroupAnchorRect.pivot = new Vector2(xPivot, yPivot);
      layoutGroupAnchorRect.anchoredPosition = new Vector2(x, y);
   }

   public override void Hide()
   {
      base.Hide();
      rootTransform.gameObject.SetActive(false);
   }

   // Generic item display
   public void ShowItem(ItemType item)
   {
      ShowItem(item, null);
   }

   // Category of satisfaction item display
   public void ShowSatisfactionCategory(ItemType item)
   {
      // When the tooltip preference is off, nothing is reset or shown, and any tooltip already
      // open stays as it was.
      if (!Preferences.GetBoolValue("PrefInterfaceKeyItemTooltips"))
      {
         return;
      }

      ResetDisplay();
      Show();
      displayedItem = item;

      itemIcon.sprite = IconManager.SpriteForItem(displayedItem);
      itemLabel.text = TextDisplay.LabelForItem(displayedItem);
      itemDescription.enabled = true;
      itemDescription.text = TextDisplay.DescriptionForItem(displayedItem);

      // A filter is expanded recursively to its physical items, and each one gets its own sale
      // row.
      if (Item.IsFilter(displayedItem))
      {
         foreach (ItemType physicalItemType in Crafting.PhysicalItemsInRecursiveFilter(displayedItem))
         {
            AddConsumptionItem(physicalItemType);
         }
      }
      else
      {
         AddConsumptionItem(displayedItem);
      }
   }

   /// <summary>
   /// Adds a row only when the item has house sale data marked sellable; otherwise nothing is
   /// added.
   /// </summary>
   private void AddConsumptionItem(ItemType t)
   {
      if (Crafting.houseSellData.TryGetValue(t, out HouseSellData houseSellData))
      {
         if (houseSellData.isSellable)
         {
            var newOption = GetNewItem();
            newOption.image.sprite = IconManager.SpriteForItem(t);
            newOption.label.text = TextDisplay.LabelForItem(t);

            newOption.LoadSaleValue(new ItemCount(houseSellData.coinType, houseSellData.goldValue));
            // The tertiary image and text are hidden because this row only shows the coin value.
            newOption.tertiaryImage.enabled = false;
            newOption.tertiaryText.enabled = false;
         }
      }
   }

   // Called when showing item display
   private void ResetDisplay()
   {
      rootTransform.gameObject.SetActive(true);
      // The root must be moved before SetPivot reads its localPosition, or the pivot would be
      // chosen from the previous cursor position.
      AdjustPosition();
      // The grid starts hidden and is only re-enabled by the filter branches that fill it.
      gridGroup.gameObject.SetActive(false);
      SetPivot(rootTransform.localPosition);

      // The list can be null before the first display, so it is created here instead of cleared.
      if (null == listItems)
      {
         listItems = new List<ItemTooltipListItem>();
      }
      else
      {
         foreach (var item in listItems)
         {
            Destroy(item.gameObject);
         }

         listItems.Clear();
      }
   }

   public void ShowItem(ItemType item, BehaviorTarget parentBehaviorTarget)
   {
      // None returns before the reset, so the previous tooltip stays up.
      if (ItemType.None == item) return;

      if (!Preferences.GetBoolValue("PrefInterfaceKeyItemTooltips"))
      {
         return;
      }

      ResetDisplay();
      Show();
      displayedItem = item;

      itemIcon.sprite = IconManager.SpriteForItem(displayedItem);
      itemLabel.text = TextDisplay.LabelForItem(displayedItem);
      itemDescription.enabled = true;

      // Research items get a bracketed localized prefix and skip the producer section below.
      if (Item.IsResearch(displayedItem))
      {
         itemDescription.text = string.Format("[{0}] {1}", TextDisplay.Text("Research"), TextDisplay.DescriptionForItem(displayedItem));
      }
      else
      {
         itemDescription.text = TextDisplay.DescriptionForItem(displayedItem);

         // Water, fertilizer and the pickaxe also append the description of the matching utility
         // action, separated by a blank line.
         if (displayedItem == ItemType.Water)
         {
            itemDescription.text += "\n\n" + TextDisplay.DescriptionForItem(ItemType.UtilityApplyWater);
         }
         else if (displayedItem == ItemType.Fertilizer)
         {
            itemDescription.text += "\n\n" + TextDisplay.DescriptionForItem(ItemType.UtilityApplyFertilizer);
         }
         else if (displayedItem == ItemType.Pickaxe)
         {
            itemDescription.text += "\n\n" + TextDisplay.DescriptionForItem(ItemType.UtilityApplyPickaxe);
         }
      }

      if (Crafting.naturalResources.Contains(displayedItem))
      {
         AddTooltipHeader(IconManager.Instance.itemTooltipHarvestSource, TextDisplay.Text("TooltipHarvestedFrom"));
         AddTooltipItem(IconManager.SpriteForNaturalResource(displayedItem), TextDisplay.LabelForNaturalResource(displayedItem));
      }

      // The null and empty checks below mean no "produced by" header appears without at least one
      // building.
      List<BuildingType> producingBuildings = Crafting.BuildingsProviding(displayedItem);

      if (null != producingBuildings && producingBuildings.Count > 0 && !Item.IsResearch(displayedItem))
      {
         AddTooltipHeader(IconManager.Instance.itemTooltipProducingBuilding, TextDisplay.Text("TooltipProducedBy"));

         foreach (BuildingType buildingType in producingBuildings)
         {
            AddTooltipItem(Building.ToId(buildingType));
         }
      }

      if (Item.IsFilter(displayedItem))
      {
         // These three filters add no content rows of their own.
         if (displayedItem == ItemType.FilterAnything || displayedItem == ItemType.FilterPackable || displayedItem == ItemType.FilterPackage)
         {

         }
         else if (displayedItem == ItemType.FilterSellable || displayedItem == ItemType.FilterRollable || displayedItem == ItemType.FilterNaturalResource || displayedItem == ItemType.FilterTempleOfferings)
         {
            // Fixed filters list their direct items and sub-filters in the grid, not their
            // recursive physical contents.
            gridGroup.gameObject.SetActive(true);

            foreach (ItemType itemType in Crafting.ItemsAndFiltersInFilter(displayedItem))
            {
               AddGridItem(itemType);
            }

            // The count covers every row added so far, including earlier headers, not just grid
            // cells. For example, 7 rows give 5 columns and 12 give 10.
            if (listItems.Count < 10)
            {
               gridGroup.constraintCount = 5;
            }
            else
            {
               gridGroup.constraintCount = 10;
            }
         }
         else if (Item.MatchesFilterCache(displayedItem, ItemType.FilterSellable))
         {
            // A sellable-type filter shows each physical item in the grid with its sale value.
            // Items without house sale data are skipped by AddTooltipMarketItem.
            HashSet<ItemType> recursiveFilterItems = Crafting.PhysicalItemsInRecursiveFilter(displayedItem);

            if (null != recursiveFilterItems && recursiveFilterItems.Count > 0)
            {
               gridGroup.gameObject.SetActive(true);

               foreach (ItemType itemType in recursiveFilterItems)
               {
                  AddTooltipMarketItem(itemType);
               }

               if (listItems.Count < 10)
               {
                  gridGroup.constraintCount = 5;
               }
               else
               {
                  gridGroup.constraintCount = 10;
               }
            }
         }
         else
         {
            HashSet<ItemType> recursiveFilterItems = Crafting.PhysicalItemsInRecursiveFilter(displayedItem);

            if (null != recursiveFilterItems)
            {
               // Items are sorted ascending by their converted value for this filter, and the same
               // value is computed again for display.
               foreach (ItemType itemType in recursiveFilterItems.OrderBy(x => Item.ConvertedFilterValue(x, displayedItem)).ToList())
               {
                  int conversionValue = Item.ConvertedFilterValue(itemType, displayedItem);
                  AddTooltipItemIngredient(itemType, conversionValue);
               }
            }
         }
      }

      // The sale row is added for any item with sellable house data, after every filter section.
      if (Crafting.houseSellData.TryGetValue(displayedItem, out HouseSellData houseSellData))
      {
         if (houseSellData.isSellable)
         {
            AddHouseSupplyRow(houseSellData);
         }

      }

      if (Item.IsResearch(displayedItem))
      {
         List<EntityId> unlocks = Crafting.UnlocksForResearch(displayedItem);

         // The "unlocks" header only appears when the research unlocks at least one entity.
         if (unlocks.Count > 0)
         {
            AddTooltipHeader(IconManager.Instance.itemTooltipResearchUnlock, TextDisplay.Text("TooltipUnlocks"));

            foreach (EntityId id in unlocks)
            {
               AddTooltipItem(id);
            }
         }
      }
   }

   /// <summary>
   /// Building, entity and object displays skip the preference check and add no rows, only icon,
   /// label and description.
   /// </summary>
   public void ShowBuilding(BuildingType buildingType)
   {
      ResetDisplay();
      Show();
      itemIcon.sprite = IconManager.SpriteForBuilding(buildingType);
      itemLabel.text = TextDisplay.LabelForBuilding(buildingType);
      itemDescription.enabled = true;
      itemDescription.text = TextDisplay.DescriptionForBuilding(buildingType);
   }

   public void ShowEntity(EntityId id)
   {
      ResetDisplay();
      Show();
      itemIcon.sprite = IconManager.SpriteForEntity(id);
      itemLabel.text = TextDisplay.GetEntityLabel(id);
      itemDescription.enabled = true;
      itemDescription.text = TextDisplay.GetEntityDescription(id);
   }

   public void ShowObject(object obj)
   {
      ResetDisplay();
      Show();
      itemIcon.sprite = IconManager.GetSprite(obj);
      itemLabel.text = TextDisplay.GetLabel(obj);
      itemDescription.enabled = true;
      itemDescription.text = TextDisplay.GetDescription(obj);
   }

   /// <summary>
   /// Shows the icon and label with no description, then lists the requirements still gating the
   /// object.
   /// </summary>
   public void ShowLockedRequirements(object obj)
   {
      ResetDisplay();
      Show();
      itemIcon.sprite = IconManager.GetSprite(obj);
      itemLabel.text = TextDisplay.GetLabel(obj);
      itemDescription.enabled = false;

      if (obj is EntityId)
      {
         var entityId = (EntityId)obj;
         EntityType type = entityId.type;

         // These entity kinds have no requirement list here, so only the icon and label remain.
         if (type == EntityType.Item || type == EntityType.CursorTool || type == EntityType.NaturalResource)
         {
            return;
         }
         else if (type == EntityType.Building)
         {
            ShowRequirements(Research.RequirementsForBuilding(entityId.AsBuilding));
         }
         else if (type == EntityType.Structure)
         {
            ShowRequirements(Research.RequirementsForStructure(entityId.AsStructure));
         }
         else if (type == EntityType.FarmingAction)
         {
            ShowRequirements(Research.RequirementsForItemFarming(entityId.AsFarmingAction));
         }
         else if (type == EntityType.ItemConveyor)
         {
            ShowRequirements(Research.RequirementsForItemConveyor(entityId.AsItemConveyor));
         }
         else if (type == EntityType.Recipe)
         {
            Recipe recipe = Crafting.GetRecipe(entityId.AsRecipe);
            ShowRequirements(recipe.requirements);
         }
      }
      else
      {
         // Type matching is exact, so an object of any other type shows just the icon and label.
         if (obj.GetType() == typeof(BuildingType))
         {
            ShowRequirements(Research.RequirementsForBuilding((BuildingType)obj));
         }
         else if (obj.GetType() == typeof(StructureType))
         {
            ShowRequirements(Research.RequirementsForStructure((StructureType)obj));
         }
         else if (obj.GetType() == typeof(ItemType))
         {
            // A bare ItemType is looked up as an item conveyor requirement.
            ShowRequirements(Research.RequirementsForItemConveyor((ItemType)obj));
         }
         else if (obj.GetType() == typeof(FarmingAction))
         {
            ShowRequirements(Research.RequirementsForItemFarming((FarmingAction)obj));
         }
         else if (obj.GetType() == typeof(RecipeType))
         {
            Recipe recipe = Crafting.GetRecipe((RecipeType)obj);
            ShowRequirements(recipe.requirements);
         }
      }
   }

   /// <summary>
   /// Two passes group the rows: every base-level and building-count requirement under one header
   /// first, then every research requirement under a second. A header appears only if at least one
   /// matching requirement exists.
   /// </summary>
   private void ShowRequirements(List<Requirement> requirementList)
   {
      bool headerLoaded = false;

      foreach (Requirement r in requirementList)
      {
         if (r is RequiredMinBaseLevel || r is RequiredMinBuildingCount)
         {
            if (!headerLoaded)
            {
               AddTooltipHeader(IconManager.Instance.baseBuilding, TextDisplay.Text("TooltipRequiredBuildings"));
               headerLoaded = true;
            }

            AddTooltipItemRequirement(r);
         }
      }

      headerLoaded = false;

      foreach (Requirement r in requirementList)
      {
         if (r is RequiredResearch)
         {
            if (!headerLoaded)
            {
               AddTooltipHeader(IconManager.Instance.filterSchoolKnowledge, TextDisplay.Text("TooltipRequiredResearch"));
               headerLoaded = true;
            }

            AddTooltipItemRequirement(r);
         }
      }
   }

   private void AddTooltipHeader(Sprite sprite, string text)
   {
      // Headers are parented to the panel itself and tracked in listItems like ordinary rows.
      ItemTooltipListItem header = UnityEngine.Object.Instantiate(headerPrefab, transform).GetComponent<ItemTooltipListItem>();
      header.image.sprite = sprite;
      header.label.text = text;
      listItems.Add(header);
   }

   private void AddTooltipItem(EntityId entityId)
   {
      AddTooltipItem(IconManager.SpriteForEntity(entityId), TextDisplay.GetEntityLabel(entityId));
   }

   private void AddTooltipItem(Sprite sprite, string labelText)
   {
      var newOption = GetNewItem();
      newOption.FormatBasic(sprite, labelText);
   }

   private void AddTooltipItemRequirement(Requirement r)
   {
      // Each requirement kind shows its met state as an on or off icon. Requirement kinds not
      // handled below add no row.
      bool requirementMet = r.IsMet();

      if (r is RequiredMinBaseLevel)
      {
         var newOption = GetNewItem();
         newOption.FormatBasic(IconManager.Instance.baseBuilding,
                              TextDisplay.FormattedString("MenuBuildingLevel",
                                 TextDisplay.LabelForBuilding(BuildingType.Base),
                                 ((RequiredMinBaseLevel)r).DisplayedLevel()));
         // The base-level row uses the secondary slot with empty text for its state icon.
         newOption.FormatSecondary(requirementMet ? IconManager.Instance.activeStateOn : IconManager.Instance.activeStateOff, string.Empty);
         return;
      }

      if (r is RequiredResearch)
      {
         var newOption = GetNewItem();
         ItemType itemType = ((RequiredResearch)r).requiredResearch;
         newOption.FormatBasic(IconManager.SpriteForItem(itemType), TextDisplay.GetLabel(itemType));
         // Research and building-count rows reuse the currency image slot as the met/unmet
         // indicator.
         newOption.currencyImage.enabled = true;
         newOption.currencyImage.sprite = requirementMet ? IconManager.Instance.activeStateOn : IconManager.Instance.activeStateOff;
         return;
      }

      if (r is RequiredMinBuildingCount)
      {
         var newOption = GetNewItem();
         RequiredMinBuildingCount requirement = (RequiredMinBuildingCount)r;
         newOption.FormatBasic(IconManager.SpriteForBuilding(requirement.buildingType), TextDisplay.GetLabel(requirement.buildingType));
         newOption.currencyImage.enabled = true;
         newOption.currencyImage.sprite = requirementMet ? IconManager.Instance.activeStateOn : IconManager.Instance.activeStateOff;
         return;
      }
   }

   private ItemTooltipListItem GetNewItem()
   {
      return GetNewItem(transform);
   }

   /// <summary>
   /// Every row made here is registered in listItems so the next reset can destroy it, whatever its
   /// parent.
   /// </summary>
   private ItemTooltipListItem GetNewItem(Transform parent)
   {
      ItemTooltipListItem newOption = UnityEngine.Object.Instantiate(listItemPrefab, parent).GetComponent<ItemTooltipListItem>();
      listItems.Add(newOption);
      return newOption;
   }

   private void AddTooltipItemIngredient(ItemType type, int conversionValue)
   {
      Sprite sprite = IconManager.SpriteForItem(type);
      string labelText = TextDisplay.LabelForItem(type);

      ItemTooltipListItem newOption = GetNewItem();

      newOption.FormatBasic(sprite, labelText);

      // A zero or negative conversion value leaves the value text at whatever the prefab holds.
      if (conversionValue > 0)
      {
         newOption.valueText.text = conversionValue.ToString();
      }
   }

   private void AddGridItem(ItemType type)
   {
      Sprite sprite = IconManager.SpriteForItem(type);
      string labelText = TextDisplay.LabelForItem(type);

      // Grid cells are parented to the grid group, so they are laid out by its column constraint.
      ItemTooltipListItem newOption = GetNewItem(gridGroup.transform);

      newOption.FormatBasic(sprite, labelText);
   }

   private void AddTooltipMarketItem(ItemType type)
   {
      if (Crafting.houseSellData.TryGetValue(type, out HouseSellData houseSellData))
      {

         ItemTooltipListItem newOption = GetNewItem(gridGroup.transform);

         newOption.image.sprite = IconManager.SpriteForItem(type);
         newOption.label.text = TextDisplay.LabelForItem(type);

         newOption.LoadSaleValue(new ItemCount(houseSellData.coinType, houseSellData.goldValue));
      }
   }

   private void AddHouseSupplyRow(HouseSellData d)
   {
      // The sell building is shown with the same coin value as the house sale data.
      BuildingType sellBuilding = d.derivedSellBuilding;

      // BuildingType.None means there is no building to sell at, so neither the header nor the row
      // is added.
      if (sellBuilding == BuildingType.None)
      {
         // This item cannot be sold
      }
      else
      {
         AddTooltipHeader(IconManager.Instance.itemTooltipSellableValue, TextDisplay.Text("TooltipSellable"));

         ItemTooltipListItem newOption = GetNewItem();
         newOption.label.text = TextDisplay.LabelForBuilding(sellBuilding);
         newOption.image.sprite = IconManager.SpriteForBuilding(sellBuilding);
         newOption.LoadSaleValue(new ItemCount(d.coinType, d.goldValue));
      }
   }
}
