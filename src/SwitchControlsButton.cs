/*
 * Button that shows and toggles the boolean state of a logic structure: Update polls the structure
 * each frame and redraws only when its value differs from displayedState, while a press flips the
 * value and redraws at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwitchControlsButton : MonoBehaviour
{
    public LogicStructure switchable;
    public Button button;
    public Image buttonImage;
    public Text buttonText;
    public Sprite onSprite;
    public Sprite offSprite;
    public bool displayedState;
    public void Update() 
    {
        if(switchable != null && switchable.currentBoolValue != displayedState)
        {
            UpdateForState(switchable.currentBoolValue);
        }
    }
    public void LoadSwitch(LogicStructure nextSwitch)
    {
        switchable = nextSwitch;
        UpdateForState(nextSwitch.currentBoolValue);
    }
    public void OnButtonPressed()
    {
        // With no bool value attached, a press does nothing.
        if(switchable.boolValue != null)
        {
            switchable.boolValue.ChangeValue(!switchable.boolValue.value);
            UpdateForState(switchable.boolValue.value);
        }
    }
    /// <summary>
    /// displayedState is recorded here so that Update can detect later changes.
    /// </summary>
    public void UpdateForState(bool state)
    {
        displayedState = state;
        if (displayedState)
        {
            buttonImage.sprite = onSprite;
            buttonText.text = TextDisplay.Text("SwitchStateOn");
        }
        else
        {
            buttonImage.sprite = offSprite;
            buttonText.text = TextDisplay.Text("SwitchStateOff");
        }
    }
}
