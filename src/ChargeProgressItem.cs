using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Selection panel row for one charge (booster, fuel, water, growth): the item, its fill bar and
/// its amount. It redraws whenever the value changes.
/// </summary>
public class ChargeProgressItem : GridItem
{
	public Text countLabel;
	public Image fillImage;

	/// <summary>
	/// 0 shows the amount as a percentage; otherwise as the value times this (power and steam
	/// pass 10).
	/// </summary>
	[System.NonSerialized]
	public float chargeDisplayMultiplier;

	ProgressValue loadedProgress;

	public void LoadProgress(ProgressValue p)
	{
		if (null != loadedProgress)
		{
			loadedProgress.onChangedDelegate -= Refresh;
		}
		loadedProgress = p;
		if (null != loadedProgress)
		{
			loadedProgress.onChangedDelegate += Refresh;
		}
		Refresh();
	}

	public override void Refresh()
	{
		if (null != loadedProgress)
		{
			ItemType t = loadedProgress.progressType;
			buttonText.text = TextDisplay.LabelForItem(t);
			iconImage.enabled = t != ItemType.None;
			if (iconImage.enabled)
			{
				iconImage.sprite = IconManager.SpriteForItem(t);
			}
			fillImage.fillAmount = loadedProgress.GetProgress();
			if (chargeDisplayMultiplier > 0f)
			{
				// One decimal, e.g. 0.456 times 10 shows 4.6.
				float amount = Mathf.Round(loadedProgress.currentValue * chargeDisplayMultiplier * 10f) / 10f;
				countLabel.text = TextDisplay.LocalizedNumber(amount);
			}
			else
			{
				countLabel.text = TextDisplay.Percent(loadedProgress.GetProgress());
			}
		}
		base.Refresh();
	}

	/// <summary>
	/// The value outlives this row, so its change delegate lets go of it.
	/// </summary>
	void OnDestroy()
	{
		if (null != loadedProgress)
		{
			loadedProgress.onChangedDelegate -= Refresh;
		}
	}
}
