using System;

/// <summary>
/// What every saved game holds whatever its format: whether the game was paused and where the
/// camera was; GameSaveFileJson adds the rest.
/// </summary>
[Serializable]
public class GameSaveFile
{
	public bool isPaused;

	/// <summary>
	/// The camera's position and rotation, written and read by CameraManager.
	/// </summary>
	public TransformData cameraTransform;

	protected GameManager gm
	{
		get { return GameManager.Instance; }
	}

	protected BlockManager bm
	{
		get { return BlockManager.Instance; }
	}

	/// <summary>
	/// For saves that predate stored terrain settings: they were generated with the legacy resource
	/// data and the plains-and-rivers terrain, which are restored here from the seed the loader
	/// has already set. Such a map cannot be extended faithfully, so buying terrain is switched off.
	/// </summary>
	protected void InitDefaultTerrainGenData()
	{
		ResourceConfig legacyConfig = BlockManager.InitializeLegacyItemGenData();
		ResourceConfig.RandomizeAndLoad(legacyConfig.resourceGenRecords, bm.cachedResourceConfig, bm.randomSeed);
		bm.LoadGenDataReferences();

		bm.randomlyAvailableBiomes.Clear();
		bm.biomeIndexCache.Clear();
		TerrainGenFunctionStack stack = TerrainGenFunctionLoader.GetStackPlainsAndRivers();
		stack.InitializeFromMasterSeed();
		stack.CacheCalculations();
		bm.optionalPrimaryBiome = new Biome(stack);
		bm.primaryBiomeIndex = -1;

		gm.allowTerrainPurchases = false;
	}
}
