/*
 * Interprets typed developer command strings and applies them to game singletons such as the
 * camera, navigation, research, inventories, terrain, agents and the cursor's current selection.
 * ExecuteCommand compares the whole string against each keyword in a long run of mostly
 * independent if statements, and a few branches return early. It then splits the string on spaces
 * and hands two- and three-word forms to static helpers such as SetWorkerFood, CompleteResearch,
 * AddItemToSelected and RemoveFromSelected. The public static bools are plain global switches. The
 * queued-text fields and the Conditional helpers at the end serve editor diagnostics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using InControl;
using UnityEngine;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

public class DebugCommands : MonoBehaviour {

  /// <summary>
  /// Shortcuts that read each manager's Instance on every access, so they always reflect the
  /// instance that is current at call time.
  /// </summary>
  public static BlockManager bm { get { return BlockManager.Instance; } }
  public static CustomCursor cursor { get { return CustomCursor.Instance; } }

  /// <summary>
  /// Public static switches with no logic in this class; like any static bool they start out false.
  /// </summary>
  public static bool everythingUnlocked;

  public static bool launchToMapEditor;
  public static bool worldEditorMode;
  public static bool loadImmediately;

  public static bool debugResourceGen;

  public static bool hideHighlightTiles;
  public static bool isTestingIcons;

  public static bool isRotatingTrailerCamera;
  public static bool isCapturingTrailer;
  public static bool isCapturingAutoTrailer;

  public static bool debugPaintWater;

  public static bool showAgentsInHierarchy;
  public static bool showConveyorsInHierarchy;

  public static bool debugFastWorkers;
  public static bool debugRemoveItemSources;

  public static bool debugHighlight;

  public static bool instantGrowth;
  public static bool quickHarvest;

  public static bool customGrass;

  public static bool noRes;
  public static bool hideRailPower;

  //QUEUED DEBUG TEXT
  private Queue<KeyValuePair<string, Vector3>> debugTextQueue;
  /// <summary>
  /// Re-armed to debugTextCountdownMax (0.01 s) by QueueDebugText whenever it has run down;
  /// debugTextLifetime is a separate 2-second constant.
  /// </summary>
  private float debugTextCountdown;
  private const float debugTextCountdownMax = 0.01f;
  private const float debugTextLifetime = 2f;

  /// <summary>
  /// Backing field for Instance; QueueDebugText dereferences it directly, so it must be assigned
  /// before that method is called.
  /// </summary>
  private static DebugCommands _instance;

  public static DebugCommands Instance {
    get { return _instance; }
  }

  public static void ExecuteCommand(string command) {

    // Null or empty input does nothing. Any other string is tested against every check below,
    // because most of them are separate if statements rather than one else-if chain.
    if(command == null || command.Length == 0) return;


    if(command == "scan") {
      NavManager.Instance.ScanAll();
    }

    if(command == "center") {
      CameraManager.Instance.transform.position = Vector3.zero;
    }

    if(command == "t") {
      CameraManager.Instance.SaveThumbnail(Path.Combine(Application.persistentDataPath, "testThumb.png"));
    }

    if(command == "camsave") {
      CameraManager.Instance.SaveTempCameraState();
    }

    if(command == "camload") {
      CameraManager.Instance.RestoreTempCameraState();
    }

    if(command == "path") {
      // Walks every structure list in the manager's dictionary and reorients only the entries that
      // are ManaPipe instances.
      foreach(var key in BuildingManager.Instance.structures.dictionary) {
        foreach(var structure in key.Value) {
          if(structure is ManaPipe) {
            ((ManaPipe)structure).OrientPathRenders();
          }
        }
      }
    }

    if(command == "cam") {
      // Toggles camera attachment on the first selected ItemConveyor and returns at once, so any
      // other selected conveyors are ignored.
      foreach(WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {

        ItemConveyor itemConveyor = worldEntity as ItemConveyor;
        if(itemConveyor != null) {
          CameraManager.Instance.ToggleAttatch(itemConveyor);
          return;
        }
      }
    }

    if(command == "as") {
      FileManager.AutoSave();
    }

    if(command == "astest") {
      // Puts the autosave clock three seconds short of the interval; with an interval of 300 it
      // becomes 297.
      TimeManager.timeSinceAutosave = TimeManager.autosaveIntervalSeconds - 3;
    }

    if(command == "apply") {
      Preferences.ApplyAll();
    }

    if(command == "info") {
      Debug.Log(BlockManager.Instance.blocks.Count);
      Debug.Log(BlockManager.Instance.blockColumns.Count);
      Debug.Log(BlockManager.Instance.terrainColumns.Count);
      Debug.Log(TargetManager.Instance.targetDictionary.Count);
    }

    if(command == "grow") {
      foreach(WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
        ItemSource itemSource = worldEntity as ItemSource;
        if(itemSource != null) {
          // Only sources that are still growing, with growProgress below 1, are completed.
          if(itemSource.growProgress < 1) itemSource.CompleteGrowth();
        }
      }
    }

    if(command == "r-1") {
      foreach(WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
        Building building = worldEntity as Building;
        if(building != null) {

          foreach(RecipeInstance recipeInstance in building.currentlyAssignedRecipes) {
            // Only Research-category recipes are touched. Each output is set to one below its
            // maximum by removing all of it and adding that amount back, so a maximum of 10 leaves
            // 9.
            if(recipeInstance.category == RecipeCategory.Research) {
              foreach(ItemCount outputItemCount in recipeInstance.outputs) {

                // -1 gets a researcher wanting it.
                int amount = Research.MaxCountForResearchType(outputItemCount.itemType) - 1;
                GameManager.Instance.researchInventory.RemoveAll(outputItemCount.itemType);
                GameManager.Instance.researchInventory.AddItem(outputItemCount.itemType, amount);

                Debug.Log("Admin set research " + outputItemCount.itemType + " to cont " + amount);
              }
            }
          }
        }
      }
    }

    if(command == "r") {
      foreach(WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
        if(worldEntity is Building) {
          Building building = (Building)worldEntity;

          foreach(RecipeInstance recipeInstance in building.currentlyAssignedRecipes) {

            // Completes the first research result found among the selected buildings' recipes and
            // returns. If nothing matches, obsolete research is still removed after the loop.
            ItemType researchType = Research.ResearchResultFromRecipe(recipeInstance.type);

            if(Item.IsResearch(researchType)) {

              Research.DebugSetCompleted(researchType);
              GameManager.Instance.RemoveObsoleteResearch();
              return;
            }
          }
        }
      }

      // A different building or nothing is selected
      GameManager.Instance.RemoveObsoleteResearch();



    } else if(command == "export biome") {

      // Exports the entry of randomlyAvailableBiomes at primaryBiomeIndex. It is chained as the
      // else of the "r" test, and both tests compare the same string.
      Biome b = bm.randomlyAvailableBiomes[bm.primaryBiomeIndex];

      Debug.Log("Exporting stack " + bm.primaryBiomeIndex + ":" + b.genFunction.displayName);

      BiomeSaveFile.Save(b);

    }

    if(command == "admin") {
      // Enable testing/admin mode.
      GameManager.Instance.ruleSet.creativeMode = true;
      // These refreshes follow the creativeMode change, so the hotbar, the house maximum and the
      // stale inventory flag are all handled under the new setting.
      Menu.ShowTimedMessage("Admin Mode On");
      Menu.Instance.hotbarPanel.RefreshAll();

      GameManager.Instance.CalcHouseMax();
      Menu.Instance.inventoryPanel.isStale = true;
    } else if(command == "admin off") {
      // Disable testing/admin mode.
      GameManager.Instance.ruleSet.creativeMode = false;
      Menu.ShowTimedMessage("Admin Mode Off");

      Menu.Instance.hotbarPanel.RefreshAll();

      GameManager.Instance.CalcHouseMax();
      Menu.Instance.inventoryPanel.isStale = true;
    }

    if(command == "res") {
      // This is a test, it should be high up.
      ItemType highestTypeToReq = ItemType.KnowledgeOmniPipeSpeed;

      // Completes one fixed research type and passes its current completed count to
      // OnCompletedResearch.
      Research.SetCompleted(highestTypeToReq);
      GameManager.Instance.OnCompletedResearch(highestTypeToReq, GameManager.Instance.researchCompleted.Count(highestTypeToReq));

    } else if(command == "nores on") {
      Menu.ShowTimedMessage("Research Requirements Disabled");
      GameManager.Instance.ignoreResearchRequirements = true;

    } else if(command == "nores off") {
      Menu.ShowTimedMessage("Research Requirements Enabled");
      GameManager.Instance.ignoreResearchRequirements = false;
    } else if(command == "res all") {
      // Complete all research

      foreach(ItemType researchType in Crafting.researchItemTypes) {
        // Infinite research types are skipped; every other research item type is marked completed.
        if(!Item.IsInfiniteResearch(researchType)) {
          Research.SetCompleted(researchType);
        }
      }
    } else if(command == "grass") {
      // Flips grass detail for each terrain on its own: a detail distance of 0 becomes 250, and
      // any other value becomes 0.
      foreach(var kvp in TerrainManager.Instance.terrainDictionary) {
        if(kvp.Value.terrain.detailObjectDistance == 0) {
          kvp.Value.terrain.detailObjectDistance = 250;
        } else {
          kvp.Value.terrain.detailObjectDistance = 0;
        }
      }
    }

    if(command == "idle") {
      foreach(ItemAgent a in AgentManager.Instance.agents) {
        a.SetAsIdle();
      }
    }

    if(command == "unidle") {
      foreach(ItemAgent a in AgentManager.Instance.agents) {
        // Only agents with no current behavior are set back to recalculating; agents that already
        // have a behavior keep it.
        if(null == a.currentBehavior) {
          a.moveState = MoveState.RecalculatingBehavior;
        }
      }
    }

    if(command == "coal") {
      SetCoalStock();
    }

    if(command == "mana") {
      SetManaStock();
    }

    if(command == "energy") {
      // Acts only when SingleBuilding returns a building, and raises each mana power value that is
      // not null by 1.
      Building building = CustomCursor.Instance.selectedWorldEntities.SingleBuilding();
      if(null != building) {
        if(null!=building.progressValueFireManaPower) {building.progressValueFireManaPower.ModifyValue(1);}
        if(null!=building.progressValueWaterManaPower) {building.progressValueWaterManaPower.ModifyValue(1);}
        if(null!=building.progressValueEarthManaPower) {building.progressValueEarthManaPower.ModifyValue(1);}
        if(null!=building.progressValueAirManaPower) {building.progressValueAirManaPower.ModifyValue(1);}
        if(null!=building.progressValueManaPower) {building.progressValueManaPower.ModifyValue(1);}
      }
    }

    if(command == "boost") {
      // Same pattern as "energy", but for the four elemental booster values.
      Building building = CustomCursor.Instance.selectedWorldEntities.SingleBuilding();
      if(null != building) {
        if(null!=building.progressValueFireBooster) {building.progressValueFireBooster.ModifyValue(1);}
        if(null!=building.progressValueWaterBooster) {building.progressValueWaterBooster.ModifyValue(1);}
        if(null!=building.progressValueEarthBooster) {building.progressValueEarthBooster.ModifyValue(1);}
        if(null!=building.progressValueAirBooster) {building.progressValueAirBooster.ModifyValue(1);}
      }
    }

    if(command == "ba") {
      GameManager.Instance.tutorialManager.AddAlert(BuildingType.Base);
    }

    if(command == "nav") {
      // Turns both navigation debug drawing switches on; this method has no command that turns
      // them off.
      NavManager.Instance.drawDebugLines = true;
      NavManager.Instance.drawDebugNodes = true;


    }

    if(command == "ra") {
      Platform.Instance.ResetStats(true);
    }

    if(command == "reset item hotbar") {
      Debug.Log("resetting");

      // Revert to default item set.
      GameManager.Instance.InitDefaultInventoryHotbar();

      // Icons are cleared before reloading so the panel shows only the default hotbar. The return
      // then skips all of the remaining checks.
      Menu.Instance.inventoryPanel.ClearHotbarIcons();
      Menu.Instance.inventoryPanel.LoadHotbarIcons();

      Menu.Instance.inventoryPanel.isStale = true;

      return;
    } else if(command == "reset hotbar") {
      Debug.Log("resetting hotbar");

      // Revert to default item set.
      GameManager.Instance.hotbarConfigRecords.Clear();
      // The panel loads record 0 next, which relies on InitDefaultActionHotbar adding at least one
      // record after the Clear.
      GameManager.Instance.InitDefaultActionHotbar();
      
      Menu.Instance.hotbarPanel.LoadConfigRecord(GameManager.Instance.hotbarConfigRecords[0]);

    } else if(command == "reset controls") {
      CustomCursor.Instance.userInput.gameActionSet.Reset();
      // Saves the bindings straight after the reset, so the stored bindings match the defaults.
      CustomCursor.Instance.userInput.gameActionSet.SaveBindings();
    }


    if(command == "clear") {

      // Each entity is tested as ItemSource, then ItemConveyor, then Building, then Structure, and
      // the first match decides what happens. Markets and lodges survive. Among other structures
      // only farm tiles, tree planters and rail stops are removed.
      WorldEntity[] allWorldEntities = Object.FindObjectsOfType<WorldEntity>();

      foreach(WorldEntity worldEntity in allWorldEntities) {
        ItemSource itemSource = worldEntity as ItemSource;
        if(itemSource != null) {
          itemSource.RemoveFromGame(true);
        } else {
          ItemConveyor itemConveyor = worldEntity as ItemConveyor;
          if(itemConveyor != null) {
            itemConveyor.RemoveFromGame(true);
          } else {
            Building building = worldEntity as Building;
            if(building != null) {
              if(!building.isMarket && building.type != BuildingType.Lodge) {
                building.RemoveFromGame(true);
              }
            } else {
              Structure structure = worldEntity as Structure;
              if(structure != null) {
                if(structure.type == StructureType.FarmTile) {
                  structure.RemoveFromGame(true);
                }
                if(structure.type == StructureType.TreePlanter) {
                  structure.RemoveFromGame(true);

                }
                if(structure.type == StructureType.RailStop) {
                  structure.RemoveFromGame(true);
                }
              }

            }
          }
        }
      }
    }

    if(command == "deplete") {
      // Remove all ItemSource inventory everywhere
      var mines = BuildingManager.Instance.buildings.GetList(BuildingType.Mine);
      // GetList may return null, which is checked here. Each linked source is asked to remove its
      // total count minus one, so a source holding 40 removes 39.
      if(mines != null) {
        foreach(Building b in mines) {
          foreach(ItemSource s in b.linkedItemSources.childEntities) {
            s.inventory.RemoveItem(s.item, s.inventory.totalItemCount - 1);
          }
        }
      }
    }

    if(command == "q") {
      BlockManager.Instance.ProcessMetadataQueue();
    }


    if(command == "fill") {
      // Make sure selected buildings have flux if they need it
      foreach(WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {

        Building building = worldEntity as Building;
        if(building != null) {
          // Fills the designated slots, notifies the building, then raises every consumer resource
          // value to its maxValue.
          building.inventory.FillDesignatedSlotsToCapacity();
          building.OnInventoryChanged(InventoryChangeMode.Add);

          if(null != building.itemConsumer) {
            foreach(var kvp in building.itemConsumer.resourceValues) {
              kvp.Value.SetValue(kvp.Value.maxValue);
            }
          }


        } else {
          RailCart cart = worldEntity as RailCart;
          // Among entities that are not buildings, only rail carts of type SteamTrainEngine are
          // filled.
          if(cart != null && cart.type == ItemType.SteamTrainEngine) {
            cart.inventory.FillDesignatedSlotsToCapacity();
            cart.OnInventoryChanged(InventoryChangeMode.Add);
          }
        }
      }
    }

    if(command == "fill input") {
      foreach(WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {

        Building building = worldEntity as Building;
        if(building != null) {
          // Fills only the input-type slots; "fill output" below does the same for output slots.
          building.slotInventory.FillDesignatedSlotsToCapacity(SlotType.Input);
          building.OnInventoryChanged(InventoryChangeMode.Add);
        }
      }
    }

    if(command == "fill output") {
      foreach(WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
        if(worldEntity is Building) {
          Building building = (Building)worldEntity;
          building.slotInventory.FillDesignatedSlotsToCapacity(SlotType.Output);
          building.OnInventoryChanged(InventoryChangeMode.Add);
        }
      }
    }

    if(command == "ri") {
      // Reset the inventories of the selected entities
      foreach(WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {

        // Each entity kind has its own branch, and continue skips the remaining type tests. Agents
        // and conveyors reset to their default inventory, reload their item slots and report a
        // removal.
        if(worldEntity is ItemAgent) {
          ItemAgent itemAgent = (ItemAgent)worldEntity;
          itemAgent.inventory.ResetToDefault();
          itemAgent.LoadItemSlots();
          itemAgent.OnInventoryChanged(InventoryChangeMode.Remove);
          continue;
        }

        if(worldEntity is Building) {
          Building building = (Building)worldEntity;

          // The return value is not used. Buildings with fixed slots reconfigure those slots;
          // other buildings pick default recipes and rebuild their slots from them.
          building.AvailableRecipeTypes();

          if(building.areInventorySlotsFixed) {
            building.ReconfigureFixedItemSlots();
          } else {
            // Set recipes that are affected by server data to something valid.
            building.SelectDefaultRecipes();
            building.ReconfigureSlotsFromCurrentRecipes();
          }
          building.OnInventoryChanged(InventoryChangeMode.AddAndRemove);
          continue;
        }

        if(worldEntity is ItemConveyor) {
          ItemConveyor conveyor = (ItemConveyor)worldEntity;
          conveyor.inventory.ResetToDefault();
          conveyor.LoadItemSlots();
          conveyor.OnInventoryChanged(InventoryChangeMode.Remove);
          continue;
        }
      }
    }

    if(command == "c") {
      // Complete construction
      foreach(WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
        // Constructions complete directly. An OmniTemple that has finished building fills its
        // request counter; otherwise its build progress is maxed and its display updated for the
        // new level.
        if(worldEntity is Construction) {
          ((Construction)worldEntity).CompleteConstruction();

        } else if(worldEntity is OmniTemple) {
          var temple = ((OmniTemple)worldEntity);
          if(temple.hasFinishedBuilding) {
            temple.requestCompletionCounter.SetValue(temple.requestCompletionCounter.maxValue);
            temple.SelectDefaultRecipes();
          } else {
            temple.buildProgress.SetValue(temple.buildProgress.maxValue);
            temple.SelectDefaultRecipes();
            temple.UpdateDisplayForLevel();
          }
        }
      }
    }

    if(command == "clear water") {

      // Copies the blocks into a list first, so the loop that removes water columns does not
      // iterate the manager's dictionary itself.
      List<Block> blocks = new List<Block>();

      foreach(KeyValuePair<GridPos, Block> b in BlockManager.Instance.blocks) {
        blocks.Add(b.Value);
      }

      foreach(Block b in blocks) {
        if(null != b.waterColumn) {
          b.waterColumn.RemoveFromGame(true);
          b.OnComponentRemoved();
        }
      }

    }


    // look for two element commands
    string[] splitArgs = command.Split(' ');
    // Splits on single spaces, so "a Gold 5" gives three parts, and a double space adds an empty
    // part and changes the count. Single-word commands also arrive here but match neither length.
    if(splitArgs.Length == 2) {
      string ext1 = splitArgs[0];
      string ext2 = splitArgs[1];

      if(ext1 == "f") {
        SetWorkerFood(ext2);
      }

      if(ext1 == "trees") {
        SetTreeStock(ext2);
      }

      if(ext1 == "stock") {
        ReloadNaturalResource(ext2);
      }

      if(ext1 == "tutorial") {
        var state = ext2;

        TutorialState parsedState;
        // Data.TryParse converts the second word into a TutorialState; text that does not parse
        // shows a message instead.
        if(Data.TryParse(state, out parsedState)) {
          TutorialManager.Instance.AdvanceToState(parsedState);
        } else {
          Menu.ShowTimedMessage("Invalid tutorial state: " + state);
        }
      }

      StructureType structureType;
      // Creates the structure at rows -10 to -50 and columns 10 to 50 across heights 0 to 9. That
      // is 41 × 41 × 10 = 16,810 calls, followed by one pass over the metadata queue.
      if(ext1 == "blocks" && Data.TryParse(ext2, out structureType)) {
        // @DEBUG SPAWN
        for(int r = 10; r <= 50; r++) {
          for(int c = 10; c <= 50; c++) {
            for(int z = 0; z < 10; z++) {
              GridPos coord = new GridPos(-r, z, c);
              BlockManager.Instance.CreateStructure(structureType, coord, 0);
            }
          }
        }


        BlockManager.Instance.ProcessMetadataQueue();
      }

      if(ext1 == "idle") {
        foreach(ItemAgent a in AgentManager.Instance.agents) {
          // Idles every agent whose targetID text differs from the argument, so only the named
          // agent is left running.
          if(a.targetID.ToString() != ext2) { // DANGER USES AN INT / UINT
            a.SetAsIdle();
          }
        }
      }

      if(ext1 == "complete") {
        CompleteResearch(ext2);
      }

    } else if(splitArgs.Length == 3) {
      string ext1 = splitArgs[0];
      string ext2 = splitArgs[1];
      string ext3 = splitArgs[2];

      // Add commands
      if(ext1 == "a") {
        // For example "a Gold 5" gives five Gold, either to the player's currency or to the
        // selected entities.
        AddItemToSelected(ext2, ext3);
      }

      // Remove commands
      if(ext1 == "r") {
        // With two arguments, "r" removes items. The single-word "r" handled earlier is a
        // different command.
        RemoveFromSelected(ext2, ext3);
      }
    }
  }

  public static void CompleteResearch(string researchString) {
    // An argument such as Foo is looked up as the RecipeType named ResearchFoo; names that are not
    // defined do nothing.
    researchString = "Research" + researchString; // All research RecipeTypes have a prefix

    if(Enum.IsDefined(typeof(RecipeType), researchString)) {

      RecipeType type = (RecipeType)Enum.Parse(typeof(RecipeType), researchString);
      var itemType = Research.ResearchResultFromRecipe(type);

      // Both checks only log a message; SetCompleted still runs after them.
      if(type == 0) {
        Debug.Log("Invalid research item");
      }

      if(Research.IsCompleted(itemType)) {
        Debug.Log("Already completed");
      }

      Research.SetCompleted(itemType);


    }
  }

  private static void TryGiveItem(ItemType itemType) {
    TryGiveItem(itemType, 1);
  }

  private static void TryRemoveItem(ItemType itemType, int amount) {
    // Only BehaviorTarget entities are affected, and targets that hold none of the item are
    // skipped.
    foreach(WorldEntity worldEntity in cursor.selectedWorldEntities.worldEntities) {
      if(worldEntity is BehaviorTarget) {
        BehaviorTarget target = (BehaviorTarget)worldEntity;

        int count = target.inventory.Count(itemType);
        if(count < amount) amount = count;

        if(count != 0) {

          target.inventory.RemoveItem(itemType, amount);
          target.OnInventoryChanged(InventoryChangeMode.Remove);
        }

      }
    }
  }

  private static void TryGiveItem(ItemType itemType, int amount) {

    // Add currency
    if(Item.IsCurrency(itemType)) {
      Debug.Log("Adding currency " + itemType + " amount " + amount);
      GameManager.Instance.ModifyPlayerResource(0, itemType, amount);
      return;
    }


    // Add item(s)
    Debug.Log("Try give item " + itemType + ":" + amount);
    foreach(WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
      if(worldEntity is BehaviorTarget) {
        BehaviorTarget target = (BehaviorTarget)worldEntity;

        // If not enough room, reduce to remaining capacity.
        int max = target.inventory.RemainingItemCapacity(itemType, SlotFilter.None);
        if(max < amount) amount = max;

        // Add if there is room.
        if(target.inventory.HasSpaceForItem(itemType, amount, SlotFilter.None)) {
          target.inventory.AddItem(itemType, amount, SlotFilter.None);
          target.OnInventoryChanged(InventoryChangeMode.Add);
        } else {
          Debug.Log("Insufficient space");
        }
      }
    }
  }

  private void ResetBehaviors() {
    foreach(ItemAgent a in AgentManager.Instance.agents) {

      // Empties the default list before LoadDefaultBehaviors refills it, then picks a current
      // behavior from the refilled list.
      a.defaultBehaviors.Clear();
      a.LoadDefaultBehaviors();
      a.SelectCurrentBehavior();
    }

  }

  private static void SetWorkerFood(string countString) {
    int count;
    if(int.TryParse(countString, out count)) {
      Debug.Log("Set food " + count);
      // Does not affect non-worker agents
      ItemAgent agent = CustomCursor.Instance.selectedAgent;
      if(null!=agent && agent.type == ItemType.Worker) {
        Person p = (Person)agent;
        p.food = Mathf.Min(count, p.maxFood);
      }

    }
  }

  private static void SetManaStock() {
  }

  private static void SetCoalStock() {
  }

  private static void SetTreeStock(string stockString) {
  }

  private static void ReloadNaturalResource(string itemString) {
  }

  private static void ReloadNaturalResource(ItemType resourceToReload) {
  }

  //BE CAREFUL ADDING SET RESOURCE !!!!!!!!!!!!!!!!!!
  private static void AddItemToSelected(string itemString, string numberString) {

    int number;
    // The count is parsed before the name. A bad number or an undefined ItemType name leaves
    // everything unchanged.
    if(!int.TryParse(numberString, out number)) {
      return;
    }

    // Add Item

    if(Enum.IsDefined(typeof(ItemType), itemString)) {
      TryGiveItem((ItemType)Enum.Parse(typeof(ItemType), itemString), number);
      return;
    }


  }

  //BE CAREFUL WITH (- AMOUNT) !!!!!!!!!!!!!
  private static void RemoveFromSelected(string itemString, string numberString) {

    if(Enum.IsDefined(typeof(ItemType), itemString)) {

      int number;
      if(!int.TryParse(numberString, out number)) {
        return;
      }


      ItemType itemType = (ItemType)Enum.Parse(typeof(ItemType), itemString);

      // Currency is removed by passing the negated number, so "r Gold 5" changes the player's Gold
      // by -5.
      if(Item.IsCurrency(itemType)) {
        GameManager.Instance.ModifyPlayerResource(0, itemType, -number);
        return;
      }

      TryRemoveItem(itemType, number);
      return;
    }
    return;
  }

  /// <summary>
  /// Because of the Conditional attribute, calls to this method are compiled only when the
  /// UNITY_EDITORZ symbol is defined. Elsewhere the call sites and their argument expressions are
  /// removed entirely.
  /// </summary>
  [Conditional("UNITY_EDITORZ")]
  public static void Log(string s) {
    Debug.Log(s);
  }

  [Conditional("UNITY_EDITORZ")]
  public static void LogError(string s) {
    Debug.LogError(s);
  }

  /// <summary>
  /// Editor-only. It queues the text and its position, and re-arms the countdown only once it has
  /// run out, so a pending countdown is never extended.
  /// </summary>
  [Conditional("UNITY_EDITOR")]
  public static void QueueDebugText(string s, Vector3 worldPos) {

    _instance.debugTextQueue.Enqueue(new KeyValuePair<string, Vector3>(s, worldPos));

    if(_instance.debugTextCountdown <= 0) {
      _instance.debugTextCountdown = debugTextCountdownMax;
    }

  }

  [Conditional("UNITY_EDITOR")]
  public static void DrawDebugText(string s, Vector3 worldPos, float duration) {
    // Uses a pooled DebugTextMesh, whose own Update counts autoDestroy down and returns it to this
    // pool. Each text is set to unit scale and font size 18.
    DebugTextMesh o = NavManager.Instance.debugTextMeshPool.PooledObject();
    o.autoDestroy = duration;
    o.textMesh.text = s;
    o.transform.position = worldPos;
    o.transform.localScale = Vector3.one;
    o.textMesh.fontSize = 18;
  }
}
