/*
 * Turns game values such as entity ids, enum members, recipes, preference options and raw numbers
 * into display strings for the interface. Almost every path ends in Text. Text tries the active
 * localization, then the English value wrapped in asterisks, then the hard-coded English table in
 * NonLocalizedText, and finally returns the key itself. Entity labels go through the current rule
 * set's DerivedNameForEntity, while the Default* variants build a localization key straight from
 * an enum member's name. Because most keys are a fixed prefix plus the member's ToString, renaming
 * an enum member changes the key it looks up. The only shared state is the debugLocalization flag
 * and the item label cache, and number formatting mostly follows LocalizationManager's culture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Selveto;
using InControl;
using System.Globalization;

public class TextDisplay {

	/// <summary>
	/// Resolved again on every access through CustomCursor.Instance and its userInput, so those
	/// objects must already exist before any label that reads a key binding is built.
	/// </summary>
	public static GameActionSet actionSet {
		get {
			return CustomCursor.Instance.userInput.gameActionSet;
		}
	}

	/// <summary>
	/// When true, Text marks every string. A missing key comes back as "*N/A*" plus the key without
	/// trying English, and a found value gets the language preference prefixed in brackets.
	/// </summary>
	public static bool debugLocalization = false;

	#region Dynamic Text

	/// <summary>
	/// Delegates to the active rule set, so the result follows whatever naming that rule set
	/// applies rather than a fixed localization key.
	/// </summary>
	public static string GetEntityLabel(EntityId entityId) {
		return GameManager.Instance.ruleSet.DerivedNameForEntity(entityId);
	}

	/// <summary>
	/// Dispatches on the runtime type of obj, so a boxed enum reaches its own label method. A null
	/// gives an empty string rather than an exception.
	/// </summary>
	public static string GetLabel(object obj) {
		if (obj == null) {
			return string.Empty;
		}

		// Each case tests a distinct type, so only one can match. Strings are treated as
		// localization keys, and config-like objects contribute their localizationKey field.
		switch(obj) {
			case EntityId e:
				return GetEntityLabel(e);
			case StructureType t:
				return LabelForStructureType (t);
			case PlayerActionMode m:
				return LabelForPlayerActionMode (m);
			case BuildingType b:
				return LabelForBuilding (b);
			case MathOperator operand:
				return LabelForMathOperator (operand);
			case ItemType item:
				return LabelForItem (item);
			case Recipe recipe:
				return LabelForRecipe (recipe);
			case RecipeType type:
				return LabelForRecipeType (type);
			case FarmingAction f:
				return LabelForFarmingAction (f);
			case BuildCategoryType ct:
				return LabelForBuildCategoryType (ct);
			case ResourceConfig config:
				return Text (config.localizationKey);
			case string s:
				return Text (s);
			case RuleSet r:
				return Text (r.localizationKey);
			case StartConditions conditions:
				return Text (conditions.localizationKey);
			case EntityAlertType t:
				return LabelForEntityAlert (t);
		}

		// For a type with no case, the key is the type's full name joined directly to the value's
		// ToString. If no localization holds that key, Text falls through to returning the key
		// text itself.
		return Text (obj.GetType().ToString () + obj.ToString());
	}

	/// <summary>
	/// Uses the default ToString, which follows the thread's current culture, not
	/// LocalizationManager's culture.
	/// </summary>
	public static string LocalizedNumber(int num) {
		return num.ToString ();
	}

	/// <summary>
	/// Forced to the invariant culture, so the decimal separator is always a dot whatever language
	/// is chosen.
	/// </summary>
	public static string LocalizedNumber(float num) {
		return num.ToString (CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Maps each create-game and object property to a label. Many cases reuse labels from items,
	/// slot types, build categories or preferences, so those screens show the same wording as the
	/// rest of the game.
	/// </summary>
	public static string GetLabelForCreateGameProperty(CreateGameProperty createGameProperty) {
		switch (createGameProperty) {
		case CreateGameProperty.TerraformingMode:
			return Text ("CreateGamePropertyAllowTerraforming");
		case CreateGameProperty.MinecartsUseGravity:
			return Text ("CreateGamePropertyMinecartsUseGravity");
		case CreateGameProperty.ObjectPropertyEnabled:
			return Text ("ActiveState");
		case CreateGameProperty.ObjectPropertyCost:
			return Text ("Cost");
		case CreateGameProperty.ObjectPropertyName:
			return Text ("Name");
		case CreateGameProperty.ObjectPropertyPotentialRecipes:
			return Text (LabelForGuideCategory(GuideCategory.Recipes));
		case CreateGameProperty.ObjectPropertyMaxCount:
			return Text ("BuildingLimit");
		case CreateGameProperty.ObjectPropertyMaxWorkers:
			return Text ("MaxWorkerCount");
		case CreateGameProperty.ObjectPropertyWorkerBonus:
			return Text ("ExtraWorkerBonus");
		case CreateGameProperty.ObjectPropertyPopulationProvided:
			return Text ("PopulationCap");
		case CreateGameProperty.ObjectPropertyInput:
			return LabelForSlotType (SlotType.Input);
		case CreateGameProperty.ObjectPropertyOutput:
			return LabelForSlotType (SlotType.Output);
		case CreateGameProperty.ObjectPropertySellValue:
			return Text ("SellValue");
		case CreateGameProperty.ObjectPropertySatisfactionCategory:
			return Text ("SatisfactionCategory");
		case CreateGameProperty.ObjectPropertySellCategory:
			return Text ("SellCategory");
		case CreateGameProperty.ObjectPropertySellMinHouseLevel:
			// HouseLevelRequired is a format string. Passing an empty string fills its placeholder
			// with nothing, leaving only the surrounding text.
			return string.Format(Text ("HouseLevelRequired"), string.Empty);
		case CreateGameProperty.ObjectPropertyNaturalResourceInput:
			return LabelForBuildCategoryType (BuildCategoryType.Resources);
		case CreateGameProperty.ObjectPropertyConsumptionTime:
			return LabelForItem (ItemType.UtilityConsumptionTime);
		case CreateGameProperty.ObjectPropertyHappinessDuration:
			return LabelForItem (ItemType.UtilityHappinessDuration);
		case CreateGameProperty.ObjectPropertyIcon:
			return Text ("Image");
		case CreateGameProperty.ObjectPropertyProductionTime:
			return LabelForItem (ItemType.UtilityProductionTime);
		case CreateGameProperty.CreativeMode:
			return LabelForPreferenceKey ("PrefGameplayKeyCreative");
		case CreateGameProperty.RuleSetRecipes:
			return LabelForGuideCategory (GuideCategory.Recipes);
		case CreateGameProperty.InfiniteMarkets:
			return LabelForPreferenceKey ("PrefGameplayKeyInfiniteMarkets");

		case CreateGameProperty.RuleSetPathStructures:
			return LabelForBuildCategoryType (BuildCategoryType.Path);
		case CreateGameProperty.RuleSetComputationalBlocks:
			return LabelForBuildCategoryType (BuildCategoryType.BlockComputational);
		case CreateGameProperty.RuleSetCursorTools:
			return LabelForBuildCategoryType (BuildCategoryType.Tools);
		case CreateGameProperty.RuleSetFarmingActions:
			return LabelForBuildCategoryType (BuildCategoryType.Farming);
		case CreateGameProperty.RuleSetItemConveyors:
			return LabelForBuildCategoryType (BuildCategoryType.Worker);
		case CreateGameProperty.RuleSetStructureBlocks:
			return LabelForBuildCategoryType (BuildCategoryType.BlockStructural);
		case CreateGameProperty.RuleSetPowerPipes:
			return LabelForBuildCategoryType (BuildCategoryType.Power);
		case CreateGameProperty.RuleSetLogisticBlocks:
			return LabelForBuildCategoryType (BuildCategoryType.BlockLogistic);
		case CreateGameProperty.RuleSetBuildings:
			return LabelForBuildCategoryType(BuildCategoryType.Building);

		case CreateGameProperty.RuleSetItems:
			return LabelForGuideCategory (GuideCategory.Items);
		case CreateGameProperty.CompletedResearch:
			return Text ("Research");
		case CreateGameProperty.BaseLevel:
			// Builds a params array of two entries, the base building's label and a null. A format
			// that uses only {0} ignores the null, and string.Format renders a null argument as
			// empty.
			return FormattedString("MenuBuildingLevel", LabelForBuilding(BuildingType.Base), null);

		default:
			// Properties without a case use "CreateGameProperty" plus the member name, for example
			// Scenario becomes "CreateGamePropertyScenario".
			return Text("CreateGameProperty" + createGameProperty );
		}
	}

	/// <summary>
	/// Returns null for recipes, cursor tools, farming actions and natural resources, but an empty
	/// string for any type not listed. Callers that tell "no description" apart from "unknown type"
	/// depend on that difference.
	/// </summary>
	public static string GetEntityDescription(EntityId id) {
		switch (id.type) {
		case EntityType.Building:
			return DescriptionForBuilding (id.AsBuilding);
		case EntityType.Item:
			return DescriptionForItem (id.AsItem);
		case EntityType.Recipe:
			// Technically the Description for the Recipe is the description of its first output
			// But as of this writing, GetDescription() doesn't actually handle Recipes at all,
			// so let's not mess with that.
			return null;
		case EntityType.Structure:
			return DescriptionForStructure (id.AsStructure);
		case EntityType.CursorTool:
			return null;
		case EntityType.FarmingAction:
			return null;
		case EntityType.ItemConveyor:
			// Conveyors share the item description, because they are read through AsItem just like
			// plain items.
			return DescriptionForItem (id.AsItem);
		case EntityType.NaturalResource:
			return null;
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Each type test uses exact GetType equality, not is, so only a value whose runtime type is
	/// exactly that enum takes its dedicated path.
	/// </summary>
	public static string GetDescription(object obj) {
		if (obj == null) {
			return string.Empty;
		}
		if (obj.GetType () == typeof(StructureType)) {
			return DescriptionForStructure ((StructureType)obj);
		}
		if (obj.GetType () == typeof(BuildingType)) {
			return DescriptionForBuilding ((BuildingType)obj);
		}
		if (obj.GetType () == typeof(MathOperator)) {
			return DescriptionForMathOperator ((MathOperator)obj);
		}
		if (obj.GetType () == typeof(ItemType)) {
			return DescriptionForItem ((ItemType)obj);
		}

		// For any other type the key is type name + "Description" + value. It is used only when
		// localization holds it, so this path never returns the raw key or an asterisk-marked
		// English fallback.
		string key = obj.GetType().ToString() + "Description" + obj.ToString();
		if (LocalizationManager.HasLocalizedValueForKey (key)) {
			return Text (key);
		}

		return string.Empty;
	}

	/// <summary>
	/// Rounds to one decimal place before formatting. For example, 2.46 × 10 = 24.6, which rounds
	/// to 25 and gives 2.5, shown as "2.5" or "2,5" depending on the culture.
	/// </summary>
	public static string FormatDecimal(float value) {
		float decimalValue = Mathf.RoundToInt (value * 10f) / 10f;
		return string.Format(LocalizationManager.Instance.cultureInfo, "{0:N1}", decimalValue);
	}

	/// <summary>
	/// Appends the localized seconds abbreviation with no space, so 30 becomes "30" plus that
	/// suffix.
	/// </summary>
	public static string FormatTimeShort(int count) {
		return string.Format ("{0}{1}", count, Text("TimeSecondsAbbreviation"));
	}

	/// <summary>
	/// Same pattern as FormatTimeShort, but the time first goes through FormatDecimal, so 4.25
	/// shows as 4.3 or 4.2 plus the suffix, depending on how the halfway case rounds.
	/// </summary>
	public static string LabelForProductionTime(float time) {
		return string.Format ("{0}{1}", FormatDecimal(time), Text("TimeSecondsAbbreviation"));
	}

	public static string LabelForWorkshopVisibility(WorkshopVisibility p) {
		return Text ("WorkshopVisibility" + p);
	}

    /// <summary>
    /// Chooses a suffix band by magnitude: under 1000 the number is shown plainly, and above that
    /// it is divided into thousands, millions or billions and fed to the matching format key.
    /// Negative values are always under 1000, so they are shown in full.
    /// </summary>
    public static string CompressedNumber(int count) {
        if (count < 1000) {
            return LocalizedNumber(count);
        }else if (count < 1000000) {

            // Compares float division with integer division to find exact thousands. For 5000, 5.0
            // equals 5, so the result is "5" with no decimal. For 1500, 1.5 differs from 1, so it
            // is formatted as "1.5" with N1.
            if (count / 1000f == count / 1000) {
                return FormattedString("FormattedNumberThousands", (count/1000).ToString());
            }else {
                string num = string.Format(LocalizationManager.Instance.cultureInfo, "{0:N1}", count / 1000f);
                return FormattedString ("FormattedNumberThousands", num);
            }

        }else if (count < 1000000000) {
            // Millions and billions always keep one decimal, even when exact. For example,
            // 2,000,000 gives "2.0" in the millions format.
            string num = string.Format(LocalizationManager.Instance.cultureInfo, "{0:N1}", count / 1000000f);
            return FormattedString ("FormattedNumberMillions", num);
        } else {
            string num = string.Format(LocalizationManager.Instance.cultureInfo, "{0:N1}", count / 1000000000f);
            return FormattedString ("FormattedNumberBillions", num);
        }
    }

	/// <summary>
	/// Removes all whitespace from the biome's display name to build the key, so a name such as
	/// "Red Desert" looks up "BiomeTypeRedDesert". If no key exists, it logs a warning and shows
	/// the unlocalized display name.
	/// </summary>
	public static string LabelForBiome(Biome biome) {
		string name = biome.genFunction.displayName;
		string key = "BiomeType" +  System.Text.RegularExpressions.Regex.Replace(name, @"\s+", "");
		if (LocalizationManager.HasLocalizedValueForKey (key)) {
			return Text (key);
		}

		Debug.LogWarning ("No localization value, using display name directly: " + name);
		return name;
	}

	public static string LabelForMapSizeType(MapSizeType t) {
		return Text ("MapSizeType" + t);
	}

	public static string LabelForLoadResult(LoadResultStatus r) {
		return Text ("LoadResult" + r);
	}

	/// <summary>
	/// Only the six tools listed have a separate short key ending in "_short". Every other tool
	/// uses its full label.
	/// </summary>
	public static string ShortLabelForTool(CursorTool tool) {
		switch (tool) {
		case CursorTool.RemoveBlockFilter:
		case CursorTool.SelectedForDestroy:
		case CursorTool.RemoveResource:
		case CursorTool.RemoveBlock:
		case CursorTool.Select:
		case CursorTool.BulldozeAll:
			return Text ("CursorTool" + tool + "_short");
		}
		return LabelForCursorTool (tool);
	}

	public static string LabelForCursorTool(CursorTool tool) {
		return Text ("CursorTool" + tool);
	}

	/// <summary>
	/// The two selection-mode action names are shown with the matching cursor tool's label. Any
	/// other preference key is localized directly.
	/// </summary>
	public static string LabelForGameAction(string prefKey) {
		switch (prefKey) {
		case "PlayerActionColumnSelectMode":
			return LabelForCursorTool (CursorTool.SelectColumn);
		case "PlayerActionBlockSelectMode":
			return LabelForCursorTool (CursorTool.SelectBlock);
		default:
			return Text (prefKey);
		}
	}

	/// <summary>
	/// The ratings -2 to 1 each have their own key. Every other value, on either side of that
	/// range, lands in the default and reads as very high.
	/// </summary>
	public static string LabelForHappinessRating(int rating) {
		switch(rating) {
		case -2:
			return Text ("HappinessVeryLow");
		case -1:
			return Text ("HappinessLow");
		case 0:
			return Text ("HappinessNeutral");
		case 1:
			return Text ("HappinessHigh");
		default:
			return Text ("HappinessVeryHigh");
		}
	}

	/// <summary>
	/// Only positive values get a plus sign. Zero shows as "0", and negatives keep their own minus
	/// sign from ToString.
	/// </summary>
	public static string SignedInt(int intValue) {
		if (intValue > 0) {
			return "+" + intValue;
		}
		return intValue.ToString();
	}

	/// <summary>
	/// Produces "label: value" with an ASCII colon and space, whatever the language. The value is
	/// inserted as given, with no localization.
	/// </summary>
	public static string FormattedKeyValue(ItemType item, string localizedValue) {
		return string.Format ("{0}: {1}", LabelForItem (item), localizedValue);
	}

	public static string FormattedKeyValue(string localizationKey, string localizedValue) {
		return string.Format ("{0}: {1}", Text (localizationKey), localizedValue);
	}

	/// <summary>
	/// The arguments are expected to be localized already. Only the format string is looked up,
	/// through Text.
	/// </summary>
	public static string FormattedString(string localizationFormatKey, params string[] localizedFormatArguments) {
		string localizedString = null;
		try{
			string format = Text(localizationFormatKey);
			localizedString = string.Format(format, localizedFormatArguments);
		}
		catch {
			localizedString = "[Format Error:" + localizationFormatKey + "]";
		}
		return localizedString;
	}

	/// <summary>
	/// Maintenance actions have their own key. Every other category wraps the planted resource's
	/// name in a verb format: dig for prospecting, place for ore planting, and plant for anything
	/// else.
	/// </summary>
	public static string LabelForFarmingAction(FarmingAction f) {
		FarmingCategory category = FarmingActionTool.GetFarmingCategory (f);

		if (category == FarmingCategory.Maintenance) {
			return Text ("FarmingAction" + f);
		}else {
			string naturalResourceString = LabelForNaturalResource (Item.PlantedItemFromFarmingAction (f));
			if (category == FarmingCategory.Prospecting) {
				return FormattedString ("FormattedFarmingActionDigForItem", naturalResourceString);
			} else if (category == FarmingCategory.OrePlanting) {
				return FormattedString ("FormattedFarmingActionPlaceItem", naturalResourceString);
			} else {
				return FormattedString ("FormattedFarmingActionPlantItem", naturalResourceString);
			}
		}
	}

	/// <summary>
	/// None and Ignore give an empty string, so callers can show the result without first checking
	/// whether a reason exists.
	/// </summary>
	public static string LabelForInvalidReason(InvalidReason r) {
		if (r == InvalidReason.None || r == InvalidReason.Ignore) {
			return string.Empty;
		}
		return Text ("InvalidReason" + r);
	}

	/// <summary>
	/// The plus and space are fixed, and the value is written with default formatting, not through
	/// LocalizedNumber.
	/// </summary>
	public static string SellValueText(int value) {
		return string.Format("+ {0}", value);
	}

	/// <summary>
	/// Two menu functions borrow labels from elsewhere, with ViewWorkshop reusing the workshop
	/// export method's label. The rest use "MenuFunction" plus the member name.
	/// </summary>
	public static string LabelForMenuFunction(MenuFunction f) {
		switch (f) {
		case MenuFunction.CreateAdvanced:
			return Text ("Custom");
		case MenuFunction.ViewWorkshop:
			return LabelForExportMethod (ExportMethod.Workshop);
		}
		return Text ("MenuFunction" + f);
	}

	public static string LabelForPreferenceKey(string optionKey) {
		return Text (optionKey);
	}

	/// <summary>
	/// Chooses the formatting by preference key. Numeric options are turned into percentages,
	/// minutes or frame rates, and anything unmatched is localized as a key.
	/// </summary>
	public static string LabelForPreferenceOption(string key, string optionString) {
		if (key == "PrefInterfaceKeyScaling") {
			if (optionString == "PrefInterfaceOptionScalingAuto") {
				return Text (optionString);
			}
			// Every scaling option except the auto one is converted to a numeric scale and shown
			// as a percentage, so 1.25 displays as about "125%".
			float autoWidth = Preferences.ScalingForVideoOption (optionString);
			return TextDisplay.Percent (autoWidth);
		}else if (key == "PrefInterfaceKeyTargeting") {
			// "primary" and "secondary" are shown as the names of the currently bound primary and
			// secondary game actions, not as fixed text.
			if (optionString == "primary") {
				return LabelForGameAction (actionSet.PrimaryAction.Name);
			} else if (optionString == "secondary") {
				return LabelForGameAction (actionSet.SecondaryAction.Name);
			}
			return Text (optionString);
		}else if (key == "PrefInterfaceKeyAutosave") {
			if (optionString == "Off") {
				return Text (optionString);
			}
			// Any option other than "Off" is converted to an interval and shown through the
			// localized minutes format.
			return TextDisplay.Minutes (Preferences.IntervalForAutosaveOption (optionString));
		}else if (key == "PrefInterfaceKeyLanguage") {
			// Whatever LanguageForCode returns is passed through GetLabel's type switch, so the
			// label depends on that object's runtime type.
			return TextDisplay.GetLabel(LocalizationManager.LanguageForCode(optionString));
		}else if (key == "PrefVideoKeyFramerate") {
			if (optionString == "PrefVideoOptionFramerateUnlimited") {
				return Text (optionString);
			}
			// Calls string.Format directly instead of FormattedString, so an error in this format
			// string is not caught here.
			return string.Format(Text("FormatStringFramerate"), Preferences.FrameRateFromOption (optionString));
		}
		return Text(optionString);
	}

	public static string LabelForBoolActiveState(bool activeState) {
		if (activeState == false) {
			return Text ("Off");
		}
		return Text ("On");
	}

	/// <summary>
	/// Wraps the text in Unity rich-text bold and colour tags. The result needs a text component
	/// with rich text enabled.
	/// </summary>
	public static string Hotkey(string s) {
		return string.Format ("<b><color=#bbffbb>{0}</color></b>", s);
	}

	/// <summary>
	/// Goes through the rule set's derived name. DefaultLabelForStructureType below reads the
	/// localization key directly.
	/// </summary>
	public static string LabelForStructureType(StructureType t) {
		EntityId entityID = Structure.ToId (t);
		string name = GameManager.Instance.ruleSet.DerivedNameForEntity(entityID);
		return name;
	}

	public static string DefaultLabelForStructureType(StructureType t) {
		return Text("Structure" + t);
	}

	public static string Minutes(int minutes) {
		return FormattedString ("FormattedMinutes", LocalizedNumber (minutes));
	}

	/// <summary>
	/// The "P0" format multiplies by 100 and drops decimals. For example, 0.25 gives "25%", with
	/// spacing and symbol placement set by the culture.
	/// </summary>
	public static string Percent(float f) {
		return string.Format(LocalizationManager.Instance.cultureInfo, "{0:P0}", f);
	}

	/// <summary>
	/// Zero and positive values get a plus sign, so 0 shows as "+0%". This differs from SignedInt,
	/// which leaves zero unsigned.
	/// </summary>
	public static string SignedPercent(float f) {
		if (f < 0f) {
			return TextDisplay.Percent (f);
		} else {
			return "+" + TextDisplay.Percent (f);
		}
	}

	public static string LabelForGuideCategory (GuideCategory t) {
		return TextDisplay.Text ("GuideCategory" + t.ToString ());
	}

	/// <summary>
	/// Highlights the hotkey letter inside the category label when the build menu has hotkeys set
	/// up. Otherwise it returns the plain label.
	/// </summary>
	public static string HotkeyFormatted(BuildCategoryType t) {
		string defaultText = LabelForBuildCategoryType (t);
		if (Menu.Instance.buildMenu.buildCategoryHotkeys != null) {
			KeyCode hotkey =  Menu.Instance.buildMenu.HotkeyForCategory(t);
			if (hotkey != KeyCode.None) {
				// Finds the first case-insensitive match of the key's name in the label, for
				// example KeyCode.B in "Build" gives index 0. A value of -1 means the label does
				// not contain it, and the plain label is kept.
				int extraCharacterCount = defaultText.ToUpper().IndexOf(hotkey.ToString ());
				if (extraCharacterCount >= 0) {
					// The closing tags are inserted after the single matched character first, so
					// the index for the opening tags stays valid. "Build" becomes
					// "B</color></b>uild" and then gets the opening tags at index 0.
					return defaultText.Insert(extraCharacterCount + 1, "</color></b>").Insert(extraCharacterCount, "<b><color=#aaeeaa>");
				}
			}
		}
		return defaultText;
	}

	public static string LabelForBuildCategoryType(BuildCategoryType t) {
		return TextDisplay.Text ("BuildCategoryType" + t.ToString ());
	}

	/// <summary>
	/// Returns an empty string when no description key exists, rather than the raw key.
	/// </summary>
	public static string DescriptionForStructure(StructureType s) {
		string key = "StructureDescription" + s;
		if (LocalizationManager.HasLocalizedValueForKey (key)) {
			return TextDisplay.Text (key);
		}

		return string.Empty;
	}

	/// <summary>
	/// Like LabelForStructureType, this follows the rule set's derived name.
	/// DefaultLabelForBuilding is the direct localization lookup.
	/// </summary>
	public static string LabelForBuilding (BuildingType b) {
		EntityId buildingID = Building.ToId (b);
		string name = GameManager.Instance.ruleSet.DerivedNameForEntity(buildingID);
		return name;
	}

	/// <summary>
	/// NoRail is shown with NoPath's wording, so only the NoPath key is needed for both.
	/// </summary>
	public static string LabelForEntityAlert(EntityAlertType t) {
		if (t == EntityAlertType.NoRail) {
			t = EntityAlertType.NoPath;
		}
		return Text ("EntityAlertType" + t);
	}

	public static string DefaultLabelForBuilding(BuildingType b) {
		return Text ("BuildingLabel" + b);
	}

	public static string LabelForCraftError(CraftResult result) {
		return Text ("CraftResult" + result);
	}

	/// <summary>
	/// Same pattern as DescriptionForStructure: an empty string when the key is absent.
	/// </summary>
	public static string DescriptionForBuilding(BuildingType b) {
		string key = "BuildingDescription" + b;
		if (LocalizationManager.HasLocalizedValueForKey (key)) {
			return TextDisplay.Text (key);
		}

		return string.Empty;
	}

	public static string LabelForMathOperator(MathOperator op) {
		return TextDisplay.Text ("MathOperator" + op);
	}

	/// <summary>
	/// Note the "Desc" prefix. NonLocalizedText holds English fallbacks for these keys, but this
	/// method checks HasLocalizedValueForKey first, so they are not reached from here.
	/// </summary>
	public static string DescriptionForMathOperator(MathOperator m) {
		string key = "MathOperatorDesc" + m;
		if (LocalizationManager.HasLocalizedValueForKey (key)) {
			return TextDisplay.Text (key);
		}

		return string.Empty;
	}

	public static string LabelForLoadAccessType(AccessType s) {
		return TextDisplay.Text ("LoadAccessType" + s);
	}

	public static string LabelForAccessType(AccessType s) {
		return TextDisplay.Text ("AccessType" + s);
	}

	/// <summary>
	/// Dedicated worker transport slots are shown with the general worker transport wording.
	/// </summary>
	public static string LabelForSlotType(SlotType s) {
		if (s == SlotType.WorkerTransportDedicated) {
			s = SlotType.WorkerTransport;
		}
		return TextDisplay.Text ("SlotType" + s.ToString());
	}

	/// <summary>
	/// Casts the item type's integer value into an ItemConveyor entity id, so conveyor entities and
	/// items share numeric ids.
	/// </summary>
	public static string LabelForItemConveyor(ItemType t) {
		EntityId conveyorID = new EntityId((int)t, EntityType.ItemConveyor);
		string name = GameManager.Instance.ruleSet.DerivedNameForEntity(conveyorID);
		return name;
	}

	/// <summary>
	/// Worker-unit items are named as conveyor entities. All other items use the Item entity id
	/// with the same numeric value.
	/// </summary>
	public static string LabelForItem (ItemType t) {
		if (Item.IsWorkerUnit(t)) {
			return LabelForItemConveyor (t);
		}
		EntityId itemID = new EntityId((int)t, EntityType.Item);
		string name = GameManager.Instance.ruleSet.DerivedNameForEntity(itemID);
		return name;
	}

	/// <summary>
	/// Keyed by item type through a custom comparer. Entries stay until ClearLocalizationCache
	/// empties the dictionary.
	/// </summary>
	private static Dictionary<ItemType, string> ItemLookupKeys = new Dictionary<ItemType, string>(new ItemEqualityComparer());
	public static void ClearLocalizationCache() {
		ItemLookupKeys.Clear();
	}
	/// <summary>
	/// On a miss, it computes the label through DefaultLabelForItem, stores that string for the
	/// item, and returns it.
	/// </summary>
	public static string CachedLabelForItem(ItemType t) {
		string cachedKey = null;
		if (ItemLookupKeys.TryGetValue(t, out cachedKey)) {
			return Text(cachedKey);
		}
		cachedKey = DefaultLabelForItem (t);
		ItemLookupKeys[t] = cachedKey;
		return cachedKey;
	}

	/// <summary>
	/// Builds an item's label from localization without the rule set. It handles special items
	/// first and ends with "ItemLabel" plus the member name.
	/// </summary>
	public static string DefaultLabelForItem(ItemType t) {
		// A package is labelled by its unpacked item's plain key inside the packed-item format.
		// The special cases below are not applied to the inner item.
		if (Item.IsPackage (t)) {
			t = Item.UnpackedItem (t);
			string key = "ItemLabel" + t;
			return string.Format (Text ("FormatStringPackedItem"), Text (key));
		}

		// These knowledge and helper items show the name of the building, structure, category or
		// conveyor they unlock or stand for, instead of a separate item key.
		if (t == ItemType.KnowledgeBuildFireTemple) {
			return LabelForBuilding (BuildingType.FireTemple);
		}
		if (t == ItemType.KnowledgeBuildWaterTemple) {
			return LabelForBuilding (BuildingType.WaterTemple);
		}
		if (t == ItemType.KnowledgeBuildEarthTemple) {
			return LabelForBuilding (BuildingType.EarthTemple);
		}
		if (t == ItemType.KnowledgeBuildAirTemple) {
			return LabelForBuilding (BuildingType.AirTemple);
		}
		if (t == ItemType.KnowledgeFishery) {
			return LabelForBuilding (BuildingType.Fishery);
		}
		if (t == ItemType.FilterNaturalResource) {
			return LabelForBuildCategoryType (BuildCategoryType.Resources);
		}

		if (t == ItemType.RailTilePowered) {
			return LabelForStructureType (StructureType.RailPowered);
		}
		if (t == ItemType.WaterPipe || t == ItemType.KnowledgeFluidPipes) {
			return LabelForStructureType (StructureType.WaterPipe);
		}
		if (t == ItemType.KnowledgeSteamTrainEngine) {
			return LabelForItemConveyor(ItemType.SteamTrainEngine);
		}
		if (t == ItemType.KnowledgeSteamEngine) {
			return LabelForBuilding (BuildingType.PowerGear);
		}
		// Recurses once. UtilitySteamPower has no special case, so it ends at
		// "ItemLabelUtilitySteamPower".
		if (t == ItemType.UtilitySteamBoost) {
			return DefaultLabelForItem (ItemType.UtilitySteamPower);
		}

		return Text ("ItemLabel" + t);
	}

	/// <summary>
	/// Several tips reuse labels of the items, structures, tools or bound actions they describe.
	/// Any other tip uses "ProTipHeader" plus its name.
	/// </summary>
	public static string HeaderForProTip(ProTip t) {
		switch (t) {
		case ProTip.Welcome:
			return Text ("WelcomeHeader");
		case ProTip.SteamPower:
			return GetLabel (ItemType.KnowledgeSteamPower);
		case ProTip.Farming:
			return GetLabel (ItemType.KnowledgeFarming);
		case ProTip.ManaTransmission:
			return GetLabel (ItemType.KnowledgeMagicTransmission);
		case ProTip.ManaPower:
			return GetLabel (ItemType.KnowledgeManaPower);
		case ProTip.Chutes:
			return GetLabel (StructureType.Chute);
		case ProTip.Logistics:
			return GetLabel (ItemType.KnowledgeLogicIntermediate);
		case ProTip.Rails:
			return GetLabel (ItemType.KnowledgeRailway);
		case ProTip.RailStops:
			return LabelForStructureType (StructureType.RailStop);
		case ProTip.MoveTool:
			return LabelForCursorTool (CursorTool.Move);
		case ProTip.RotateTool:
			return LabelForGameAction (CustomCursor.Instance.userInput.gameActionSet.ObjectRotate.Name);
		case ProTip.CopyCursor:
			return LabelForGameAction (CustomCursor.Instance.userInput.gameActionSet.PipetteTool.Name);
		case ProTip.ItemFilter:
			return Text ("ItemFilter");
		case ProTip.HouseCapacity:
			return Text ("PopulationCap");
		}
		return Text("ProTipHeader" + t);
	}

	/// <summary>
	/// First picks the body key, using a tutorial key for some tips and "ProTip" plus the name for
	/// the rest. Then it decides whether that text needs key bindings inserted.
	/// </summary>
	public static string TextForProTip(ProTip t) {
		string key;
		switch (t) {
		case ProTip.Welcome:
			key = "WelcomeMessage";
			break;
		case ProTip.SteamPower:
			key = "TutorialPopupSteamGenerator";
			break;
		case ProTip.Farming:
			key = "TutorialPopupFarming";
			break;
		case ProTip.ManaTransmission:
			key = "TutorialPopupManaTransmission";
			break;
		case ProTip.ManaPower:
			key = "TutorialPopupManaPower";
			break;
		case ProTip.Chutes:
			key = "TutorialPopupChutes";
			break;
		case ProTip.Belts:
			key = "TutorialPopupConveyorBelts";
			break;
		case ProTip.Logistics:
			key = "TutorialPopupLogisticBlocks";
			break;
		case ProTip.Rails:
			key = "TutorialPopupRails";
			break;
		case ProTip.WorkerDrag:
			key = "TutorialPopupWorkerDragCommand";
			break;
		default:
			key = "ProTip" + t;
			break;
		}
		// RotateTool, ClearChutes, SelectHotbarPresets and CopyCursor have no case in the switch,
		// so their keys come from the default "ProTip" plus name. Those texts are format strings
		// filled with the player's current bindings.
		if (t == ProTip.RotateTool) {
			return FormattedString (key, actionSet.LabelForActionBinding (actionSet.ObjectRotate));
		} else if (t == ProTip.ClearChutes) {
			return FormattedString (key, actionSet.LabelForActionBinding (actionSet.TogglePickUpItemCursor));
		} else if (t == ProTip.SelectHotbarPresets) {
			// Supplies four binding labels in order, so the localized text may use placeholders
			// {0} through {3}.
			return FormattedString (key, actionSet.LabelForActionBinding (actionSet.ActivateHotbarGroup1), actionSet.LabelForActionBinding (actionSet.ActivateHotbarGroup2),
				actionSet.LabelForActionBinding (actionSet.ActivateHotbarGroup3), actionSet.LabelForActionBinding (actionSet.ActivateHotbarGroup4));
		} else if (t == ProTip.CopyCursor) {
			return FormattedString (key, actionSet.LabelForActionBinding (actionSet.PipetteTool));
		}
		return Text (key);
	}

	/// <summary>
	/// Converts the natural resource to its item and reuses the ItemType overload.
	/// </summary>
	public static string LabelForNaturalResource(NaturalResource t) {
		return LabelForNaturalResource (Item.ItemFromNaturalResource (t));
	}

	/// <summary>
	/// Raw gathered resources have their own "ResourceLabel" key. Any other item falls back to its
	/// normal item label.
	/// </summary>
	public static string LabelForNaturalResource(ItemType t) {
		switch (t) {
		case ItemType.Wood:
		case ItemType.GemRed:
		case ItemType.GemYellow:
		case ItemType.GemAqua:
		case ItemType.GemPurple:
		case ItemType.Apple:
		case ItemType.Pear:
		case ItemType.Coal:
		case ItemType.IronOre:
		case ItemType.Gold:
			return Text ("ResourceLabel" + t);
		default:
			return LabelForItem (t);
		}
	}

	/// <summary>
	/// Groups of related items share one description. Bonus items place a percentage from Data, or
	/// from GameManager for the omnistone upgrade, into their format string, so the text tracks the
	/// tuning values.
	/// </summary>
	public static string DescriptionForItem(ItemType t) {
		switch (t) {
		case ItemType.GemRed:
		case ItemType.GemYellow:
		case ItemType.GemAqua:
		case ItemType.GemPurple:
			return Text ("ItemDescriptionElementalOre");
		case ItemType.FireShard:
		case ItemType.WaterShard:
		case ItemType.EarthShard:
		case ItemType.AirShard:
			return Text ("ItemDescriptionShard");

		case ItemType.PurifiedFire:
		case ItemType.PurifiedWater:
		case ItemType.PurifiedEarth:
		case ItemType.PurifiedAir:
			return Text ("ItemDescriptionPurifiedCrystal");

		case ItemType.DepletedFire:
		case ItemType.DepletedWater:
		case ItemType.DepletedEarth:
		case ItemType.DepletedAir:
			return Text ("ItemDescriptionDepletedCrystal");
		case ItemType.UpgradeAddFireBooster:
		case ItemType.UpgradeAddWaterBooster:
		case ItemType.UpgradeAddAirBooster:
		case ItemType.UpgradeAddEarthBooster:
		case ItemType.UtilityElementalFireBoost:
		case ItemType.UtilityElementalWaterBoost:
		case ItemType.UtilityElementalEarthBoost:
		case ItemType.UtilityElementalAirBoost:
			// All eight elemental booster items and utilities show the same elemental booster
			// rate. For example, a rate of 0.5 is shown as "50%".
			return FormattedString ("ItemDescriptionElementalBoostUpgrade", Percent(Data.ElementalBoosterBonusRate));

		case ItemType.UpgradeAddSteamBooster:
		case ItemType.UtilitySteamBoost:
			return FormattedString ("ItemDescriptionSteamBoostUpgrade", Percent(Data.SteamBoosterBonusRate));
		case ItemType.Gold:
		case ItemType.RedCoin:
		case ItemType.BlueCoin:
		case ItemType.PurpleCoin:
			return Text("ItemDescriptionCurrency");
		case ItemType.PastureUpgrade:
			return FormattedString ("ItemDescriptionPastureUpgrade", Percent(Data.PastureUpgradeBonus));
		case ItemType.HouseUpgrade:
			return FormattedString ("ItemDescriptionHouseUpgrade", Percent(Data.HouseUpgradeBonus));
		case ItemType.UpgradeOmnistoneBonus:
			return FormattedString ("ItemDescriptionOmnistoneUpgrade", Percent(GameManager.Instance.BonusPerOmnistoneLevel()));
		case ItemType.KnowledgeGlobalSpeed:
			// For these knowledge items the key is built from the member name, but the value
			// inserted comes from the constant chosen in each case.
			return FormattedString ("ItemDescription" + t, Percent(Data.GlobalProductionBonus));
		case ItemType.KnowledgeOmniTempleSpeed:
			return FormattedString ("ItemDescription" + t, Percent(Data.ResearchBonusTemple));
		case ItemType.KnowledgeFireTempleSpeed:
			return FormattedString ("ItemDescription" + t, Percent(Data.ResearchBonusTemple));
		case ItemType.KnowledgeWaterTempleSpeed:
			return FormattedString ("ItemDescription" + t, Percent(Data.ResearchBonusTemple));
		case ItemType.KnowledgeEarthTempleSpeed:
			return FormattedString ("ItemDescription" + t, Percent(Data.ResearchBonusTemple));
		case ItemType.KnowledgeAirTempleSpeed:
			return FormattedString ("ItemDescription" + t, Percent(Data.ResearchBonusTemple));
		case ItemType.KnowledgeFireShrineSpeed:
			return FormattedString ("ItemDescription" + t, Percent(Data.ResearchBonusShrine));
		case ItemType.KnowledgeWaterShrineSpeed:
			return FormattedString ("ItemDescription" + t, Percent(Data.ResearchBonusShrine));
		case ItemType.KnowledgeEarthShrineSpeed:
			return FormattedString ("ItemDescription" + t, Percent(Data.ResearchBonusShrine));
		case ItemType.KnowledgeAirShrineSpeed:
			return FormattedString ("ItemDescription" + t, Percent(Data.ResearchBonusShrine));
		case ItemType.KnowledgeRechargerSpeed:
			return FormattedString ("ItemDescription" + t, Percent(Data.ResearchBonusRecharger));
		case ItemType.KnowledgeManaPipeSpeed:
			return FormattedString ("ItemDescription" + t, Percent (Data.ManaMoveSpeedBonus));
		case ItemType.KnowledgeOmniPipeSpeed:
			return FormattedString ("ItemDescription" + t, Percent (Data.OmniPipeMoveSpeedBonus));
		case ItemType.KnowledgeBeltSpeed:
			return FormattedString ("ItemDescription" + t, Percent (Data.BeltMoveSpeedBonus));
		case ItemType.KnowledgeHouseMax:
			// The house maximum bonus is a plain count, so it uses LocalizedNumber instead of
			// Percent.
			return FormattedString ("ItemDescription" + t, LocalizedNumber(Data.HouseMaxResearchBonus));
		case ItemType.BaseUpgrade:
			return Text("ItemDescriptionBaseUpgrade");
		case ItemType.BarnUpgrade:
			return Text ("ItemDescriptionBarnUpgrade");
		case ItemType.UtilityApplyWater:
			return FormattedString ("ItemDescription" + t, Percent(Data.FarmWaterBonusRate));
		case ItemType.UtilityApplyFertilizer:
			return FormattedString ("ItemDescription" + t, Percent(Data.FarmFertilizerBonusRate));
		case ItemType.UtilityApplyPickaxe:
			return FormattedString ("ItemDescription" + t, Percent(Data.MineShaftPickaxeBonusRate));

		case ItemType.RailTilePowered:
			return DescriptionForStructure (StructureType.RailPowered);
		case ItemType.WaterPipe:
			return DescriptionForStructure (StructureType.WaterPipe);

		default:
			// Unlisted items are described only if their key exists. Otherwise the result is an
			// empty string.
			string key = "ItemDescription" + t;
			if (LocalizationManager.HasLocalizedValueForKey (key)) {
				return TextDisplay.Text (key);
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Built-in files are labelled with the "Preset" key, and other sources use "FileSource" plus
	/// the member name.
	/// </summary>
	public static string LabelForFileSource(FileSource sourceMethod) {
		if (sourceMethod == FileSource.BuiltIn) {
			return Text ("Preset");
		}
		return Text ("FileSource" + sourceMethod);
	}

	/// <summary>
	/// Local file export reuses the local file source label, so the two screens show the same word.
	/// </summary>
	public static string LabelForExportMethod(ExportMethod exportMethod) {
		if (exportMethod == ExportMethod.LocalFiles) {
			return LabelForFileSource (FileSource.LocalFiles);
		}
		return Text ("ExportMethod" + exportMethod);
	}

	/// <summary>
	/// These four types reuse create-game property labels. Those four properties have no case of
	/// their own there, so FileType.Biome ends up at the key "CreateGamePropertyBiome".
	/// </summary>
	public static string LabelForFileType(FileType fileType) {
		switch (fileType) {
		case FileType.Scenario:
			return GetLabelForCreateGameProperty (CreateGameProperty.Scenario);
		case FileType.Biome:
			return GetLabelForCreateGameProperty (CreateGameProperty.Biome);
		case FileType.StartingMap:
			return GetLabelForCreateGameProperty (CreateGameProperty.StartingMap);
		case FileType.RuleSet:
			return GetLabelForCreateGameProperty (CreateGameProperty.RuleSet);
		}
		return Text ("FileType" + fileType);
	}

	public static string LabelForSortMode(FileSortMethod sortMethod) {
		return Text ("FileSortMethod" + sortMethod);
	}
	/// <summary>
	/// Tools and item pick-up reuse category and cursor labels. The listed view and selection modes
	/// get their text from UserInput, and the rest use "PlayerActionMode" plus the name.
	/// </summary>
	public static string LabelForPlayerActionMode(PlayerActionMode mode) {
		if (mode == PlayerActionMode.Tools) {
			return TextDisplay.LabelForBuildCategoryType (BuildCategoryType.Tools);
		}else if (mode == PlayerActionMode.PickUpItem) {
			return TextDisplay.LabelForCursorTool (CursorTool.PickUpItem);
		}else if (mode == PlayerActionMode.ToggleGridView ||
			mode == PlayerActionMode.ViewSteam ||
			mode == PlayerActionMode.ViewWater ||
			mode == PlayerActionMode.ViewMana ||
			mode == PlayerActionMode.ViewOmni ||
			mode == PlayerActionMode.ViewMining ||
			mode == PlayerActionMode.ViewGrid ||
			mode == PlayerActionMode.Move ||
			mode == PlayerActionMode.ColumnSelect ||
			mode == PlayerActionMode.BlockSelect) {
			return UserInput.TextForActionMode (mode);
		}
		return Text ("PlayerActionMode" + mode);
	}

	/// <summary>
	/// Puts the level abbreviation before the item name with a space. For level 3 the result is the
	/// formatted "3" abbreviation followed by the item's label.
	/// </summary>
	public static string LabelForLeveledKnowledge(ItemType knowledgeType, int level) {
		string formattedLevel = FormattedString ("FormattedLevelAbbreviation", level.ToString());
		return string.Format ("{0} {1}", formattedLevel, LabelForItem (knowledgeType));
	}

	/// <summary>
	/// A null recipe yields the fixed English "No Recipe" without localization. Otherwise the name
	/// comes from the rule set through the recipe's entity id.
	/// </summary>
	public static string LabelForRecipe(Recipe recipe) {
		if (recipe == null) {
			return "No Recipe";
		}

		EntityId itemID = EntityId.FromRecipe(recipe.type);
		string name = GameManager.Instance.ruleSet.DerivedNameForEntity(itemID);
		return name;
	}

	/// <summary>
	/// Checks run in order: an override key, then research output, then the generic-label
	/// categories, then the shared sell-goods types, and finally "Recipe" plus the type. The first
	/// that applies decides the label.
	/// </summary>
	public static string DefaultLabelForRecipe(Recipe recipe) {
		if (recipe == null) {
			return "No Recipe";
		}
		if (recipe.overrideLocalizationKey != null) {
			return  Text ("Recipe" + recipe.overrideLocalizationKey);
		}
		if (recipe.category == RecipeCategory.Research) {
			// A research recipe is named after its first cached output item. With no outputs it
			// returns a fixed English string.
			if (recipe.cachedOutput.Count > 0) {
				return LabelForItem (recipe.cachedOutput [0].itemType);
			}
			return "No Research Output";
		}
		if (recipe.category == RecipeCategory.Building ||
			recipe.category == RecipeCategory.Upgrade ||
			recipe.category == RecipeCategory.Trigger ||
			recipe.category == RecipeCategory.Agent ||
			recipe.category == RecipeCategory.Utility) {

			return recipe.GenericLabel ();
		}

		// All buying and selling recipes listed share one "RecipeSellGoods" label.
		if (recipe.type == RecipeType.BuyGoods ||
			recipe.type == RecipeType.SellFoodMarketGoods ||
			recipe.type == RecipeType.SellGeneralStoreGoods ||
			recipe.type == RecipeType.SellMedicinalGoods ||
			recipe.type == RecipeType.SellSpecialtyGoods ||
			recipe.type == RecipeType.SellOmniTempleSpareItems) {
			return Text ("RecipeSellGoods");
		}

		return Text ("Recipe" + recipe.type);
	}

	public static string LabelForRecipeType(RecipeType r) {
		EntityId itemID = EntityId.FromRecipe(r);
		string name = GameManager.Instance.ruleSet.DerivedNameForEntity(itemID);
		return name;
	}

	/// <summary>
	/// A missing recipe is logged as an error, and the null is still passed on, which yields "No
	/// Recipe".
	/// </summary>
	public static string DefaultLabelForRecipeType(RecipeType r) {
		Recipe recipe = Crafting.GetRecipe (r);
		if (recipe == null) {
			Debug.LogError ("Could not find recipe for " + r);
		}
		return DefaultLabelForRecipe (recipe);
	}

	/// <summary>
	/// Produces "completed label: research name" through FormattedKeyValue's fixed colon layout.
	/// </summary>
	public static string ResearchCompletionMessage(RecipeType researchRecipe) {
		return FormattedKeyValue ("MenuCompletedResearch", LabelForRecipeType (researchRecipe));
	}

	/// <summary>
	/// Appends three ASCII dots after localization, so translators do not include them in the
	/// value.
	/// </summary>
	public static string Ellipsis(string key) {
		return Text (key) + "...";
	}

	/// <summary>
	/// A null key returns an empty string. A non-null key always gets some non-null text back,
	/// because the last fallback returns the key itself.
	/// </summary>
	public static string Text(string key) {
		if (key == null) {
			return string.Empty;
		}

		string localized = LocalizationManager.LocalizedValueForKey (key);
		// A null value means the active language has no entry for this key.
		if (localized == null) {
			if (debugLocalization) {
				return "*N/A*" + key;
			}
			// Falls back to English and wraps it in asterisks, for example "*Build*", so
			// untranslated strings stand out.
			localized = LocalizationManager.EnglishValueForKey (key);
			if (localized == null) {
				// Returns straight away, so hard-coded fallbacks skip the newline replacement and
				// the debug prefix below.
				return NonLocalizedText (key);
			}else {
				localized = "*" + localized + "*";
			}
		}

		// Only values longer than 20 characters, counting any added asterisks, have literal
		// backslash-n sequences turned into real line breaks. Shorter values keep them as typed.
		if (localized.Length > 20) {
			localized = localized.Replace ("\\n", "\n");
		}

		if (debugLocalization) {
			return "[" + Preferences.ValueForKey ("PrefInterfaceKeyLanguage") + "]" + localized;
		}
		return localized;
	}


	/// <summary>
	/// Holds the final English text for keys that have neither a localized nor an English entry.
	/// Mostly these are filter, utility, knowledge and math operator descriptions.
	/// </summary>
	public static string NonLocalizedText(string s) {
		switch (s) {
		case "ItemDescriptionFilterAnything":
			return "Any item can be used for this ingredient";
		case "ItemDescriptionFilterCrushable":
			return "Mana Stones that contain various Elemental shards";
		case "ItemDescriptionFilterCrushResult":
			return "Extracts mana shards from ore";
		case "ItemDescriptionFilterChargedElement":
			return "A purified mana crystal containing all of its charge";
		case "ItemDescriptionFilterDepletedElement":
			return "A purified mana crystal that has been depleted of its charge";
		case "ItemDescriptionFilterFuel":
			return "Any burnable item (wood, coal)";
		case "ItemDescriptionFilterPackable":
			return "4 of the same item";
		case "ItemDescriptionFilterPackage":
			return "A crate containing 4 of the same items, can be Unpacked into component items";
		case "ItemDescriptionFilterPurifiedElement":
			return "Any item in purified elemental form";
		case "ItemDescriptionFilterRollable":
			return "Can be deposited into a Chute";
		case "ItemDescriptionFilterSellable":
			return "Can be sold at Market";
		case "ItemDescriptionFilterFarmOutput":
			return "Randomly harvests agricultural products from surrounding resources";
		case "ItemDescriptionFilterForesterOutput":
			return "Randomly harvests Wood from surrounding trees";
		case "ItemDescriptionFilterMineOutput":
			return "Randomly harvests Stone and Ore from surrounding tiles";
		case "ItemDescriptionUtilityPopulationSize":
			return "Population Capacity provided by Houses";
		case "ItemDescriptionUtilityHappiness":
			return "Minimum Happiness required to activate";
		case "ItemDescriptionUtilitySellToHouses":
			return "Sells any goods item to nearby house with highest demand.";
		case "ItemDescriptionUtilityHouseGoods":
			return "Goods that can be sold to houses";
		case "ItemDescriptionUtilityProductionTime":
			return "The base production time (in seconds) that a recipe will take to complete. The actual time can be modified by upgrades, happiness, number of workers, and various other conditions.";
		case "ItemDescriptionUtilityApplyWater":
			return "Adds Water to nearby Farm Tiles, which speeds regrowth of crops";
		case "ItemDescriptionUtilityApplyFertilizer":
			return "Adds Fertilizer to nearby Farm Tiles, which speeds regrowth of crops";
		case "ItemDescriptionUtilityManaPower":
			return "Power provided from Mana Crystals transmitted through Mana Pipes";
		case "ItemDescriptionUtilityElementalFirePower":
			return "Power provided from Fire Crystals transmitted through Mana Pipes";
		case "ItemDescriptionUtilityElementalWaterPower":
			return "Power provided from Water Crystals transmitted through Mana Pipes";
		case "ItemDescriptionUtilityElementalEarthPower":
			return "Power provided from Earth Crystals transmitted through Mana Pipes";
		case "ItemDescriptionUtilityElementalAirPower":
			return "Power provided from Air Crystals transmitted through Mana Pipes";
		case "ItemDescriptionUtilityElementalFireBoost":
			return "Grants additional production boost when charged with transmitted Fire crystals";
		case "ItemDescriptionUtilityElementalWaterBoost":
			return "Grants additional production boost when charged with transmitted Water crystals";
		case "ItemDescriptionUtilityElementalEarthBoost":
			return "Grants additional production boost when charged with transmitted Earth crystals";
		case "ItemDescriptionUtilityElementalAirBoost":
			return "Grants additional production boost when charged with transmitted Air crystals";
		case "ItemDescriptionUtilityRegenerateResources":
			return "Regenerates the supply of a nearby natural resource like minerals or ores";
		case "ItemDescriptionUtilityManaPipeItem":
			return "A Purified mana crystal is sent into Mana Pipes where it can be used for Mana Power, then returned via Mana Receivers";
		case "ItemDescriptionUpgradeAddFireBooster":
			return "Allows you to boost production speed using transmitted Fire Crystals";
		case "ItemDescriptionUpgradeAddWaterBooster":
			return "Allows you to boost production speed using transmitted Water Crystals";
		case "ItemDescriptionUpgradeAddEarthBooster":
			return "Allows you to boost production speed using transmitted Earth Crystals";
		case "ItemDescriptionUpgradeAddAirBooster":
			return "Allows you to boost production speed using transmitted Air Crystals";
		case "ItemDescriptionFilterSchoolKnowledge":
			return "Items that can preserve learned knowledge, a critical ingredient in all research recipes.";
		case "ItemDescriptionFilterHouseFood":
			return "Category of consumer goods that can be eaten, a basic requirement for all houses.";
		case "ItemDescriptionFilterHouseShelter":
			return "Category of consumer goods that provide structural support & repair.";
		case "ItemDescriptionFilterHouseClothing":
			return "Category of consumer goods that can be worn for warmth or protection.";
		case "ItemDescriptionFilterHouseMedicine":
			return "Category of consumer goods that have a restorative benefit.";
		case "ItemDescriptionFilterHouseLuxury":
			return "Category of consumer goods that have magical properties. Only required by advanced houses.";
		case "ItemDescriptionFilterMarketFood":
			return "Items that can be eaten for nutrition";
		case "ItemDescriptionFilterMarketGeneralGoods":
			return "General household supplies";
		case "ItemDescriptionFilterMarketHospital":
			return "Healing items";
		case "ItemDescriptionFilterMarketSpecialtyGoods":
			return "Items for luxury or entertainment";
		case "ItemDescriptionFilterCategoryFoodGrain":
			return "Food produced from wheat";
		case "ItemDescriptionFilterCategoryFoodMeat":
			return "Animal products";
		case "ItemDescriptionFilterCategoryFoodVeggies":
			return "An assortment of fruit and vegetables";
		case "ItemDescriptionFilterCategoryFoodDelicacies":
			return "Dairy & Delicacies";
		case "ItemDescriptionFilterCategoryGeneralHardware":
			return "Materials";
		case "ItemDescriptionFilterCategoryGeneralClothing":
			return "Clothing";
		case "ItemDescriptionFilterCategoryGeneralTools":
			return "Items that assist in various worker tasks";
		case "ItemDescriptionFilterCategoryGeneralGadgets":
			return "Items that help automate the transport of goods";
		case "ItemDescriptionFilterCategoryMedicineWearable":
			return "Items that can be worn to aid healing";
		case "ItemDescriptionFilterCategoryMedicineConsumable":
			return "Medicine that can be eaten or drank";
		case "ItemDescriptionFilterCategoryMedicineSalve":
			return "Medicine that can be applied to the skin";
		case "ItemDescriptionFilterCategoryMedicineMagic":
			return "Items to maintain good luck";
		case "ItemDescriptionFilterCategorySpecialtyGadgets":
			return "Gadgets";
		case "ItemDescriptionFilterCategorySpecialtyMagic":
			return "Magic";
		case "ItemDescriptionFilterCategorySpecialtyJewelry":
			return "Jewelry";
		case "ItemDescriptionKnowledgeFirePurification":
			return "Unlocks powerful magical technology and valuable items that use Purified Fire Crystals";
		case "ItemDescriptionKnowledgeWaterPurification":
			return "Unlocks powerful magical technology and valuable items that use Purified Water Crystals";
		case "ItemDescriptionKnowledgeEarthPurification":
			return "Unlocks powerful magical technology and valuable items that use Purified Earth Crystals";
		case "ItemDescriptionKnowledgeAirPurification":
			return "Unlocks powerful magical technology and valuable items that use Purified Air Crystals";
		case "ItemDescriptionKnowledgeElementalismAdvanced":
			return "Unlocks a Mana Reactor to combine purified Elemental crystals into powerful Omnistones";
		case "ItemDescriptionKnowledgeBakery":
			return "Unlocks Bakery for prodicing more valuable goods for sale";
		case "ItemDescriptionKnowledgeBoatbuilding":
			return "Unlocks fishing boats that can travel on water surfaces and harvest lots of Fish";
		case "ItemDescriptionKnowledgeFarming":
			return "Unlocks Farm to automatically produce grain";
		case "ItemDescriptionKnowledgeForestry":
			return "Unlocks Forester to automatically produce Wood";
		case "ItemDescriptionKnowledgeStone":
			return "Unlocks Mason to produce Stone Bricks";
		case "ItemDescriptionKnowledgeMetalwork":
			return "Unlocks Forge to process Iron Ore into more useful materials";
		case "ItemDescriptionKnowledgeRailway":
			return "Unlocks railways and minecart production for high-capacity transport";
		case "ItemDescriptionKnowledgeWood":
			return "Unlocks Workshop and Garage for high-capacity wagons.";
		case "ItemDescriptionKnowledgeMining":
			return "Allows the player to construct Mines that automatically produce a varity of stones and ores";
		case "ItemDescriptionKnowledgeMarket":
			return "Unlocks Market for selling products for Gold";
		case "ItemDescriptionKnowledgePasture":
			return "Unlocks Pasture for producing animal products and fertilizer";
		case "ItemDescriptionKnowledgeWaterPower":
			return "Unlocks water wheels and drive shafts to speed production";
		case "ItemDescriptionKnowledgeMana":
			return "Unlocks Logic research and Mana Forge";
		case "ItemDescriptionKnowledgeMedicine":
			return "Unlocks the ability to farm Herbs and produce valuable Medicinal recipes";
		case "ItemDescriptionKnowledgeSteamPower":
			return "Unlocks Steam engines and pipes to speed production and transport";
		case "ItemDescriptionKnowledgeSpellDestroy":
			return "Destroys tree, rock, or other natural resource block";
		case "ItemDescriptionKnowledgeSpellGrowTree":
			return "Creates a new tree at specified location";
		case "ItemDescriptionKnowledgeMagicPower":
			return "Unlocks magic power and mana pipes to speed production";
		case "ItemDescriptionKnowledgeMagicTransmission":
			return "Allows you to send Purified Mana through overhead pipes to enhance buildings and enchant valuable items";
		case "ItemDescriptionKnowledgeMachinery":
			return "Unlocks machine shop for conveyor belts and auto-harvesters";
		case "ItemDescriptionKnowledgeElementalism":
			return "Unlocks crusher to extract Mana Ores from elemental stones";
		case "ItemDescriptionKnowledgeLogicBasic":
			return "Unlocks one-way blocks and conveyor belts";
		case "ItemDescriptionKnowledgeLogicIntermediate":
			return "Unlocks blocks that can shift and sort items on belts and chutes";
		case "ItemDescriptionKnowledgeLogic":
			return "Unlocks sensors to automatically control gates and switches";
		case "ItemDescriptionKnowledgeGrainProcessing":
			return "Unlocks Grain Mill for producing Flour, and Farming research to create Grain";
		case "ItemDescriptionKnowledgeWoodwork":
			return "Unlocks Workshop for producing Wagons that can carry multiple items";
		case "ItemDescriptionKnowledgeStonework":
			return "Unlocks Stone Mason for producing Roads and supplying Houses";
		case "ItemDescriptionUtilityDisappearedItem":
			return "The item will disappear from the game.";
		case "MathOperatorDescAdd":
			return "Adds input and set value together";
		case "MathOperatorDescSubtract":
			return "Subtracts set value from input value";
		case "MathOperatorDescMultiply":
			return "Multiplies input and set value together";
		case "MathOperatorDescDivide":
			return "Divides input value by set value";
		case "MathOperatorDescEquals":
			return "Outputs true/false based on input value matching set value";
		case "MathOperatorDescNotEquals":
			return "Outputs true/false based on whether input value is different than set value";
		case "MathOperatorDescGreaterThan":
			return "Outputs true/false based on input value being greater than the set value";
		case "MathOperatorDescGreaterEqualThan":
			return "Outputs true/false based on input value being greater than or equal to the set value";
		case "MathOperatorDescLesserThan":
			return "Outputs true/false based on input value being less than the set value";
		case "MathOperatorDescLesserEqualThan":
			return "Outputs true/false based on input value being less than or equal to the set value";
		case "MathOperatorDescModulo":
			return "Returns the remainder of input value divided by set value";

		}
		// An unknown key is returned unchanged, which keeps the result non-null and shows the
		// missing key on screen.
		return s;
	}
	#endregion

}
