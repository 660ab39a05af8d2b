/*
 * Permanent exclusive modal that blocks the world cursor; its button hides it and resumes time
 * paused by the menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class VictoryPanel : MenuPanel {

    protected void Awake() {
        blocksWorldCursor = true;
    }

    public override MenuClassification IsModal() {
        return MenuClassification.ModalExclusivePermanent;
    }

    public void OnButtonPressed() {
        Hide();
        TimeManager.ResumeFromMenu();
    }
}
