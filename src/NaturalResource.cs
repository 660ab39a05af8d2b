/// <summary>
/// Resource kinds: trees and plants, a fish source, rocks and ores, a water source, a crystal and
/// coloured stones; None is zero.
/// </summary>
public enum NaturalResource
{
	None,
	Tree,
	AppleTree,
	PearTree,
	Wheat,
	FishSource,
	HerbBush,
	BerryBush,
	CarrotPlant,
	PotatoPlant,
	TomatoPlant,
	CottonPlant,
	SugarCane,
	DragonFruitTree,
	CactusFruitTree,
	Rock,
	IronOre,
	CoalOre,
	CopperOre,
	GoldOre,
	WaterSource,
	ManaCrystal,
	RedStone,
	YellowStone,
	AquaStone,
	PurpleStone
}
