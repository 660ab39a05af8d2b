/*
 * Grid cell that hands display, click and hover to a ConfigurableProperty. Load must run before
 * these events do anything. Hover-out hides both the general tooltip and the item tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TriggerTypeGridItem : GridItem
{
    public ConfigurableProperty configurableProperty;

    public void Load(ConfigurableProperty property)
    {
        this.configurableProperty = property;
        // The property fills in this cell itself.
        configurableProperty.Display(this);
    }

    public override void OnClick()
    {
        if (configurableProperty != null)
        {
            configurableProperty.OnClick();
        }
    }

    public override void OnHover()
    {
        base.OnHover();

        if (configurableProperty != null)
        {
            configurableProperty.OnHover();
        }
    }

    public override void OnHoverOut()
    {
        base.OnHoverOut();
        Menu.Instance.HideTooltip();
        Menu.Instance.itemTooltipPanel.Hide();
    }
}
