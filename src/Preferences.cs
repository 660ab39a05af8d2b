/*
 * Keeps game settings as strings in Unity's PlayerPrefs and pushes each one into the running
 * engine and game systems. A setting is read through ValueForKey, which falls back to
 * DefaultForKey, and written through SetValueForKey, which saves it and then calls
 * ApplyValueForKey. ApplyValueForKey turns the stored option string into quality settings, camera
 * effects, static fields or manager calls. ApplyAll runs the whole set at startup with
 * IsRunningInitialSetup raised, which holds back per-key screen changes and music-player updates
 * until one final resolution call. Audio volumes take a separate float path through Apply, and two
 * generic helpers store and read enums by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Preferences
{
	/// <summary>
	/// Each constant is either a PlayerPrefs key or a stored option value. The switches and lists
	/// further down repeat them as string literals, so changing a constant's text without changing
	/// every matching literal makes reads fall back to defaults and makes ApplyValueForKey ignore
	/// the key.
	/// </summary>
	public const string LastSavedGame = "LastSavedGame";

	public const string LastSavedFileType = "LastSavedFileType";

	public const string LastLaunchedVersion = "LastLaunchedVersion";

	public const string PrefMiscFileSortMethod = "FileSortMethod";

	public const string HasShownWelcomeMessage = "HasShownWelcomeMessage";

	public const string LastProTipIndex = "LastProTipIndex";

	public const string PrefVideoKeyFramerate = "PrefVideoKeyFramerate";

	public const string PrefVideoKeyTiltShift = "PrefVideoKeyTiltShift";

	public const string PrefVideoKeyAmbientOcclusion = "PrefVideoKeyAmbientOcclusion";

	public const string PrefVideoKeyAntialiasing = "PrefVideoKeyAntialiasing";

	public const string PrefVideoKeyShadows = "PrefVideoKeyShadows";

	public const string PrefVideoKeyVSync = "PrefVideoKeyVSync";

	public const string PrefVideoKeyWindowMode = "PrefVideoKeyWindowMode";

	public const string PrefVideoKeyResolution = "PrefVideoKeyResolution";

	public const string PrefVideoKeyDrawTerrainGrass = "PrefVideoKeyDrawTerrainGrass";

	public const string PrefVideoKeyConveyorBeltAnimations = "PrefVideoKeyConveyorBeltAnimations";

	public const string PrefVideoKeyManaTransmissionEffects = "PrefVideoKeyManaTransmissionEffects";

	public const string PrefVideoKeyObjectLights = "PrefVideoKeyObjectLights";

	public const string PrefVideoKeyDrawDistance = "PrefVideoKeyDrawDistance";

	public const string PrefVideoKeyWindEffect = "PrefVideoKeyWindEffect";

	public const string PrefVideoKeyMeshInstancing = "PrefVideoKeyMeshInstancing";

	public const string PrefVideoKeyDynamicTerrainTextures = "PrefVideoKeyDynamicTerrainTextures";

	/// <summary>
	/// FrameRateFromOption maps each framerate option to its number, and the Unlimited option falls
	/// through to -1.
	/// </summary>
	public const string PrefVideoOptionFramerateUnlimited = "PrefVideoOptionFramerateUnlimited";

	public const string PrefVideoOptionFramerate30 = "PrefVideoOptionFramerate30";

	public const string PrefVideoOptionFramerate45 = "PrefVideoOptionFramerate45";

	public const string PrefVideoOptionFramerate56 = "PrefVideoOptionFramerate56";

	public const string PrefVideoOptionFramerate59 = "PrefVideoOptionFramerate59";

	public const string PrefVideoOptionFramerate60 = "PrefVideoOptionFramerate60";

	public const string PrefVideoOptionFramerate70 = "PrefVideoOptionFramerate70";

	public const string PrefVideoOptionFramerate72 = "PrefVideoOptionFramerate72";

	public const string PrefVideoOptionFramerate75 = "PrefVideoOptionFramerate75";

	public const string PrefVideoOptionFramerate100 = "PrefVideoOptionFramerate100";

	public const string PrefVideoOptionFramerate120 = "PrefVideoOptionFramerate120";

	public const string PrefVideoOptionFramerate144 = "PrefVideoOptionFramerate144";

	public const string PrefVideoOptionFramerate200 = "PrefVideoOptionFramerate200";

	public const string PrefVideoOptionFramerate240 = "PrefVideoOptionFramerate240";

	public const string PrefVideoOptionFramerate300 = "PrefVideoOptionFramerate300";

	public const string PrefVideoOptionVsyncNone = "PrefVideoOptionVsyncNone";

	public const string PrefVideoOptionVsyncEveryBlank = "PrefVideoOptionVsyncEveryBlank";

	public const string PrefVideoOptionVsyncEvery2ndBlank = "PrefVideoOptionVsyncEvery2ndBlank";

	public const string PrefVideoOptionWindowModeWindowed = "PrefVideoOptionWindowModeWindowed";

	public const string PrefVideoOptionWindowModeFullscreenWindowed = "PrefVideoOptionWindowModeFullscreenWindowed";

	public const string PrefVideoOptionWindowModeFullscreenExclusive = "PrefVideoOptionWindowModeFullscreenExclusive";

	public const string PrefVideoOptionConveyorBeltAnimationsSlow = "PrefVideoOptionConveyorBeltAnimationsSlow";

	/// <summary>
	/// The Auto option makes the canvas scale with screen size. The other scaling values are fixed
	/// factors decoded by ScalingForVideoOption, so "1_75x" becomes 1.75.
	/// </summary>
	public const string PrefInterfaceOptionScalingAuto = "PrefInterfaceOptionScalingAuto";

	public const string PrefInterfaceOptionScaling0_50x = "0_50x";

	public const string PrefInterfaceOptionScaling0_75x = "0_75x";

	public const string PrefInterfaceOptionScaling1x = "1x";

	public const string PrefInterfaceOptionScaling1_25x = "1_25x";

	public const string PrefInterfaceOptionScaling1_50x = "1_50x";

	public const string PrefInterfaceOptionScaling1_75x = "1_75x";

	public const string PrefInterfaceOptionScaling2x = "2x";

	public const string PrefInterfaceOptionScaling2_25x = "2_25x";

	public const string PrefInterfaceOptionScaling2_50x = "2_50x";

	public const string PrefInterfaceOptionScaling2_75x = "2_75x";

	public const string PrefInterfaceOptionScaling3x = "3x";

	public const string PrefAudioMasterVolume = "PrefAudioMasterVolume";

	public const string PrefAudioMusicVolume = "PrefAudioMusicVolume";

	public const string PrefAudioAmbientSoundVolume = "PrefAudioAmbientSoundVolume";

	public const string PrefAudioSoundEffectVolume = "PrefAudioSoundEffectVolume";

	public const string PrefAudioInterfaceVolume = "PrefAudioInterfaceVolume";

	public const string PrefInterfaceKeyContextCommands = "PrefInterfaceKeyContextCommands";

	public const string PrefInterfaceKeyTutorialMessages = "PrefInterfaceKeyTutorialMessages";

	public const string PrefInterfaceKeyInformationalPopups = "PrefInterfaceKeyInformationalPopups";

	public const string PrefInterfaceKeyLaunchTips = "PrefInterfaceKeyLaunchTips";

	public const string PrefInterfaceKeyAlertBubbles = "PrefInterfaceKeyAlertBubbles";

	public const string PrefInterfaceKeyHouseAlerts = "PrefInterfaceKeyHouseAlerts";

	public const string PrefInterfaceKeyItemTooltips = "PrefInterfaceKeyItemTooltips";

	public const string PrefInterfaceKeyAutosave = "PrefInterfaceKeyAutosave";

	public const string PrefInterfaceKeyBuildMultiple = "PrefInterfaceKeyBuildMultiple";

	public const string PrefInterfaceKeyScaling = "PrefInterfaceKeyScaling";

	public const string PrefInterfaceKeyScreenEdgeScrolling = "PrefInterfaceKeyScreenEdgeScrolling";

	public const string PrefInterfaceKeyLanguage = "PrefInterfaceKeyLanguage";

	public const string PrefInterfaceKeyTargeting = "PrefInterfaceKeyTargeting";

	public const string PrefGameplayKeyCreative = "PrefGameplayKeyCreative";

	public const string PrefGameplayKeyInfiniteMarkets = "PrefGameplayKeyInfiniteMarkets";

	public const string PrefGameplayKeyInfiniteResearch = "PrefGameplayKeyInfiniteResearch";

	/// <summary>
	/// These values are shared by toggle and quality keys. GetBoolValue counts only the exact
	/// string "On" as true.
	/// </summary>
	public const string PrefGenericOptionOn = "On";

	public const string PrefGenericOptionOff = "Off";

	public const string PrefGenericOptionLow = "Low";

	public const string PrefGenericOptionMed = "Medium";

	public const string PrefGenericOptionHigh = "High";

	public const string PrefGenericOptionUltra = "Ultra";

	/// <summary>
	/// Autosave intervals in minutes, stored as strings and converted by IntervalForAutosaveOption.
	/// </summary>
	public const string PrefInterfaceOptionAutosaveInterval3 = "3";

	public const string PrefInterfaceOptionAutosaveInterval5 = "5";

	public const string PrefInterfaceOptionAutosaveInterval10 = "10";

	public const string PrefInterfaceOptionAutosaveInterval15 = "15";

	public const string PrefInterfaceOptionAutosaveInterval20 = "20";

	public const string PrefInterfaceOptionAutosaveInterval30 = "30";

	public const string PrefInterfaceOptionAutosaveInterval40 = "40";

	public const string PrefInterfaceOptionAutosaveInterval50 = "50";

	public const string PrefInterfaceOptionAutosaveInterval60 = "60";

	/// <summary>
	/// Language codes stored under the language key; the default comes from the platform's user
	/// language via LocalizationManager.
	/// </summary>
	public const string PrefInterfaceOptionLanguageDefaultEnglish = "en";

	public const string PrefInterfaceOptionLanguageFrench = "fr";

	public const string PrefInterfaceOptionLanguageGerman = "de";

	public const string PrefInterfaceOptionLanguageItalian = "it";

	public const string PrefInterfaceOptionLanguageSpanish = "es";

	public const string PrefInterfaceOptionLanguageRussian = "ru";

	public const string PrefInterfaceOptionLanguagePolish = "pl";

	public const string PrefInterfaceOptionLanguagePortugueseBrazilian = "pt-BR";

	public const string PrefInterfaceOptionLanguagePortugueseEuropean = "pt";

	public const string PrefInterfaceOptionLanguageSimplifiedChinese = "zh-CN";

	public const string PrefInterfaceOptionLanguageDutch = "nl";

	public const string PrefInterfaceOptionLanguageSwedish = "sv";

	public const string PrefInterfaceOptionTargetingPrimary = "primary";

	public const string PrefInterfaceOptionTargetingSecondary = "secondary";

	/// <summary>
	/// Set from the house alerts toggle whenever that key is applied.
	/// </summary>
	public static bool ShouldShowCurrencyGainAlerts;

	public static bool ShowContextControlsMenu;

	/// <summary>
	/// True only while ApplyAll runs. ApplyValueForKey and Apply check it to skip per-key
	/// resolution changes, which ApplyAll makes once at its end, and to skip music-player
	/// notifications.
	/// </summary>
	public static bool IsRunningInitialSetup;

	public static bool IsSecondaryTargeting;

	public static bool IsShowingManaTransmissionEffects;

	public static bool IsShowingObjectLights;

	public static bool IsTutorialEnabled;

	/// <summary>
	/// 0 when belt animations are off, 1 for the slow option, and 2 for any other value, including
	/// "On".
	/// </summary>
	public static int BeltAnimationSpeed;

	/// <summary>
	/// Each volume holds the stored percentage times 0.01, so a stored 80 becomes 0.8.
	/// </summary>
	public static float masterVolume;

	public static float musicVolume;

	public static float ambientVolume;

	public static float soundEffectVolume;

	public static float interfaceVolume;

	/// <summary>
	/// 0 for Off, 0.5 for Low and 1 for On; it is passed to RenderManager when the wind key is
	/// applied.
	/// </summary>
	public static float windMultiplier;

	/// <summary>
	/// Copied into QualitySettings.lodBias as 0.6, 0.8, 1, or positive infinity for Ultra.
	/// </summary>
	public static float drawDistanceSetting;

	public static bool DisableMeshInstancing;

	public static int safeModeIndex;

	/// <summary>
	/// When this is set before ApplyAll, every video key that has a safe value is overwritten in
	/// PlayerPrefs, so the reduced settings persist beyond the session.
	/// </summary>
	public static bool isSafeMode;

	/// <summary>
	/// When this is set before ApplyAll, mesh instancing is saved as Off before any video key is
	/// applied.
	/// </summary>
	public static bool disableInstancingFromHardware;

	/// <summary>
	/// Lists the video keys in the order that ApplyAll applies them and that safe mode walks them.
	/// Keys left out, such as mana transmission effects and dynamic terrain textures, are not
	/// touched by ApplyAll.
	/// </summary>
	public static List<string> VideoPreferenceKeys()
	{
		return new List<string>
		{
			"PrefVideoKeyWindowMode",
			"PrefVideoKeyResolution",
			"PrefVideoKeyFramerate",
			"PrefVideoKeyTiltShift",
			"PrefVideoKeyShadows",
			"PrefVideoKeyDrawDistance",
			"PrefVideoKeyDrawTerrainGrass",
			"PrefVideoKeyAmbientOcclusion",
			"PrefVideoKeyAntialiasing",
			"PrefVideoKeyVSync",
			"PrefVideoKeyConveyorBeltAnimations",
			"PrefVideoKeyObjectLights",
			"PrefVideoKeyWindEffect",
			"PrefVideoKeyMeshInstancing"
		};
	}

	/// <summary>
	/// Lists the interface keys that ApplyAll applies after the video keys, in this order, with
	/// language first.
	/// </summary>
	public static List<string> InterfacePreferenceKeys()
	{
		return new List<string>
		{
			"PrefInterfaceKeyLanguage",
			"PrefInterfaceKeyScaling",
			"PrefInterfaceKeyTargeting",
			"PrefInterfaceKeyContextCommands",
			"PrefInterfaceKeyTutorialMessages",
			"PrefInterfaceKeyLaunchTips",
			"PrefInterfaceKeyInformationalPopups",
			"PrefInterfaceKeyAlertBubbles",
			"PrefInterfaceKeyHouseAlerts",
			"PrefInterfaceKeyItemTooltips",
			"PrefInterfaceKeyAutosave",
			"PrefInterfaceKeyBuildMultiple",
			"PrefInterfaceKeyScreenEdgeScrolling"
		};
	}

	/// <summary>
	/// Returns the selectable values for a key in display order. Any key without its own case is
	/// treated as an on/off toggle and gets Off then On. Each call builds a new list.
	/// </summary>
	public static List<string> PreferenceOptionsForKey(string key)
	{
		switch (key)
		{
		case "PrefInterfaceKeyLanguage":
			return new List<string>
			{
				"en",
				"fr",
				"de",
				"es",
				"ru",
				"pt",
				"zh-CN"
			};
		case "PrefVideoKeyFramerate":
			return new List<string>
			{
				"PrefVideoOptionFramerateUnlimited",
				"PrefVideoOptionFramerate30",
				"PrefVideoOptionFramerate45",
				"PrefVideoOptionFramerate56",
				"PrefVideoOptionFramerate59",
				"PrefVideoOptionFramerate60",
				"PrefVideoOptionFramerate70",
				"PrefVideoOptionFramerate72",
				"PrefVideoOptionFramerate75",
				"PrefVideoOptionFramerate100",
				"PrefVideoOptionFramerate120",
				"PrefVideoOptionFramerate144",
				"PrefVideoOptionFramerate200",
				"PrefVideoOptionFramerate240",
				"PrefVideoOptionFramerate300"
			};
		// Offers windowed and fullscreen-windowed only; ApplyResolutionAndWindow still handles the
		// exclusive value if it is stored.
		case "PrefVideoKeyWindowMode":
			return new List<string>
			{
				"PrefVideoOptionWindowModeWindowed",
				"PrefVideoOptionWindowModeFullscreenWindowed"
			};
		case "PrefVideoKeyVSync":
			return new List<string>
			{
				"PrefVideoOptionVsyncNone",
				"PrefVideoOptionVsyncEveryBlank",
				"PrefVideoOptionVsyncEvery2ndBlank"
			};
		// Built from Screen.resolutions in the same string form that ResolutionForString parses,
		// so a chosen entry maps back to width, height and refresh rate. Each entry is also logged
		// next to its parsed-back result.
		case "PrefVideoKeyResolution":
		{
			List<string> resolutionOptions = new List<string>();
			foreach (Resolution res in Screen.resolutions)
			{
				resolutionOptions.Add(StringForResolution(res));
				UnityEngine.Debug.Log("res " + res.ToString() + " = " + ResolutionForString(StringForResolution(res)));
			}
			return resolutionOptions;
		}
		case "PrefInterfaceKeyTargeting":
			return new List<string>
			{
				"primary",
				"secondary"
			};
		case "PrefInterfaceKeyScaling":
			return new List<string>
			{
				"PrefInterfaceOptionScalingAuto",
				"0_50x",
				"0_75x",
				"1x",
				"1_25x",
				"1_50x",
				"1_75x",
				"2x",
				"2_25x",
				"2_50x",
				"2_75x",
				"3x"
			};
		case "PrefVideoKeyShadows":
			return new List<string>
			{
				"Off",
				"Low",
				"Medium",
				"High",
				"Ultra"
			};
		case "PrefVideoKeyConveyorBeltAnimations":
			return new List<string>
			{
				"Off",
				"PrefVideoOptionConveyorBeltAnimationsSlow",
				"On"
			};
		case "PrefVideoKeyDrawDistance":
			return new List<string>
			{
				"Low",
				"Medium",
				"High",
				"Ultra"
			};
		case "PrefVideoKeyWindEffect":
			return new List<string>
			{
				"Off",
				"Low",
				"On"
			};
		case "PrefInterfaceKeyAutosave":
			return new List<string>
			{
				"Off",
				"3",
				"5",
				"10",
				"15",
				"20",
				"30",
				"40",
				"50",
				"60"
			};
		default:
			return new List<string>
			{
				"Off",
				"On"
			};
		}
	}

	/// <summary>
	/// Converts a toggle to the stored form that GetBoolValue reads, with true becoming "On".
	/// </summary>
	public static string StringValueForBool(bool enabled)
	{
		return enabled ? "On" : "Off";
	}

	/// <summary>
	/// Returns the stored string or, for a key never saved, its default. DefaultForKey runs on
	/// every call even when a value is stored, so the screen and platform-language lookups run each
	/// time.
	/// </summary>
	public static string ValueForKey(string key)
	{
		return PlayerPrefs.GetString(key, DefaultForKey(key));
	}

	/// <summary>
	/// Returns the value forced in safe mode, or null to leave the player's choice. Off is returned
	/// for the listed effects and Low for draw distance.
	/// </summary>
	public static string SafeValueForKey(string key)
	{
		switch (key)
		{
		case "PrefVideoKeyShadows":
		case "PrefVideoKeyTiltShift":
		case "PrefVideoKeyAntialiasing":
		case "PrefVideoKeyAmbientOcclusion":
		case "PrefVideoKeyDrawTerrainGrass":
		case "PrefVideoKeyMeshInstancing":
		case "PrefVideoKeyWindEffect":
		case "PrefVideoKeyObjectLights":
			return "Off";
		case "PrefVideoKeyDrawDistance":
			return "Low";
		default:
			return null;
		}
	}

	/// <summary>
	/// Defaults for keys never written to PlayerPrefs. Resolution follows the current screen,
	/// language follows the platform's user language, and any key not listed defaults to "On".
	/// </summary>
	public static string DefaultForKey(string key)
	{
		switch (key)
		{
		case "PrefVideoKeyFramerate":
			return "PrefVideoOptionFramerate60";
		case "PrefVideoKeyShadows":
			return "High";
		case "PrefInterfaceKeyScaling":
			return "PrefInterfaceOptionScalingAuto";
		case "PrefVideoKeyVSync":
			return "PrefVideoOptionVsyncNone";
		case "PrefVideoKeyWindowMode":
			return "PrefVideoOptionWindowModeFullscreenWindowed";
		case "PrefVideoKeyResolution":
			return StringForResolution(Screen.currentResolution);
		case "PrefVideoKeyTiltShift":
		case "PrefVideoKeyAntialiasing":
		case "PrefVideoKeyAmbientOcclusion":
		case "PrefVideoKeyDrawTerrainGrass":
		case "PrefVideoKeyConveyorBeltAnimations":
		case "PrefVideoKeyManaTransmissionEffects":
		case "PrefInterfaceKeyAlertBubbles":
		case "PrefInterfaceKeyHouseAlerts":
		case "PrefInterfaceKeyTutorialMessages":
		case "PrefInterfaceKeyLaunchTips":
		case "PrefInterfaceKeyInformationalPopups":
		case "PrefInterfaceKeyContextCommands":
		case "PrefInterfaceKeyItemTooltips":
		case "PrefInterfaceKeyScreenEdgeScrolling":
		case "PrefVideoKeyMeshInstancing":
			return "On";
		case "PrefVideoKeyObjectLights":
			return "Off";
		case "PrefVideoKeyDrawDistance":
			return "High";
		case "PrefVideoKeyWindEffect":
			return "On";
		case "PrefInterfaceKeyAutosave":
			return "10";
		case "PrefInterfaceKeyBuildMultiple":
			return "On";
		case "PrefInterfaceKeyTargeting":
			return "secondary";
		case "PrefInterfaceKeyLanguage":
			return LocalizationManager.LanguageCode(Platform.Instance.GetUserLanguage());
		default:
			return "On";
		}
	}

	/// <summary>
	/// ResolutionForString splits this text on " x ", " @ " and "Hz", so the round trip works only
	/// while ToString keeps that shape.
	/// </summary>
	public static string StringForResolution(Resolution res)
	{
		return res.ToString();
	}

	/// <summary>
	/// Starts from the current screen resolution and overwrites a field only when its part parses
	/// as an integer. For "1920 x 1080 @ 60Hz": " x " at index 4 gives width "1920"; height is the
	/// text from 7 up to " @ " at 11, which is "1080"; refresh is the text from 14 up to "Hz" at
	/// 16, which is "60".
	/// </summary>
	public static Resolution ResolutionForString(string resolutionString)
	{
		Resolution currentResolution = Screen.currentResolution;
		int width = currentResolution.width;
		int height = currentResolution.height;
		int refreshRate = currentResolution.refreshRate;
		int xIndex = resolutionString.IndexOf(" x ");
		if (xIndex >= 0 && int.TryParse(resolutionString.Substring(0, xIndex), out width))
		{
			currentResolution.width = width;
		}
		// When " x " is missing, xIndex is -1 and becomes 2, so the height substring starts at index
		// 2; a malformed string may then fail to parse or throw on a negative length.
		xIndex += 3;
		int atIndex = resolutionString.IndexOf(" @ ");
		if (atIndex >= 0 && int.TryParse(resolutionString.Substring(xIndex, atIndex - xIndex), out height))
		{
			currentResolution.height = height;
		}
		atIndex += 3;
		int hzIndex = resolutionString.IndexOf("Hz");
		// A rate that doesn't parse as an integer, such as one with a decimal point, leaves the
		// current screen's rate in place.
		if (hzIndex >= 0 && int.TryParse(resolutionString.Substring(atIndex, hzIndex - atIndex), out refreshRate))
		{
			currentResolution.refreshRate = refreshRate;
		}
		return currentResolution;
	}

	/// <summary>
	/// This is the startup pass. The flag set here makes the resolution and window keys skip their
	/// own screen change, so the screen is set once, by the call just before the flag is cleared.
	/// </summary>
	public static void ApplyAll()
	{
		IsRunningInitialSetup = true;
		// When no targeting choice is saved and the stored last-launched version, read as a float,
		// is below 0.086, targeting is saved as primary instead of the secondary default. With no
		// version key at all, the default stays.
		if (!PlayerPrefs.HasKey("PrefInterfaceKeyTargeting") && PlayerPrefs.HasKey("LastLaunchedVersion") && PlayerPrefs.GetFloat("LastLaunchedVersion") < 0.086f)
		{
			SetValueForKey("PrefInterfaceKeyTargeting", "primary");
		}
		// Runs before the apply loops so that ValueForKey already returns Off when instancing is
		// applied below.
		if (disableInstancingFromHardware)
		{
			SetValueForKey("PrefVideoKeyMeshInstancing", "Off");
			UnityEngine.Debug.Log("Disabling instancing from hardware detection");
		}
		// Safe values go through SetValueForKey, so they are saved and applied here and then
		// applied a second time by the loop below.
		if (isSafeMode)
		{
			foreach (string key in VideoPreferenceKeys())
			{
				string safeValue = SafeValueForKey(key);
				if (safeValue != null)
				{
					SetValueForKey(key, safeValue);
				}
			}
		}
		foreach (string key in VideoPreferenceKeys())
		{
			ApplyValueForKey(key, ValueForKey(key));
		}
		foreach (string key in InterfacePreferenceKeys())
		{
			ApplyValueForKey(key, ValueForKey(key));
		}
		// Each volume is written back with 100 as its fallback, so every key holds a percentage
		// before Apply reads it. Apply uses no fallback, so an unsaved key would read as 0.
		PlayerPrefs.SetFloat("PrefAudioMasterVolume", PlayerPrefs.GetFloat("PrefAudioMasterVolume", 100f));
		PlayerPrefs.SetFloat("PrefAudioMusicVolume", PlayerPrefs.GetFloat("PrefAudioMusicVolume", 100f));
		PlayerPrefs.SetFloat("PrefAudioAmbientSoundVolume", PlayerPrefs.GetFloat("PrefAudioAmbientSoundVolume", 100f));
		PlayerPrefs.SetFloat("PrefAudioSoundEffectVolume", PlayerPrefs.GetFloat("PrefAudioSoundEffectVolume", 100f));
		PlayerPrefs.SetFloat("PrefAudioInterfaceVolume", PlayerPrefs.GetFloat("PrefAudioInterfaceVolume", 100f));
		Apply("PrefAudioMasterVolume");
		Apply("PrefAudioMusicVolume");
		Apply("PrefAudioAmbientSoundVolume");
		Apply("PrefAudioSoundEffectVolume");
		Apply("PrefAudioInterfaceVolume");
		// Makes one screen change covering both resolution and window mode, after both values are
		// final.
		ApplyResolutionAndWindow();
		IsRunningInitialSetup = false;
	}

	/// <summary>
	/// Reads both settings and makes a single Screen.SetResolution call. Fullscreen-exclusive and
	/// fullscreen-windowed both pass fullscreen true, and any other window value runs windowed.
	/// </summary>
	public static void ApplyResolutionAndWindow()
	{
		Resolution resolution = ResolutionForString(ValueForKey("PrefVideoKeyResolution"));
		string windowMode = ValueForKey("PrefVideoKeyWindowMode");
		if (windowMode == "PrefVideoOptionWindowModeFullscreenExclusive")
		{
			Screen.SetResolution(resolution.width, resolution.height, fullscreen: true);
		}
		else if (windowMode == "PrefVideoOptionWindowModeFullscreenWindowed")
		{
			Screen.SetResolution(resolution.width, resolution.height, fullscreen: true);
		}
		else
		{
			Screen.SetResolution(resolution.width, resolution.height, fullscreen: false);
		}
	}

	/// <summary>
	/// Pushes one stored option string into the engine or game systems. Keys without a branch here,
	/// such as build multiple, launch tips and informational popups, do nothing, and item tooltips
	/// returns at once. A value a branch doesn't recognise usually leaves the earlier setting in
	/// place.
	/// </summary>
	public static void ApplyValueForKey(string key, string value)
	{
		if (key == "PrefVideoKeyFramerate")
		{
			// "Unlimited" or any unknown value gives -1.
			Application.targetFrameRate = FrameRateFromOption(value);
			return;
		}
		if (key == "PrefVideoKeyTiltShift")
		{
			// Toggle branches read the saved value through GetBoolValue rather than the value
			// argument. They therefore rely on the value being saved first, and passing a
			// different value here without saving it changes nothing for these keys.
			CameraManager.Instance.tiltShift.enabled = GetBoolValue(key);
			return;
		}
		if (key == "PrefVideoKeyObjectLights")
		{
			IsShowingObjectLights = GetBoolValue(key);
			// Updates lights on lanterns already placed. A missing lantern list is skipped, as is
			// a lantern with no attached light.
			HashSet<Structure> lanterns = BuildingManager.Instance.structures.GetList(StructureType.DecorativeLantern);
			if (lanterns != null)
			{
				{
					foreach (Structure lantern in lanterns)
					{
						if (null != lantern.attachedLight)
						{
							lantern.attachedLight.enabled = IsShowingObjectLights;
						}
					}
					return;
				}
			}
			return;
		}
		if (key == "PrefVideoKeyManaTransmissionEffects")
		{
			// ApplyAll never reaches this branch because the key is in neither list. When it runs,
			// each pooled pipe item refreshes its particle state.
			IsShowingManaTransmissionEffects = GetBoolValue(key);
			{
				foreach (ManaPipeItem pipeItem in AgentManager.Instance.manaPipeItemPool)
				{
					pipeItem.UpdateParticleState();
				}
				return;
			}
		}
		if (key == "PrefVideoKeyDrawDistance")
		{
			// An unknown value keeps the previous drawDistanceSetting, which is still written to
			// lodBias.
			if (value == "Ultra")
			{
				drawDistanceSetting = float.PositiveInfinity;
			}
			else if (value == "High")
			{
				drawDistanceSetting = 1f;
			}
			else if (value == "Medium")
			{
				drawDistanceSetting = 0.8f;
			}
			else if (value == "Low")
			{
				drawDistanceSetting = 0.6f;
			}
			QualitySettings.lodBias = drawDistanceSetting;
		}
		else if (key == "PrefVideoKeyWindEffect")
		{
			if (value == "Off")
			{
				windMultiplier = 0f;
			}
			else if (value == "On")
			{
				windMultiplier = 1f;
			}
			else if (value == "Low")
			{
				windMultiplier = 0.5f;
			}
			RenderManager.Instance.SetWindMultiplier(windMultiplier);
		}
		else if (key == "PrefVideoKeyMeshInstancing")
		{
			RenderManager.Instance.useMeshInstancing = GetBoolValue(key);
		}
		else if (key == "PrefVideoKeyConveyorBeltAnimations")
		{
			// Any value other than Off or Slow, "On" included, gives full speed 2.
			if (value == "Off")
			{
				BeltAnimationSpeed = 0;
			}
			else if (value == "PrefVideoOptionConveyorBeltAnimationsSlow")
			{
				BeltAnimationSpeed = 1;
			}
			else
			{
				BeltAnimationSpeed = 2;
			}
		}
		else if (key == "PrefVideoKeyAntialiasing")
		{
			CameraManager.Instance.antialiasing.enabled = GetBoolValue(key);
		}
		else if (key == "PrefVideoKeyAmbientOcclusion")
		{
			CameraManager.Instance.ambientOcclusion.enabled = GetBoolValue(key);
		}
		else if (key == "PrefVideoKeyResolution")
		{
			// Skipped during ApplyAll, which sets the screen once at its end. At other times,
			// changing either resolution or window mode reapplies both.
			if (!IsRunningInitialSetup)
			{
				ApplyResolutionAndWindow();
			}
		}
		else if (key == "PrefVideoKeyWindowMode")
		{
			if (!IsRunningInitialSetup)
			{
				ApplyResolutionAndWindow();
			}
		}
		else if (key == "PrefVideoKeyDrawTerrainGrass")
		{
			// The debug grass flag hides grass whatever the preference says.
			if (DebugCommands.customGrass)
			{
				TerrainManager.Instance.SetGrassVisibility(visible: false);
			}
			else
			{
				TerrainManager.Instance.SetGrassVisibility(GetBoolValue(key));
			}
		}
		else if (key == "PrefVideoKeyVSync")
		{
			// A vSyncCount of 0 leaves frame pacing to targetFrameRate, while 1 and 2 sync to
			// every or every second vertical blank. An unknown value leaves vSyncCount unchanged.
			if (value == "PrefVideoOptionVsyncNone")
			{
				QualitySettings.vSyncCount = 0;
			}
			else if (value == "PrefVideoOptionVsyncEveryBlank")
			{
				QualitySettings.vSyncCount = 1;
			}
			else if (value == "PrefVideoOptionVsyncEvery2ndBlank")
			{
				QualitySettings.vSyncCount = 2;
			}
		}
		else if (key == "PrefInterfaceKeyScaling")
		{
			// Auto returns before scaleFactor is set, so the last fixed factor stays on the scaler
			// but is not used in ScaleWithScreenSize mode.
			if (value == "PrefInterfaceOptionScalingAuto")
			{
				Menu.Instance.canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
				return;
			}
			Menu.Instance.canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
			Menu.Instance.canvasScaler.scaleFactor = ScalingForVideoOption(value);
		}
		else if (key == "PrefInterfaceKeyLanguage")
		{
			// After the language data is reloaded, a visible preferences menu is marked stale and
			// shown again on the Interface section with the language row selected.
			Platform.Instance.localizationManager.LoadCurrentLanguage();
			if (Menu.Instance.videoPreferencesMenu.IsVisible())
			{
				Menu.Instance.videoPreferencesMenu.isStale = true;
				Menu.Instance.videoPreferencesMenu.ShowFunction(MenuFunction.Interface);
				Menu.Instance.videoPreferencesMenu.SelectCategoryWithObject("PrefInterfaceKeyLanguage");
			}
		}
		else if (key == "PrefInterfaceKeyScreenEdgeScrolling")
		{
			CustomCursor.Instance.userInput.allowScreenEdgeScrolling = GetBoolValue(key);
		}
		else if (key == "PrefInterfaceKeyTargeting")
		{
			// Any value other than "secondary" means primary targeting.
			IsSecondaryTargeting = value == "secondary";
		}
		else if (key == "PrefVideoKeyShadows")
		{
			// Higher levels raise shadow resolution, cascades and distance: 75 for Low, 100 for
			// Medium, 200 for High and 1000 for Ultra. Low and Medium use hard shadows only, and
			// an unknown value leaves the shadow settings as they were.
			if (value == "Off")
			{
				QualitySettings.shadows = ShadowQuality.Disable;
			}
			else if (value == "Low")
			{
				QualitySettings.shadows = ShadowQuality.HardOnly;
				QualitySettings.shadowResolution = ShadowResolution.Low;
				QualitySettings.shadowCascades = 0;
				QualitySettings.shadowDistance = 75f;
			}
			else if (value == "Medium")
			{
				QualitySettings.shadows = ShadowQuality.HardOnly;
				QualitySettings.shadowResolution = ShadowResolution.Medium;
				QualitySettings.shadowCascades = 2;
				QualitySettings.shadowDistance = 100f;
			}
			else if (value == "High")
			{
				QualitySettings.shadows = ShadowQuality.All;
				QualitySettings.shadowResolution = ShadowResolution.High;
				QualitySettings.shadowCascades = 2;
				QualitySettings.shadowDistance = 200f;
			}
			else if (value == "Ultra")
			{
				QualitySettings.shadows = ShadowQuality.All;
				QualitySettings.shadowResolution = ShadowResolution.High;
				QualitySettings.shadowCascades = 4;
				QualitySettings.shadowDistance = 1000f;
			}
		}
		else if (key == "PrefInterfaceKeyContextCommands")
		{
			ShowContextControlsMenu = GetBoolValue(key);
			// Turning the option off hides the tip menu only while in game; turning it on doesn't
			// show the menu here.
			if (GameManager.Instance.gameState == GameState.InGame && !ShowContextControlsMenu)
			{
				Menu.Instance.contextTipMenu.Hide();
			}
		}
		else if (key == "PrefInterfaceKeyAlertBubbles")
		{
			{
				// Inactive alerts are included so hidden ones are refreshed too; this branch
				// itself never reads the preference value.
				foreach (WorldspaceAlert alert in Menu.Instance.entityAlertRoot.GetComponentsInChildren<WorldspaceAlert>(includeInactive: true))
				{
					alert.UpdateVisibility();
				}
				return;
			}
		}
		if (key == "PrefInterfaceKeyHouseAlerts")
		{
			ShouldShowCurrencyGainAlerts = GetBoolValue(key);
			// Only pooled alerts that are currently active are refreshed.
			foreach (TemporaryAlert alert in Menu.Instance.temporaryAlertPool)
			{
				if (alert.gameObject.activeSelf)
				{
					alert.UpdateVisibility();
				}
			}
			return;
		}
		if (key == "PrefInterfaceKeyItemTooltips")
		{
			return;
		}
		if (key == "PrefInterfaceKeyAutosave")
		{
			// The elapsed time is reset so the new interval counts from this change. Minutes
			// become seconds, so "15" gives 900, and Off gives 0.
			TimeManager.timeSinceAutosave = 0f;
			TimeManager.autosaveIntervalSeconds = IntervalForAutosaveOption(value) * 60f;
		}
		else if (key == "PrefInterfaceKeyTutorialMessages")
		{
			IsTutorialEnabled = GetBoolValue(key);
			// Outside a game only the flag changes. The tutorial panel is re-enabled or disabled
			// only while in game.
			if (GameManager.Instance.gameState != GameState.InGame)
			{
				return;
			}
			if (IsTutorialEnabled)
			{
				Menu.Instance.tutorialPanel.ReEnable();
			}
			else
			{
				Menu.Instance.tutorialPanel.DisableFromPreferences();
			}
		}
	}

	/// <summary>
	/// Saves and applies the toggle in one step.
	/// </summary>
	public static void SetBoolValue(string prefKey, bool value)
	{
		SetValueForKey(prefKey, value ? "On" : "Off");
	}

	/// <summary>
	/// Reads through ValueForKey, so an unsaved key uses its default. Only "On" is true; any other
	/// value, unknown ones included, reads as false.
	/// </summary>
	public static bool GetBoolValue(string prefKey)
	{
		return ValueForKey(prefKey) == "On";
	}

	/// <summary>
	/// Saving comes first because toggle branches in ApplyValueForKey read the value back from
	/// PlayerPrefs instead of using the argument.
	/// </summary>
	public static void SetValueForKey(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
		ApplyValueForKey(key, value);
	}

	/// <summary>
	/// Converts a stored volume percentage to a fraction, so 50 becomes 0.5. GetFloat has no
	/// fallback here, which is why ApplyAll writes the defaults first. A key that isn't one of the
	/// five volumes changes nothing.
	/// </summary>
	public static void Apply(string key)
	{
		if (!(key == "PrefAudioMasterVolume"))
		{
			if (!(key == "PrefAudioMusicVolume"))
			{
				if (key == "PrefAudioAmbientSoundVolume")
				{
					ambientVolume = PlayerPrefs.GetFloat(key) * 0.01f;
				}
				else if (key == "PrefAudioSoundEffectVolume")
				{
					soundEffectVolume = PlayerPrefs.GetFloat(key) * 0.01f;
				}
				else if (key == "PrefAudioInterfaceVolume")
				{
					interfaceVolume = PlayerPrefs.GetFloat(key) * 0.01f;
				}
				return;
			}
			musicVolume = PlayerPrefs.GetFloat(key) * 0.01f;
			// While the trailer capture flag is set, music is muted regardless of the saved value.
			if (DebugCommands.isCapturingAutoTrailer)
			{
				musicVolume = 0f;
			}
			// The music player is notified only outside ApplyAll. The ambient, effects and
			// interface volumes only update their fields.
			if (!IsRunningInitialSetup)
			{
				MusicPlayer.Instance.OnVolumePreferencesChanged();
			}
		}
		else
		{
			masterVolume = PlayerPrefs.GetFloat(key) * 0.01f;
			if (DebugCommands.isCapturingAutoTrailer)
			{
				musicVolume = 1f;
			}
			if (!IsRunningInitialSetup)
			{
				MusicPlayer.Instance.OnVolumePreferencesChanged();
			}
		}
	}

	/// <summary>
	/// Maps a framerate option to frames per second. "Unlimited" and anything unrecognised return
	/// -1, which Unity's targetFrameRate treats as no fixed target.
	/// </summary>
	public static int FrameRateFromOption(string value)
	{
		switch (value)
		{
		case "PrefVideoOptionFramerate30":
			return 30;
		case "PrefVideoOptionFramerate45":
			return 45;
		case "PrefVideoOptionFramerate56":
			return 56;
		case "PrefVideoOptionFramerate59":
			return 59;
		case "PrefVideoOptionFramerate60":
			return 60;
		case "PrefVideoOptionFramerate70":
			return 70;
		case "PrefVideoOptionFramerate72":
			return 72;
		case "PrefVideoOptionFramerate75":
			return 75;
		case "PrefVideoOptionFramerate100":
			return 100;
		case "PrefVideoOptionFramerate120":
			return 120;
		case "PrefVideoOptionFramerate144":
			return 144;
		case "PrefVideoOptionFramerate200":
			return 200;
		case "PrefVideoOptionFramerate240":
			return 240;
		case "PrefVideoOptionFramerate300":
			return 300;
		default:
			return -1;
		}
	}

	/// <summary>
	/// Stores the value's ToString text, which for an enum is its name; GetEnumPreference reads it
	/// back.
	/// </summary>
	public static void SetEnumPreference<T>(string key, T valueToStore)
	{
		PlayerPrefs.SetString(key, valueToStore.ToString());
	}

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	/// <summary>
	/// Returns the saved enum when the stored text is a defined name of T, otherwise the default,
	/// and logs a warning when stored text couldn't be used. Enum.IsDefined throws if T isn't an
	/// enum type, and combined flag text such as "A, B" is not a single defined name, so it falls
	/// back.
	/// </summary>
	public static T GetEnumPreference<T>(string key, T defaultValue)
	{
		if (PlayerPrefs.HasKey(key))
		{
			string storedValue = PlayerPrefs.GetString(key);
			if (Enum.IsDefined(typeof(T), storedValue))
			{
				return (T)Enum.Parse(typeof(T), storedValue);
			}
			UnityEngine.Debug.LogWarning("Could not parse stored value " + storedValue + " into type " + typeof(T));
			return defaultValue;
		}
		return defaultValue;
	}

	/// <summary>
	/// Maps the stored minutes text to an int. "On" maps to 5, and Off or any unknown value maps to
	/// 0.
	/// </summary>
	public static int IntervalForAutosaveOption(string autosaveOption)
	{
		switch (autosaveOption)
		{
		case "3":
			return 3;
		case "5":
			return 5;
		case "10":
			return 10;
		case "15":
			return 15;
		case "20":
			return 20;
		case "30":
			return 30;
		case "40":
			return 40;
		case "50":
			return 50;
		case "60":
			return 60;
		case "On":
			return 5;
		default:
			return 0;
		}
	}

	/// <summary>
	/// "1x", Auto and any unknown value all give 1.
	/// </summary>
	public static float ScalingForVideoOption(string scalingOption)
	{
		switch (scalingOption)
		{
		case "0_50x":
			return 0.5f;
		case "0_75x":
			return 0.75f;
		case "1_25x":
			return 1.25f;
		case "1_50x":
			return 1.5f;
		case "1_75x":
			return 1.75f;
		case "2x":
			return 2f;
		case "2_25x":
			return 2.25f;
		case "2_50x":
			return 2.5f;
		case "2_75x":
			return 2.75f;
		case "3x":
			return 3f;
		default:
			return 1f;
		}
	}
}
