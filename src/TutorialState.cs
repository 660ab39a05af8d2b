/// <summary>
/// Tutorial steps in order: Completed is -1, None is 0, then BuildBase at 1 up to FinishTutorial at
/// 32.
/// </summary>
public enum TutorialState
{
	/// <summary>
	/// Completed is the only negative value, so it compares below None and every step.
	/// </summary>
	Completed = -1,
	None,
	BuildBase,
	GatherWood,
	BuildHouse,
	CreateWorker,
	SupplyHouse,
	BuildPath,
	BuildLumberMill,
	SelectLumberMillRecipe,
	BringWoodToLumberMill,
	CollectPlanks,
	UpgradeBase,
	UpgradeBaseAgain,
	UpgradeHouse,
	SupplyUpgradedHouse,
	BuildGeneralGoods,
	EarnRedCoin,
	BuildGrainMill,
	SellFlour,
	BuildSchool,
	CraftPaper,
	CompleteResearch,
	BuildMarket,
	SupplyMarket,
	BuildStoneMason,
	BuildWorkshop,
	BuildBarn,
	CreateWagon,
	BuildChute,
	SupplyChute,
	RaiseHappiness,
	AddWorkerToBuilding,
	FinishTutorial
}
