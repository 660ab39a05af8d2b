/*
 * List button that loads an item as an entity id and forwards clicks on its cost grid to itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ListItem : ListButton
{
   public CostGrid costGrid;

   protected override void Awake()
   {
      base.Awake();

      if (null != costGrid)
      {
         // Clicks on the cost grid are routed to this list item.
         costGrid.clickResponder = this;
      }
   }

   public void LoadItem(ItemType t)
   {
      EntityId itemEntityId = EntityId.FromItem(t);

      if (null != buttonText)
      {
         buttonText.text = GameManager.Instance.ruleSet.DerivedNameForEntity(itemEntityId);
      }

      iconImage.sprite = IconManager.SpriteForItem(t);
      // The icon is hidden when the item has no sprite.
      iconImage.enabled = (null != iconImage.sprite);

      loadedObject = itemEntityId;
   }

   public ItemType loadedItem
   {
      get
      {
         // Returns None when the loaded object is not an entity id or is not an item.
         if (loadedObject is EntityId)
         {
            EntityId itemEntityId = (EntityId)loadedObject;

            if (itemEntityId.TryAsItem(out ItemType itemType))
            {
               return itemType;
            }
         }

         return ItemType.None;
      }
   }
}
