using UnityEngine;

/// <summary>
/// Shared colours of the previews, the logic links, the craft progress bars and the currency texts.
/// </summary>
public static class ColorManager
{
	public static readonly Color previewTransparentGreen = ColorFromRGBA(60f, 255f, 90f, 110f);

	public static readonly Color previewTransparentRed = ColorFromRGBA(255f, 50f, 50f, 110f);

	public static readonly Color previewTransparentWhite = ColorFromRGBA(255f, 255f, 255f, 90f);

	public static readonly Color waterColor = ColorFromRGBA(40f, 120f, 230f, 150f);

	public static readonly Color craftProgressNormal = ColorFromRGBA(90f, 200f, 90f, 255f);

	public static readonly Color craftProgressPenalty = ColorFromRGBA(235f, 170f, 40f, 255f);

	public static readonly Color craftProgressBlocked = ColorFromRGBA(210f, 60f, 50f, 255f);

	public static readonly Color craftProgressFull = ColorFromRGBA(70f, 170f, 240f, 255f);

	public static readonly Color sensorOffsetColor = ColorFromRGBA(255f, 200f, 0f, 255f);

	public static readonly Color logicCreateColor = ColorFromRGBA(60f, 255f, 90f, 255f);

	public static readonly Color logicDestroyColor = ColorFromRGBA(255f, 50f, 50f, 255f);

	public static readonly Color logicStartColor = ColorFromRGBA(0f, 200f, 255f, 255f);

	public static readonly Color logicEndColor = ColorFromRGBA(170f, 80f, 255f, 255f);

	public static readonly Color logicMessageColor = ColorFromRGBA(255f, 255f, 160f, 255f);

	/// <summary>
	/// Logic plane material colours for a lit and an unlit state.
	/// </summary>
	public static readonly Color logicTransparentOn = ColorFromRGBA(0f, 220f, 255f, 160f);

	public static readonly Color logicTransparentOff = ColorFromRGBA(0f, 90f, 120f, 90f);

	/// <summary>
	/// Channels given from 0 to 255.
	/// </summary>
	public static Color ColorFromRGBA(float r, float g, float b, float a)
	{
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}

	/// <summary>
	/// Each currency is written in its coin's colour; anything else in white.
	/// </summary>
	public static Color TextColorForCurrency(ItemType coinType)
	{
		switch (coinType)
		{
		case ItemType.Gold:
			return ColorFromRGBA(255f, 210f, 60f, 255f);
		case ItemType.RedCoin:
			return ColorFromRGBA(255f, 90f, 80f, 255f);
		case ItemType.BlueCoin:
			return ColorFromRGBA(90f, 170f, 255f, 255f);
		case ItemType.PurpleCoin:
			return ColorFromRGBA(200f, 120f, 255f, 255f);
		case ItemType.Star:
			return ColorFromRGBA(255f, 240f, 170f, 255f);
		default:
			return Color.white;
		}
	}
}
