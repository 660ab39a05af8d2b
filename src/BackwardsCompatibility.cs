/*
 * Migrates save data written by older versions into the current model, mostly by comparing
 * GameManager.Instance.lastSavedVersion against version thresholds. Preprocess methods rewrite raw
 * serialized data (rules, BlockData, StructureData) before objects are built. PostProcess and Init
 * methods patch live blocks, buildings and research lists after loading. Each threshold check is
 * independent, so a very old save passes through every block whose threshold it is below.
 */
using System.Collections.Generic;
using UnityEngine;

// All of the backwards compatibility glue code should go here
public class BackwardsCompatibility : object
{
	public static void PreprocessRules(RuleSet storedRuleSet)
	{
		// Saves older than 0.149 have minecart gravity forced off in the stored rule set.
		if (GameManager.Instance.lastSavedVersion < 0.149f)
		{
			storedRuleSet.SetGlobalInt(CreateGameProperty.MinecartsUseGravity, 0);
		}
	}

	public static void InitCompletedResearchFromBuildings()
	{
		// Research is inferred from existing buildings: owning at least one Pasture marks the
		// pasture research complete.
		if (BuildingManager.Instance.NumBuildingsOfType(BuildingType.Pasture) > 0)
		{
			Research.SetCompleted(RecipeType.ResearchPasture);
		}
	}

	public static void PostProcessCompletedResearch()
	{
		ItemList researchCompleted = GameManager.Instance.researchCompleted;

		// This pairing applies to every save version, and the Contains check keeps mana power from
		// being added twice.
		if (researchCompleted.Contains(ItemType.KnowledgeElementalism) && !researchCompleted.Contains(ItemType.KnowledgeManaPower))
		{
			researchCompleted.AddItem(ItemType.KnowledgeManaPower, 1);
		}
		// Saves older than 0.108 that have metalwork also get stonework and woodwork; saves older
		// than 0.15 that have steam power get fluid pipes.
		if (GameManager.Instance.lastSavedVersion < 0.108f)
		{
			if (researchCompleted.Contains(ItemType.KnowledgeMetalwork))
			{
				researchCompleted.AddItem(ItemType.KnowledgeStonework, 1);
				researchCompleted.AddItem(ItemType.KnowledgeWoodwork, 1);
			}
		}
		if (GameManager.Instance.lastSavedVersion < 0.15f)
		{
			if (researchCompleted.Contains(ItemType.KnowledgeSteamPower))
			{
				researchCompleted.AddItem(ItemType.KnowledgeFluidPipes, 1);
			}
		}
	}

	public static void PostProcessBlocks()
	{
		List<Structure> mineShafts = new List<Structure>();

		// The first pass moves MineShaft instances out of the obsolete structure field into
		// pathStructure, and only non-overlay blocks queue their shaft for relocation.
		foreach (KeyValuePair<GridPos, Block> kvp in BlockManager.Instance.blocks)
		{
			Block b = kvp.Value;

			#pragma warning disable CS0618 // Type or member is obsolete
			if (b.structure is MineShaft mineShaft)
            {
				b.pathStructure = mineShaft;
				b.structure = null;

				if (!b.isOverlay)
				{
					mineShafts.Add(mineShaft);
				}
            }
        }

        // Relocation waits until the loop over blocks has ended, because moving a structure
        // changes the blocks while they are being enumerated. Each shaft goes to the Mining
        // overlay layer of its own block position.
        foreach (Structure mineShaft in mineShafts)
		{
			BlockManager.Instance.MoveStructureToBlock(mineShaft, mineShaft.block.Position.OverlayLayerPos(StructureOverlayLayer.Mining));
		}
#pragma warning restore CS0618
		if (GameManager.Instance.lastSavedVersion < 0.124f)
		{
			List<ItemSource> notCreated = new List<ItemSource>();

			foreach (KeyValuePair<GridPos, Block> kvp in BlockManager.Instance.blocks)
			{
				Block b = kvp.Value;

				// For saves older than 0.124, every non-overlay block whose item source passes the
				// mine-output filter needs a companion block at height 1300 in the same column,
				// and the missing ones are collected.
				if (null != b.itemSource && b.isOverlay == false && Item.MatchesFilterCache(b.itemSource.item, ItemType.FilterMineOutput))
				{
					Block miningBlock = BlockManager.Instance.GetBlock(b.Position.WithHeight(1300));

					if (miningBlock == null)
					{
						notCreated.Add(b.itemSource);
					}
				}
			}

			// Creation is deferred to a second loop so no blocks are added during enumeration;
			// metadata is queued per position and processed once at the end.
			foreach (ItemSource itemSource in notCreated)
			{
				GridPos miningPos = itemSource.block.Position.WithHeight(1300);

				BlockManager.Instance.CreateMiningResource(itemSource.item, miningPos);
				BlockManager.Instance.TryQueueMetadata(miningPos);
				BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(itemSource.item, miningPos);
			}

			BlockManager.Instance.ProcessMetadataQueue();
		}
	}

	public static void PostProcessBuilding(Building b)
	{
		// Each version check below runs independently, so one old building can receive several
		// fixes. Automanage is switched on only where the building allows it.
		if (GameManager.Instance.lastSavedVersion < 0.057f && b.allowAutoManageRecipes)
		{
			Debug.LogWarning("Setting automanage ON for legacy building " + b);
			b.isAutoManagingRecipes = true;
		}
		if (GameManager.Instance.lastSavedVersion < 0.061f)
		{
			b.flagReassessAllRecipes = true;
		}
		// Steam power plants from saves older than 0.063 lose their active recipes and pick a
		// default one when finalized.
		if (GameManager.Instance.lastSavedVersion < 0.063f && b.type == BuildingType.SteamPowerPlant)
		{
			b.DestroyAllActiveRecipes();
			b.selectDefaultRecipeDuringFinalize = true;
		}
		// This check uses <=, so a save stamped exactly 0.064 still reassesses Packager recipes.
		if (GameManager.Instance.lastSavedVersion <= 0.064f)
		{
			if (b.type == BuildingType.Packager)
			{
				b.flagReassessAllRecipes = true;
			}
		}
		// The market rebuild empties the inventory and slot list and then reloads the fixed slots.
		if (GameManager.Instance.lastSavedVersion < 0.108f && b.isMarket)
		{
			Debug.Log("Converting legacy market!");
			b.inventory.Clear();
			b.slotInventory.itemSlotList.itemSlots.Clear();
			b.LoadFixedItemSlots();
		}
		if (GameManager.Instance.lastSavedVersion < 0.149f)
		{
			if (b.isMarket)
			{
				Debug.Log("Converting legacy market!");
				b.inventory.Clear();
				b.slotInventory.itemSlotList.itemSlots.Clear();
				b.LoadFixedItemSlots();
			}

			// Buildings other than steam power plants that have steam power children and no
			// booster get the booster upgrade at level 1.
			if (b.steamPowerLinks.childEntities.Count > 0 && b.type != BuildingType.SteamPowerPlant && b.LevelOfUpgrade(RecipeType.UpgradeAddSteamBooster) == 0)
			{
				Debug.Log("Post-process " + b + " add Steam Booster");
				b.SetUpgrade(RecipeType.UpgradeAddSteamBooster, 1);
			}
		}
		// The 0.149001 threshold also catches a save stamped exactly 0.149, which the < 0.149
		// checks skip. Water pumps and power gears from that version therefore still select a
		// default recipe.
		if (GameManager.Instance.lastSavedVersion < 0.149001f)
		{
			if (b.type == BuildingType.WaterPump || b.type == BuildingType.PowerGear)
			{
				b.selectDefaultRecipeDuringFinalize = true;
			}
		}
		// Exact float equality: only saves stamped 0.145 reassess all recipes.
		if (GameManager.Instance.lastSavedVersion == 0.145f)
		{
			b.flagReassessAllRecipes = true;
		}
		// Lodges are handled for every save version. Recipes are always reassessed, and fixed
		// slots are loaded only when the slot list is empty, so a Lodge that already has slots
		// keeps them.
		if (b.type == BuildingType.Lodge)
		{
			b.flagReassessAllRecipes = true;

			if (b.slotInventory.itemSlotList.itemSlots.Count == 0)
			{
				Debug.Log("Loading inventory slots into legacy House");
				b.LoadFixedItemSlots();
			}
		}
	}

	public static void TryReplaceInvalidRecipe(Building b)
	{
		// Only buildings with fixed inventory slots are touched: their slots are emptied and
		// reloaded from the fixed definition, and any other building is left unchanged.
		if (b.areInventorySlotsFixed)
		{
			b.slotInventory.Clear();
			b.slotInventory.itemSlotList.itemSlots.Clear();
			b.LoadFixedItemSlots();
		}
	}

	public static void PreprocessBlock(BlockData data)
	{
		if (data.water != null)
		{
			if (GameManager.Instance.lastSavedVersion < 0.053f)
			{
				data.water = null;
			}
		}

		// A single legacy upgradeLevel becomes an upgradeList entry. For example, a Base at level
		// 2 gets one RecipeCount(UpgradeBase, 2), while types outside the switch end up with an
		// empty list.
		if (data.building != null && data.building.upgradeLevel > 0)
		{
			int upgradeLevel = data.building.upgradeLevel;

			Debug.Log("Preprocessing upgrade level " + upgradeLevel + " on " + data.building.type);

			data.building.upgradeList = new List<RecipeCount>();

			switch (data.building.type)
			{
				case BuildingType.Lodge:
					data.building.upgradeList.Add(new RecipeCount(RecipeType.UpgradeHouse, upgradeLevel));
					break;
				case BuildingType.Base:
					data.building.upgradeList.Add(new RecipeCount(RecipeType.UpgradeBase, upgradeLevel));
					break;
				case BuildingType.Pasture:
					data.building.upgradeList.Add(new RecipeCount(RecipeType.UpgradePasture, upgradeLevel));
					break;
			}
		}
	}

	/// <summary>
	/// Returns true only when a recipe has been added to b.currentlyAssignedRecipes. A serialized
	/// recipeInstance takes priority, and if it is present but unusable the method returns false
	/// without trying legacyActiveRecipe.
	/// </summary>
	public static bool TryLoadLegacyRecipes(BuildingData data, Building b)
	{
		if (null != data.recipeInstance) // if we have recipe instances, use those.
		{
			// The instance must be a recipe this building type can run and must exist in the
			// recipe cache. A loaded instance is always set to Producing.
			if (Crafting.PotentialRecipeTypesForBuilding(data.type).Contains(data.recipeInstance.type))
			{
				RecipeInstance ri = data.recipeInstance;

				if (ri.type == RecipeType.None)
				{
					return false;
				}

				if (!Crafting.recipeCache.ContainsKey(ri.type))
				{
					return false;
				}

				ri.PostProcessLoad();
				ri.productionState = ProductionState.Producing;

				b.currentlyAssignedRecipes.Add(ri);

				return true;
			}
			else
			{
				Debug.LogWarning("Tried to load non-valid recipeInstance on building " + data.type);
				return false;
			}
		}

		if (data.legacyActiveRecipe != null)
		{
			// The legacy path parses stored strings: the recipe type must parse and belong to the
			// building, and a missing or unparsable production state falls back to None.
			if (Data.TryParse(data.legacyActiveRecipe, out RecipeType rType))
			{
				if (Crafting.PotentialRecipeTypesForBuilding(data.type).Contains(rType))
				{
					Recipe recipe = Crafting.GetRecipe(rType);
					if (recipe == null)
					{
						Debug.LogError("Legacy recipe type not in Crafting recipe array:" + rType);
						return false;
					}

					if (data.legacyProductionState == null || !Data.TryParse(data.legacyProductionState, out ProductionState pState))
					{
						pState = ProductionState.None;
					}

					RecipeInstance ri = RecipeInstance.Create(recipe);
					if (ri == null)
					{
						Debug.LogError("Legacy recipe type not in Crafting recipe array:" + rType);
						return false;
					}

					ri.productionState = pState;

					b.currentlyAssignedRecipes.Add(ri);
					return true;
				}
				else
				{
					Debug.LogWarning("Tried to load non-valid recipeInstance on building " + data.type);
					return false;
				}
			}
			else
			{
				Debug.LogWarning("Tried to load non-valid recipeInstance on building " + data.type);
				return false;
			}
		}

		Debug.LogWarning("No legacy recipeInstance, or activeRecipe on building " + data.type + " " + data.targetID);

		return false;
	}

	public static bool IsInvalidPosition(StructureType t, GridPos p)
	{
		// Worked cases: with a terrain minimum Y of 5, a position at y 4 is invalid for any type.
		// A type that requires a terrain base is also invalid at y 6, so only y 5 is valid for it.
		int minY = BlockManager.Instance.GetTerrainGlobalMinY(p.x, p.z);
		if (p.y < minY)
		{
			return true;
		}

		if (Data.GetStructureDefDefault(t).requiresTerrainBase)
		{
			if (p.y != minY)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Element-specific filter types collapse into the generic Filter type, with the element stored
	/// under the itemFilter key. Producer, diffuser and element consumer types all become
	/// ManaConsumer.
	/// </summary>
	public static void PreProcessStructureData(StructureData data)
	{
		// Legacy mods
		if (data.structureType == StructureType.FireFilter)
		{
			data.structureType = StructureType.Filter;
			data.AddItem("itemFilter", ItemType.PurifiedFire);
		}
		else if (data.structureType == StructureType.WaterFilter)
		{
			data.structureType = StructureType.Filter;
			data.AddItem("itemFilter", ItemType.PurifiedWater);
		}
		else if (data.structureType == StructureType.AirFilter)
		{
			data.structureType = StructureType.Filter;
			data.AddItem("itemFilter", ItemType.PurifiedAir);
		}
		else if (data.structureType == StructureType.EarthFilter)
		{
			data.structureType = StructureType.Filter;
			data.AddItem("itemFilter", ItemType.PurifiedEarth);
		}
		else if (data.structureType == StructureType.NeutralManaFilter)
		{
			data.structureType = StructureType.Filter;
			data.AddItem("itemFilter", ItemType.PurifiedMana);
		}
		else if (data.structureType == StructureType.ManaProducer)
		{
			data.structureType = StructureType.ManaConsumer;
		}
		else if (data.structureType == StructureType.ManaDiffuser)
		{
			data.structureType = StructureType.ManaConsumer;
		}
		else if (data.structureType == StructureType.FireConsumer || data.structureType == StructureType.WaterConsumer || data.structureType == StructureType.AirConsumer || data.structureType == StructureType.EarthConsumer)
		{
			data.structureType = StructureType.ManaConsumer;
		}
		// Saves older than 0.149 renumber pipe direction values for keys dir0 to dir5. On steam
		// pipes a 1 becomes 3, and on every other structure a -1 becomes 2; other values and
		// missing keys stay unchanged.
		if (GameManager.Instance.lastSavedVersion < 0.149f)
		{
			if (data.structureType == StructureType.SteamPipe)
			{
				TryConvertPipeDir(data, "dir0", 1, 3);
				TryConvertPipeDir(data, "dir1", 1, 3);
				TryConvertPipeDir(data, "dir2", 1, 3);
				TryConvertPipeDir(data, "dir3", 1, 3);
				TryConvertPipeDir(data, "dir4", 1, 3);
				TryConvertPipeDir(data, "dir5", 1, 3);
			}
			else
			{
				TryConvertPipeDir(data, "dir0", -1, 2);
				TryConvertPipeDir(data, "dir1", -1, 2);
				TryConvertPipeDir(data, "dir2", -1, 2);
				TryConvertPipeDir(data, "dir3", -1, 2);
				TryConvertPipeDir(data, "dir4", -1, 2);
				TryConvertPipeDir(data, "dir5", -1, 2);
			}
		}
	}

	/// <summary>
	/// Rewrites the int at propertyKey only if the key exists and its value equals seekValue. For
	/// example, seek -1 with assign 2 turns a stored -1 into 2 and leaves 0 as 0.
	/// </summary>
	private static void TryConvertPipeDir(StructureData data, string propertyKey, int seekValue, int assignValue)
	{
		if (data.TryGetInt(propertyKey, out int val))
		{
			if (val == seekValue)
			{
				data.UpdateInt(propertyKey, assignValue);
			}
		}
	}

	public static void InitPurchasedResearchFromInventory()
	{
		// Any research item with a positive count is recorded as purchased, and the Contains check
		// keeps the list free of duplicates across repeated calls.
		foreach (KeyValuePair<ItemType, int> kvp in GameManager.Instance.researchInventory.items)
		{
			if (kvp.Value > 0 && !GameManager.Instance.researchPurchased.Contains(kvp.Key))
			{
				GameManager.Instance.researchPurchased.Add(kvp.Key); // use list because dictionary not serializing existing values
			}
		}
	}

	public static void UpdateFixedItemSlots(float lastSavedVersion)
	{
		foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary)
		{
			foreach (Building b in kvp.Value)
			{
				if (lastSavedVersion < 0.052f)
				{
					if (b.type == BuildingType.Farm || b.type == BuildingType.Forester || b.type == BuildingType.Mine)
					{
						// Farms, foresters and mines from saves older than 0.052 are reconfigured
						// only when their type has a fixed rather than a dynamic inventory.
						if (!Building.HasDynamicInventory(b.type))
						{
							b.ReconfigureFixedItemSlots();
						}
					}
				}
				if (lastSavedVersion < 0.055f)
				{
					if (b.isMarket)
					{
						ReconfigureMarketSlots(b);
					}
				}
				if (lastSavedVersion < 0.111f)
				{
					if (b.type == BuildingType.WaterShrine || b.type == BuildingType.FireShrine)
					{
						b.ReconfigureSlotsFromCurrentRecipes();
					}
				}
				if (lastSavedVersion < 0.149f)
				{
					if (b.type == BuildingType.SteamPowerPlant)
					{
						b.ReconfigureSlotsFromCurrentRecipes();
					}
				}
				// School knowledge slots are set to capacity 200 on every load, whatever the saved
				// version.
				if (b.type == BuildingType.School)
				{
					foreach (ItemSlot iS in b.slotInventory.itemSlotList.itemSlots)
					{
						if (iS.designatedItemType == ItemType.FilterSchoolKnowledge)
						{
							iS.rawCapacity = 200;
							iS.itemCapacity = 200;
						}
					}
				}
			}
		}
	}

	public static void ReconfigureMarketSlots(Building b)
	{
		// The inventory contents are captured before the slots are cleared and re-added after the
		// reserved slots are recreated; reversing this order would lose the stored items.
		ItemList l = b.inventory.ToItemList();
		b.slotInventory.Clear();
		b.slotInventory.itemSlotList.itemSlots.Clear();
		b.AddReservedSlots();
		b.inventory.TryAddList(l);
	}

	public static void InitCompletedResearchFromInventory()
	{
		// Three knowledge types with an old maximum of 50 are retro-completed. Other types
		// complete when their count equals the current maximum, and a count of at least 100 that
		// does not equal it is reset to one below the maximum.
		foreach (ItemCount ic in GameManager.Instance.researchInventory.ItemCountList())
		{
			if (ic.itemType == ItemType.Star)
			{
				return; // Assume already converted
			}

			if (ic.itemType == ItemType.KnowledgeLogicIntermediate || ic.itemType == ItemType.KnowledgeMedicine || ic.itemType == ItemType.KnowledgeMetalwork)
			{
				SetRetroCompletedIfAboveThreshold(ic, 50);
			}
			else if (ic.count == Research.MaxCountForResearchType(ic.itemType))
			{
				Research.SetCompleted(ic.itemType);
			}
			else if (ic.count >= 100)
			{
				int prevMax = Research.MaxCountForResearchType(ic.itemType) - 1;

				GameManager.Instance.researchInventory.RemoveAll(ic.itemType);
				GameManager.Instance.researchInventory.AddItem(ic.itemType, prevMax);
			}
		}
	}

	/// <summary>
	/// Adds the research to the completed list once the count reaches the threshold. For example, a
	/// count of 60 against 50 adds it unless it is already completed, while a count of 49 adds
	/// nothing.
	/// </summary>
	public static void SetRetroCompletedIfAboveThreshold(ItemCount current, int oldResearchMax)
	{
		// to prevent exploit of having the same research multiple times, and getting retro complete + discovery
		if (current.count >= oldResearchMax && !GameManager.Instance.researchCompleted.Contains(current.itemType))
		{
			GameManager.Instance.researchCompleted.AddItem(current.itemType, 1);
		}
	}

	public static void InitTerrainContainersFromHeightmap(List<TerrainSaveData> terrainColumns)
	{
		TerrainManager t = TerrainManager.Instance;

		BlockManager b = BlockManager.Instance;

		for (int i = 0; i < terrainColumns.Count; i++)
		{
			TerrainSaveData data = terrainColumns[i];
			if (!PositionData.ReadPosition(data.positionString, out GridPos pos))
			{
				Debug.LogError("Could not deserialize terrain at " + data.positionString);
				continue; // shouldn't happen
			}

			// Columns on a chunk boundary, where x or z is a multiple of terrainSize, are skipped.
			// Every other column maps to its chunk coordinate, and a chunk is created only if none
			// exists yet, so many columns in one chunk create it once.
			if (pos.x % TerrainManager.terrainSize == 0 || pos.z % TerrainManager.terrainSize == 0)
			{
				continue;
			}

			Coord coord = TerrainManager.ChunkCoordForPos(pos.x, pos.z);

			if (t.TerrainForCoord(coord) == null)
			{
				TerrainManager.Instance.Create(coord, false);
			}
		}
	}
}
