/// <summary>
/// Tracked statistic kinds: None is 0, then created items, earned coins and research, ending at
/// MaxBaseLevel with value 24.
/// </summary>
public enum StatType
{
	None,
	OmnistonesCreated,
	FireCrystalsCreated,
	WaterCrystalsCreated,
	EarthCrystalsCreated,
	AirCrystalsCreated,
	ManaCrystalsCreated,
	BerryCakesCreated,
	FishStewsCreated,
	MeatStewsCreated,
	VeggieStewsCreated,
	WarmCoatsCreated,
	MagicCloaksCreated,
	ElixirsCreated,
	CrownsCreated,
	NecklacesCreated,
	FireRingsCreated,
	WaterRingsCreated,
	IronPlatesCreated,
	YellowCoinsEarned,
	RedCoinsEarned,
	BlueCoinsEarned,
	PurpleCoinsEarned,
	ResearchCompleted,
	MaxBaseLevel
}
