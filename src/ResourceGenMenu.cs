/*
 * Edits the per-resource generation settings for a new map. The list holds one button per natural
 * resource, and picking one fills the panel with five sliders bound to that resource's
 * ResourceGenDef inside displayedConfig. Each slider handler writes its rounded value into
 * displayedDef and refreshes its label. Most handlers then ask the create-game menu to regenerate,
 * but capacity only asks it to update its cache. Capacity runs on a piecewise scale, so 52 slider
 * steps cover 0 to 10000. DisplayDefForItem does nothing until Show has set displayedConfig.
 */
using System;
using UnityEngine;

public class ResourceGenMenu : MenuCategoryListPanel
{
    public ResourceConfig displayedConfig;
    public ResourceGenDef displayedDef;
    public int capacitySliderValue;
    public GameObject sliderPrefab;
    public override void Show()
    {
        base.Show();
        // The map editor's configuration is edited, which its preview and the created map read;
        // without one, a copy of the first stored configuration is edited, so the stored entry
        // itself stays unchanged.
        displayedConfig = Menu.Instance.createGameMenu.currentResourceConfig;
        if (displayedConfig == null)
        {
            displayedConfig = Data.Instance.resourceConfigurations[0].GetCopy();
        }
        // Buttons are added only while categoryItems is null, and each carries its ItemType in
        // loadedObject, which OnSelectedCategory reads back.
        if (categoryItems == null)
        {
            foreach (ItemType naturalResource in Crafting.naturalResources)
            {
                ListButton categoryItem = GetCategoryItem();
                categoryItem.loadedObject = naturalResource;
                categoryItem.buttonText.text = TextDisplay.LabelForNaturalResource(naturalResource);
                categoryItem.iconImage.sprite = IconManager.SpriteForNaturalResource(naturalResource);
            }
        }
    }
    public void OnBackPresssed()
    {
        Hide();
        Menu.Instance.createGameMenu.Show();
    }

    /// <summary>
    /// Every handler writes to displayedDef, so it relies on DisplayDefForItem having set that def
    /// before the slider existed.
    /// </summary>
    private void OnScaleChanged(ListSlider listSlider)
    {
        displayedDef.scale = Mathf.RoundToInt(listSlider.slider.value);
        listSlider.valueLabel.text = displayedDef.scale.ToString();
        Menu.Instance.createGameMenu.Regenerate();
    }

    private void OnThresholdChanged(ListSlider listSlider)
    {
        displayedDef.density = Mathf.RoundToInt(listSlider.slider.value);
        listSlider.valueLabel.text = TextDisplay.Percent((float)displayedDef.density / 100f);
        Menu.Instance.createGameMenu.Regenerate();
    }

    private void OnMaskScaleChanged(ListSlider listSlider)
    {
        displayedDef.secondaryScale = Mathf.RoundToInt(listSlider.slider.value);
        listSlider.valueLabel.text = displayedDef.secondaryScale.ToString();
        Menu.Instance.createGameMenu.Regenerate();
    }

    private void OnMaskThresholdChanged(ListSlider listSlider)
    {
        displayedDef.secondaryThreshold = Mathf.RoundToInt(listSlider.slider.value);
        listSlider.valueLabel.text = TextDisplay.Percent((float)displayedDef.secondaryThreshold / 100f);
        Menu.Instance.createGameMenu.Regenerate();
    }

    private void OnCapacityChanged(ListSlider listSlider)
    {
        // The slider holds a step index, not a capacity; for example, step 25 maps to 300 + 5 * 50
        // = 550 before it is stored.
        int capacity = (displayedDef.capacity = ActualCapacityFromSliderCapacity(Mathf.RoundToInt(listSlider.slider.value)));
        listSlider.valueLabel.text = TextDisplay.LocalizedNumber(capacity);
        Menu.Instance.createGameMenu.UpdateCache();
    }

    /// <summary>
    /// This inverts ActualCapacityFromSliderCapacity by returning the first step whose capacity is
    /// at least the given one, which rounds up between steps. For example, 250 gives step 18 (260),
    /// since step 17 is only 240. A capacity above 10000 matches no step and yields 0.
    /// </summary>
    public static int SliderValueForActualCapacity(int capacity)
    {
        for (int i = 0; i <= 51; i++)
        {
            int stepCapacity = ActualCapacityFromSliderCapacity(i);
            if (stepCapacity >= capacity)
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Each band of the scale starts where the previous one ended. Steps 0-10 add 10 each (reaching
    /// 100), 11-20 add 20 (to 300), 21-34 add 50 (to 1000), 35-44 add 200 (to 3000), and later
    /// steps add 1000 each, so step 51 gives 10000. Negative input gives a negative result.
    /// </summary>
    public static int ActualCapacityFromSliderCapacity(int rawSliderValue)
    {
        if (rawSliderValue <= 10)
        {
            return rawSliderValue * 10;
        }
        if (rawSliderValue <= 20)
        {
            return ActualCapacityFromSliderCapacity(10) + (rawSliderValue - 10) * 20;
        }
        if (rawSliderValue <= 34)
        {
            return ActualCapacityFromSliderCapacity(20) + (rawSliderValue - 20) * 50;
        }
        if (rawSliderValue <= 44)
        {
            return ActualCapacityFromSliderCapacity(34) + (rawSliderValue - 34) * 200;
        }
        return ActualCapacityFromSliderCapacity(44) + (rawSliderValue - 44) * 1000;
    }

    public override void OnSelectedCategory(ListButton selectedItem)
    {
        base.OnSelectedCategory(selectedItem);
        // A button loaded with anything other than an ItemType leaves the slider list as it was.
        if (selectedItem.loadedObject is ItemType)
        {
            ItemType itemType = (ItemType)selectedItem.loadedObject;
            DisplayDefForItem(itemType);
        }
    }

    public void DisplayDefForItem(ItemType t)
    {
        // The previous resource's sliders are cleared before the new ones are added.
        ClearListItems();
        if (displayedConfig != null)
        {
            displayedDef = displayedConfig.DefForItem(t);
            // A resource missing from the configuration gets a new default def, stored in
            // resourceGenRecords so that later slider edits persist in the configuration.
            if (displayedDef == null)
            {
                Data.Instance.DefaultResourceCapacity(t);
                ResourceGenDef resourceGenDef = (displayedDef = new ResourceGenDef(t, 100, 1f, 30f, 0f, 40f));
                displayedConfig.resourceGenRecords[t] = resourceGenDef;
            }
            if (displayedDef == null)
            {
                return;
            }
            // Each handler is attached only after its slider's starting value and label have been
            // set from displayedDef.
            ListSlider listSlider = AddItem(TextDisplay.Text("ResourceSpread"), 100f);
            listSlider.slider.value = displayedDef.scale;
            listSlider.slider.wholeNumbers = true;
            listSlider.valueLabel.text = displayedDef.scale.ToString();
            listSlider.onSliderValueChanged = (ListSlider.ListSliderDelegate)Delegate.Combine(listSlider.onSliderValueChanged, new ListSlider.ListSliderDelegate(OnScaleChanged));
            ListSlider listSlider2 = AddItem(TextDisplay.Text("ResourceSize"), 100f);
            listSlider2.slider.value = displayedDef.density;
            listSlider2.slider.wholeNumbers = true;
            listSlider2.valueLabel.text = TextDisplay.Percent((float)displayedDef.density / 100f);
            listSlider2.onSliderValueChanged = (ListSlider.ListSliderDelegate)Delegate.Combine(listSlider2.onSliderValueChanged, new ListSlider.ListSliderDelegate(OnThresholdChanged));
            ListSlider listSlider3 = AddItem(TextDisplay.Text("ResourceMaskSpread"), 100f);
            listSlider3.slider.value = displayedDef.secondaryScale;
            listSlider3.slider.wholeNumbers = true;
            listSlider3.valueLabel.text = displayedDef.secondaryScale.ToString();
            listSlider3.onSliderValueChanged = (ListSlider.ListSliderDelegate)Delegate.Combine(listSlider3.onSliderValueChanged, new ListSlider.ListSliderDelegate(OnMaskScaleChanged));
            ListSlider listSlider4 = AddItem(TextDisplay.Text("ResourceMaskSize"), 100f);
            listSlider4.slider.value = displayedDef.secondaryThreshold;
            listSlider4.slider.wholeNumbers = true;
            listSlider4.valueLabel.text = TextDisplay.Percent((float)displayedDef.secondaryThreshold / 100f);
            listSlider4.onSliderValueChanged = (ListSlider.ListSliderDelegate)Delegate.Combine(listSlider4.onSliderValueChanged, new ListSlider.ListSliderDelegate(OnMaskThresholdChanged));
            // Capacity uses a 0-51 step range, and its starting position comes from
            // SliderValueForActualCapacity. A stored capacity between steps therefore places the
            // slider on the step above it, while the label still shows the exact stored number.
            ListSlider listSlider5 = AddItem(TextDisplay.Text("ResourceCapacity"), 51f);
            listSlider5.slider.wholeNumbers = true;
            listSlider5.slider.value = SliderValueForActualCapacity(displayedDef.capacity);
            listSlider5.valueLabel.text = TextDisplay.LocalizedNumber(displayedDef.capacity);
            listSlider5.onSliderValueChanged = (ListSlider.ListSliderDelegate)Delegate.Combine(listSlider5.onSliderValueChanged, new ListSlider.ListSliderDelegate(OnCapacityChanged));
        }
    }

    /// <summary>
    /// Sets the range to 0..range and turns whole numbers off; callers turn them back on after the
    /// slider is created.
    /// </summary>
    private ListSlider AddItem(string localizedLabel, float range)
    {
        ListSlider genericItem = GetGenericItem<ListSlider>(sliderPrefab);
        genericItem.slider.minValue = 0f;
        genericItem.slider.maxValue = range;
        genericItem.slider.wholeNumbers = false;
        genericItem.mainLabel.text = localizedLabel;
        return genericItem;
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusivePermanent;
    }
}
