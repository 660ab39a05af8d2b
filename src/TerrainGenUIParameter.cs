/*
 * One row in the terrain-generation editor that rebuilds itself as a text field, float slider,
 * toggle, option-picker button or function slot, depending on which Load method was last called.
 * Each Load method sets the label, shows the widgets that kind of value needs, hides the rest and
 * stores the setter to call (actionDelegate, onSelectedObjectDelegate or
 * onAddNewFunctionDelegate). The UI event handlers then send the edited value through that stored
 * callback and usually ask BlockManager to rebuild a single biome. isLoading is raised while a
 * Load method writes widget values, so the change handlers ignore those writes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TerrainGenUIParameter : ListItem
{
    public Slider slider;
    /// <summary>
    /// Scale between the slider's whole-number steps and the real value: the slider holds value *
    /// sliderDivisor, so 100 gives steps of 0.01 and 2 gives steps of 0.5.
    /// </summary>
    float sliderDivisor;
    public Button button;
    public Text functionButtonText;
    public InputField inputField;
    public Toggle toggle;

    /// <summary>
    /// Only LoadString sets this; OnInputSubmit treats a non-null value as a text row and passes
    /// the raw text on instead of parsing a float.
    /// </summary>
    public string stringProperty;

    /// <summary>
    /// Typed setter wrapped so the handlers can pass a plain object to Execute.
    /// </summary>
    public ActionDelegate actionDelegate;

    public TerrainGenFunction genFunction;

    public OnSelectedObject onSelectedObjectDelegate;
    public delegate void OnSelectedObject(object selectedObject);

    public OnAddNewFunction onAddNewFunctionDelegate;
    public delegate TerrainGenFunction OnAddNewFunction(TerrainFunctionType functionType);

    /// <summary>
    /// Tells OnChoseNewFunction whether to open the created function (LoadFunction sets true) or
    /// only refresh the menu (LoadButton sets false).
    /// </summary>
    public bool isCreatingNewRootFunction;

    bool isLoading;

    /// <summary>
    /// When not null, OnButtonPressed opens the item picker with these options.
    /// </summary>
    public List<object> propertyItemOptions;

    /// <summary>
    /// Sets up a text row. The input field gets a fixed 170x26 size with centred text, and
    /// submitted text reaches setOutput through OnInputSubmit.
    /// </summary>
    public void LoadString(string localizationKey, string stringProperty, Action<string> setOutput)
    {
        buttonText.text = TextDisplay.Text(localizationKey);
        this.stringProperty = stringProperty;
        button.gameObject.SetActive(false);
        slider.gameObject.SetActive(false);
        toggle.gameObject.SetActive(false);
        inputField.text = stringProperty;
        var inputRT = inputField.GetComponent<RectTransform>();
        inputRT.sizeDelta = new Vector2(170, 26);
        inputField.textComponent.alignment = TextAnchor.MiddleCenter;
        actionDelegate = new ActionDelegateResponder<string>(setOutput);
    }

    public void OnInputSelected()
    {

    }

    public void LoadButton(OnAddNewFunction addNewFunctionDelegate)
    {
        buttonText.text = TextDisplay.Text("AddNewFunction");
        button.gameObject.SetActive(true);
        functionButtonText.text = TextDisplay.Text("Add");
        slider.gameObject.SetActive(false);
        toggle.gameObject.SetActive(false);
        inputField.gameObject.SetActive(false);
        onAddNewFunctionDelegate = addNewFunctionDelegate;
        isCreatingNewRootFunction = false;
    }

    public void LoadFloat(string localizationKey, float floatProperty, float sliderMin, float sliderMax, Action<float> onChanged)
    {
        isLoading = true;
        buttonText.text = TextDisplay.Text(localizationKey);
        button.gameObject.SetActive(false);
        slider.gameObject.SetActive(true);
        toggle.gameObject.SetActive(false);
        inputField.text = floatProperty.ToString();

        // The range is the gap between the two magnitudes. For example, 0..1 gives 1 (divisor
        // 100), 0..50 gives 50 (divisor 2), and -10..10 gives 0 (divisor 100, slider spans
        // -1000..1000).
        float neededSliderRange = Mathf.Abs(Mathf.Abs(sliderMax) - Mathf.Abs(sliderMin));

        if (neededSliderRange <= 2)
        {
            sliderDivisor = 100;
        }
        else
        {
            sliderDivisor = 2;
        }

        slider.wholeNumbers = true;
        slider.maxValue = sliderMax * sliderDivisor;
        slider.minValue = sliderMin * sliderDivisor;
        // Setting value can fire OnSliderChanged; isLoading makes that call return early.
        slider.value = floatProperty * sliderDivisor;
        isLoading = false;
        actionDelegate = new ActionDelegateResponder<float>(onChanged);
    }

    public void LoadBool(string labelText, ref bool v)
    {

    }

    public void LoadBool(string localizationKey, bool boolProperty, Action<bool> setOutput)
    {
        isLoading = true;
        buttonText.text = TextDisplay.Text(localizationKey);
        actionDelegate = new ActionDelegateResponder<bool>(setOutput);
        button.gameObject.SetActive(false);
        slider.gameObject.SetActive(false);
        toggle.gameObject.SetActive(true);
        inputField.gameObject.SetActive(false);
        toggle.isOn = boolProperty;
        isLoading = false;
    }

    /// <summary>
    /// T must be an enum, since Enum.GetValues throws for other types. Each of its values is boxed
    /// into the options, and a pick reaches setOutput through OnSelectedPropertyOption.
    /// </summary>
    public void LoadEnumeration<T>(string localizationKey, T objProperty, Action<T> setOutput)
    {
        buttonText.text = TextDisplay.Text(localizationKey);
        button.gameObject.SetActive(true);
        functionButtonText.text = TextDisplay.GetLabel(objProperty);
        slider.gameObject.SetActive(false);
        toggle.gameObject.SetActive(false);
        inputField.gameObject.SetActive(false);
        
        propertyItemOptions = new List<object>();
        foreach (T v in Enum.GetValues(typeof(T)))
        {
            propertyItemOptions.Add(v);
        }

        actionDelegate = new ActionDelegateResponder<T>(setOutput);
    }

    /// <summary>
    /// Same picker setup as LoadEnumeration, but the label is used as given, not localized, and the
    /// choice is written by the property item's SetFromObject.
    /// </summary>
    public void LoadPropertyItem<T>(string labelText, PropertyItem<T> propertyItem)
    {
        buttonText.text = labelText;
        button.gameObject.SetActive(true);
        functionButtonText.text = TextDisplay.GetLabel(propertyItem.value);
        slider.gameObject.SetActive(false);
        toggle.gameObject.SetActive(false);
        inputField.gameObject.SetActive(false);

        propertyItemOptions = new List<object>();
        foreach (T v in Enum.GetValues(typeof(T)))
        {
            propertyItemOptions.Add(v);
        }
        onSelectedObjectDelegate = propertyItem.SetFromObject;
    }

    /// <summary>
    /// Item-picker callback. Both stored delegates run if both are set, then the button shows the
    /// chosen option's label and the biome is rebuilt.
    /// </summary>
    public void OnSelectedPropertyOption(object obj)
    {
        if (actionDelegate != null)
        {
            actionDelegate.Execute(obj);
        }

        if (onSelectedObjectDelegate != null)
        {
            onSelectedObjectDelegate(obj);
        }

        functionButtonText.text = TextDisplay.GetLabel(obj);
        BlockManager.Instance.RebuildSingleBiome();
    }

    public void LoadFunction(string localizationKey, TerrainGenFunction function, OnAddNewFunction addNewFunctionDelegate)
    {
        genFunction = function;
        buttonText.text = TextDisplay.Text(localizationKey);
        button.gameObject.SetActive(true);
        slider.gameObject.SetActive(false);
        toggle.gameObject.SetActive(false);
        inputField.gameObject.SetActive(false);

        // A null function shows a localized "[Empty]" label. Pressing the button then offers new
        // function types, as long as propertyItemOptions is null.
        if (function == null)
        {
            functionButtonText.text = string.Format("[{0}]", TextDisplay.Text("Empty"));
        }
        else
        {
            functionButtonText.text = function.displayName;
        }
        onAddNewFunctionDelegate = addNewFunctionDelegate;
        isCreatingNewRootFunction = true;
    }

    /// <summary>
    /// Priority order: open the bound function, else show the property options, else offer new
    /// function types.
    /// </summary>
    public void OnButtonPressed()
    {
        if (genFunction != null)
        {
            Menu.Instance.terrainGenMenu.PushToFunction(genFunction);
        }
        else if (propertyItemOptions != null)
        {
            Menu.Instance.itemPickerPanel.ShowList(propertyItemOptions, OnSelectedPropertyOption);
        }
        else
        {
            // Only these three types are offered; the choice arrives in OnChoseNewFunction.
            List<object> functionTypes = new List<object>();
            functionTypes.Add(TerrainFunctionType.Stack);
            functionTypes.Add(TerrainFunctionType.Noise);
            functionTypes.Add(TerrainFunctionType.Comparator);
            Menu.Instance.itemPickerPanel.ShowList(functionTypes, OnChoseNewFunction);
        }
    }

    public void OnChoseNewFunction(object obj)
    {
        // obj must be a boxed TerrainFunctionType, or the unboxing throws InvalidCastException.
        TerrainFunctionType functionType = (TerrainFunctionType)obj;

        // Without a delegate nothing happens, not even a rebuild.
        if (onAddNewFunctionDelegate != null)
        {
            TerrainGenFunction createdFunction = onAddNewFunctionDelegate.Invoke(functionType);

            if (isCreatingNewRootFunction)
            {
                Menu.Instance.terrainGenMenu.PushToFunction(createdFunction);
            }
            else
            {
                Menu.Instance.terrainGenMenu.Refresh();
            }

            BlockManager.Instance.RebuildSingleBiome();
        }
    }

    /// <summary>
    /// The text branch passes the input on unchanged and does no rebuild. The float branch routes
    /// the parsed value through the slider, so it is clamped and rounded to the slider's steps.
    /// </summary>
    public void OnInputSubmit()
    {
        Debug.Log("On input submit: " + inputField.text);

        Menu.IsInTextInputField = false;

        if (stringProperty != null)
        {
            if (actionDelegate != null)
            {
                actionDelegate.Execute(inputField.text);
            }
        }
        else
        {
            // With divisor 2, typing 1.3 sets the slider to 2.6, which whole numbers round to 3,
            // so 1.5 is sent on. The input field keeps the typed text, because isLoading blocks
            // OnSliderChanged from echoing the value back.
            float f = GameUtility.ParsedFloat(inputField.text);

            isLoading = true;
            slider.value = f * sliderDivisor;
            isLoading = false;

            if (actionDelegate != null)
            {
                actionDelegate.Execute(slider.value / sliderDivisor);
            }

            BlockManager.Instance.RebuildSingleBiome();
        }

        // Refresh the selected category button so its display reflects the new value.
        if (null != Menu.Instance.terrainGenMenu.selectedCategoryButton)
        {
            Menu.Instance.terrainGenMenu.selectedCategoryButton.ReloadDisplay();
        }
    }

    public void OnToggleChanged()
    {
        if (isLoading)
        {
            return ;
        }

        if (actionDelegate != null)
        {
            actionDelegate.Execute(toggle.isOn);
        }
        BlockManager.Instance.RebuildSingleBiome();
    }

    public void OnSliderChanged()
    {
        if (isLoading)
        {
            return ;
        }

        // Undo the slider scaling. Slider 37 with divisor 100 gives 0.37, which is also echoed
        // into the input field below.
        float sliderValue = slider.value / sliderDivisor;

        if (actionDelegate != null)
        {
            actionDelegate.Execute(sliderValue);
        }

        inputField.text = sliderValue.ToString();
        BlockManager.Instance.RebuildSingleBiome();
    }
}
