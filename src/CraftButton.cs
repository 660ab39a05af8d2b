/*
 * Drives one crafting list entry, either bound to a running building recipe through
 * LoadBuildingItem or to a plain recipe through the recipe field. Each frame Update calls
 * UpdateDisplay, which copies progress onto the slider, turns the instance's production state into
 * a CraftProgressState, and from that picks the slider colour and a flashing status icon. The
 * status icon's hover handlers explain the state in a tooltip. Affordability is refreshed on the
 * cost grid every frame too, and OnDisable drops the change subscription that LoadBuildingItem
 * adds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CraftButton : ListItem
{
	public Image autoIcon;

	public Slider progressSlider;

	public Image sliderFill;

	public Recipe recipe;

	public RecipeInstance recipeInstance;

	public Building building;

	public BehaviorTarget sourceBehaviorTarget;

	public DynamicItemIcon statusIcon;

	public CraftProgressState state;

	/// <summary>
	/// Set by CurrentStatus to the first shared currency input that cannot be covered, and read by
	/// UpdateStatusIcon in the same frame to show that item's sprite.
	/// </summary>
	private ItemType flaggedItemType;

	/// <summary>
	/// Phase of the highlight flash, kept in the range zero to one by wrapping.
	/// </summary>
	public float flashProgress;

	public Image statusHighlight;

	protected override void Awake()
	{
		base.Awake();
		progressSlider.value = 0f;
		statusIcon.onHoverDelegate += OnStatusHover;
		statusIcon.onHoverOutDelegate += OnStatusHoverOut;
	}

	public void Update()
	{
		UpdateDisplay();
	}

	/// <summary>
	/// With no instance the slider rests at zero and status colour and icon are left as they were,
	/// but affordability is still refreshed.
	/// </summary>
	public void UpdateDisplay()
	{
		if (recipeInstance != null)
		{
			progressSlider.value = recipeInstance.progress;
			// Must run before the colour and icon updates, since both read state and the icon also
			// reads flaggedItemType.
			state = CurrentStatus();
			UpdateSliderColor();
			UpdateStatusIcon();
		}
		else
		{
			progressSlider.value = 0f;
		}
		UpdateAffordability();
	}

	private void UpdateSliderColor()
	{
		if (state == CraftProgressState.Normal)
		{
			sliderFill.color = ColorManager.craftProgressNormal;
		}
		else if (state == CraftProgressState.Slow)
		{
			sliderFill.color = ColorManager.craftProgressPenalty;
		}
		else if (state == CraftProgressState.InputStarved || state == CraftProgressState.ExternalInputStarved || state == CraftProgressState.SharedInputStarved || state == CraftProgressState.SharedInputPaused)
		{
			sliderFill.color = ColorManager.craftProgressBlocked;
		}
		else if (state == CraftProgressState.OutputBlocked)
		{
			sliderFill.color = ColorManager.craftProgressFull;
		}
		else if (state == CraftProgressState.LinkableOutputFull)
		{
			sliderFill.color = ColorManager.craftProgressFull;
		}
		else
		{
			sliderFill.color = ColorManager.craftProgressBlocked;
		}
	}

	private void UpdateStatusIcon()
	{
		if (state == CraftProgressState.Normal || state == CraftProgressState.Slow || state == CraftProgressState.Inactive)
		{
			// Hides the tooltip when the pointer is on the icon that is about to vanish, so that
			// it does not linger.
			if (statusIcon.gameObject.activeInHierarchy && CustomCursor.Instance.cursorHitObject == statusIcon.gameObject)
			{
				Menu.Instance.HideTooltip();
			}
			statusIcon.gameObject.SetActive(false);
			return;
		}
		bool showHighlight = true;
		statusIcon.gameObject.SetActive(true);
		statusIcon.text.enabled = false;
		if (state == CraftProgressState.InputStarved)
		{
			statusIcon.iconImage.sprite = IconManager.Instance.accessInput;
		}
		else if (state == CraftProgressState.ExternalInputStarved || state == CraftProgressState.SharedInputStarved)
		{
			// Stays None when no unaffordable currency input was found, so the generic input icon
			// is used.
			if (flaggedItemType != 0)
			{
				statusIcon.iconImage.sprite = IconManager.SpriteForItem(flaggedItemType);
			}
			else
			{
				statusIcon.iconImage.sprite = IconManager.Instance.accessInput;
			}
		}
		else if (state == CraftProgressState.OutputBlocked)
		{
			statusIcon.iconImage.sprite = IconManager.Instance.accessOutput;
		}
		else if (state == CraftProgressState.SharedInputPaused)
		{
			statusIcon.iconImage.sprite = IconManager.Instance.actionUnpause;
		}
		else if (state == CraftProgressState.LinkableOutputFull)
		{
			showHighlight = false;
			statusIcon.iconImage.sprite = IconManager.Instance.activeStateOn;
		}
		else if (state == CraftProgressState.ManaPowerStarved)
		{
			statusIcon.iconImage.sprite = IconManager.Instance.powerMana;
		}
		else if (state == CraftProgressState.FireManaPowerStarved)
		{
			statusIcon.iconImage.sprite = IconManager.Instance.powerElementalFire;
		}
		else if (state == CraftProgressState.WaterManaPowerStarved)
		{
			statusIcon.iconImage.sprite = IconManager.Instance.powerElementalWater;
		}
		else if (state == CraftProgressState.EarthManaPowerStarved)
		{
			statusIcon.iconImage.sprite = IconManager.Instance.powerElementalEarth;
		}
		else if (state == CraftProgressState.AirManaPowerStarved)
		{
			statusIcon.iconImage.sprite = IconManager.Instance.powerElementalAir;
		}
		statusHighlight.enabled = showHighlight;
		// Advances only while a problem icon is shown, so each new problem resumes from the stored
		// phase.
		flashProgress += TimeManager.deltaMenuTime;
		if (flashProgress >= 1f)
		{
			flashProgress -= 1f;
		}
		// The sine covers one period per second of menu time and InverseLerp maps it to zero to
		// one; at phase 0.25 the sine is 1 and the colour is opaque red, at 0.75 it is -1 and the
		// colour is half-transparent red.
		statusHighlight.color = Color.Lerp(new Color(1f, 0f, 0f, 0.5f), Color.red, Mathf.InverseLerp(-1f, 1f, Mathf.Sin(flashProgress * (float)Math.PI * 2f)));
	}

	private CraftProgressState CurrentStatus()
	{
		// Cleared on every call so a sprite flagged in an earlier frame is not reused.
		flaggedItemType = ItemType.None;
		if (recipeInstance.productionState == ProductionState.InputStarved)
		{
			return CraftProgressState.InputStarved;
		}
		if (recipeInstance.productionState == ProductionState.ExternalInputStarved)
		{
			// External starvation is reported as plain input starvation.
			return CraftProgressState.InputStarved;
		}
		if (recipeInstance.productionState == ProductionState.SharedInputStarved)
		{
			// Only currency inputs are checked against the shared pool, and the scan stops at the
			// first shortfall.
			foreach (ItemCount itemCount in recipeInstance.inputs)
			{
				if (Item.IsCurrency(itemCount.itemType) && !GameManager.Instance.HasSharedResource(itemCount.itemType, itemCount.count))
				{
					flaggedItemType = itemCount.itemType;
					break;
				}
			}
			return CraftProgressState.SharedInputStarved;
		}
		if (recipeInstance.productionState == ProductionState.OuputTempBlocked || recipeInstance.productionState == ProductionState.OutputFull)
		{
			return CraftProgressState.OutputBlocked;
		}
		if (recipeInstance.productionState == ProductionState.SharedInputPaused)
		{
			return CraftProgressState.SharedInputPaused;
		}
		if (recipeInstance.productionState == ProductionState.LinkableOutputFull)
		{
			return CraftProgressState.LinkableOutputFull;
		}
		// An element outside the five listed here falls through to the building checks below.
		if (recipeInstance.missingPowerElement != 0)
		{
			if (recipeInstance.missingPowerElement == ItemType.UtilityManaPower)
			{
				return CraftProgressState.ManaPowerStarved;
			}
			if (recipeInstance.missingPowerElement == ItemType.UtilityElementalFirePower)
			{
				return CraftProgressState.FireManaPowerStarved;
			}
			if (recipeInstance.missingPowerElement == ItemType.UtilityElementalWaterPower)
			{
				return CraftProgressState.WaterManaPowerStarved;
			}
			if (recipeInstance.missingPowerElement == ItemType.UtilityElementalEarthPower)
			{
				return CraftProgressState.EarthManaPowerStarved;
			}
			if (recipeInstance.missingPowerElement == ItemType.UtilityElementalAirPower)
			{
				return CraftProgressState.AirManaPowerStarved;
			}
		}
		if (null != building)
		{
			if (building.isInactive)
			{
				return CraftProgressState.Inactive;
			}
			// A negative baseline modifier counts as slowed production.
			if (building.productionModifierBaseline < 0f)
			{
				return CraftProgressState.Slow;
			}
			return CraftProgressState.Normal;
		}
		return CraftProgressState.Normal;
	}

	public void OnStatusHover(InteractiveMenuElement icon)
	{
		if (null == recipeInstance)
		{
			return;
		}
		// Normal, Slow and Inactive have no tooltip text; the icon is hidden for those states
		// anyway.
		if (state == CraftProgressState.InputStarved || state == CraftProgressState.ExternalInputStarved || state == CraftProgressState.SharedInputStarved || state == CraftProgressState.OutputBlocked || state == CraftProgressState.ManaPowerStarved || state == CraftProgressState.SharedInputPaused || state == CraftProgressState.FireManaPowerStarved || state == CraftProgressState.WaterManaPowerStarved || state == CraftProgressState.EarthManaPowerStarved || state == CraftProgressState.AirManaPowerStarved || state == CraftProgressState.LinkableOutputFull)
		{
			Menu.Instance.ShowTooltip(TextDisplay.GetLabel((object)state));
		}
		else
		{
			Menu.Instance.HideTooltip();
		}
	}

	public void OnStatusHoverOut(InteractiveMenuElement icon)
	{
		Menu.Instance.HideTooltip();
	}

	public void LoadBuildingItem(Building b, RecipeInstance recipeInstance)
	{
		this.recipeInstance = recipeInstance;
		building = b;
		// Infinite research is labelled by its first output at the level it will reach, one above
		// the current level; at level 2 the label names level 3.
		if (recipeInstance.recipeTemplate.isInfiniteResearch)
		{
			ItemType itemType = recipeInstance.recipeTemplate.cachedOutput[0].itemType;
			int knowledge = Research.LevelOfKnowledge(itemType) + 1;
			buttonText.text = TextDisplay.LabelForLeveledKnowledge(itemType, knowledge);
		}
		else
		{
			buttonText.text = TextDisplay.LabelForRecipe(recipeInstance.recipeTemplate);
		}
		// The responder is set before loading so the grid's entries get their click target.
		costGrid.clickResponder = this;
		costGrid.LoadBuildingRecipe(recipeInstance, b);
		sourceBehaviorTarget = b;
		// Paired with the removal in OnDisable.
		recipeInstance.onChangedDelegate += OnInstanceChanged;
		// Called last, once recipeInstance and building are set, so the first frame already shows
		// the right state.
		UpdateDisplay();
	}

	public void OnInstanceChanged()
	{
		// Clears the grid first so entries from the old recipe do not stay next to the new ones.
		costGrid.Clear();
		costGrid.clickResponder = this;
		costGrid.LoadBuildingRecipe(recipeInstance, building);
	}

	public void UpdateAffordability()
	{
		if (null != recipeInstance)
		{
			// While running or starved of inputs, the inputs are checked; for blocked, paused or
			// full states every icon shows as affordable, but for nearby water and fishing tiles.
			if (recipeInstance.productionState == ProductionState.Producing || recipeInstance.productionState == ProductionState.ExternalInputStarved || recipeInstance.productionState == ProductionState.SharedInputStarved || recipeInstance.productionState == ProductionState.InputStarved)
			{
				costGrid.UpdateAffordability(sourceBehaviorTarget);
			}
			else
			{
				costGrid.UpdateAffordability(sourceBehaviorTarget, targetState: true);
			}
		}
		else if (recipe != null)
		{
			costGrid.UpdateAffordability(sourceBehaviorTarget);
			// Only manually triggered recipes disable the button when they cannot be paid for.
			if (recipe.isManuallyTriggered)
			{
				SetDisabledState(!CanAffordRecipe());
			}
		}
	}

	private bool CanAffordRecipe()
	{
		// Any result other than Valid counts as not affordable.
		return GameManager.CanAfford(recipe, sourceBehaviorTarget) == CraftResult.Valid;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if (null != recipeInstance)
		{
			recipeInstance.onChangedDelegate -= OnInstanceChanged;
		}
	}
}
