/*
 * Shows a building's linked resources or linked buildings as a grid of icons under a heading.
 */
using UnityEngine;
using UnityEngine.UI;

public class LinkedResourcePanel : MenuPanel
{
   public Image buildingIcon;
   public Text label;

   public CostGrid costGrid;

   public void ShowLinkedResources(BuildingType t, ItemList linkedResources)
   {
      Show();

      buildingIcon.sprite = IconManager.SpriteForBuilding(t);

      costGrid.Clear();
      costGrid.LoadItemList(linkedResources);

      if (t == BuildingType.Fishery)
      {
         // The fishery speed bonus grows with each linked water tile and is capped at 100%. For
         // example, 12 tiles at a 0.1 per-tile bonus give 1.2, which is clamped to 1.
         float speedBonus = Mathf.Clamp01(linkedResources.Count() * Data.FisheryBonusPerWaterTile);
         label.text = TextDisplay.FormattedKeyValue("FishingBaselineSpeed", TextDisplay.Percent(speedBonus));
      }
      else
      {
         label.text = TextDisplay.Text("LinkedTo");
      }

      // The icons stop receiving raycasts, so hovering them does not trigger their own handlers.
      foreach (CostIcon icon in costGrid.dynamicIcons)
      {
         icon.itemIcon.raycastTarget = false;
      }
   }

   public void ShowBuildingLinks(BuildingType t, DictionarySet<BuildingType, Building> linkedEntities)
   {
      Show();

      buildingIcon.sprite = IconManager.SpriteForBuilding(t);
      costGrid.Clear();
      label.text = TextDisplay.Text("LinkedTo");

      costGrid.Clear();

      // Each linked building type gets one icon, labelled with how many buildings of that type are
      // linked.
      foreach (var kvp in linkedEntities.dictionary)
      {
         CostIcon newCost = costGrid.AddIcon();

         newCost.itemIcon.sprite = IconManager.SpriteForBuilding(kvp.Key);
         newCost.textLabel.text = kvp.Value.Count.ToString();
         newCost.itemIcon.raycastTarget = false;
      }
   }
}
