/*
 * A floating alert bubble attached to a world entity. LoadState picks an icon, a background
 * setting and a resting offset for the alert type. UpdateDisplay bobs the bubble up and down
 * around that offset each frame before calling the base update. Hovering shows a tooltip, and
 * clicking hides it and forwards the alert to an optional delegate. Whether the bubble is shown at
 * all follows the alert-bubbles preference.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityAlert : WorldspaceAlert {

	public EntityAlertType state;

	public Image image;
	public Image backgroundImage;
	public float animationProgress;
	public Vector3 baselineOffset;
	/// <summary>
	/// Receives the clicked alert, so one handler can serve many bubbles and read each one's state.
	/// </summary>
	public delegate void ClickEntityAlertDelegate(EntityAlert alert);
	public ClickEntityAlertDelegate clickEntityAlertDelegate = null;

	protected override void Awake() {
		base.Awake ();
	}

	public override void UpdateDisplay () {
		// Progress advances 0.75 per unit of game time and wraps into 0..1, so one bob takes about
		// 1.33 units. For example, 0.9 plus 0.2 × 0.75 gives 1.05, which wraps to 0.05.
		animationProgress = (animationProgress + TimeManager.deltaGameTime * 0.75f) % 1;
		// One full sine period per progress cycle, so the wave runs from -1 to 1.
		float wave = Mathf.Sin(animationProgress * Mathf.PI * 2);

		// Moves the bubble up to 0.25 above or below its baseline, and is set before the base
		// update so that update sees the current frame's offset.
		followOffset = baselineOffset + new Vector3(0, wave * 0.25f, 0);

		base.UpdateDisplay ();
	}

	/// <summary>
	/// The tooltip is hidden even when no delegate is registered, so with a null delegate a click
	/// only dismisses the tooltip.
	/// </summary>
	public override void OnClick() {
		Menu.Instance.HideTooltip();
		if (clickEntityAlertDelegate != null) {
			clickEntityAlertDelegate(this);
		}
	}

	/// <summary>
	/// Each branch sets all three of sprite, background and offset, so switching states never
	/// leaves values from the previous state. Agent alerts sit lower and slightly to the left at
	/// (-0.2, 1.8), while the other alerts sit 3 units up. Any type not listed falls through to the
	/// basic alert with a background.
	/// </summary>
	public void LoadState(EntityAlertType state) {
		this.state = state;

		if (state == EntityAlertType.UpgradeReady) {
			image.sprite = IconManager.Instance.alertUpgradeReady;
			backgroundImage.enabled = false;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.InvalidBuildingOutputChute) {
			image.sprite = IconManager.Instance.activeStateOff;
			backgroundImage.enabled = false;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.AgentIsIdle) {
			image.sprite = IconManager.Instance.agentIdle;
			backgroundImage.enabled = false;
			baselineOffset = new Vector3(-0.2f, 1.8f, 0f);
		} else if (state == EntityAlertType.AgentHasNoCommand) {
			image.sprite = IconManager.Instance.agentSleep;
			backgroundImage.enabled = false;
			baselineOffset = new Vector3(-0.2f, 1.8f, 0f);
		} else if (state == EntityAlertType.NoRecipeAssigned) {
			image.sprite = IconManager.Instance.alertNoRecipe;
			backgroundImage.enabled = true;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.NoNearbyCrops) {
			image.sprite = IconManager.Instance.alertNoCrops;
			backgroundImage.enabled = false;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.NoPipe) {
			image.sprite = IconManager.Instance.alertNoPipe;
			backgroundImage.enabled = true;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.NoBuilding) {
			image.sprite = IconManager.Instance.alertNoBuilding;
			backgroundImage.enabled = true;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.NoPath) {
			image.sprite = IconManager.Instance.alertNoPath;
			backgroundImage.enabled = true;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.NoRail) {
			image.sprite = IconManager.Instance.alertNoRail;
			backgroundImage.enabled = true;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.NoNearbyTrees) {
			image.sprite = IconManager.Instance.alertNoTrees;
			backgroundImage.enabled = false;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.NoNearbyMinerals) {
			image.sprite = IconManager.Instance.alertNoMinerals;
			backgroundImage.enabled = false;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.NoNearbyWater) {
			image.sprite = IconManager.Instance.waterBlock;
			backgroundImage.enabled = true;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.NoNearbyFish) {
			image.sprite = IconManager.Instance.alertNoWaterToFish;
			backgroundImage.enabled = false;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.NoWorkers) {
			image.sprite = IconManager.Instance.alertNoWorkers;
			backgroundImage.enabled = true;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.NoResearchAssigned) {
			image.sprite = IconManager.Instance.alertNoResearch;
			backgroundImage.enabled = true;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.ConstructionComplete) {
			image.sprite = IconManager.Instance.actionBuild;
			backgroundImage.enabled = true;
			baselineOffset = new Vector3(0, 3f, 0);
		} else if (state == EntityAlertType.StarsReady) {
			image.sprite = IconManager.Instance.star;
			backgroundImage.enabled = true;
			baselineOffset = new Vector3(0, 3f, 0);
		} else {
			image.sprite = IconManager.Instance.basicAlert;
			backgroundImage.enabled = true;
			baselineOffset = new Vector3(0, 3f, 0);
		}
	}

	/// <summary>
	/// Returns the same label text the tooltip uses for most alert types.
	/// </summary>
	public string SelectionMessage() {
		return TextDisplay.LabelForEntityAlert (state);
	}

	public override void UpdateVisibility () {
		// Turning the whole GameObject off also stops hover and click handling while the
		// preference is off.
		gameObject.SetActive( Preferences.GetBoolValue("PrefInterfaceKeyAlertBubbles") );
	}

	public string GetAlertTooltip() {
		// NoRecipeAssigned and NoResearchAssigned look up a message text key, and every other
		// state uses the standard alert label.
		if (state == EntityAlertType.NoRecipeAssigned) {
			return TextDisplay.Text ("MessageNoRecipeAssigned");
		} else if (state == EntityAlertType.NoResearchAssigned) {
			return TextDisplay.Text ("MessageNoRecipeAssigned");
		} else {
			return TextDisplay.LabelForEntityAlert (state);
		}
	}

	public override void OnHover() {
		base.OnHover ();

		Menu.Instance.ShowTooltip (GetAlertTooltip());
	}
	public override void OnHoverOut() {
		base.OnHoverOut ();

		Menu.Instance.HideTooltip ();
	}
}
