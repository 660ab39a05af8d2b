public enum RecipeCategory
{
	/// <summary>
	/// DefaultItem is zero and is therefore the default category.
	/// </summary>
	DefaultItem,
	Research,
	Upgrade,
	Agent,
	Utility,
	ResearchPurchase,
	Trigger,
	// Appended so the codes above stay.
	Building
}
