/*
 * Holds the shared behavior of a structure placed on the grid, plus many static lookups that
 * answer per-type questions (cursor style, overlay layer, nav path type, anchors, power, delete
 * compatibility), mostly by reading the default structure definitions. An instance is configured
 * by LoadDef. LoadDef is reached either from LoadFromData when a save is loaded or from
 * OnCreatedFromCursor when the player places a structure. FinalizeLoadFromData then recomputes
 * neighbor metadata once loading is done. Rendering uses either a shared mesh instancer handle or
 * a child GameObject that copies the prefab mesh, and SetVisible, CreateRender,
 * ApplyFacingDirToRender and RemoveFromGame each check which of the two is live.
 */
using System.Collections.Generic;
using UnityEngine;
[SelectionBase]
public class Structure : WorldEntity
{

	// serialized members
	[System.NonSerialized]public StructureType type;
	public Block block; // tracks the block this structure is associated with
	public NavData cachedNavNode;
	/// <summary>
	/// Global direction the structure faces. Rotate changes it, and it maps global edge and anchor
	/// directions into the structure's local frame.
	/// </summary>
	[System.NonSerialized]public int facingDir;
	[System.NonSerialized]public float worldHeight; // refers to the world height of the structure block
	/// <summary>
	/// Awake sets this to true.
	/// </summary>
	[System.NonSerialized] public bool isAdjacentTransferAllowed;
	/// <summary>
	/// Copied from the scripted definition in LoadDef when one is registered for the type;
	/// otherwise left unchanged.
	/// </summary>
	[System.NonSerialized]public WaterPermeability waterPermeability;
	/// <summary>
	/// Optional logic component. When it is null, IsActive reports true and the load, paste, save
	/// and removal steps skip the logic part.
	/// </summary>
	public LogicStructure logicStructure;
	#region CursorVariation
	/// <summary>
	/// Among the types handled here, LoadDef creates this only for SignPost. When it is null, label
	/// saving, pasting, double-click editing and the label overlay are all skipped.
	/// </summary>
	public PropertyItem<string> label;
	#endregion
	#region LinkageMetadata
	/// <summary>
	/// ClearAllEntityLinks detaches this structure from each building listed here and then empties
	/// the list; HighlightAllEntityLinks highlights each one.
	/// </summary>
	public List<Building> dynamicLinkedBuildings;
	#endregion

	#region debugging
	/// <summary>
	/// Assigned only by AddEditorLog, whose calls exist only when its conditional symbol is
	/// defined.
	/// </summary>
	public DataLog dataLog;
	/// <summary>
	/// Found among child objects in LoadDef, for DecorativeLantern only.
	/// </summary>
	[System.NonSerialized]public Light attachedLight;
	#endregion

	#region PublicNonSerialized
	/// <summary>
	/// Built in LoadDef only for RailPowered, with a single rotational power entry.
	/// </summary>
	public Dictionary<ItemType, ProgressValue> progressValues;
	/// <summary>
	/// Derived from the block's height by CalcOverlayLayer, so it goes stale unless that method is
	/// called again after the block changes.
	/// </summary>
	[System.NonSerialized]public StructureOverlayLayer overlayLayer;
	/// <summary>
	/// Taken from the scripted definition's overlay layer in LoadDef.
	/// </summary>
	[System.NonSerialized]public StructureOverlayLayer pathTypeLayer;
	#endregion

    #region Structure
    GameManager gm {
		get {
			return GameManager.Instance;
		}
	}

	protected override void Awake() {
		base.Awake();
		isAdjacentTransferAllowed = true;
	}

	public void CalcOverlayLayer() {
		overlayLayer = GridPos.OverlayLayerForGridHeight(block.Position.y);
	}

    /// <summary>
    /// A structure with no logic, or with logic that has no active state, counts as active;
    /// otherwise the result follows that state's current value.
    /// </summary>
    public override bool IsActive() {
		if (logicStructure == null) {
			return true;
		}
		if (logicStructure.activeState == null) {
			return true;
		}
		return logicStructure.activeState.value;
	}


	#region Cursor

	/// <summary>
	/// True for every type IsConnector accepts and for the listed logic, sensor, belt, pipe and
	/// rail types; all other types return false.
	/// </summary>
	public static bool UseBlockCursorForPreview(StructureType t) {
		if (IsConnector(t)) {
			return true;
		}
		switch (t) {
			case StructureType.OneWay:
			case StructureType.AgentTrigger:
			case StructureType.RailSwitch:
			case StructureType.ChuteLoader:
			case StructureType.ConveyorBelt:
			case StructureType.WaterSensor:
			case StructureType.PlayerToggleSensor:
			case StructureType.LogicGate:
			case StructureType.ManaPipe:
			case StructureType.SteamPipe:
			case StructureType.RailPowered:
			case StructureType.RailStop:
			case StructureType.LogicFunctionSet:
			case StructureType.LogicFunctionGate:
			case StructureType.LogicFunctionTimer:
			case StructureType.LogicFunctionDelta:
			case StructureType.LogicFunctionPusher:
			case StructureType.LogicFunctionCounter:
			case StructureType.LogicFunctionMath:
			case StructureType.InventorySensor:
			case StructureType.Sorter:
			case StructureType.Pusher:
			case StructureType.Grabber:
			case StructureType.ConveyorBeltCloth:
			case StructureType.ConveyorBeltMagic:
			case StructureType.Splitter:
			case StructureType.LogicFunctionNumber:
			case StructureType.Blocker:
			case StructureType.Filter:
			case StructureType.OmniPipe:
			case StructureType.WaterPipe:
			return true;
			default: return false;
		}
	}

	/// <summary>
	/// Only PathGate has a dedicated preview prefab, read from its default definition; every other
	/// type returns null.
	/// </summary>
	public static GameObject SpecifiedPreviewPrefab(StructureType t) {
		switch (t) {
			case StructureType.PathGate:
			return Data.Instance.defaultStructureDefs[t].prefab;
			default:
			return null;
		}
	}

	public virtual void Initialize() {}

	#endregion

	/// <summary>
	/// Converts the integer global facing into a MoveDir through GridPos.
	/// </summary>
	public MoveDir facingMoveDir {
		get{
			return GridPos.MoveDirForGlobalDir(facingDir);
		}
	}

	#region PathMetadata
	/// <summary>
	/// A type with no center path type can share its block with paths. An unwalkable type can share
	/// only if its fill is a partial or steep ramp. Any other path type, such as Rail, returns
	/// false.
	/// </summary>
	public static bool CanSupportPathsInSameBlock(StructureType type) {

		NavPathType pathType = PathTypeForStructure(type);
        if (pathType == NavPathType.None) {
            return true;
        }
        if (pathType == NavPathType.Unwalkable) {
            GroundFillState fillState = FillStateForStructure(type);
			return fillState == GroundFillState.PartialRamp || fillState == GroundFillState.SteepRamp;
        }
        return false;
	}

	/// <summary>
	/// Mana producers, consumers, pipes and Resistor map to Mana, and each pipe/connector pair maps
	/// to its own Omni, Water or Steam layer. MineShaft maps to Mining; everything else maps to
	/// None.
	/// </summary>
	public static StructureOverlayLayer OverlayLayerForStructure(StructureType type) {
		switch (type) {
			case StructureType.ManaPipe:
			case StructureType.ManaConsumer:
			case StructureType.ManaProducer:
			case StructureType.ManaDiffuser:
			case StructureType.ManaInfuser:
			case StructureType.FireConsumer:
			case StructureType.WaterConsumer:
			case StructureType.EarthConsumer:
			case StructureType.AirConsumer:
			case StructureType.Resistor:
				return StructureOverlayLayer.Mana;
			case StructureType.OmniPipe:
			case StructureType.OmniConnector:
				return StructureOverlayLayer.Omni;
			case StructureType.WaterPipe:
			case StructureType.WaterConnector:
				return StructureOverlayLayer.Water;
			case StructureType.SteamPipe:
			case StructureType.SteamConnector:
				return StructureOverlayLayer.Steam;
			case StructureType.MineShaft:
				return StructureOverlayLayer.Mining;
			default:
				return StructureOverlayLayer.None;
		}
	}
	#endregion

	#region pathtype
	/// <summary>
	/// Rails, found by center path type, and Chute use a cursor with a specified path direction.
	/// </summary>
	public static bool UsesSpecifiedPathDirCursor (StructureType type) {
        if (IsRail(type)) {
            return true;
        }
		if (type == StructureType.Chute) {
			return true;
		}
		return false;
    }

    /// <summary>
    /// First checks the center path type (Rail or ConveyorBelt), then the explicit list of types; a
    /// type matching neither returns false.
    /// </summary>
    public static bool UsesDraggablePathCursor(StructureType type) {
		
		switch(PathTypeForStructure(type)) {
			case NavPathType.Rail:
			case NavPathType.ConveyorBelt:
			return true; 
		}
        switch(type) {
			case StructureType.Road:
			case StructureType.PathGate:
			case StructureType.FootPath:
			case StructureType.MineShaft:
			return true;
		}
		return false;
    }
	#endregion

	/// <summary>
	/// Public entry for loading a saved structure; subclasses customize through the protected
	/// LoadFromData.
	/// </summary>
	public void PerformLoadFromData (StructureData data) {
		LoadFromData(data);
    }

    /// <summary>
    /// Applies copied settings in this order: subclass PasteData, the logic component, the label,
    /// then a display refresh. LoadDef is not called here, so a label is set only if one already
    /// exists on this structure.
    /// </summary>
    public void PerformPasteData (StructureData data) {
        PasteData(data);
        if (logicStructure != null) {
            logicStructure.PasteData(data);
        }
		string label;
		if (data.TryGetString("label", out label)) {
			if (this.label != null) {
				this.label.InitializeValue(label);
			}
		}
		UpdateDisplay();
    }

	/// <summary>
	/// LoadDef must run first because it sets the type and, for SignPost, creates the label that
	/// the lines below fill. Moving it later would lose saved labels.
	/// </summary>
	protected virtual void LoadFromData(StructureData data) {
		LoadDef(data.structureType);
        if (logicStructure != null) {
            logicStructure.LoadFromData(data);
        }
        string label;
		if (data.TryGetString("label", out label)) {
			if (this.label != null) {
				this.label.InitializeValue(label);
			}
		}
	}

	/// <summary>
	/// Empty hook for subclass paste settings; it runs before the logic and label steps.
	/// </summary>
	protected virtual void PasteData(StructureData data) {
	}

	/// <summary>
	/// Second loading phase: neighbor metadata is recomputed first, then the logic component
	/// finalizes, then the display refreshes.
	/// </summary>
	public virtual void FinalizeLoadFromData() {
		CalcNeighborMetadata();
		if (logicStructure != null) {
			logicStructure.FinalizeLoadFromData();
		}
		UpdateDisplay();
	}

	/// <summary>
	/// Both overloads store the logic component and point its entity back at this structure, so the
	/// logic code can reach its owner.
	/// </summary>
	protected void InitLogic() {
		InitLogic (new LogicStructure());
	}
	protected void InitLogic(LogicStructure s) {
		logicStructure = s;
		logicStructure.entity = this;
	}

	/// <summary>
	/// Sets the type, copies values from the scripted definition if one is registered, then adds
	/// type-specific extras (lantern light, rotational power progress, sign label, signal tag
	/// filter). ConfigureDisplay runs last, so overrides see all of this already in place.
	/// </summary>
	protected virtual void LoadDef(StructureType typeToAssign) {
		type = typeToAssign;
		ScriptableStructureDef scriptedDef;
		if (Data.Instance.defaultStructureDefs.TryGetValue(type, out scriptedDef)) {
			waterPermeability = scriptedDef.waterPermeability;
			pathTypeLayer = scriptedDef.overlayLayer;
		}
		if (type == StructureType.DecorativeLantern) {
			attachedLight = base.gameObject.GetComponentInChildren<Light>();
			if (null != attachedLight) {
				// The lantern light follows the user's object-light preference at the time of
				// loading.
				attachedLight.enabled = Preferences.IsShowingObjectLights;
			}
		}
		if (type == StructureType.RailPowered) {
			progressValues = new Dictionary<ItemType, ProgressValue>();
			ProgressValue newVal = new ProgressValue(ItemType.UtilityRotationalPower);
			progressValues[ItemType.UtilityRotationalPower] = newVal;
			// Flips of this value are routed to OnProgressValueFlipped, which subclasses can
			// override.
			newVal.onValueFlippedDelegate += OnProgressValueFlipped;
			// A Rail also keeps a direct reference to this same ProgressValue object.
			if (this is Rail) {
				(this as Rail).rotationalPowerProgress = newVal;
			}
		}
		if (type == StructureType.SignPost) {
			label = new PropertyItem<string>();
		}
		// Only TrainStop, InventorySensor and AgentTrigger logic blocks get a signal tag filter,
		// which reports changes through OnPropertyChanged.
		if (this is LogicBlockStructure) {
			LogicBlockStructure lb = this as LogicBlockStructure;
			if (type == StructureType.TrainStop ||
				type == StructureType.InventorySensor ||
				type == StructureType.AgentTrigger) {
				lb.signalTagFilter = new PropertyItem<string> (OnPropertyChanged);
			}
		}
		ConfigureDisplay();
	}

	protected virtual void OnProgressValueFlipped(ProgressValue v) {
		
	}

	protected virtual void ConfigureDisplay() {
	}

	/// <summary>
	/// Writes the facing, the type, the logic data and the label into the record. The label is
	/// written only when non-empty, so an empty label reads back as absent.
	/// </summary>
	public virtual void GetData(StructureData d) {
		d.facingDir = facingDir;
		d.structureType = type;
		if (logicStructure != null) {
			logicStructure.GetData(d);
		}
		if (label != null) {
			if (!string.IsNullOrEmpty(label.value)) {
				d.AddProperty("label", label.value);
			}
		}
	}

	public static bool IsNonDirectionalPipe(StructureType t) {
		return false;
	}

	#region Render
	/// <summary>
	/// Showing rebuilds the render through CreateRender. Hiding destroys the child mesh object and
	/// removes the instance handle, then nulls both so later checks see no render.
	/// </summary>
	public override void SetVisible(bool visibilityState) {
		base.SetVisible(visibilityState);
		if (visibilityState) {
			CreateRender();
		} else {
			if (null != attachedMeshRender) {
				Destroy(attachedMeshRender);
			}
			attachedMeshRender = null;
			if (instanceHandle != null) {
				instanceHandle.Remove();
			}
			instanceHandle = null;
		}
	}
	#endregion

	/// <summary>
	/// Returns without changes when the type has no mesh instancer. Otherwise it clears outlines
	/// and any previous render, then builds either an instance handle at the block's world position
	/// using the facing in radians, or a child GameObject.
	/// </summary>
	public void CreateRender() {
		MeshInstancer i = RenderManager.Instance.MeshInstancerForStructure(type);
		if (i == null) {
			return;
		}
		ClearOutlines();
		if (null != attachedMeshRender) {
			Destroy (attachedMeshRender);
		}
		attachedMeshRender = null;
		if (instanceHandle != null) {
			instanceHandle.Remove();
		}
		instanceHandle = null;
		if (RenderManager.Instance.useMeshInstancing) {
			instanceHandle = new InstanceHandle();
			instanceHandle.AddData(i, block.Position.WorldVector, GridData.RadiansForDir(facingDir));
		} else {
			// The fallback path shares the prefab's first child mesh and material references
			// instead of instantiating the prefab.
			GameObject p = Data.Instance.defaultStructureDefs[type].prefab;
			MeshRenderer prefabMesh = p.GetComponentInChildren<MeshRenderer>();
			MeshFilter prefabFilter = p.GetComponentInChildren<MeshFilter>();
			attachedMeshRender = new GameObject();
			attachedMeshRender.transform.SetParent (transform);
			attachedMeshRender.transform.position = block.Position.WorldVector;
			attachedMeshRender.transform.rotation = GridData.RotationForDir(facingDir);
			MeshRenderer newRender = attachedMeshRender.AddComponent<MeshRenderer>();
			MeshFilter newFilter = attachedMeshRender.AddComponent<MeshFilter>();
			newFilter.sharedMesh = prefabFilter.sharedMesh;
			newRender.sharedMaterial = prefabMesh.sharedMaterial;
		}
	}

	/// <summary>
	/// True for any non-terrain type while the menu is in an overlay state, and always true for
	/// overlay-category types and pipes.
	/// </summary>
	public static bool IgnoreCurrentFoundation(StructureType type) {

		ScriptableStructureDef def = Data.GetStructureDefDefault(type);
		if (def.overlayLayer != StructureOverlayLayer.Terrain) {
        	if (Menu.Instance.IsInOverlayState()) {
				return true;
			}
		}
		if (def.category == StructureCategory.Overlay) {
			return true;
		} 
		if (IsPipe(type)) {
			return true;
		}
		return false;
	}

	public virtual GroundFillState FillState() {
		return FillStateForStructure(type);
	}

	

	/// <summary>
	/// Reads the fill state from the default definition. The instance FillState is virtual and can
	/// differ; this static version cannot.
	/// </summary>
	public static GroundFillState FillStateForStructure(StructureType type) {
		return Data.GetStructureDefDefault(type).fillState;
	}
	public static bool IsPipe(StructureType type) {
        switch (type) {
            
            case StructureType.ManaPipe:
            
            case StructureType.OmniPipe:
						
            case StructureType.SteamPipe:
						
            case StructureType.WaterPipe:
			return true;

            default:
			return false;
        }
    }
	/// <summary>
	/// None is rejected before the definition lookup, so it never reaches the dictionary.
	/// </summary>
	public static bool UsesBlockCursor(StructureType type) {
		if (type == StructureType.None) {
			return false;
		}
		return Data.Instance.defaultStructureDefs[type].usesBlockCursor;
	}

	/// <summary>
	/// Placement order: LoadDef through OnCreatedFromCursor, then the terrain texture update for
	/// the position, then a display refresh.
	/// </summary>
	public void PerformCreateFromCursor (StructureType typeToAssign) {
		OnCreatedFromCursor (typeToAssign);
		OnWorldPositionChanged();
		UpdateDisplay();
	}

	protected virtual void OnCreatedFromCursor(StructureType typeToAssign) {
		LoadDef(typeToAssign);
	}

	/// <summary>
	/// The center path type drives IsRail, IsConveyorBelt, IsCenterNavigable and the cursor
	/// choices; the top path type is used in edge heights.
	/// </summary>
	public static NavPathType PathTypeForStructure(StructureType structure) {
		return Data.Instance.defaultStructureDefs[structure].navTypeForCenter; 
	}

	public static NavPathType PathTypeForStructureTop(StructureType structure) {
		return Data.Instance.defaultStructureDefs[structure].navTypeForTop;
	}

	public static bool IsCenterNavigable(StructureType structure) {
		return (PathTypeForStructure(structure) != NavPathType.Unwalkable);
	}

	/// <summary>
	/// Only MineShaft is placed with an offset, the one averaged from the terrain.
	/// </summary>
	public static OffsetType GetPlacementOffset(StructureType t) {
		switch (t) {
			case StructureType.MineShaft:
			return OffsetType.TerrainAverage;
			default:
			return OffsetType.None;
		}
	}

	/// <summary>
	/// Full-height stairs and ramps offset navigation to the block maximum and their half variants
	/// to half a block; all other types have no offset.
	/// </summary>
	public static OffsetType GetNavOffset(StructureType type) {
		switch (type) {
			case StructureType.Stairs:
			case StructureType.SupportRamp:
			case StructureType.RoadRamp:
			return OffsetType.BlockMax;
			case StructureType.HalfStairs:
			case StructureType.HalfSupportRamp:
			case StructureType.RoadRampHalf:
			return OffsetType.BlockHalf;
			default:
			return OffsetType.None;
		}
	}

#region removal
	/// <summary>
	/// Logic is removed first, and the manager is told unless the whole game is clearing. Then the
	/// block slot matching the category (overlay, path or main) is emptied. With updateMetadata
	/// set, the instance handle is removed, highlights or chute alerts are refreshed, and the save
	/// is marked stale. Base removal runs before the GameObject is destroyed.
	/// </summary>
	public override void RemoveFromGame(bool updateMetadata) {
		if (logicStructure != null) {
			logicStructure.RemoveFromGame(updateMetadata);
		}
		if (!GameManager.isClearing) {
			BuildingManager.Instance.RemoveStructure (this);
		}
		
		if (IsOverlay(type)) {
			block.overlayStructure = null;
		} else if (IsPath(type)) {
			block.pathStructure = null;
		} else {
			block.structure = null;
		}
		if (updateMetadata) {
			if (instanceHandle != null) {
				instanceHandle.Remove();
			}
			instanceHandle = null;
			if (IsHouseMarketConnector(type)) {
                TileHighlightManager.Instance.areStaticHighlightsStale = true; // could be more fine grained
            }
			// The position is captured before the block is told about the removal.
			GridPos pos = block.Position;
			block.OnComponentRemoved();
			// Removing a chute makes the building that owns the access point at this position
			// recheck its alert state.
			if (type == StructureType.Chute) {
                AccessPoint accessPoint = NavManager.Instance.GetAccessPoint(pos);
                if (accessPoint != null) {
                    accessPoint.parentBuilding.CalcEntityAlertState();
                }
            }

			GameManager.Instance.isSaveFileStale = true;
		}
		base.RemoveFromGame (updateMetadata);
		Destroy (gameObject);
	}

	/// <summary>
	/// Looks up the type's default fill and delegates to the overload below.
	/// </summary>
	public static float LocalNavEdgeHeightForWorldDir(int edgeOrCornerIndex, StructureType structureType, int facingDir) {
		GroundFillState structureFill = FillStateForStructure(structureType);
		return LocalNavEdgeHeightForWorldDir(edgeOrCornerIndex, structureType, facingDir, structureFill);
	}

	/// <summary>
	/// Converts the global index to a local one using the facing. Full blocks with any top path
	/// type give 0.5. Steep ramps give 0 for local 0, 4 and 7, 1 for 2, 5 and 6, and 0.5 for the
	/// rest. Partial ramps give 0, 0.5 and 0.25 for the same groups. Any other fill gives 0.
	/// </summary>
	public static float LocalNavEdgeHeightForWorldDir(int edgeOrCornerIndex, StructureType structureType, int facingDir, GroundFillState structureFill) {
		int dir = GridData.LocalDirFromGlobalFacing (edgeOrCornerIndex, facingDir);
		// special cases
		if (structureFill == GroundFillState.Full && PathTypeForStructureTop(structureType) != NavPathType.None) {
            switch (dir) {
                default: return 0.5f;
            }	
        }


		if (structureFill == GroundFillState.SteepRamp) {
			switch (dir) {
				case 0:
				case 4:
				case 7:
					return 0;
			}
			switch (dir) {
				case 2:
				case 5:
				case 6:
					return 1f;
				default:
					return 0.5f;
			}
		}
		if (structureFill == GroundFillState.PartialRamp) {
			switch (dir) {
				case 0:
				case 4:
				case 7:
					return 0;
			}
			switch (dir) {
				case 2:
				case 5:
				case 6:
					return 0.5f;
				default:
					return 0.25f;
			}
		}
        return 0;
	}


	/// <summary>
	/// Uses the virtual FillState, so a subclass that overrides it changes its nav heights.
	/// </summary>
	public float NavEdgeHeightForWorldDir(int dirInt) {
		GroundFillState fillState = FillState();
		return LocalNavEdgeHeightForWorldDir(dirInt, type, facingDir, fillState);
	}

	/// <summary>
	/// Opens text input on the label with ChangeValue as the callback; structures without a label
	/// ignore double-clicks.
	/// </summary>
	public override void OnDoubleClick() {
		if (label != null) {
			Menu.Instance.numberInputPanel.ShowProperty(label.value, label.ChangeValue, isNumeric: false, "Label");
		}
	}

	
	/// <summary>
	/// IsPath, IsDefaultStructure and IsOverlay each compare the single category of the default
	/// definition, so a type satisfies at most one of them.
	/// </summary>
	public static bool IsPath(StructureType type) {
		return (Data.GetStructureDefDefault(type).category == StructureCategory.Path);
	}

	public static bool IsDefaultStructure(StructureType type) {
		return (Data.GetStructureDefDefault(type).category == StructureCategory.None);
	}
	
	public static bool IsOverlay(StructureType type) {
		return (Data.GetStructureDefDefault(type).category == StructureCategory.Overlay);
	}
	public static bool IsConnector(StructureType type) {
		switch (type) {
			case StructureType.WaterConnector:
			case StructureType.ManaConsumer:
			case StructureType.OmniConnector:
			case StructureType.SteamConnector:
			return true;
			default:
			return false;
		}
	}

	public virtual Vector3 HighlightOffset() {
		return new Vector3 (2, 0, 1);
	}

	public override string Title() {
		return TextDisplay.GetLabel(type);
	}

	#region assignments
	/// <summary>
	/// Filters are tested in the order farm, tree, mana, so an item matching several gets the
	/// first. No match returns None.
	/// </summary>
	public static StructureType SeedAcceptingStructure(ItemType type) {
		if (Item.MatchesFilterCache(type, ItemType.FilterFarmSeeds)) {
			return StructureType.FarmTile;
		}
		if (Item.MatchesFilterCache(type, ItemType.FilterTreeSeeds)) {
			return StructureType.TreePlanter;
		}
		if (Item.MatchesFilterCache(type, ItemType.FilterManaSeeds)) {
			return StructureType.ManaCollector;
		}
		return StructureType.None;
	}

	/// <summary>
	/// Reads the cached definition's hasBaseAnchor, which is derived from local anchor 9.
	/// </summary>
	public static bool HasBaseAnchor(StructureType type) {
		return Crafting.GetCachedStructureDef(type).hasBaseAnchor;
	}

	/// <summary>
	/// True when any internal anchor index is below 4. A null list, or one holding only higher
	/// indices such as 9, gives false.
	/// </summary>
	public static bool HasLateralAnchor(StructureType type) {

        List<int> anchorLocalDirs = Crafting.GetCachedStructureDef (type).internalAnchorPoints;
		if (anchorLocalDirs == null) {
			return false;
		}
        for (int i = 0; i < anchorLocalDirs.Count; i++) {
            int dirInt = anchorLocalDirs[i];
            if (dirInt < 4) {
                return true;
            }
        }
        return false;
	}
	#endregion

	#region enabled states
	/// <summary>
	/// Every type is buildable except ManaProducer and ManaDiffuser.
	/// </summary>
	public static bool IsBuildable(StructureType type) {
		switch (type) {
			case StructureType.ManaProducer:
			case StructureType.ManaDiffuser:
			return false;
		}
		return true;
	}
	

	public static bool IsEnabled(StructureType type) {
		return Crafting.GetCachedStructureDef(type).enabled;
	}
	#endregion

	/// <summary>
	/// Logic structures, farm and tree planters, mine shafts, sign posts, pipe item transmitters
	/// and omni planters are primary; a Rail is primary only when its type is RailPowered.
	/// </summary>
	public override bool IsPrimaryHighlightObject() {		
		if (logicStructure != null || this is FarmTile || this is TreePlanter || this is MineShaft || type == StructureType.SignPost || this is PipeItemTransmitter || this is OmniPlanter) {
			return true;
		}
		if (this is Rail) {
			return (this as Rail).type == StructureType.RailPowered;
		}
		return false;
	}

	public static bool CanPathConnectOnSlopes(StructureType testType) {
		switch (testType) {
			case StructureType.FootPath:
			return true;
			default:
			return false;
		}	
	}

	/// <summary>
	/// Each pipe maps to its connector (ManaPipe to ManaConsumer), and chutes and belts map to
	/// Grabber. Types without a pairing return None.
	/// </summary>
	public static StructureType PathAutoOverlayStructure(StructureType type) {
		switch (type) {
			case StructureType.WaterPipe:
			return StructureType.WaterConnector;
			case StructureType.SteamPipe:
			return StructureType.SteamConnector;
			case StructureType.ManaPipe:
			return StructureType.ManaConsumer;
			case StructureType.OmniPipe:
			return StructureType.OmniConnector;
			case StructureType.Chute:
			case StructureType.ConveyorBelt:
			case StructureType.ConveyorBeltCloth:
			case StructureType.ConveyorBeltMagic:
			return StructureType.Grabber;
			default:
			return StructureType.None;
		}
	}

	public static bool CanBePlacedMidair(StructureType type) {
		return (IsPipe(type) || IsConnector(type));
	}

	/// <summary>
	/// A None cursor matches anything. FootPath and Road match only their exact type, so a shared
	/// equivalence layer cannot widen them. All other types defer to IsDeleteCompatible.
	/// </summary>
	public static bool IsBlockRemoveFilterCompatible(StructureType cursorType, StructureType existingType) {
		if (cursorType == StructureType.None) {
			return true;
		}
		if (existingType == StructureType.FootPath || existingType == StructureType.Road) {
			return cursorType == existingType;
		}
		return IsDeleteCompatible(cursorType, existingType);
	}

	/// <summary>
	/// Equal types always match. Otherwise both types must share an equivalence layer, and sharing
	/// None does not count. For example, two different types that are both on None return false.
	/// </summary>
	public static bool IsDeleteCompatible(StructureType cursorType, StructureType existingType) {
		if (cursorType == existingType) {
			return true;
		}
		StructureEquivalenceLayer cursorLayer = Data.GetStructureDefDefault(cursorType).equivalenceLayer;
		StructureEquivalenceLayer existingLayer = Data.GetStructureDefDefault(existingType).equivalenceLayer;
		return (cursorLayer == existingLayer && cursorLayer != StructureEquivalenceLayer.None);
	}

	public static bool IsRail(StructureType s) {
		return (PathTypeForStructure(s) == NavPathType.Rail);
	}

	public static bool IsConveyorBelt(StructureType s) {
		return (PathTypeForStructure(s) == NavPathType.ConveyorBelt);
	}

	public static bool IsDirectionAgnostic(StructureType type) {
		return Data.GetStructureDefDefault(type).isDirectionAgnostic;
	}

	#region NavMetadata
	/// <summary>
	/// Returns block height plus the lower of two nav heights: the one at edgeDir + 4 and the one
	/// at the direction one rotation step back, also offset by 4. For example, y = 3 starts from 3
	/// * blockHeight before the smaller height is added.
	/// </summary>
	public float GlobalEdgeMin(int edgeDir) {
		float height = block.Position.y * GridPos.blockHeight;
		int index = edgeDir + 4;
		int neighborIndex = GridData.Rotate(edgeDir, -1) + 4;
		float boundedMin = Mathf.Min(NavEdgeHeightForWorldDir(index), NavEdgeHeightForWorldDir(neighborIndex));
		return height + boundedMin;
	}

	public virtual void OnPlayerSelected() {
	}

	public virtual MoveDir DefaultMoveDir(NavData originNode) {
        return MoveDir.None;
    }

	/// <summary>
	/// By default, the grid cell one step from this block in the hit direction.
	/// </summary>
	public virtual GridPos ActionPosForCursorHit(int cursorHitDir) {
        return block.Position.Offset(cursorHitDir);
    }
    #endregion

    #region PowerMetadata
	public static bool IsPowerProducer(StructureType type) {
		switch (type) {
			case StructureType.WaterWheel:
			return true;
			default:
			return false;
		}
	}

	/// <summary>
	/// ConveyorBelt and RailPowered consume 10; every other type, including the other belt
	/// variants, consumes 0.
	/// </summary>
	public static int PowerConsumed(StructureType type) {
		switch (type) {
			case StructureType.ConveyorBelt:
			case StructureType.RailPowered:
			return 10;
			default:
			return 0;
		}
	}

	/// <summary>
	/// Only a WaterWheel produces for a DriveShaft conduit; any other conduit type returns false.
	/// </summary>
	public bool IsPowerProducerForConduitType(StructureType conduitType) {
		switch (conduitType) {
			case StructureType.DriveShaft:
			return (type == StructureType.WaterWheel);
			default:
			return false;
		}
	}
    #endregion

    public static bool IsPhysicalItemPathStructure(StructureType type) {
		switch (type) {
			case StructureType.Chute:
			case StructureType.ConveyorBelt:
			case StructureType.ConveyorBeltCloth:
			case StructureType.ConveyorBeltMagic:
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the cached node's occupying agent only when its item type is PhysicalItemMover. A
	/// missing node, a missing agent or any other type gives null.
	/// </summary>
	public PhysicalItemMover PhysicalItemToCollect() {
        if (cachedNavNode == null || null == cachedNavNode.occupyingAgent || cachedNavNode.occupyingAgent.type != ItemType.PhysicalItemMover) {
            return null;
        }
        return cachedNavNode.occupyingAgent as PhysicalItemMover;
    }

	/// <summary>
	/// Only AgentPath structures carry a path filter; all others report None.
	/// </summary>
	public ItemType PathFilter() {
		if (this is AgentPath) {
			return (this as AgentPath).pathFilter;
		}
		return ItemType.None;
	}

	public static ItemType AssociatedElement(StructureType type) {
		switch (type) {
			case StructureType.ManaConsumer:
			return ItemType.PurifiedMana;
		}
		return ItemType.None;
	}

	public static bool CanOverrideOutlet(StructureType type) {
		switch (type) {
			case StructureType.ManaPipe:
			case StructureType.SteamPipe:
			case StructureType.Splitter:
			return true;
		}
		return false;
	}

	/// <summary>
	/// With an instance handle, its position and rotation are updated and the outlines re-rotated.
	/// With a child mesh object, only the child rotates and this transform is reset to identity, so
	/// the rotation is not applied twice. With neither, this transform itself rotates.
	/// </summary>
	public void ApplyFacingDirToRender() {
		if (instanceHandle == null) {
			if (null != attachedMeshRender) {
				attachedMeshRender.transform.rotation = GridData.RotationForDir(facingDir);
				transform.rotation = Quaternion.identity;
			} else {
				transform.rotation = GridData.RotationForDir(facingDir);
			}
		} else {
			instanceHandle.UpdatePositionAndRotation(gameObject.transform.position, GridData.RadiansForDir(facingDir));
			UpdateOutlineRotation();
		}
	}

	/// <summary>
	/// reverse steps the facing by -1 instead of +1. Direction-agnostic types keep their facing and
	/// skip the local nav update, but neighbor metadata, queued nav updates and the alert state are
	/// still recomputed.
	/// </summary>
	public override void Rotate(bool reverse) {
		if (!IsDirectionAgnostic(type)) {
			int dir = reverse ? -1 : 1;
			facingDir = GridData.Rotate(facingDir, dir);
			ApplyFacingDirToRender();
			NavManager.Instance.UpdateLocalNavDataAtPosition(block.Position);
		}
		CalcNeighborMetadata();
		BlockManager.Instance.ProcessNavUpdateQueue();
		CalcEntityAlertState();
	}

	/// <summary>
	/// The Conditional attribute removes calls to this method and Log unless the named symbol is
	/// defined at compile time.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITORZ")]
	public void AddEditorLog () {
		dataLog = gameObject.AddComponent<DataLog>();
	}
	[System.Diagnostics.Conditional("UNITY_EDITOR_X")]
	public void Log (string s) {
	}

	#region Next and Neighbors

    public virtual void ClearPipeDir(MoveDir dir) {
    }

	public virtual void RemoveNeighborPathsFacingThis() {
	}

	public virtual void CalcNeighborPathConnections() {
	}

	public virtual void UpdatePathRenders() {
	}
	#endregion

	#endregion

	public virtual void CalcNeighborMetadata () {
		
	}

	/// <summary>
	/// Neighbor paths facing this structure are removed first. For rails, a RailStop overlay on the
	/// same block is refunded and removed before the rail itself.
	/// </summary>
	public override void DeleteFromCursor() {
		RemoveNeighborPathsFacingThis();
        if (IsRail(type)) {
			if (block.overlayStructure is RailStop) {
				block.overlayStructure.RemoveAndRefund(true);
			}
        }
		RemoveAndRefund(true);
		base.DeleteFromCursor();
	}

	/// <summary>
	/// The shared refund list is cleared every time. Outside creative mode it is filled with the
	/// type's cost, that cost is added to shared storage, and the inventory panel is marked stale.
	/// The structure is removed in both cases.
	/// </summary>
	public void RemoveAndRefund(bool updateMetadata) {
		SoundManager.QueueRemoveSound(type);
		GameManager.Instance.refundItemList.Clear();
		if (!GameManager.Instance.creativeMode) {
			GameManager.Instance.refundItemList.AddList(Crafting.GetCachedStructureCost(type));
			GameManager.Instance.AddToShared(GameManager.Instance.refundItemList);
			Menu.Instance.inventoryPanel.isStale = true;
		}
		RemoveFromGame(updateMetadata);
	}

	public static bool HasInternalAnchorInLocalDir (StructureType type, int localDir) {
		return Crafting.GetCachedStructureDef(type).internalAnchorPoints.Contains(localDir);
	}

	/// <summary>
	/// Both global variants rotate the global direction into the local frame by the facing before
	/// checking the anchor list.
	/// </summary>
	public static bool HasInternalAnchorInGlobalDir (StructureType type, int globalDir, int facingDir) {
		int localDir = GridData.LocalDirFromGlobalFacing(globalDir, facingDir);
		return HasInternalAnchorInLocalDir(type, localDir);
	}

	public static bool HasExternalAnchorInLocalDir (StructureType type, int localDir) {
		return Crafting.GetCachedStructureDef(type).externalAnchorPoints.Contains(localDir);
	}

	public static bool HasExternalAnchorInGlobalDir (StructureType type, int globalDir, int facingDir) {
		int localDir = GridData.LocalDirFromGlobalFacing(globalDir, facingDir);
		return HasExternalAnchorInLocalDir(type, localDir);
	}


	#region Overlay
	/// <summary>
	/// Only while the alt menu is visible: a non-empty label is shown. When no label exists at all,
	/// a logic block's non-empty signal tag filter is shown instead.
	/// </summary>
	public override void CalcOverlayState() {
		base.CalcOverlayState();
		if (Menu.Instance.isAltMenuVisible) {
			if (label != null) {
				if (!string.IsNullOrEmpty(label.value)) {
					
					Menu.Instance.entityHighlightPanelPool.PooledObject().ShowLabelOverlay(this, label.value);
				}
			} else if (this is LogicBlockStructure && (this as LogicBlockStructure).signalTagFilter != null) {
				LogicBlockStructure sourceStructure = (this as LogicBlockStructure);
				if (!string.IsNullOrEmpty(sourceStructure.signalTagFilter.value)) {
					Menu.Instance.entityHighlightPanelPool.PooledObject().ShowLabelOverlay(this, sourceStructure.signalTagFilter.value);
				}
			}
		}
	}

	public override void ClearAllEntityLinks() {
    	base.ClearAllEntityLinks();
    	if (dynamicLinkedBuildings != null) {
	        foreach (Building linkedBuilding in dynamicLinkedBuildings) {
	            linkedBuilding.linkedStructures.RemoveChild(this, false);
	        }
	        dynamicLinkedBuildings.Clear();
	    }
    }

	public override bool IsRotatable() {
		return (!IsDirectionAgnostic(type));
	}

	public override int TargetFacingDirection() {
		return facingDir;
	}

	public override bool IsDeletable() {
		return true;
	}
	#endregion

	/// <summary>
	/// Only overlay blocks scan. The top terrain block in this column is checked, and an
	/// obstructing building there takes priority over an overlay structure.
	/// </summary>
	public virtual void ScanConnections() {
		if (block.isOverlay == true) {
			Block topBlock = BlockManager.Instance.TopTerrainBlock(block.Position.x, block.Position.z);
			if (topBlock != null) {
				Building obstruction = topBlock.obstructingBuilding;
				Structure overlay = topBlock.overlayStructure;
				if (null != obstruction) {
					TryLinkAsOverlay(obstruction);
				} else if (null != overlay) {
					TryLinkAsOverlay(overlay);
				}
			}
		}
	}

	public virtual void TryLinkAsOverlay (WorldEntity terrainEntity) {
		
	}

	/// <summary>
	/// FootPath and Road; removing either marks static tile highlights stale in RemoveFromGame.
	/// </summary>
	public static bool IsHouseMarketConnector(StructureType t) {
		switch (t) {
			case StructureType.FootPath:
			case StructureType.Road:
			return true;
		}
		return false;
	}

	public override void HighlightAllEntityLinks() {
        base.HighlightAllEntityLinks();
        if (dynamicLinkedBuildings!= null) {
            foreach (Building linkedBuilding in dynamicLinkedBuildings) {
                TileHighlightManager.HighlightExistingLink(linkedBuilding);
            }
        }
    }

    public virtual void CalcLinkageMetadata() {}


	/// <summary>
	/// Detail layer 1 is cleared and the terrain texture replaced only at the column's minimum
	/// terrain height, and only for types with a non-default texture overwrite.
	/// </summary>
	public void OnWorldPositionChanged () {
		GridPos pos = block.Position;
		if (pos.y == BlockManager.Instance.GetTerrainGlobalMinY(pos.x, pos.z)) {
			TerrainTextureType t = Data.GetStructureDefDefault(type).terrainTextureOverwrite;
			if (t != TerrainTextureType.Default) {
				TerrainManager.ClearDetailFromLayer(1, pos);
				TerrainManager.SetTerrainTexture(t, pos);
			}
		}
	}

	#region Id
	/// <summary>
	/// Uses the enum's integer value as the id, tagged as a structure.
	/// </summary>
	public static EntityId ToId(StructureType s) {
		return new EntityId((int)s, EntityType.Structure);
	}
	#endregion

	public override LogicStructure GetLogicStructure() {
		return logicStructure;
	}

	/// <summary>
	/// Without a cached nav node, the building in the neighboring cell is looked up directly.
	/// Otherwise the neighbor node, its block and that block's obstructing building are followed,
	/// and any missing link gives null.
	/// </summary>
	protected Building GetBuildingAtDir(int testDir) {
		if (cachedNavNode == null) {
			return BlockManager.Instance.TryGetBuilding(block.Position.Offset(testDir), true);
		}
		return cachedNavNode.navNeighbors[testDir]?.parentBlock?.obstructingBuilding;
	}
	#endregion
}
