using UnityEngine;

/// <summary>
/// Holds fixed lookup keys only; every member is a compile-time const, so callers copy the literal
/// into their own code and changing a value here takes effect only where those callers are rebuilt.
/// </summary>
public class Strings : MonoBehaviour
{
    //GENERAL
    public const string Idle = "Idle";
    public const string ResearchComplete = "ResearchComplete";
    public const string MaxBaseLevel = "MaxBaseLevel";
    public const string Back = "Back";
    public const string Cancel = "Cancel";
    public const string Loading = "Loading";
    public const string Downloading = "Downloading";
    public const string Uploading = "Uploading";
    public const string Creating = "Creating";
    public const string OK = "OK";
    public const string Off = "Off";
    public const string On = "On";
    public const string Locked = "Locked";
    public const string Available = "Available";
    public const string Empty = "Empty";
    /// <summary>
    /// Means an empty category choice, so it is kept apart from Empty, which reads as an empty slot
    /// or inventory.
    /// </summary>
    public const string None = "None"; // A category type, such as SignalTag: None, or Mana Is: None
    public const string All = "All";
    public const string Value = "Value";
    public const string SellValue = "SellValue";
    public const string Randomize = "Randomize";
    public const string Random = "Random";
    public const string Show = "Show";
    public const string Delete = "Delete";
    public const string Reset = "Reset";
    public const string Cost = "Cost";
    public const string Name = "Name";
    /// <summary>
    /// Formatted with the placed count and the limit, so the text it maps to takes two values, e.g.
    /// "BuildingLimit: 8 / 15".
    /// </summary>
    public const string BuildingLimit = "BuildingLimit"; // a resource, in the item slot one tab was placed in(e.g."BuildingLimit: 8 / 15", where it tells you the quantity placed, and the quantity which may be placed)
    public const string MaxWorkerCount = "MaxWorkerCount";
    public const string ExtraWorkerBonus = "ExtraWorkerBonus";
    public const string LoadFile = "LoadFile";
    public const string Inactive = "Inactive";
    public const string Inventory = "Inventory";
    public const string ItemFilter = "ItemFilter";
    public const string Offset = "Offset";
    public const string Research = "Research";
    public const string Power = "Power";
    public const string Production = "Production";
    public const string Trigger = "Trigger";

    //RESOURCES
    public const string SignalTag = "SignalTag"; // Logical Signal tag name or value
    /// <summary>
    /// The constant name and its key differ; lookups use the value "MenuSetValue", so renaming the
    /// constant leaves the key unchanged, but changing the value breaks the lookup.
    /// </summary>
    public const string ComputationalBlockValue = "MenuSetValue"; // computational block set value 
    /// <summary>
    /// The key is "MenuTimerDuration", not the constant name, so the stored text entry must use
    /// that value.
    /// </summary>
    public const string TimerDuration = "MenuTimerDuration"; // timer length
    public const string Label = "Label"; // Used by labels menu
    public const string AccessType = "AccessType"; // Used by directional gate
    public const string LogicType = "LogicType"; // Used by adders
    public const string MathFunction = "MathFunction"; // Used by dividers

    // New login messages which ask the user to check their messages, one more message may be unread.

    public const string MessageNew = "MessageNew";

    public const string MaxTier = "MaxTier"; // used by the market menu

    public const string MarketStatus = "MarketStatus"; // used by the market menu
    public const string SatisfactionCategory = "SatisfactionCategory"; // used by the market menu
    public const string SellCategory = "SellCategory"; // used by the market menu
    public const string LinkedTo = "LinkedTo"; // used by the link panel menu. (eg, "Linked To: ")
    public const string PerSecond = "PerSecond";

    //Object Properties
    public const string PropertyActiveState = "ActiveState";
    public const string PropertyBoolValue = "BoolValue";

    //File Management
    public const string FormattedSaveMessage = "FormattedSaveMessage";

    /// <summary>
    /// A literal shown as-is rather than a lookup key, so it has no text entry to translate.
    /// </summary>
    public const string MenuMoreIndicator = ">>>";

    //Faction/Game Specific
    public const string PopulationCap = "PopulationCap";

    public const string Happiness = "Happiness";
    public const string HappinessProductionMultiplier = "HappinessProductionMultiplier";
    public const string HappinessVeryLow = "HappinessVeryLow";
    public const string HappinessLow = "HappinessLow";
    public const string HappinessNeutral = "HappinessNeutral";
    public const string HappinessHigh = "HappinessHigh";
    public const string HappinessVeryHigh = "HappinessVeryHigh";

    //Keybinds
    public const string InputActivateHotbarItem = "InputActivateHotbarItem";

    public const string InputActivateHotbarGroup = "InputActivateHotbarGroup";
    public const string PathModeAuto = "PathModeAuto";
    public const string PathModeSpecified = "PathModeSpecified";

    //INPUT PROMPTS
    public const string Build = "Build";
    public const string Remove = "Remove";

    //PLAYER ACTIONS
    public const string ProductionSpeed = "ProductionSpeed";
    public const string HouseGoodsSupply = "HouseGoodsSupply";
    public const string WaterIntakeSpeed = "WaterIntakeSpeed";
    public const string FishingBaselineSpeed = "FishingBaselineSpeed";
    public const string HouseLevelRequired = "HouseLevelRequired";
    public const string MiningProgress = "MiningProgress";
    public const string GrowthProgress = "GrowthProgress";

    // Used by hover popup, example tags: ">Lv.1", ">Tier 2", etc.

    public const string FormattedLevelAbbreviation = "FormattedLevelAbbreviation";
    /// <summary>
    /// The key is "MenuBuildingLevel"; the text it maps to takes a building name and a level, e.g.
    /// "Campfire Lv.3".
    /// </summary>
    public const string FormattedBuildingLevel = "MenuBuildingLevel"; // building name, and level, ie "Campfire Lv.3"

    public const string Custom = "Custom";
    public const string HoldUntilFull = "HoldUntilFull";
    public const string HoldUntilEmpty = "HoldUntilEmpty";
    public const string RemoveModeAll = "RemoveModeAll";
    public const string RemoveModeSelected = "RemoveModeSelected";
    /// <summary>
    /// The text it maps to takes a number of seconds, e.g. 5 shows as "5s".
    /// </summary>
    public const string TimeSecondsAbbreviation = "TimeSecondsAbbreviation"; // Used by schedule menu ("5s", meaning 5 seconds)

    public const string IssueCommand = "IssueCommand";

    //Tutorial Hints, display in chat log when conditions are met
    public const string HighlightMessageNoCropPlanted = "HighlightMessageNoCropPlanted";
    public const string HighlightMessageNoNearbyResource = "HighlightMessageNoNearbyResource";
    public const string HighlightMessagePlaceFarm = "HighlightMessagePlaceFarm";
    public const string HighlightMessagePlaceForester = "HighlightMessagePlaceForester";
    public const string HighlightMessagePlaceMine = "HighlightMessagePlaceMine";
    public const string HighlightMessageNearbyWater = "HighlightMessageNearbyWater";
    public const string HighlightMessagePlaceFishery = "HighlightMessagePlaceFishery";
    public const string MessageNotUnlockedYet = "MessageNotUnlockedYet";
    public const string MessageNoRecipeAssigned = "MessageNoRecipeAssigned";
    public const string MessageNewUnlocksAvailable = "MessageNewUnlocksAvailable";
    public const string MessageConfirmDelete = "MessageConfirmDelete";

    //Unlock Notifications
    public const string UnlockNotificationNewRecipe = "UnlockNotificationNewRecipe";

    public const string UnlockNotificationNewResearch = "UnlockNotificationNewResearch";
    public const string UnlockNotificationNewItem = "UnlockNotificationNewItem";
    public const string UnlockNotificationNewBuilding = "UnlockNotificationNewBuilding";
    public const string UnlockNotificationNewStructure = "UnlockNotificationNewStructure";
    public const string UnlockNotificationHouseMaxIncreased = "UnlockNotificationHouseMaxIncreased";

    //Unlock Tutorial Hints
    public const string TutorialPopupSteamGenerator = "TutorialPopupSteamGenerator";

    public const string TutorialPopupFarming = "TutorialPopupFarming";
    public const string TutorialPopupManaTransmission = "TutorialPopupManaTransmission";
    public const string TutorialPopupManaPower = "TutorialPopupManaPower";
    public const string TutorialPopupChutes = "TutorialPopupChutes";
    public const string TutorialPopupConveyorBelts = "TutorialPopupConveyorBelts";
    public const string TutorialPopupLogisticBlocks = "TutorialPopupLogisticBlocks";
    public const string TutorialPopupRails = "TutorialPopupRails";
    public const string TutorialPopupWorkerDragCommand = "TutorialPopupWorkerDragCommand";
    public const string WelcomeHeader = "WelcomeHeader";
    public const string WelcomeMessage = "WelcomeMessage";
    public const string TooltipItemFilter = "TooltipItemFilter";
    public const string TooltipTrashItem = "TooltipTrashItem";

    public const string TooltipSlotActivityToggle = "TooltipSlotActivityToggle";

    public const string TooltipSlotMode = "TooltipSlotMode";
    public const string TooltipPctConsumingHouses = "TooltipPctConsumingHouses";
    public const string TooltipPctHappyHouses = "TooltipPctHappyHouses";

    //KEYBIND DEFINITIONS
    //Mostly used in the keybinds menu and when showing the keybindings needed to perform an action.
    public const string PlayerActionPrimary = "PlayerActionPrimary";

    public const string PlayerActionSecondary = "PlayerActionSecondary";
    public const string PlayerActionObjectRotate = "PlayerActionObjectRotate";
    public const string PlayerActionAlt = "PlayerActionAlt";
    public const string PlayerActionQuickRemove = "PlayerActionQuickRemove";
    public const string PlayerActionCancel = "PlayerActionCancel";
    public const string PlayerActionDelete = "PlayerActionDelete";
    public const string PlayerActionHelp = "PlayerActionHelp";
    public const string PlayerActionBuildMenu = "PlayerActionBuildMenu";
    public const string PlayerActionResearchMenu = "PlayerActionResearchMenu";
    public const string PlayerActionInventoryMenu = "PlayerActionInventoryMenu";
    public const string PlayerActionProductionMenu = "PlayerActionProductionMenu";
    public const string PlayerActionEconomyMenu = "PlayerActionEconomyMenu";
    public const string PlayerActionGoodsSupplyMenu = "PlayerActionGoodsSupplyMenu";
    public const string PlayerActionWorkerMenu = "PlayerActionWorkerMenu";
    public const string PlayerActionRecipeSelectMenu = "PlayerActionRecipeSelectMenu";
    public const string PlayerActionToggleHotbar = "PlayerActionToggleHotbar";
    public const string PlayerActionToggleRemoveCursor = "PlayerActionToggleRemoveCursor";
    public const string PlayerActionCopyCursorHighlight = "PlayerActionCopyCursorHighlight";
    public const string PlayerActionCopySelectedObjects = "PlayerActionCopySelectedObjects";
    public const string PlayerActionTogglePause = "PlayerActionTogglePause";
    public const string PlayerActionCameraLookMode = "PlayerActionCameraLookMode";
    public const string PlayerActionCameraPanMode = "PlayerActionCameraPanMode";
    public const string PlayerActionUpgrade = "PlayerActionUpgrade";
    /// <summary>
    /// The constant names here drop the PlayerAction prefix but the values keep it, so bound
    /// actions are looked up by the full value.
    /// </summary>
    public const string IncreaseToolSize = "PlayerActionIncreaseToolSize";
    public const string DecreaseToolSize = "PlayerActionDecreaseToolSize";
    public const string ColumnSelectMode = "PlayerActionColumnSelectMode";
    public const string BlockSelectMode = "PlayerActionBlockSelectMode";
    public const string PlayerActionToggleMoveCursor = "PlayerActionToggleMoveCursor";
    /// <summary>
    /// The key is "CursorToolPickUpItem", a different pattern from the PlayerAction keys around it,
    /// so bindings for it use that value.
    /// </summary>
    public const string TogglePickUpItemCursor = "CursorToolPickUpItem";
    public const string PlayerActionDataOverlay = "PlayerActionDataOverlay";
    public const string PlayerActionSteamPipeOverlay = "PlayerActionSteamPipeOverlay";
    /// <summary>
    /// The names and values of these overlay keys are crossed: PlayerActionToggleGrid holds
    /// "PlayerActionGridOverlay" while PlayerActionGridOverlay holds
    /// "PlayerActionOverheadGridView", so go by the value when binding.
    /// </summary>
    public const string PlayerActionToggleGrid = "PlayerActionGridOverlay";
    /// <summary>
    /// The value has "Pipe" in it where the name does not; lookups use the value.
    /// </summary>
    public const string PlayerActionManaOverlay = "PlayerActionManaPipeOverlay";
    public const string PlayerActionOmniOverlay = "PlayerActionOmniPipeOverlay";
    public const string PlayerActionMiningOverlay = "PlayerActionMiningOverlay";
    public const string PlayerActionGridOverlay = "PlayerActionOverheadGridView";
    public const string PlayerActionFluidOverlay = "PlayerActionFluidPipeOverlay";

    /// <summary>
    /// Numbered 1 to 10 for items and 1 to 4 for groups; the number is part of the key, so adding a
    /// slot needs a new key here.
    /// </summary>
    public const string ActivateHotbarItem1 = "ActivateHotbarItem1";

    public const string ActivateHotbarItem2 = "ActivateHotbarItem2";
    public const string ActivateHotbarItem3 = "ActivateHotbarItem3";
    public const string ActivateHotbarItem4 = "ActivateHotbarItem4";
    public const string ActivateHotbarItem5 = "ActivateHotbarItem5";
    public const string ActivateHotbarItem6 = "ActivateHotbarItem6";
    public const string ActivateHotbarItem7 = "ActivateHotbarItem7";
    public const string ActivateHotbarItem8 = "ActivateHotbarItem8";
    public const string ActivateHotbarItem9 = "ActivateHotbarItem9";
    public const string ActivateHotbarItem10 = "ActivateHotbarItem10";
    public const string ActivateHotbarGroup1 = "ActivateHotbarGroup1";
    public const string ActivateHotbarGroup2 = "ActivateHotbarGroup2";
    public const string ActivateHotbarGroup3 = "ActivateHotbarGroup3";
    public const string ActivateHotbarGroup4 = "ActivateHotbarGroup4";
    public const string PlayerActionOpenGameMenu = "PlayerActionOpenGameMenu";
    public const string PlayerActionQuickSave = "PlayerActionQuickSave";
    public const string PlayerActionScreenshot = "PlayerActionScreenshot";
    public const string PlayerActionAdminConsole = "PlayerActionAdminConsole";
    public const string PlayerActionActivateBlock = "PlayerActionActivateBlock";
    public const string PlayerActionPreviousSong = "PlayerActionPreviousSong";
    public const string PlayerActionNextSong = "PlayerActionNextSong";
    public const string PlayerActionCopyProperties = "PlayerActionCopyProperties";
    public const string PlayerActionPasteProperties = "PlayerActionPasteProperties";
    public const string PlayerActionCameraMoveLeft = "PlayerActionCameraMoveLeft";
    public const string PlayerActionCameraMoveRight = "PlayerActionCameraMoveRight";
    public const string PlayerActionCameraMoveBack = "PlayerActionCameraMoveBack";
    public const string PlayerActionCameraMoveForward = "PlayerActionCameraMoveForward";
    public const string PlayerActionCameraRotateCounterClockwise = "PlayerActionCameraRotateCounterClockwise";
    public const string PlayerActionCameraRotateClockwise = "PlayerActionCameraRotateClockwise";
    public const string PlayerActionCameraZoomIn = "PlayerActionCameraZoomIn";
    public const string PlayerActionCameraZoomOut = "PlayerActionCameraZoomOut";

    //Object Properties
    //Keys and associated strings used for saving/restoring object properties.
    public const string PropertyIncludedPaths = "includedPaths";

    /// <summary>
    /// These keys are written into saved object properties, so changing any value makes saves
    /// written under the old key fail to restore that property.
    /// </summary>
    public const string PropertyAdditionalPathDef = "pd";
    public const string PropertyPickaxe = "px";
    public const string PropertyEarthManaRegen = "pe";
    public const string PropertyNextOutputSlotIndex = "posi";
    /// <summary>
    /// One key per pipe side, numbered 0 to 5; the number is part of the key, so the six keys must
    /// stay distinct and keep their values for saves to load.
    /// </summary>
    public const string PropertyPipeDir0 = "dir0";
    public const string PropertyPipeDir1 = "dir1";
    public const string PropertyPipeDir2 = "dir2";
    public const string PropertyPipeDir3 = "dir3";
    public const string PropertyPipeDir4 = "dir4";
    public const string PropertyPipeDir5 = "dir5";
    /// <summary>
    /// Parent and child logic links are saved under separate keys so each side of a connection can
    /// be restored.
    /// </summary>
    public const string PropertyParentConnections = "logic_p";
    public const string PropertyChildConnections = "logic_c";

    //STATUS STRINGS
    //These are used to display block status on the UI, ideally just a header
    //The body should be tooltip
    public const string StatusManaPower = "StatusManaPower";

    public const string StatusFirePower = "StatusFirePower";
    public const string StatusWaterPower = "StatusWaterPower";
    public const string StatusEarthPower = "StatusEarthPower";
    public const string StatusAirPower = "StatusAirPower";
    public const string StatusSteam = "StatusSteam";
    public const string StatusFire = "StatusFire";
    public const string StatusWater = "StatusWater";
    public const string StatusEarth = "StatusEarth";
    public const string StatusAir = "StatusAir";
    public const string ResourceSpread = "ResourceSpread";
    public const string ResourceSize = "ResourceSize";
    public const string ResourceMaskSpread = "ResourceMaskSpread";
    public const string ResourceMaskSize = "ResourceMaskSize";
    public const string ResourceCapacity = "ResourceCapacity";
    /// <summary>
    /// The constant names say ResourceConfig but the values start with "Resources"; stored world
    /// settings match on the value.
    /// </summary>
    public const string ResourceConfigDefault = "ResourcesDefault"; // resource config for the world
    public const string ResourceConfigConcentrated = "ResourcesConcentrated"; // resource config for the world
    public const string ResourceConfigMineralFocus = "ResourcesMineralFocus"; // resource config for the world
    public const string ResourceConfigSparse = "ResourcesSparse"; // resource config for the world
    public const string ResourceConfigPlentiful = "ResourcesPlentiful"; // resource config for the world

    //File Handling- Save file management UI elements
    public const string MenuFunctionSave = "MenuFunctionSave"; // on save menu, action is saving the file

    /// <summary>
    /// The key is "SaveAs", without the MenuFunction prefix that MenuFunctionSave carries.
    /// </summary>
    public const string MenuFunctionSaveAs = "SaveAs"; // on save menu, action is saving the file with a new name
    public const string Edit = "Edit"; // used by the file picker menu, to edit a file's title or description.
    public const string Default = "Default"; // Used by some misc buttons. Like reset the header to default when editing a file.
    public const string FileId = "FileId"; // identifier for an input field which displays the workshop ID on the edit file menu.
    public const string Preset = "Preset"; // the value for where the value the string is describing is set to a predefined value.
    public const string WorkshopVisibility = "WorkshopVisibility"; // like "options = ["private", "friends", "public"] on the save file menu
    public const string ImageThumbnail = "ImageThumbnail"; // Used to delete and delete thumbnail  image on save file menu
    public const string NewFile = "NewFile"; // used for a new world save on the save file menu so it's not called "new world" if the player is committing a save
    public const string Image = "Image";

    //SHADER PROPERTIES
    public const string ShaderPropertyZTest = "_ZTest";

    public const string ShaderPropertyAlpha = "_Alpha";
}
