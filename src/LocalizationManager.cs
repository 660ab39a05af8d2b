using System;
using System.Collections.Generic;
using System.Globalization;
using FullSerializer;
using UnityEngine;

/// <summary>
/// Turns localization keys into text of the chosen language. Each language is a file
/// Resources/Localization/&lt;code&gt;.json holding LocalizationItems (Key and Value pairs); a
/// language without a file has no values, so TextDisplay falls back to English.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
	private const string LanguageFolder = "Localization";

	private static LocalizationManager instance;

	private static Dictionary<string, string> englishValues;

	// Null until a language is loaded: lookups use English until then.
	private static Dictionary<string, string> currentValues;

	private static CultureInfo currentCulture = CultureInfo.InvariantCulture;

	public static LocalizationManager Instance => instance;

	/// <summary>
	/// Number formats of the current language.
	/// </summary>
	public CultureInfo cultureInfo => currentCulture;

	private void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Loads the language that the language preference names.
	/// </summary>
	public void LoadCurrentLanguage()
	{
		string code = Preferences.ValueForKey("PrefInterfaceKeyLanguage");
		UserLanguage language = LanguageForCode(code);
		code = LanguageCode(language);
		currentValues = language == UserLanguage.DefaultEnglish ? EnglishValues : LoadLanguageFile(code);
		currentCulture = CultureForCode(code);
		Debug.Log("Loaded language " + code + " with " + currentValues.Count + " values");
	}

	/// <summary>
	/// The text for the key in the current language, or null when that language has none.
	/// </summary>
	public static string LocalizedValueForKey(string key)
	{
		string value;
		if ((currentValues ?? EnglishValues).TryGetValue(key, out value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// The English text for the key, or null when there is none.
	/// </summary>
	public static string EnglishValueForKey(string key)
	{
		string value;
		if (EnglishValues.TryGetValue(key, out value))
		{
			return value;
		}
		return null;
	}

	public static bool HasLocalizedValueForKey(string key)
	{
		return key != null && LocalizedValueForKey(key) != null;
	}

	/// <summary>
	/// Search match: whether the text holds the searched text, ignoring case and accents, by the
	/// rules of the current language.
	/// </summary>
	public static bool Contains(string text, string searchedText)
	{
		if (text == null || searchedText == null)
		{
			return false;
		}
		CompareOptions options = CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace;
		return currentCulture.CompareInfo.IndexOf(text, searchedText, options) >= 0;
	}

	/// <summary>
	/// The code that the language preference stores for a language (Preferences'
	/// PrefInterfaceOptionLanguage values); no language counts as English.
	/// </summary>
	public static string LanguageCode(UserLanguage language)
	{
		switch (language)
		{
		case UserLanguage.French:
			return "fr";
		case UserLanguage.Italian:
			return "it";
		case UserLanguage.German:
			return "de";
		case UserLanguage.Spanish:
			return "es";
		case UserLanguage.SimplifiedChinese:
			return "zh-CN";
		case UserLanguage.Russian:
			return "ru";
		case UserLanguage.Polish:
			return "pl";
		case UserLanguage.PortugueseBrazil:
			return "pt-BR";
		case UserLanguage.PortugueseEuropean:
			return "pt";
		case UserLanguage.Swedish:
			return "sv";
		case UserLanguage.Dutch:
			return "nl";
		default:
			return "en";
		}
	}

	/// <summary>
	/// The language of a stored code; an unknown code is English.
	/// </summary>
	public static UserLanguage LanguageForCode(string code)
	{
		foreach (UserLanguage language in Enum.GetValues(typeof(UserLanguage)))
		{
			if (language != UserLanguage.None && LanguageCode(language) == code)
			{
				return language;
			}
		}
		return UserLanguage.DefaultEnglish;
	}

	private static Dictionary<string, string> EnglishValues
	{
		get
		{
			if (englishValues == null)
			{
				englishValues = LoadLanguageFile(LanguageCode(UserLanguage.DefaultEnglish));
			}
			return englishValues;
		}
	}

	private static Dictionary<string, string> LoadLanguageFile(string code)
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		TextAsset textAsset = Resources.Load<TextAsset>(LanguageFolder + "/" + code);
		if (textAsset == null)
		{
			Debug.LogWarning("No localization file for language " + code);
			return values;
		}
		object deserialized = null;
		fsResult result = new fsSerializer().TryDeserialize(fsJsonParser.Parse(textAsset.text), typeof(LocalizationItems), ref deserialized);
		LocalizationItems items = deserialized as LocalizationItems;
		if (result.Failed || items == null || items.items == null)
		{
			Debug.LogError("Could not read the localization file for language " + code);
			return values;
		}
		foreach (LocalizationItem item in items.items)
		{
			if (!string.IsNullOrEmpty(item.Key) && item.GetValue() != null)
			{
				values[item.Key] = item.GetValue();
			}
		}
		return values;
	}

	private static CultureInfo CultureForCode(string code)
	{
		try
		{
			return CultureInfo.GetCultureInfo(code);
		}
		catch (CultureNotFoundException)
		{
			return CultureInfo.InvariantCulture;
		}
	}
}
