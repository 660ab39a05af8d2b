/*
 * Shows the shared tooltip's locked requirements while the icon is hovered and hides it
 * afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LockedIcon : InteractiveMenuElement
{
   public object loadedObject;

   public override void OnHover()
   {
      base.OnHover();
      Menu.Instance.itemTooltipPanel.ShowLockedRequirements(loadedObject);
   }

   public override void OnHoverOut()
   {
      base.OnHoverOut();
      Menu.Instance.itemTooltipPanel.Hide();
   }
}
