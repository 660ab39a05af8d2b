/// <summary>
/// Stores one value from several enum families as an int plus an EnumType tag, so one slot can hold
/// an item, natural resource, building, structure, farming action or cursor tool. The Set methods
/// and LoadObject write both fields. The GetAs methods cast the int back without checking the tag,
/// so a result only means something when type matches. GetAsObject and GetSprite branch on the tag
/// to rebuild the typed value or pick its icon.
/// </summary>
public class EnumObject {

	private int _enumValue;
	private EnumType _type;

	/// <summary>
	/// Item and NaturalResource both store ItemType values; only the tag differs, and that tag
	/// decides which sprite GetSprite returns.
	/// </summary>
	public void SetItem(ItemType t) {
		this._enumValue = (int) t;
		this._type = EnumType.Item;
	}

	public void SetNaturalResource (ItemType t)
	{
		this._enumValue = (int) t;
		this._type = EnumType.NaturalResource;
	}

	public void Set(BuildingType t) {
		this._enumValue = (int) t;
		this._type = EnumType.Building;
	}

	public void Set(StructureType t)
	{
		this._enumValue = (int)t;
		this._type = EnumType.Structure;
	}

	public void Set(FarmingAction t)
	{
		this._enumValue = (int)t;
		this._type = EnumType.FarmingTool;
	}

	public void Set(CursorTool t)
	{
		this._enumValue = (int)t;
		this._type = EnumType.CursorTool;
	}

	public EnumType type
	{
		get
		{
			return this._type;
		}
	}

	public ItemType GetAsItem()
	{
		return (ItemType) this._enumValue;
	}

	public BuildingType GetAsBuilding()
	{
		return (BuildingType)this._enumValue;
	}

	public StructureType GetAsStructure()
	{
		return (StructureType)this._enumValue;
	}

	public FarmingAction GetAsFarmingAction()
	{
		return (FarmingAction)this._enumValue;
	}

	public CursorTool GetAsCursorTool()
	{
		return (CursorTool)this._enumValue;
	}

	public void Clear() {
		this._enumValue = (int) 0;
		this._type = EnumType.None;
	}

	public bool IsAssigned() {
		return this._type != EnumType.None;
	}

	/// <summary>
	/// Matching uses the exact runtime type of the boxed value. Null clears the object. A value of
	/// any other type leaves the current contents unchanged.
	/// </summary>
	public void LoadObject(object obj) {
		if (null == obj) {
			this._enumValue = 0;
			this._type = EnumType.None;
			return;
		}

		if (obj.GetType() == typeof(ItemType)) {
			ItemType value = (ItemType) obj;
			this._enumValue = (int) value;
			this._type = EnumType.Item;
			return;
		}

		if (obj.GetType() == typeof(BuildingType)) {
			BuildingType value = (BuildingType) obj;
			this._enumValue = (int) value;
			this._type = EnumType.Building;
			return;
		}

		if (obj.GetType() == typeof(StructureType))
		{
			StructureType value = (StructureType)obj;
			this._enumValue = (int)value;
			this._type = EnumType.Structure;
			return;
		}

		if (obj.GetType() == typeof(FarmingAction))
		{
			FarmingAction value = (FarmingAction)obj;
			this._enumValue = (int)value;
			this._type = EnumType.FarmingTool;
			return;
		}

		if (obj.GetType() == typeof(CursorTool))
		{
			CursorTool value = (CursorTool)obj;
			this._enumValue = (int)value;
			this._type = EnumType.CursorTool;
			return;
		}
	}

	public object GetAsObject() {
		// NaturalResource comes back as a plain ItemType. Passing that to LoadObject turns it into
		// Item.
		if (EnumType.Item == this._type || EnumType.NaturalResource == this._type) {
			return (ItemType) this._enumValue;
		}

		if (EnumType.Building == this._type) {
			return (BuildingType) this._enumValue;
		}

		if (EnumType.Structure == this._type)
		{
			return (StructureType) this._enumValue;
		}

		if (EnumType.FarmingTool == this._type)
		{
			return (FarmingAction) this._enumValue;
		}

		if (EnumType.CursorTool == this._type)
		{
			return (CursorTool)this._enumValue;
		}

		// None, or any other tag, gives null.
		return null;
	}

	public override string ToString() {
		// Only the raw int is printed and the tag is left out, so values from different families
		// can print the same.
		return string.Format("[EnumObject: value={0}]", this._enumValue);
	}

	public UnityEngine.Sprite GetSprite() {
		if (type == EnumType.Item) {
			return IconManager.SpriteForItem (GetAsItem ());
		}

		if (type == EnumType.NaturalResource) {
			return IconManager.SpriteForNaturalResource (GetAsItem ());
		}

		if (type == EnumType.Building) {
			return IconManager.SpriteForBuilding (GetAsBuilding ());
		}

		if (type == EnumType.Structure) {
			return IconManager.SpriteForStructure (GetAsStructure ());
		}

		if (type == EnumType.FarmingTool) {
			return IconManager.SpriteForFarmAction(GetAsFarmingAction());
		}

		if (type == EnumType.CursorTool) {
			return IconManager.SpriteForCursorTool(GetAsCursorTool());
		}

		return null;
	}
}
