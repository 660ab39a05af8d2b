/// <summary>
/// Holds the starting setup for a game: its localization key, base level, starting resources and
/// research, and purchased chunk coordinates. The setup can be copied to and from other instances,
/// or loaded from presets looked up in Data.Instance.startConditions by their integer value.
/// </summary>
[System.Serializable]
public class StartConditions
{
	/// <summary>
	/// Excluded from serialization.
	/// </summary>
	[System.NonSerialized]
	public int id;

	public string localizationKey;

	public int baseLevel;

	public ItemList startingResources;

	public ItemList startingResearch;

	public System.Collections.Generic.List<Coord> purchasedCoords;

	public StartConditions(int id)
	{
		this.id = id;
		startingResearch = new ItemList();
		startingResources = new ItemList();
		purchasedCoords = new System.Collections.Generic.List<Coord>();
	}

	public void Reset()
	{
		id = 0;
		localizationKey = null;
		baseLevel = 0;
		startingResources.Clear();
		startingResearch.Clear();
		purchasedCoords.Clear();
	}

	public StartConditions GetData()
	{
		return FileManager.DeepCopy(this);
	}

	/// <summary>
	/// Clears first, so the lists end up holding only other's entries, added into this object's own
	/// lists.
	/// </summary>
	public void LoadFromData(StartConditions other)
	{
		Reset();
		id = other.id;
		localizationKey = other.localizationKey;
		baseLevel = other.baseLevel;
		startingResearch.AddList(other.startingResearch);
		startingResources.AddList(other.startingResources);
		purchasedCoords.AddRange(other.purchasedCoords);
	}

	public void LoadPreset(StartState preset)
	{
		// If no preset matches, an error is logged and the current values stay unchanged.
		if (Data.Instance.startConditions.TryGetValue((int)preset, out var value))
		{
			LoadFromData(value);
		}
		else
		{
			UnityEngine.Debug.LogError("NO START CONDITIONS FOUND FOR PRESET " + preset);
		}
	}

	public bool HasPurchasedChunk(Coord c)
	{
		if (purchasedCoords == null || purchasedCoords.Count == 0)
		{
			return false;
		}
		return purchasedCoords.Contains(c);
	}

	public void SetAsCustom()
	{
		id = 5;
		localizationKey = "Custom";
	}
}
