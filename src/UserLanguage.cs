/// <summary>
/// Selectable user languages: None at 0, DefaultEnglish at 1, then the others.
/// </summary>
public enum UserLanguage
{
	None,
	DefaultEnglish,
	French,
	Italian,
	German,
	Spanish,
	SimplifiedChinese,
	Russian,
	Polish,
	PortugueseBrazil,
	PortugueseEuropean,
	Swedish,
	Dutch
}
