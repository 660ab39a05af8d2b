/*
 * Menu panel classed as a modal overlay, holding a hover flag and vertical layout.
 */
using UnityEngine;
using UnityEngine.UI;

public class VerticalHoverPanel : MenuPanel {

    public bool panelHoverState;
    public VerticalLayoutGroup layoutGroup;

    public override MenuClassification IsModal() {
        return MenuClassification.ModalOverlay;
    }
}
