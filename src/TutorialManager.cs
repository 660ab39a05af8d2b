/*
 * Runs a scripted tutorial and reports newly unlocked content. Game events arrive through the On*
 * handlers, which set persistent progress flags and usually call AssessState only when the current
 * state is the one waiting on that event. AssessState walks the flags in a fixed order and passes
 * the first unmet state to TryAdvance, which either switches right away or asks the tutorial panel
 * for confirmation. AdvanceToState records the state and asks the panel to show it, and the
 * panel's text comes from CreateTutorialItem, which builds the instructions in one shared
 * StringBuilder. Separately, LoadCurrentLockedState takes a snapshot of locked buildings,
 * structures, recipes and workers, and NewUnlockNotifications compares that snapshot with the live
 * unlock state to produce notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Text;

/// <summary>
/// Marked serializable, and the alert lists carry XmlArray attributes. Only public fields without
/// XmlIgnore are written by XmlSerializer, so the progress flags and alert lists are saved, while
/// the private locked lists and houseMax are not.
/// </summary>
[Serializable]
public class TutorialManager
{
    /// <summary>
    /// Building types whose build-menu buttons show an alert, saved under the element
    /// "BuildingAlerts" with one "a" element per entry. AddAlert and RemoveAlert keep each type in
    /// the list at most once.
    /// </summary>
    [XmlArray("BuildingAlerts"),XmlArrayItem("a")]
    public List<BuildingType> buildingAlerts = new List<BuildingType>();
    /// <summary>
    /// Structure alerts, saved as "StructureAlerts" with one "s" element per entry. Reset clears
    /// this list, and LoadFromManager refills it from a saved copy.
    /// </summary>
    [XmlArray("StructureAlerts"),XmlArrayItem("s")]
    public List<StructureType> structureAlerts = new List<StructureType>();
    
    /// <summary>
    /// Worker item alerts, saved as "WorkerAlerts" with one "w" element per entry. Reset and
    /// LoadFromManager handle only the building and structure lists, so they leave this list
    /// unchanged.
    /// </summary>
    [XmlArray("WorkerAlerts"),XmlArrayItem("w")]
    public List<ItemType> workerAlerts = new List<ItemType>();

    /// <summary>
    /// Buildings that were LockedByRequirements at the last snapshot. LoadCurrentLockedState fills
    /// this list, and NewUnlockNotifications removes entries as they become Available.
    /// </summary>
    List<BuildingType> lockedBuildings = new List<BuildingType>();
    /// <summary>
    /// Enabled recipes that research had not yet unlocked at the last snapshot. This list is purged
    /// the same way as the building list.
    /// </summary>
    List<RecipeType> lockedRecipes = new List<RecipeType>();
    /// <summary>
    /// Structures that were LockedByRequirements at the last snapshot.
    /// </summary>
    List<StructureType> lockedStructures = new List<StructureType>();
    /// <summary>
    /// Worker item types whose conveyor availability was LockedByRequirements at the last snapshot.
    /// </summary>
    List<ItemType> lockedWorkers = new List<ItemType>();

    /// <summary>
    /// The house limit as last seen. NewUnlockNotifications compares GameManager.Instance.houseMax
    /// against it to report how many more houses are allowed, then updates it.
    /// </summary>
    int houseMax = 0;
    
    /// <summary>
    /// The happiness threshold for the RaiseHappiness step. It is shown in the step text and
    /// checked in OnHappinessChanged, so changing it changes both.
    /// </summary>
    private const int TargetHappiness = 25;
    
    /// <summary>
    /// Not saved; the constructor rebuilds it. The order of the list sets the cycle that NextProTip
    /// follows.
    /// </summary>
    [NonSerialized, XmlIgnore] public List<ProTip> proTipsList;
    
    /// <summary>
    /// Not saved; it starts at None on every new instance. Most handlers compare against it before
    /// reassessing, so after a load nothing advances until AssessState or TryAdvance sets a state.
    /// </summary>
    [NonSerialized,XmlIgnore] public TutorialState currentState = TutorialState.None;
    /// <summary>
    /// Persistent progress flags. AssessState reads a subset of them in a fixed order. The handlers
    /// below set them, and AssessFlagsFromGameState recomputes some of them from the world.
    /// </summary>
    public bool hasCompletedTutorial;
    public bool hasBuiltBase;
    public bool hasCreatedWorkers;
    public bool hasBuiltHouse;
    public bool hasSuppliedHouse;
    public bool hasBuiltFootpath;
    public bool hasBuiltGrainMill;
    public bool hasBuiltLumberMill;
    public bool hasSelectedPlankRecipe;
    public bool hasCraftedPlank;
    public bool hasCollectedPlanks;
    public bool hasBuiltSchool;
    public bool hasCraftedPaper;
    public bool hasCompletedResearch;
    public bool hasBuiltMarket;
    public bool hasConnectedMarketToHouse;
    public bool hasSuppliedMarket;
    public bool hasBuiltGeneralGoods;
    public bool hasEarnedRedCoin;
    public bool hasSoldFlour;
    public bool hasBuiltWorkshop;
    public bool hasBuiltStoneMason;
    public bool hasBuiltBarn;
    public bool hasBuiltWagon;
    public bool hasBuiltChute;
    public bool hasSuppliedChute;
    public bool hasUpgradedAndSuppliedHouse;
    public bool hasUpgradedBase;
    public bool hasUpgradedHouse;
    public bool hasBuiltSteamGenerator;
    public bool hasAddedWorker;
    public bool hasRaisedHappiness;
    
    /// <summary>
    /// Looked up through Menu.Instance on every access, so the menu must exist before any tutorial
    /// step is advanced or completed.
    /// </summary>
    private TutorialPanel panel {get { return Menu.Instance.tutorialPanel; } }
    
    /// <summary>
    /// One buffer shared by TutorialInstructions, AppendStep and AppendBreak. They always reach it
    /// through Instance, so text is built in the GameManager's manager even when a different
    /// TutorialManager object is active.
    /// </summary>
    StringBuilder stringBuilder = new StringBuilder();

    /// <summary>
    /// Reuses the list if it already exists and clears it first, so calling this again does not
    /// duplicate the tips.
    /// </summary>
    private void LoadProTips()
    {
        if (proTipsList == null)
        {
            proTipsList = new List<ProTip>(20);
        }
        else
        {
            proTipsList.Clear();
        }

        // Welcome comes first because NextProTip wraps back to Welcome after the last entry and
        // for any tip not in the list.
        proTipsList.Add(ProTip.Welcome);
        proTipsList.Add(ProTip.Chutes);
        proTipsList.Add(ProTip.Belts);
        proTipsList.Add(ProTip.ClearChutes);
        proTipsList.Add(ProTip.SharedInventory);
        proTipsList.Add(ProTip.MarketRoadNetwork);
        proTipsList.Add(ProTip.Scaffolds);
        proTipsList.Add(ProTip.WorkerAllocation);
        proTipsList.Add(ProTip.Farming);
        proTipsList.Add(ProTip.Rails);
        proTipsList.Add(ProTip.RailStops);
        proTipsList.Add(ProTip.Logistics);
        proTipsList.Add(ProTip.MineShafts);
        proTipsList.Add(ProTip.SteamPower);
        proTipsList.Add(ProTip.ManaTransmission);
        proTipsList.Add(ProTip.ManaPower);
        proTipsList.Add(ProTip.TerrainTools);
        proTipsList.Add(ProTip.MoveTool);
        proTipsList.Add(ProTip.RotateTool);
        proTipsList.Add(ProTip.CopyCursor);
        proTipsList.Add(ProTip.ItemFilter);
        proTipsList.Add(ProTip.HouseCapacity);
        proTipsList.Add(ProTip.AddItemToHotbar);
        proTipsList.Add(ProTip.SelectHotbarPresets);
        proTipsList.Add(ProTip.MultipleActiveRecipes);
        proTipsList.Add(ProTip.CostRefund);
        proTipsList.Add(ProTip.Omnistones);
    }
    
    /// <summary>
    /// Formats a gather instruction from the resource label and amount. For example, count 3 with
    /// Stone fills the "TutorialStepGatherResource" template with "3" and the label for Stone.
    /// </summary>
    static string GatherResource(ItemType t, int count)
    {
        return TextDisplay.FormattedString("TutorialStepGatherResource", count.ToString(), TextDisplay.GetLabel(t));
    }
    
    /// <summary>
    /// Uses the same localized template as SelectMenuItem, filled with the label of the build
    /// category.
    /// </summary>
    static string OpenBuildCategoryText(BuildCategoryType categoryType)
    {
        return TextDisplay.FormattedString("TutorialStepSelectMenuItem", TextDisplay.GetLabel(categoryType));
    }

    /// <summary>
    /// Uses LabelForItem to name the recipe output that the player should pick.
    /// </summary>
    static string SelectRecipe(ItemType t)
    {
        return TextDisplay.FormattedString("TutorialStepSelectRecipe", TextDisplay.LabelForItem(t));
    }
    
    static string SelectMenuItem(System.Object obj)
    {
        return TextDisplay.FormattedString("TutorialStepSelectMenuItem", TextDisplay.GetLabel(obj));
    }
    
    /// <summary>
    /// The localization key is "TutorialStep" plus the enum name, so TutorialStep.PlaceBuilding
    /// reads "TutorialStepPlaceBuilding". Steps that mention a control fill in the label of its
    /// current binding, so rebinding a control updates the text the next time it is built. Any step
    /// not listed below falls through to plain text with no arguments.
    /// </summary>
    static string TextForStep(TutorialStep step)
    {
        var key = "TutorialStep" + step;
        // Fills in the wood count taken from the cached Lodge cost, so the instruction follows any
        // change to the house recipe.
        if (step == TutorialStep.GatherEnoughWoodForHouse)
        {
            return TextDisplay.FormattedString(key,
                Crafting.GetCachedBuildingCost(BuildingType.Lodge).Count(ItemType.Wood).ToString());
        }
        // These steps all tell the player to use the primary action.
        if (step == TutorialStep.SelectWorker || 
            step == TutorialStep.PlaceBuilding ||
            step == TutorialStep.PlaceWagon ||
            step == TutorialStep.PlaceChute)
        {
            return TextDisplay.FormattedString(key,
                actionSet.LabelForActionBinding(actionSet.PrimaryAction));
        }
        // The only step with two arguments: the camera-look binding first, then the pause binding.
        if (step == TutorialStep.NoteCameraControls)
        {
            return TextDisplay.FormattedString(key,
                actionSet.LabelForActionBinding(actionSet.CameraLookMode),
                actionSet.LabelForActionBinding(actionSet.TogglePause));
        }
        // Shows the same threshold that OnHappinessChanged tests.
        if (step == TutorialStep.ReachTargetHappiness)
        {
            return TextDisplay.FormattedString(key, TargetHappiness.ToString());
        }
        if (step == TutorialStep.OpenBuildMenu)
        {
            return TextDisplay.FormattedString(key,
                actionSet.LabelForActionBinding(actionSet.BuildMenu));   
        }
        // Harvest and drag steps show the binding returned by PlayerTargetingAction(), which is a
        // method call rather than a fixed action field.
        if (step == TutorialStep.HarvestTargetTree ||
            step == TutorialStep.HarvestTargetBase ||
            step == TutorialStep.DragWoodToLumberMill ||
            step == TutorialStep.DragGrainToHouse ||
            step == TutorialStep.DragItemToChute ||
            step == TutorialStep.DragPlankToBase)
        {
            return TextDisplay.FormattedString(key,
                actionSet.LabelForActionBinding(actionSet.PlayerTargetingAction()));
        }
        // Both chute notes show the object-rotate binding.
        if (step == TutorialStep.NoteChuteRotate ||
            step == TutorialStep.NoteChuteDirection)
        {
            return TextDisplay.FormattedString(key,
                actionSet.LabelForActionBinding(actionSet.ObjectRotate));
        }
        if (step == TutorialStep.NoteMoveTool)
        {
            return TextDisplay.FormattedString(key,
                actionSet.LabelForActionBinding(actionSet.ToggleMoveCursor));
        }

        if (step == TutorialStep.NoteChuteRemove)
        {
            return TextDisplay.FormattedString(key,
                actionSet.LabelForActionBinding(actionSet.TogglePickUpItemCursor));
        }

        if (step == TutorialStep.NoteRequestCategories)
        {
            return TextDisplay.FormattedString(key,
                actionSet.LabelForActionBinding(actionSet.GoodsSupplyMenu));
        }
        // Every other step uses the localized text for its key with no arguments.
        return TextDisplay.Text(key);
    }

    /// <summary>
    /// Not a stored singleton. Each access reads GameManager.Instance.tutorialManager, so the
    /// static helpers and NextProTip act on whatever object that field currently holds.
    /// </summary>
    public static TutorialManager Instance
    {
        get
        {
            return GameManager.Instance.tutorialManager;
        }
    }
    
    /// <summary>
    /// XmlSerializer calls the parameterless constructor when it deserializes, so a loaded copy
    /// also gets its pro tip list here.
    /// </summary>
    public TutorialManager()
    {
        LoadProTips();
    }

    /// <summary>
    /// Adds one bullet line. For example, "Place it" becomes "- Place it\n".
    /// </summary>
    static void AppendStep(string text)
    {
        Instance.stringBuilder.AppendFormat("- {0}\n", text);
    }

    /// <summary>
    /// Adds an empty line that separates the action bullets from the following notes.
    /// </summary>
    static void AppendBreak()
    {
        Instance.stringBuilder.AppendLine();
    }

    /// <summary>
    /// Builds the instruction text for a state. It starts with the localized
    /// "TutorialState&lt;state&gt;_Desc" text and a blank line, adds the state's step bullets, then
    /// converts the bracket markup. FinishTutorial, and any state with no case, gets only the
    /// description.
    /// </summary>
    private static string TutorialInstructions(TutorialState state)
    {
        // Setting Length to 0 empties the shared builder left over from the previous call without
        // allocating a new one.
        Instance.stringBuilder.Length = 0;
        Instance.stringBuilder.Append(TextDisplay.Text("TutorialState" + state + "_Desc"));
        Instance.stringBuilder.AppendLine();
        Instance.stringBuilder.AppendLine();
        switch (state)
        {
            // Most build states follow the same pattern: open the build menu, open a category,
            // select the item, then place it, with optional notes after a break.
            case TutorialState.BuildBase:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.Base));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                break;
            // GatherWood ends with the wood total from the Lodge cost, which is the amount
            // AssessState needs before it switches to BuildHouse.
            case TutorialState.GatherWood:
                AppendStep(TextForStep(TutorialStep.SelectWorker));
                AppendStep(TextForStep(TutorialStep.HarvestTargetTree));
                AppendStep(TextForStep(TutorialStep.HarvestTargetBase));
                AppendStep(TextForStep(TutorialStep.ReturnWithWood));
                AppendStep(TextForStep(TutorialStep.GatherEnoughWoodForHouse));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteCameraControls));
                break;
            case TutorialState.BuildHouse:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.Lodge));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteHouseLocation));
                break;
                    
            case TutorialState.CreateWorker:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Worker));
                AppendStep(SelectMenuItem(ItemType.Worker));
                AppendStep(TextForStep(TutorialStep.PlaceWorkers));
                break;
                            
            case TutorialState.SupplyHouse:
                AppendStep(TextForStep(TutorialStep.SelectWorker));
                AppendStep(TextForStep(TutorialStep.DragGrainToHouse));
                AppendBreak();
                break;

            case TutorialState.BuildPath:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Path));
                AppendStep(SelectMenuItem(StructureType.FootPath));
                AppendStep(TextForStep(TutorialStep.DrawFootPath));
                break;
                        
            // The stone count comes from the cached LumberMill cost, so the bullet names the exact
            // amount needed to build it.
            case TutorialState.BuildLumberMill:
                AppendStep(GatherResource(ItemType.Stone, Crafting.GetCachedBuildingCost(BuildingType.LumberMill).Count(ItemType.Stone)));
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.LumberMill));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteWorkerCap));
                break;
            
            case TutorialState.SelectLumberMillRecipe:
                AppendStep(TextForStep(TutorialStep.SelectLumberMill));
                AppendStep(TextForStep(TutorialStep.PressRecipeSelect));
                AppendStep(SelectRecipe(ItemType.Plank));
                break;
            
            case TutorialState.BringWoodToLumberMill:
                AppendStep(TextForStep(TutorialStep.SelectWorker));
                AppendStep(TextForStep(TutorialStep.DragWoodToLumberMill));
                AppendStep(TextForStep(TutorialStep.BringEnoughWoodToLumberMill));
                AppendStep(TextForStep(TutorialStep.WaitForPlankToComplete));
                break;
                            
            case TutorialState.CollectPlanks:
                AppendStep(TextForStep(TutorialStep.SelectWorker));
                AppendStep(TextForStep(TutorialStep.HighlightLumberMill));
                AppendStep(TextForStep(TutorialStep.DragPlankToBase));
                break;

            case TutorialState.BuildGrainMill:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.GrainMill));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                break;

            case TutorialState.SellFlour:
                AppendStep(TextForStep(TutorialStep.SelectGrainMill));
                AppendStep(SelectRecipe(ItemType.Flour));
                AppendStep(TextForStep(TutorialStep.ProduceFlour));
                AppendStep(TextForStep(TutorialStep.BringFlourToMarket));
                break;
                
            case TutorialState.BuildSchool:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.School));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteKeepBuildingHouses));
                break;
                    
            case TutorialState.CraftPaper:
                AppendStep(TextForStep(TutorialStep.SelectLumberMill));
                AppendStep(SelectRecipe(ItemType.Paper));
                AppendStep(TextForStep(TutorialStep.ProducePaper));
                break;

            case TutorialState.CompleteResearch:
                AppendStep(TextForStep(TutorialStep.SelectSchool));
                AppendStep(TextForStep(TutorialStep.SelectAnyResearch));
                AppendStep(TextForStep(TutorialStep.ProvideResearchIngredients));
                AppendStep(TextForStep(TutorialStep.CraftResearchMultipleTimes));
                break;
            
            case TutorialState.BuildMarket:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.Market));
                AppendStep(TextForStep(TutorialStep.PlaceMarketNearHouses));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteMoveTool));
                break;

            case TutorialState.SupplyMarket:
                AppendStep(TextForStep(TutorialStep.BringFoodMarketItem));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.ConnectMarketsWithRoads));
                break;

            case TutorialState.UpgradeBase:
                AppendStep(TextForStep(TutorialStep.SelectBase));
                AppendStep(TextForStep(TutorialStep.HitUpgradeButton));
                break;

            case TutorialState.BuildStoneMason:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.StoneMason));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                break;
                            
            case TutorialState.UpgradeBaseAgain:
                AppendStep(TextForStep(TutorialStep.SelectBase));
                AppendStep(TextForStep(TutorialStep.HitUpgradeButton));
                break;

            case TutorialState.BuildGeneralGoods:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.GeneralGoods));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                break;

            case TutorialState.EarnRedCoin:
                AppendStep(TextForStep(TutorialStep.DeliverRedCoinItem));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.OpenEconomyTab));
                break;
            
            case TutorialState.UpgradeHouse:
                AppendStep(TextForStep(TutorialStep.SelectHouse));
                AppendStep(TextForStep(TutorialStep.HitUpgradeButton));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteUpgradeUsesSharedInventory));
                break;
            
            case TutorialState.BuildWorkshop:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.Workshop));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                break;
                    
            case TutorialState.BuildBarn:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.Barn));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                break;

            // Wheels must be produced and delivered before the wagon can be chosen from the Worker
            // category.
            case TutorialState.CreateWagon:
                AppendStep(TextForStep(TutorialStep.ProduceWoodWheels));
                AppendStep(TextForStep(TutorialStep.DeliverWoodWheels));
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Worker));
                AppendStep(SelectMenuItem(ItemType.Wagon));
                AppendStep(TextForStep(TutorialStep.PlaceWagon));
                break;

            case TutorialState.BuildChute:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Path));
                AppendStep(SelectMenuItem(StructureType.Chute));
                AppendStep(TextForStep(TutorialStep.PlaceChute));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteChuteRotate));
                AppendStep(TextForStep(TutorialStep.NoteChuteScaffold));
                break;

            case TutorialState.SupplyChute:
                AppendStep(TextForStep(TutorialStep.SelectWorker));
                AppendStep(TextForStep(TutorialStep.DragItemToChute));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteChuteRemove));
                AppendStep(TextForStep(TutorialStep.NoteChuteDirection));
                break;
            
            case TutorialState.AddWorkerToBuilding:
                AppendStep(TextForStep(TutorialStep.SelectBuilding));
                AppendStep(TextForStep(TutorialStep.AddWorker));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteZeroWorkers));
                break;
            
            case TutorialState.RaiseHappiness:
                AppendStep(TextForStep(TutorialStep.ProvideManyItemTypes));
                AppendStep(TextForStep(TutorialStep.ReachTargetHappiness));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteRequestCategories));
                break;

            case TutorialState.FinishTutorial:
                break;

        }

        // The replacement runs after all steps are appended, so square brackets anywhere in the
        // text, including binding labels, turn into rich-text tags. For example, "[Wood]" becomes
        // "<b><color=#bbffbb>Wood</color></b>".
        Instance.stringBuilder.Replace("[", "<b><color=#bbffbb>");
        Instance.stringBuilder.Replace("]", "</color></b>");

        return Instance.stringBuilder.ToString();
    }

    /// <summary>
    /// Read from CustomCursor on every use, so step text always uses the current input bindings.
    /// The cursor and its input must exist whenever instructions are built.
    /// </summary>
    static GameActionSet actionSet
    {
        get
        {
            return CustomCursor.Instance.userInput.gameActionSet;
        }
    }

    /// <summary>
    /// Takes the snapshot that NewUnlockNotifications compares against. The lists are not cleared
    /// here, so a second call adds the same entries again, and houseMax becomes the new baseline.
    /// </summary>
    public void LoadCurrentLockedState()
    {
        foreach (var b in Crafting.buildingCache)
        {
            // Only LockedByRequirements is recorded. Content that is unavailable for any other
            // reason is not tracked and never produces an unlock notification.
            if (UnlockManager.GetBuildingAvailability(b.Key) == BuildObjectAvailability.LockedByRequirements)
            {
                lockedBuildings.Add(b.Key);
            }
        }
        foreach (var s in Crafting.structureDefinitions)
        {
            StructureType structureType = s.Key;
            if (UnlockManager.GetStructureAvailability(structureType) == BuildObjectAvailability.LockedByRequirements)
            {
                lockedStructures.Add(structureType);    
            }
        }
        foreach (var r in Crafting.recipeCache)
        {
            RecipeType recipeType = r.Key;
            Recipe recipe = Crafting.GetRecipe(recipeType);
            // A cached key whose recipe cannot be resolved is logged and skipped instead of
            // stopping the scan.
            if (recipe == null)
            {
                UnityEngine.Debug.LogError("Could not get cached recipe for " + recipeType);
                continue;
            }
            // Disabled recipes are left out, so enabling a recipe later does not produce a
            // notification by itself.
            if (recipe.enabled && !Research.IsRecipeUnlocked(recipeType))
            {
                lockedRecipes.Add(recipeType);
            }
        }
        foreach (var workerItem in Crafting.workerItemTypes)
        {
            if (UnlockManager.GetItemConveyorAvailability(workerItem) == BuildObjectAvailability.LockedByRequirements)
            {
                lockedWorkers.Add(workerItem);
            }
        }

        houseMax = GameManager.Instance.houseMax;
    }


    /// <summary>
    /// Called before reloading the saved state, and when resetting.
    /// Lists that get serialized should get cleared.
    /// </summary>
    public void Reset()
    {
        buildingAlerts.Clear();
        structureAlerts.Clear();
        Menu.Instance.buildActionPanel.ClearAlerts();
    }

    /// <summary>
    /// Copies only the building and structure alerts from a deserialized manager, and only when
    /// showButtonAlerts is on. Otherwise the lists stay empty after Reset. Progress flags are not
    /// copied here.
    /// </summary>
    public void LoadFromManager(TutorialManager savedManager)
    {
        Reset();
        if (GameManager.showButtonAlerts)
        {
            buildingAlerts.AddRange(savedManager.buildingAlerts);
            structureAlerts.AddRange(savedManager.structureAlerts);
        }
    }

    /// <summary>
    /// A duplicate is ignored. AssessActionButtons is called only when the list actually changes.
    /// </summary>
    public void AddAlert(BuildingType buildingType)
    {
        if (buildingAlerts.Contains(buildingType))
        {
            // it already has that one, whatever, see ya around
            return;
        }
        buildingAlerts.Add(buildingType);
        AssessActionButtons();
    }
    
    public void AddAlert(StructureType structureType)
    {
        if (structureAlerts.Contains(structureType))
        {
            // it already has that one, whatever, see ya around
            return;
        }
        structureAlerts.Add(structureType);
        AssessActionButtons();
    }
    
    /// <summary>
    /// Chooses a list by the runtime type of the boxed value, so obj must not be null because
    /// GetType is called on it. For example, a boxed BuildingType.Lodge is looked up in
    /// buildingAlerts, and a value of any other type returns false.
    /// </summary>
    public bool GetAlertState(System.Object obj)
    {
        System.Type type = obj.GetType();
        if (type == typeof(ItemType))
        {
            return workerAlerts.Contains((ItemType) obj);
        }
        else if (type == typeof(BuildingType))
        {
            return buildingAlerts.Contains((BuildingType) obj);
        }
        else if (type == typeof(StructureType))
        {
            return structureAlerts.Contains((StructureType) obj);
        }

        return false;
    }
    
    public void AddAlert(ItemType itemType)
    {
        if (workerAlerts.Contains(itemType))
        {
            // it already has that one, whatever, see ya around	
            return;
        }
        workerAlerts.Add(itemType);
        AssessActionButtons();
    }
    /// <summary>
    /// Removing an entry that is not in the list is a no-op and does not call AssessActionButtons.
    /// </summary>
    public void RemoveAlert(BuildingType buildingType)
    {
        if (!buildingAlerts.Contains(buildingType)) {
            // It doesn't have that one, whatever, see ya around:
            return;
        }
        buildingAlerts.Remove(buildingType);
        AssessActionButtons();
    }
    
    public void RemoveAlert(StructureType structureType)
    {
        if (!structureAlerts.Contains(structureType)) {
            // It doesn't have that one, whatever, see ya around:
            return;
        }
        structureAlerts.Remove(structureType);
        AssessActionButtons();
    }
    
    public void RemoveAlert(ItemType itemType)
    {
        if (!workerAlerts.Contains(itemType)) {
            // It doesn't have that one, whatever, see ya around:
            return;
        }
        workerAlerts.Remove(itemType);
        AssessActionButtons();
    }

    public void AssessActionButtons()
    {
    }
    
    /// <summary>
    /// Answers from the last snapshot, not from UnlockManager. A building that has just become
    /// available still reads as locked until NewUnlockNotifications purges it.
    /// </summary>
    public bool IsLocked(BuildingType building)
    {
        return lockedBuildings.Contains(building);
    }

    /// <summary>
    /// Returns null in creative mode or when no list was needed, so callers must handle null. It
    /// checks each tracked entry that is now available and builds a notification for it, then drops
    /// those entries from the snapshot. For example, if houseMax rises from 4 to 6, the first
    /// notification reports 2 more houses.
    /// </summary>
    public List<Notification> NewUnlockNotifications()
    {
        if (GameManager.Instance.creativeMode)
        {
            return null;
        }
        // purges the notified lists as it walks the list items
        bool bypassFreshCheck = false;
        List<Notification> notifications = null;
        if (GameManager.Instance.houseMax > houseMax)
        {
            bypassFreshCheck = true;
            if (notifications == null) notifications = new List<Notification>();
            int numMore = GameManager.Instance.houseMax - houseMax;
            notifications.Add(new Notification(
                TextDisplay.FormattedString("UnlockNotificationHouseMaxIncreased", numMore.ToString()),
                IconManager.Instance.house, BuildingType.Lodge));
        }
        foreach (BuildingType building in lockedBuildings) {
            if (UnlockManager.GetBuildingAvailability(building) == BuildObjectAvailability.Available)
            {
                bypassFreshCheck = true;
                if (notifications == null) notifications = new List<Notification>();
                notifications.Add(NotifyBuildingUnlocked(building));
            }
        }
        foreach (StructureType structure in lockedStructures) {
            if (UnlockManager.GetStructureAvailability(structure) == BuildObjectAvailability.Available)
            {
                bypassFreshCheck = true;
                if (notifications == null) notifications = new List<Notification>();
                notifications.Add(NotifyStructureUnlocked(structure));
            }
        }
        foreach (RecipeType recipe in lockedRecipes) {
            if (Research.IsRecipeUnlocked(recipe))
            {
                // The list is created before the suppression check, so a run where every unlocked
                // recipe is suppressed returns an empty list instead of null.
                if (notifications == null) notifications = new List<Notification>();
                Notification notification = NotifyRecipeUnlocked(recipe);
                if (notification != null)
                {
                    notifications.Add(NotifyRecipeUnlocked(recipe));
                }
            }
        }
        foreach (ItemType itemType in lockedWorkers) {
            if (UnlockManager.GetItemConveyorAvailability(itemType) == BuildObjectAvailability.Available)
            {
                bypassFreshCheck = true;
                if (notifications == null) notifications = new List<Notification>();
                notifications.Add(NotifyItemCreationUnlocked(itemType));
            }
        }

        // The purge runs after the loops because removing entries inside a foreach over the same
        // List would throw. Each lambda queries availability again instead of reusing the results
        // from the loops.
        lockedBuildings.RemoveAll(x => UnlockManager.GetBuildingAvailability(x) == BuildObjectAvailability.Available);
        lockedStructures.RemoveAll(x => UnlockManager.GetStructureAvailability(x) == BuildObjectAvailability.Available);
        lockedRecipes.RemoveAll(x => Research.IsRecipeUnlocked(x));
        lockedWorkers.RemoveAll(x => UnlockManager.GetItemConveyorAvailability(x) == BuildObjectAvailability.Available);
        // Updates the baseline so the same house increase is reported only once.
        houseMax = GameManager.Instance.houseMax;
        
        if (bypassFreshCheck){
            Menu.Instance.hotbarPanel.RefreshAll();    
        }
        return notifications;
    }
    
    /// <summary>
    /// Returns null when the recipe has suppressNotification set. Research recipes use the
    /// "UnlockNotificationNewResearch" key and all other recipes use "UnlockNotificationNewRecipe".
    /// Before returning, it recalculates inventory metadata on every building.
    /// </summary>
    public Notification NotifyRecipeUnlocked(RecipeType recipeType)
    {
        Recipe recipe = Crafting.GetRecipe(recipeType);
        if (recipe.suppressNotification) {
            return null;
        }
        string text;

        if (recipe.category == RecipeCategory.Research)
        {
            text = TextDisplay.FormattedKeyValue("UnlockNotificationNewResearch", TextDisplay.LabelForRecipeType(recipeType));
        } else {
            text = TextDisplay.FormattedKeyValue("UnlockNotificationNewRecipe", TextDisplay.LabelForRecipeType(recipeType));
        }
        Notification notification = new Notification(
            text,
            IconManager.SpriteForRecipe(Crafting.GetRecipe(recipeType)), recipeType);

        // Walks every building of every type in BuildingManager, so the cost grows with the number
        // of placed buildings.
        foreach (var kvp in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (var building in kvp.Value)
            {
                building.CalcInventoryMetadata();
            }
        }
        return notification;
    }

    /// <summary>
    /// Builds a notification from the item label and icon, with the item type attached.
    /// </summary>
    public Notification NotifyItemCreationUnlocked(ItemType itemType)
    {
        Notification notification = new Notification(
            TextDisplay.FormattedKeyValue("UnlockNotificationNewItem", TextDisplay.LabelForItem(itemType)),
            IconManager.SpriteForItem(itemType), itemType);
        return notification;
    }
    
    /// <summary>
    /// Builds a notification from the building label and icon, with the building type attached.
    /// </summary>
    public Notification NotifyBuildingUnlocked(BuildingType buildingType)
    {
        Notification notification = new Notification(
            TextDisplay.FormattedKeyValue("UnlockNotificationNewBuilding", TextDisplay.LabelForBuilding(buildingType)),
            IconManager.SpriteForBuilding(buildingType), buildingType);
        return notification;
    }
    
    /// <summary>
    /// The icon is read from defaultStructureDefs, so that dictionary must contain the structure
    /// type. The build action panel is marked stale so that it rebuilds with the new entry.
    /// </summary>
    public Notification NotifyStructureUnlocked(StructureType structureType)
    {
        Notification notification = new Notification(
            TextDisplay.FormattedKeyValue("UnlockNotificationNewStructure", TextDisplay.LabelForStructureType(structureType)),
            Data.Instance.defaultStructureDefs[structureType].icon, structureType);
        Menu.Instance.buildActionPanel.isStale = true;
        return notification;
    }

    /// <summary>
    /// Picks the tutorial state from the flags. Checks run in a fixed order, and the first unmet
    /// one goes to TryAdvance before returning. The path runs from base, house, workers, supplying
    /// the house, path, lumber mill, planks, house upgrade and first base upgrade to the market.
    /// Every later step is checked only after the market has been supplied.
    /// </summary>
    public void AssessState()
    {
        if (hasCompletedTutorial)
        {
            return;
        }

        // While GameManager's countdown is positive, every call returns without doing anything,
        // including calls from the event handlers.
        if (GameManager.Instance.tutorialAssessCountdown > 0.0f)
        {
            return;
        }

        if (!hasBuiltBase)
        {
            TryAdvance(TutorialState.BuildBase);
            return;
        }

        // The house step depends on affordability. If the player can pay the Lodge cost, the step
        // is BuildHouse; otherwise it stays GatherWood. OnSharedInventoryChanged calls this method
        // on every change before the house exists, so the switch happens as soon as enough wood
        // arrives.
        if (!hasBuiltHouse)
        {
            if (GameManager.CanPlayerAfford(Crafting.GetCachedBuildingCost(BuildingType.Lodge)))
            {
                TryAdvance(TutorialState.BuildHouse);
                return;
            }

            TryAdvance(TutorialState.GatherWood);
            return;
        }

        if (!hasCreatedWorkers)
        {
            TryAdvance(TutorialState.CreateWorker);
            return;
        }

        if (!hasSuppliedHouse)
        {
            TryAdvance(TutorialState.SupplyHouse);
            return;
        }

        if (!hasBuiltFootpath)
        {
            TryAdvance(TutorialState.BuildPath);
            return;
        }

        if (!hasBuiltLumberMill)
        {
            TryAdvance(TutorialState.BuildLumberMill);
            return;
        }

        // Selecting any recipe at a lumber mill moves this step from SelectLumberMillRecipe to
        // BringWoodToLumberMill, until a plank is crafted.
        if (!hasCraftedPlank)
        {
            if (!hasSelectedPlankRecipe)
            {
                TryAdvance(TutorialState.SelectLumberMillRecipe);
                return;
            }

            TryAdvance(TutorialState.BringWoodToLumberMill);
            return;
        }

        if (!hasCollectedPlanks)
        {
            TryAdvance(TutorialState.CollectPlanks);
            return;
        }

        if (!hasUpgradedHouse)
        {
            TryAdvance(TutorialState.UpgradeHouse);
            return;
        }
        // This reads the actual base level instead of hasUpgradedBase, so a base already at level
        // 1 or higher skips the step.
        if (GameManager.Instance.baseLevel == 0)
        {
            TryAdvance(TutorialState.UpgradeBase);
            return;
        }
        
        // If the market is built and connected but no Market building exists, neither branch
        // advances and the current state stays as it is.
        if (!hasSuppliedMarket)
        {
            // hasn't supplied market, and...
            if (!hasBuiltMarket || !hasConnectedMarketToHouse)
            {
                // hasn't built or connected market to house, advance to build and connect
                TryAdvance(TutorialState.BuildMarket);
                return;
            }

            if (!hasSuppliedMarket && BuildingManager.Instance.NumBuildingsOfType(BuildingType.Market) >= 1)
            {
                TryAdvance(TutorialState.SupplyMarket);
                return;
            }
        } else {
            if (!hasBuiltGrainMill)
            {
                TryAdvance(TutorialState.BuildGrainMill);
                return;
            }

            if (!hasSoldFlour)
            {
                TryAdvance(TutorialState.SellFlour);
                return;
            }
            
            // The workshop, wagon and chute checks advance only when their prerequisite holds, and
            // otherwise fall through. For example, without woodwork research or
            // disableEarlyResearch, and with no workshop, the flow skips ahead to the second base
            // upgrade.
            if (!hasBuiltWorkshop)
            {
                if (Research.IsCompleted(ItemType.KnowledgeWoodwork) || GameManager.disableEarlyResearch)
                {
                    TryAdvance(TutorialState.BuildWorkshop);
                    return;
                }
            }
            
            if (!hasBuiltWagon)
            {
                if (BuildingManager.Instance.NumBuildingsOfType(BuildingType.Workshop) >= 1)
                {
                    TryAdvance(TutorialState.CreateWagon);
                    return;
                }
            }
            
            if (!hasBuiltChute)
            {
                if (hasBuiltWagon)
                {
                    TryAdvance(TutorialState.BuildChute);
                    return;
                }
            }
            
            // This step is reached only after both a wagon and a chute exist.
            if (hasBuiltWagon && hasBuiltChute)
            {
                if (!hasSuppliedChute)
                {
                    TryAdvance(TutorialState.SupplyChute);
                    return;
                }
            }
            
            // Requires base level 2. This step appears only after the market has been supplied.
            if (GameManager.Instance.baseLevel < 2)
            {
                TryAdvance(TutorialState.UpgradeBaseAgain);
                return;
            }

            if (!hasBuiltGeneralGoods)
            {
                TryAdvance(TutorialState.BuildGeneralGoods);
                return;
            }

            if (!hasEarnedRedCoin)
            {
                TryAdvance(TutorialState.EarnRedCoin);
                return;
            }

            if (!hasBuiltSchool)
            {
                TryAdvance(TutorialState.BuildSchool);
                return;
            }
            
            if (!hasCraftedPaper)
            {
                TryAdvance(TutorialState.CraftPaper);
                return;
            }
            
            if (!hasCompletedResearch)
            {
                TryAdvance(TutorialState.CompleteResearch);
                return;
            }
            
            if (!hasAddedWorker)
            {
                TryAdvance(TutorialState.AddWorkerToBuilding);
                return;
            }
            
            if (!hasRaisedHappiness)
            {
                TryAdvance(TutorialState.RaiseHappiness);
                return;
            }

            // hasCompletedTutorial is false at this point because of the early return at the top,
            // so this always advances to FinishTutorial.
            if (!hasCompletedTutorial)
            {
                TryAdvance(TutorialState.FinishTutorial);
                return;
            }

            CompleteCurrent();
        }
    }

    /// <summary>
    /// Sets the state to Completed and tells the panel. hasCompletedTutorial is not changed here.
    /// </summary>
    public void CompleteCurrent()
    {
        currentState = TutorialState.Completed;
        panel.MarkComplete();
    }

    /// <summary>
    /// A recipe change at any lumber mill counts, whichever recipe is chosen. The flag is set in
    /// any state, and the state is reassessed only while waiting on that step.
    /// </summary>
    public void OnRecipeChanged(Building b)
    {
        if (b.type == BuildingType.LumberMill)
        {
            hasSelectedPlankRecipe = true;
            if (currentState == TutorialState.SelectLumberMillRecipe)
                AssessState();
        }
    }

    /// <summary>
    /// The flags are set whenever the craft happens, so a step done early is skipped later when
    /// AssessState reaches it.
    /// </summary>
    public void OnBuildingCrafted(RecipeType type)
    {
        if (type == RecipeType.SawPlank)
        {
            hasCraftedPlank = true;
            if (currentState == TutorialState.BringWoodToLumberMill)
                AssessState();
        }
        else if (type == RecipeType.MakePaper)
        {
            hasCraftedPaper = true;
            if (currentState == TutorialState.CraftPaper)
                AssessState();
        }
    }

    /// <summary>
    /// Lodge buildings are cast to House, so any building of that type must be a House or the cast
    /// throws. Any item in a lodge counts as supplying it. The return after reassessing SupplyHouse
    /// skips the flour check for that call.
    /// </summary>
    public void OnInventoryChanged(Building b)
    {
        if (b.type == BuildingType.Lodge)
        {
            House house = (House) b;
            if (b.inventory.totalItemCount > 0)
            {
                hasSuppliedHouse = true;
                if (currentState == TutorialState.SupplyHouse)
                {
                    AssessState();
                    return;
                }
            }

            // Checked while the flag is unset, or again during SellFlour. Flour in a house counts
            // as flour sold.
            if ((!hasSoldFlour || currentState == TutorialState.SellFlour) &&
                house.inventory.Count(ItemType.Flour) > 0)
            {
                hasSoldFlour = true;
                if (currentState == TutorialState.SellFlour)
                {
                    AssessState();
                    return;	
                }
            }
        }
        else if (b.type == BuildingType.Market)
        {
            // Any item in a market counts as supplying it. Flour in a market also sets
            // hasSoldFlour.
            if (b.inventory.totalItemCount > 0)
            {
                hasSuppliedMarket = true;
                if (currentState == TutorialState.SupplyMarket)
                {
                    AssessState();
                    return;
                }
            }
            
            if (b.inventory.Count(ItemType.Flour) > 0)
            {
                hasSoldFlour = true;
                if (currentState == TutorialState.SellFlour)
                {
                    AssessState();
                }	
            }
        }
    }

    /// <summary>
    /// Before a house exists, every change to the shared inventory triggers reassessment, so
    /// GatherWood can switch to BuildHouse as soon as the Lodge becomes affordable.
    /// </summary>
    public void OnSharedInventoryChanged()
    {
        if (!hasBuiltHouse)
        {
            AssessState();
        }
        // Any plank in the shared inventory counts as collected. The check runs while the flag is
        // unset or while CollectPlanks is the current step.
        if (!hasCollectedPlanks || currentState == TutorialState.CollectPlanks)
        {
            if (GameManager.Instance.sharedInventory.Count(ItemType.Plank) > 0)
            {
                hasCollectedPlanks = true;
                if (currentState == TutorialState.CollectPlanks)
                    AssessState();
            }
        }
        
        // Any red coin in the shared inventory completes EarnRedCoin.
        if (!hasEarnedRedCoin || currentState == TutorialState.EarnRedCoin)
        {
            if (GameManager.Instance.sharedInventory.Count(ItemType.RedCoin) > 0)
            {
                hasEarnedRedCoin = true;
                if (currentState == TutorialState.EarnRedCoin)
                    AssessState();
            }
        }
    }

    /// <summary>
    /// A base upgrade reassesses in both upgrade states. AssessState then decides by baseLevel, so
    /// the second upgrade step clears only once the level reaches 2.
    /// </summary>
    public void OnUpgradedBuilding(BuildingType b)
    {
        if (b == BuildingType.Base)
        {
            hasUpgradedBase = true;
            if (currentState == TutorialState.UpgradeBase || currentState == TutorialState.UpgradeBaseAgain)
                AssessState();
        } else if (b == BuildingType.Lodge)
        {
            hasUpgradedHouse = true;
            if (currentState == TutorialState.UpgradeHouse)
                AssessState();
        }
    }

    /// <summary>
    /// Sets the flag for the created type. Reassessment happens only when the load state is Loaded,
    /// so buildings restored during a load update flags without driving the tutorial.
    /// </summary>
    public void OnCreatedBuilding(BuildingType b)
    {
        if (b == BuildingType.Base)
        {
            hasBuiltBase = true;
        } else if (b == BuildingType.Lodge)
        {
            hasBuiltHouse = true;
        } else if (b == BuildingType.LumberMill)
        {
            hasBuiltLumberMill = true;
        } else if (b == BuildingType.GrainMill)
        {
            hasBuiltGrainMill = true;
        } else if (b == BuildingType.School)
        {
            hasBuiltSchool = true;
        } else if (b == BuildingType.Market) {
            hasBuiltMarket = true;
        } else if (b == BuildingType.Barn)
        {
            hasBuiltBarn = true;
        } else if (b == BuildingType.Workshop)
        {
            hasBuiltWorkshop = true;
        } else if (b == BuildingType.StoneMason)
        {
            hasBuiltStoneMason = true;
        } else if (b == BuildingType.GeneralGoods)
        {
            hasBuiltGeneralGoods = true;
        } else if (b == BuildingType.SteamPowerPlant)
        {
            // The steam power tip is queued only for the first steam plant and only when
            // informational popups are enabled. The flag is set afterwards so later plants skip
            // the tip.
            if (!hasBuiltSteamGenerator && Preferences.GetBoolValue("PrefInterfaceKeyInformationalPopups"))
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.SteamPower, NotificationPresentationMode.SinglePopup);
            hasBuiltSteamGenerator = true;
        }
        if (GameManager.loadState == LoadState.Loaded)
        {
            AssessState();	
        }
    }

    /// <summary>
    /// Only foot paths and chutes affect the tutorial. Other structure types are ignored.
    /// </summary>
    public void OnCreatedPath(StructureType pathType)
    {
        if (pathType == StructureType.FootPath)
        {
            hasBuiltFootpath = true;
            if (currentState == TutorialState.BuildPath)
                AssessState();
        } else if (pathType == StructureType.Chute)
        {
            hasBuiltChute = true;
            if (currentState == TutorialState.BuildChute)
                AssessState();
        }
    }

    /// <summary>
    /// Any drop-off to any structure counts as supplying the chute.
    /// </summary>
    public void OnDroppedOffToStructure()
    {
        hasSuppliedChute = true;
        if (currentState == TutorialState.SupplyChute)
            AssessState();
    }

    /// <summary>
    /// Any completed research counts, whatever its type, and this handler always reassesses instead
    /// of checking the current state.
    /// </summary>
    public void OnResearchCompleted(ItemType knowledgeType)
    {
        hasCompletedResearch = true;
        AssessState();
    }

    /// <summary>
    /// Workers count only once the population reaches 6. For example, a spawn that brings it to 5
    /// sets nothing, and one that brings it to 6 sets the flag. Any wagon spawn sets hasBuiltWagon.
    /// </summary>
    public void OnSpawnedAgent(ItemType agentType)
    {
        if (agentType == ItemType.Worker)
        {
            if (GameManager.Instance.populationCurrent >= 6) {
                hasCreatedWorkers = true;
                if (currentState == TutorialState.CreateWorker)
                {
                    AssessState();	
                }
            }
        } else if (agentType == ItemType.Wagon)
        {
            hasBuiltWagon = true;
            if (currentState == TutorialState.CreateWagon)
                AssessState();
        }
    }

    /// <summary>
    /// Gates advancing while the panel is visible. Within this class it is only cleared, in
    /// AdvanceToState.
    /// </summary>
    [NonSerialized]
    public bool hasConfirmedCompletionOfCurrentStep;
    // goes straight to the next state if the panel is not visible.
    // asks for confirmation if state has been offered, but not yet confirmed.
    // doesn't advance if this is the current state.
    public void TryAdvance(TutorialState nextState)
    {
        // While the panel is visible, asking for the current state does nothing, and asking for a
        // different state either advances or asks for confirmation. While it is hidden,
        // AdvanceToState runs even when nextState equals currentState, so the panel is asked to
        // display that state again.
        if (panel.IsVisible())
        {
            if (nextState != currentState)
            {
                if (hasConfirmedCompletionOfCurrentStep)
                {
                    AdvanceToState(nextState);
                }
                else
                {
                    panel.SetReadyToConfirm();
                }
            }
        }
        else
        {
            AdvanceToState(nextState);
        }
    }

    /// <summary>
    /// The title is the localized label of the state. The instructions are built in the shared
    /// buffer, so the returned strings are copies that later calls do not change.
    /// </summary>
    public static TutorialItem CreateTutorialItem(TutorialState state)
    {
        return new TutorialItem()
        {
            state = state,
            title = TextDisplay.GetLabel(state),
            instructions = TutorialInstructions(state),
        };
    }

    /// <summary>
    /// Any change to a building's worker count sets the flag, whether workers were added or
    /// removed.
    /// </summary>
    public void OnNumBuildingWorkersChanged()
    {
        if (!hasAddedWorker || currentState == TutorialState.AddWorkerToBuilding)
        {
            hasAddedWorker = true;
            if (currentState == TutorialState.AddWorkerToBuilding)
                AssessState();
        }
    }

    /// <summary>
    /// The threshold is inclusive. For example, 24 provided happiness does nothing, and 25
    /// completes RaiseHappiness.
    /// </summary>
    public void OnHappinessChanged()
    {
        if (!hasRaisedHappiness || currentState == TutorialState.RaiseHappiness)
        {
            if (GameManager.Instance.happinessProvided >= TargetHappiness)
            {
                hasRaisedHappiness = true;
                if (currentState == TutorialState.RaiseHappiness)
                    AssessState();
            }
        }
    }

    /// <summary>
    /// The confirmation flag is cleared after the panel is asked to display the new state. The
    /// chutes pro tip is queued only when entering BuildChute with both informational popups and
    /// tutorial messages enabled.
    /// </summary>
    public void AdvanceToState(TutorialState state)
    {
        currentState = state;
        panel.TryDisplay(state);
        hasConfirmedCompletionOfCurrentStep = false;
        if (state == TutorialState.BuildChute && Preferences.GetBoolValue("PrefInterfaceKeyInformationalPopups") && Preferences.GetBoolValue("PrefInterfaceKeyTutorialMessages"))
            Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Chutes, NotificationPresentationMode.SinglePopup);
    }

    /// <summary>
    /// Adds a build-menu alert for a few states when showButtonAlerts is on. SupplyHouse and all
    /// other states add nothing. The alerts go through GameManager's manager instead of this
    /// object.
    /// </summary>
    public void OnStateAnimatedIn(TutorialState state)
    {
        if (GameManager.showButtonAlerts)
        {
            switch (state)
            {
                case TutorialState.SupplyHouse:
                    break;
            
                case TutorialState.BuildHouse:
                    GameManager.Instance.tutorialManager.AddAlert(BuildingType.Lodge);
                    break;
                
                case TutorialState.BuildPath:
                    GameManager.Instance.tutorialManager.AddAlert(StructureType.FootPath);
                    break;
                
                case TutorialState.CreateWorker:
                    GameManager.Instance.tutorialManager.AddAlert(ItemType.Worker);
                    break;
                        
                case TutorialState.BuildLumberMill:
                    GameManager.Instance.tutorialManager.AddAlert(BuildingType.LumberMill);
                    break;
            }	
        }
    }

    public void OnGuideActivated()
    {
    }

    /// <summary>
    /// Steps to the next numeric enum value. Casting an int to an enum does not check the range, so
    /// stepping past the last member produces an unnamed value that is still passed to the panel.
    /// </summary>
    public void Advance()
    {
        UnityEngine.Debug.Log("Adv");
        var curNumeric = (int)currentState;
        UnityEngine.Debug.Log("curNumeric " + curNumeric + " curState " + currentState);
        AdvanceToState((TutorialState)(curNumeric+1));
    }

    /// <summary>
    /// Steps to the previous numeric value with the same unchecked cast, so stepping back from the
    /// first member gives a value below it.
    /// </summary>
    public void Reverse()
    {
        UnityEngine.Debug.Log("Rev");
        var curNumeric = (int)currentState;
        AdvanceToState((TutorialState)(curNumeric-1));
    }

    /// <summary>
    /// Rebuilds flags from the world. The house and market checks only ever set flags to true,
    /// while the building counts and population are assigned outright and can set a flag back to
    /// false. For example, with no GrainMill left, hasBuiltGrainMill becomes false.
    /// </summary>
    public void AssessFlagsFromGameState()
    {
        // GetList can return null when no Lodge exists, so the loop is guarded.
        HashSet<Building> buildingHashSet = BuildingManager.Instance.buildings.GetList(BuildingType.Lodge);
        if (buildingHashSet != null)
        {
            foreach (var kvp in buildingHashSet)
            {
                House house = (House) kvp;
                if (house.currentHappinessProvided > 0)
                {
                    hasSuppliedHouse = true;
                }

                if (house.LevelOfUpgrade(RecipeType.UpgradeHouse) > 0)
                {
                    hasUpgradedHouse = true;
                }

                // A positive general-hardware supply value on any house sets
                // hasUpgradedAndSuppliedHouse.
                ProgressValueHappiness supplyValue = house.GetSupplyValue(ItemType.FilterCategoryGeneralHardware);
                if (supplyValue != null && supplyValue.currentValue > 0)
                {
                    hasUpgradedAndSuppliedHouse = true;
                }
            }
        }

        // Uses the same threshold of 6 as OnSpawnedAgent.
        hasCreatedWorkers = GameManager.Instance.populationCurrent >= 6;
        hasBuiltGrainMill = BuildingManager.Instance.NumBuildingsOfType(BuildingType.GrainMill) > 0;
        hasBuiltBase = BuildingManager.Instance.NumBuildingsOfType(BuildingType.Base) > 0;
        hasBuiltSteamGenerator = BuildingManager.Instance.NumBuildingsOfType(BuildingType.SteamPowerPlant) > 0;
        hasBuiltStoneMason = BuildingManager.Instance.NumBuildingsOfType(BuildingType.StoneMason) > 0;

        HashSet<Building> marketHashSet = BuildingManager.Instance.buildings.GetList(BuildingType.Market);
        if (marketHashSet != null)
        {
            foreach (var kvp in marketHashSet)
            {
                Market kvpMarket = (Market) kvp;
                // A market with at least one linked house counts as connected.
                if (kvpMarket.linkedHouses.Count > 0)
                {
                    hasConnectedMarketToHouse = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Reassesses the first time a market is connected, and again on every connection while
    /// BuildMarket is the current state.
    /// </summary>
    public void OnConnectedMarketToHouse()
    {
        if (!hasConnectedMarketToHouse || currentState == TutorialState.BuildMarket)
        {
            hasConnectedMarketToHouse = true;
            AssessState();
        }
    }

    /// <summary>
    /// IndexOf returns -1 for a tip that is not in the list. That becomes 0 after the increment and
    /// falls back to Welcome. There are 27 tips, so from Omnistones at index 26 the index becomes
    /// 27, which is past the end and wraps to Welcome, while from Welcome it moves to Chutes.
    /// </summary>
    public static ProTip NextProTip(ProTip current)
    {
        var idx = Instance.proTipsList.IndexOf(current);
        idx += 1;
        if (idx >= Instance.proTipsList.Count || idx <= 0)
        {
            return ProTip.Welcome;
        }
        return Instance.proTipsList[idx];
    }
    
    /// <summary>
    /// Creative mode always hides the tutorial. Otherwise the result follows the tutorial
    /// preference.
    /// </summary>
    public static bool ShouldDisplay()
    {
        if (GameManager.Instance.creativeMode)
        {
            return false;
        }
        return Preferences.IsTutorialEnabled;
    }
}
