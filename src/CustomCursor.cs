using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-game cursor: what it points at (highlightedTarget), what is selected, and the actions
/// the two buttons perform. primaryAction is the assigned tool or build action (selecting by
/// default); secondaryAction commands the selection toward the highlighted target. Each frame it
/// reads the input, finds the target under the mouse, re-assesses the actions when the target
/// changes and refreshes the previews and the interface.
/// </summary>
public class CustomCursor : MonoBehaviour
{
	/// <summary>
	/// Item types of a transfer ordered with the cursor, in the order they were chosen.
	/// </summary>
	public class ItemTypeList
	{
		public readonly HashSet<ItemType> hashSet = new HashSet<ItemType>();

		private readonly List<ItemType> orderedItems = new List<ItemType>();

		public int Count => orderedItems.Count;

		public ItemType ItemAtIndex(int index)
		{
			return orderedItems[index];
		}

		public void Add(ItemType t)
		{
			if (hashSet.Add(t))
			{
				orderedItems.Add(t);
			}
		}

		public void Clear()
		{
			hashSet.Clear();
			orderedItems.Clear();
		}
	}

	// Farthest the cursor's ray looks for terrain, in world units.
	private const float MaxRayDistance = 400f;

	private const float RayStep = 0.1f;

	// How close to the ray an agent has to be to be pointed at.
	private const float AgentHitRadius = 0.5f;

	private const int MaxToolRadius = 5;

	public UserInput userInput;

	public CursorPreview cursorPreview;

	[System.NonSerialized]
	public CursorTarget highlightedTarget;

	[System.NonSerialized]
	public GridPos highlightedActionPos;

	[System.NonSerialized]
	public CursorTargetGroup selectedWorldEntities;

	[System.NonSerialized]
	public CursorTargetGroup highlightedWorldEntities;

	[System.NonSerialized]
	public CursorAction primaryAction;

	[System.NonSerialized]
	public CursorAction secondaryAction;

	/// <summary>
	/// The preview type and result of the action that decides the cursor's look (TargetingAction).
	/// </summary>
	[System.NonSerialized]
	public PreviewType displayedPreviewType;

	[System.NonSerialized]
	public SelectionResult displayedSelectionResult;

	[System.NonSerialized]
	public SelectionResult primarySelectionResult;

	[System.NonSerialized]
	public ItemTypeList transferItemTypes;

	/// <summary>
	/// Facing of what is placed next; cursorDir is the player's choice, derivedPlacementDir what an
	/// action made of it for the current target.
	/// </summary>
	[System.NonSerialized]
	public int cursorDir;

	[System.NonSerialized]
	public int derivedPlacementDir;

	/// <summary>
	/// Set to re-assess the target next frame even if it did not change.
	/// </summary>
	[System.NonSerialized]
	public bool forceTargetRefresh;

	[System.NonSerialized]
	public InteractiveMenuElement highlightedMenuElement;

	[System.NonSerialized]
	public InteractiveMenuElement draggedMenuElement;

	[System.NonSerialized]
	public EnumObject draggedItem;

	[System.NonSerialized]
	public bool isOverMenus;

	[System.NonSerialized]
	public GameObject cursorHitObject;

	[System.NonSerialized]
	public int cursorToolRadius;

	[System.NonSerialized]
	public SelectionTool selectionTool;

	[System.NonSerialized]
	public MoveTool moveTool;

	[System.NonSerialized]
	public PlaceResourceTool placeResourceTool;

	[System.NonSerialized]
	public RemoveResourceTool removeResourceTool;

	[System.NonSerialized]
	public FarmingActionTool farmingActionTool;

	[System.NonSerialized]
	public TerrainModificationTool terrainModificationTool;

	[System.NonSerialized]
	public CopyPropertiesTool copyPropertiesTool;

	/// <summary>
	/// Path drawing: the direction of the drag from firstBlockPosition, the planned pieces and, for
	/// pipes, the axis the drag is held to.
	/// </summary>
	[System.NonSerialized]
	public StructureDragDirection structureDragDirection;

	[System.NonSerialized]
	public StructureDragDirection plannerLockedAxis;

	[System.NonSerialized]
	public List<PathPlannerItem> pathPlannerItems;

	[System.NonSerialized]
	public GridPos firstBlockPosition;

	/// <summary>
	/// While the button is held after placing: keep to this height (restrictSelectionDepth), keep to
	/// one axis from firstBlockPosition (restrictSelectionAxis, restrictSelectionStraightLine).
	/// </summary>
	[System.NonSerialized]
	public int holdHeightRestriction;

	[System.NonSerialized]
	public bool restrictSelectionDepth;

	[System.NonSerialized]
	public bool restrictSelectionAxis;

	[System.NonSerialized]
	public bool restrictSelectionStraightLine;

	/// <summary>
	/// Entities the current action would link to, and the cells a building placed here would cover
	/// and link with.
	/// </summary>
	[System.NonSerialized]
	public HashSet<WorldEntity> ancillaryHighlightedEntities;

	[System.NonSerialized]
	public HashSet<GridPos> highlightedPositions;

	[System.NonSerialized]
	public HashSet<GridPos> potentialLinkedPositions;

	[System.NonSerialized]
	public HashSet<GridPos> potentialWaterLinks;

	[System.NonSerialized]
	public HashSet<Building> potentialLinkedBuildings;

	[System.NonSerialized]
	public bool isCurrentBuildingWaterConsumer;

	[System.NonSerialized]
	public bool isBuildPlacementWaterAdjacent;

	/// <summary>
	/// A command dragged from one target (behaviorStartTarget) to another.
	/// </summary>
	[System.NonSerialized]
	public TargetDragDirection targetDragDirection;

	[System.NonSerialized]
	public CursorTarget behaviorStartTarget;

	[System.NonSerialized]
	public TargetData suggestedTarget;

	/// <summary>
	/// The agent under the cursor when the selection button went down.
	/// </summary>
	[System.NonSerialized]
	public ItemAgent mouseDownTarget;

	private static CustomCursor instance;

	private CursorActionTool selectAction;

	private CursorActionCommand commandAction;

	// The action the held button is working with.
	private CursorAction heldAction;

	private bool isPressFrame;

	private object storedBuildObject;

	private bool hasCursorHit;

	private GridPos cursorHitPosition;

	// A placed entity the cursor looks through while the button stays held.
	private bool hasIgnoredPosition;

	private GridPos ignoredPosition;

	private StructureDragDirection heldAxis;

	private bool hasHighlightKey;

	private GridPos lastHighlightPosition;

	private GameObject lastHighlightObject;

	private InteractiveMenuElement lastHighlightMenuElement;

	public static CustomCursor Instance => instance;

	public CursorTool cursorTool
	{
		get
		{
			CursorActionTool tool = primaryAction as CursorActionTool;
			return null != tool ? tool.cursorTool : CursorTool.None;
		}
	}

	public StructureType cursorStructureType
	{
		get
		{
			CursorActionCreateStructure action = primaryAction as CursorActionCreateStructure;
			return null != action ? action.structureType : StructureType.None;
		}
	}

	public StructureCursorType cursorStructureCursorType
	{
		get
		{
			CursorActionCreateStructure action = primaryAction as CursorActionCreateStructure;
			return null != action ? action.structureCursorType : StructureCursorType.None;
		}
	}

	public BuildingType cursorBuildingType
	{
		get
		{
			CursorActionCreateBuilding action = primaryAction as CursorActionCreateBuilding;
			return null != action ? action.buildingType : BuildingType.None;
		}
	}

	public ItemAgent selectedAgent => selectedWorldEntities.GetAnyAgent();

	/// <summary>
	/// Whether a button is held on an action (for the actions that keep their press-time state).
	/// </summary>
	internal bool IsActionHeld => null != heldAction;

	private bool IsSelectToolActive
	{
		get
		{
			CursorTool tool = cursorTool;
			return tool == CursorTool.Select || tool == CursorTool.SelectBlock || tool == CursorTool.SelectColumn;
		}
	}

	private void Awake()
	{
		instance = this;
		highlightedTarget = new CursorTarget();
		behaviorStartTarget = new CursorTarget();
		selectedWorldEntities = new CursorTargetGroup();
		selectedWorldEntities.onGroupStateChanged = selectedWorldEntities.OnGroupSelectionChanged;
		selectedWorldEntities.onEntityStateChanged = selectedWorldEntities.SelectionChangeDelegate;
		highlightedWorldEntities = new CursorTargetGroup();
		highlightedWorldEntities.onGroupStateChanged = highlightedWorldEntities.OnGroupHighlightChanged;
		highlightedWorldEntities.onEntityStateChanged = highlightedWorldEntities.HighlightChangeDelegate;
		transferItemTypes = new ItemTypeList();
		draggedItem = new EnumObject();
		pathPlannerItems = new List<PathPlannerItem>();
		ancillaryHighlightedEntities = new HashSet<WorldEntity>();
		highlightedPositions = new HashSet<GridPos>(new GridPosEqualityComparer());
		potentialLinkedPositions = new HashSet<GridPos>(new GridPosEqualityComparer());
		potentialWaterLinks = new HashSet<GridPos>(new GridPosEqualityComparer());
		potentialLinkedBuildings = new HashSet<Building>();
		BlockValidator.InitIgnored();
		selectionTool = new SelectionTool();
		moveTool = new MoveTool();
		placeResourceTool = new PlaceResourceTool();
		removeResourceTool = new RemoveResourceTool();
		farmingActionTool = new FarmingActionTool();
		terrainModificationTool = new TerrainModificationTool();
		copyPropertiesTool = new CopyPropertiesTool();

		selectAction = new CursorActionTool(CursorTool.Select);
		commandAction = new CursorActionCommand();
		primaryAction = selectAction;
		secondaryAction = commandAction;
		selectionTool.activeSelectionTool = CursorTool.Select;
	}

	/// <summary>
	/// Once a map is in play: back to selecting, with nothing selected or highlighted.
	/// </summary>
	public void Initialize()
	{
		RevertToSelect();
		ClearSelection();
		ClearHighlight();
		cursorToolRadius = 0;
		storedBuildObject = null;
		forceTargetRefresh = true;
	}

	#region Frame

	private void Update()
	{
		isPressFrame = false;
		userInput.UpdateInput();
		if (null == Menu.Instance || null == GameManager.Instance)
		{
			return;
		}
		Menu.Instance.UpdateCursor();
		isOverMenus = Menu.isCursorOverMenu || null != highlightedMenuElement;

		// A drag from a menu ends with its element; what was dragged is dropped with it.
		if (draggedItem.IsAssigned() && null == draggedMenuElement)
		{
			draggedItem.Clear();
		}

		if (GameManager.Instance.gameState == GameState.InGame)
		{
			if (IsSelectToolActive)
			{
				selectionTool.UpdateHighlight();
			}
			else
			{
				LoadCursorHitInfo();
				SetHighlightFromCursorHit();
			}
			if (forceTargetRefresh)
			{
				AssessCursorState();
			}
			cursorPreview.UpdatePreview();
		}

		Menu.Instance.UpdateInterface();
		Menu.Instance.cursorDisplay.UpdateCursorIcons();
	}

	/// <summary>
	/// Re-evaluates every action for the highlighted target: drag path, costs, validity, links and
	/// the previews and panels that show them.
	/// </summary>
	private void AssessCursorState()
	{
		forceTargetRefresh = false;
		ancillaryHighlightedEntities.Clear();
		highlightedPositions.Clear();
		potentialLinkedPositions.Clear();
		potentialWaterLinks.Clear();
		potentialLinkedBuildings.Clear();
		isCurrentBuildingWaterConsumer = false;
		isBuildPlacementWaterAdjacent = false;

		UpdateTargetDrag();
		UpdateStructureDrag();
		primaryAction.AssessTarget(highlightedTarget);
		ValidateStructureDrag();

		if (IsSelectToolActive && selectedWorldEntities.isAssigned)
		{
			LoadTransferItemTypes();
			commandAction.AssessTarget(highlightedTarget);
		}
		else
		{
			transferItemTypes.Clear();
			commandAction.AssessTarget(new CursorTarget());
		}
		primaryAction.CalcPotentialLinks();

		CursorAction targeting = TargetingAction();
		displayedPreviewType = targeting.derivedPreviewType;
		displayedSelectionResult = targeting.selectionResult;
		primarySelectionResult = targeting.selectionResult;

		// A block or column drag fills the highlight itself, and so do menu elements (SetHighlight)
		// other than target panel icons.
		bool isHighlightSetElsewhere = (selectionTool.isBlockOrColumnMode && selectionTool.isDraggingRegion && IsSelectToolActive)
			|| (isOverMenus && null == highlightedTarget.menuElement);
		if (!isHighlightSetElsewhere)
		{
			highlightedWorldEntities.SetFromCursorHover(this);
		}

		cursorPreview.isHighlightStale = true;
		TileHighlightManager.Instance.isHighlightStale = true;
		Menu.Instance.contextTipMenu.isStale = true;
		Menu.Instance.buildActionPanel.isStale = true;
		Menu.Instance.TestSelectionPanel();
	}

	/// <summary>
	/// The action that decides the preview and the cursor's icons: the command while one applies
	/// to the target in selection mode, else the primary action.
	/// </summary>
	public CursorAction TargetingAction()
	{
		if (IsSelectToolActive && commandAction.selectionResult != SelectionResult.None)
		{
			return commandAction;
		}
		return primaryAction;
	}

	public void FlagPreviewStale()
	{
		cursorPreview.isBuildPreviewStale = true;
		cursorPreview.isHighlightStale = true;
	}

	/// <summary>
	/// Rebuilds the preview and re-assesses the target, e.g. after a rotation.
	/// </summary>
	public void TriggerPreviewRefresh()
	{
		FlagPreviewStale();
		forceTargetRefresh = true;
		TileHighlightManager.Instance.isHighlightStale = true;
	}

	#endregion

	#region Pointing

	/// <summary>
	/// Finds what is under the mouse: the axis-locked plane of a pipe drag, the overlay plane while
	/// an overlay shows, else the nearest agent, block or terrain along the view ray that the
	/// primary action accepts (CursorAction.AllowLayerRaycasts).
	/// </summary>
	public void LoadCursorHitInfo()
	{
		hasCursorHit = false;
		cursorHitObject = null;
		Vector3 origin;
		Vector3 direction;
		if (isOverMenus || !TryGetMouseRay(out origin, out direction))
		{
			return;
		}

		if (plannerLockedAxis == StructureDragDirection.Y && primaryAction.AllowLayerRaycasts(13))
		{
			Vector3 planeHit;
			if (TryIntersectHeight(origin, direction, firstBlockPosition.WorldVector.y, out planeHit))
			{
				SetHit(new GridPos(Mathf.RoundToInt(planeHit.x), firstBlockPosition.y, Mathf.RoundToInt(planeHit.z)), null);
			}
			return;
		}

		if (Menu.Instance.IsInOverlayState())
		{
			Vector3 planeHit;
			if (TryIntersectHeight(origin, direction, GridPos.overlayWorldHeight + 1f, out planeHit))
			{
				int x = Mathf.RoundToInt(planeHit.x);
				int z = Mathf.RoundToInt(planeHit.z);
				LogicPlane plane;
				TerrainManager.Instance.logicPlaneDictionary.TryGetValue(TerrainManager.ChunkCoordForPos(x, z), out plane);
				SetHit(new GridPos(x, GridPos.GridHeightForOverlayLayer(Menu.Instance.OverlayState()), z), null != plane ? plane.gameObject : null);
			}
			return;
		}

		float agentDistance;
		ItemConveyor agentHit = NearestConveyorOnRay(origin, direction, out agentDistance);

		BlockManager bm = BlockManager.Instance;
		for (float distance = 0f; distance < MaxRayDistance; distance += RayStep)
		{
			if (null != agentHit && distance > agentDistance)
			{
				break;
			}
			Vector3 p = origin + direction * distance;
			int x = Mathf.RoundToInt(p.x);
			int z = Mathf.RoundToInt(p.z);
			// An agent stands in front of what lies in its own column.
			if (null != agentHit && null != agentHit.occupiedNode && x == agentHit.occupiedNode.position.x && z == agentHit.occupiedNode.position.z)
			{
				continue;
			}

			BlockColumn blockColumn = bm.GetBlockColumn(x, z);
			if (null != blockColumn)
			{
				foreach (Block block in blockColumn)
				{
					GridPos blockPos = block.Position;
					if (block.isOverlay || (hasIgnoredPosition && blockPos.Equals(ignoredPosition)))
					{
						continue;
					}
					float bottom = blockPos.WorldVector.y;
					if (p.y < bottom || p.y > bottom + GridPos.blockHeight)
					{
						continue;
					}
					WorldEntity entity = EntityOfBlock(block);
					if (null != entity && primaryAction.AllowLayerRaycasts(entity.gameObject.layer))
					{
						SetHit(ActionPosForBlockHit(block), entity.gameObject);
						return;
					}
				}
			}

			TerrainColumn terrainColumn = bm.GetTerrain(x, z);
			if (null != terrainColumn && p.y <= terrainColumn.globalMax)
			{
				TerrainContainer container = TerrainManager.GetContainerForGlobalCoord(x, z);
				if (null == container || container.containerState == TerrainDisplayType.Hidden)
				{
					break;
				}
				if (primaryAction.AllowLayerRaycasts(0))
				{
					SetHit(new GridPos(x, terrainColumn.globalMinBlockY, z), container.terrain.gameObject);
				}
				return;
			}
		}

		if (null != agentHit)
		{
			NavData node = agentHit.occupiedNode;
			SetHit(null != node ? node.position : GridPos.RoundedPosFromWorldVector(agentHit.transform.position), agentHit.gameObject);
		}
	}

	private void SetHit(GridPos position, GameObject hitObject)
	{
		hasCursorHit = true;
		cursorHitPosition = position;
		cursorHitObject = hitObject;
	}

	private static WorldEntity EntityOfBlock(Block block)
	{
		if (null != block.building)
		{
			return block.building;
		}
		if (null != block.structure)
		{
			return block.structure;
		}
		if (null != block.pathStructure)
		{
			return block.pathStructure;
		}
		return block.itemSource;
	}

	/// <summary>
	/// Building on a block's structure targets the cell above it; anything else targets the block.
	/// </summary>
	private GridPos ActionPosForBlockHit(Block block)
	{
		bool isBuildAction = primaryAction is CursorActionCreateStructure || primaryAction is CursorActionCreateBuilding || primaryAction is CursorActionPlaceWorker;
		if (isBuildAction && null != block.structure && null == block.building)
		{
			return block.Position.Up;
		}
		return block.Position;
	}

	/// <summary>
	/// The view ray through the mouse, from the game camera's own projection: its spread per unit
	/// of depth is read back through WorldToViewportPoint.
	/// </summary>
	private static bool TryGetMouseRay(out Vector3 origin, out Vector3 direction)
	{
		origin = Vector3.zero;
		direction = Vector3.zero;
		if (null == CameraManager.Instance || null == CameraManager.Instance.gameCamera)
		{
			return false;
		}
		Camera cam = CameraManager.Instance.gameCamera;
		Quaternion rotation = cam.transform.rotation;
		Vector3 forward = rotation * Vector3.forward;
		Vector3 right = rotation * Vector3.right;
		Vector3 up = rotation * Vector3.up;
		Vector3 position = cam.transform.position;
		float rightProbe = cam.WorldToViewportPoint(position + forward + right).x - 0.5f;
		float upProbe = cam.WorldToViewportPoint(position + forward + up).y - 0.5f;
		if (rightProbe <= 0f || upProbe <= 0f)
		{
			return false;
		}
		Vector3 viewport = cam.ScreenToViewportPoint(Input.mousePosition);
		float x = (viewport.x - 0.5f) * 0.5f / rightProbe;
		float y = (viewport.y - 0.5f) * 0.5f / upProbe;
		if (cam.orthographic)
		{
			origin = position + right * x + up * y;
			direction = forward;
		}
		else
		{
			origin = position;
			direction = (forward + right * x + up * y).normalized;
		}
		return true;
	}

	private static bool TryIntersectHeight(Vector3 origin, Vector3 direction, float height, out Vector3 hit)
	{
		hit = Vector3.zero;
		if (Mathf.Abs(direction.y) < 0.0001f)
		{
			return false;
		}
		float distance = (height - origin.y) / direction.y;
		if (distance < 0f)
		{
			return false;
		}
		hit = origin + direction * distance;
		return true;
	}

	/// <summary>
	/// The nearest shown agent, rail cart or moving item within reach of the ray.
	/// </summary>
	private ItemConveyor NearestConveyorOnRay(Vector3 origin, Vector3 direction, out float hitDistance)
	{
		hitDistance = float.MaxValue;
		ItemConveyor nearest = null;
		AgentManager agents = AgentManager.Instance;
		if (null == agents)
		{
			return null;
		}
		foreach (ItemAgent agent in agents.agents)
		{
			TestConveyorOnRay(agent, origin, direction, ref nearest, ref hitDistance);
		}
		foreach (RailCart cart in agents.railCarts)
		{
			TestConveyorOnRay(cart, origin, direction, ref nearest, ref hitDistance);
		}
		if (null != agents.physicalMoverPool)
		{
			foreach (PhysicalItemMover mover in agents.physicalMoverPool)
			{
				if (mover.gameObject.activeInHierarchy)
				{
					TestConveyorOnRay(mover, origin, direction, ref nearest, ref hitDistance);
				}
			}
		}
		return nearest;
	}

	private void TestConveyorOnRay(ItemConveyor conveyor, Vector3 origin, Vector3 direction, ref ItemConveyor nearest, ref float nearestDistance)
	{
		if (conveyor.isBeingRemoved || !primaryAction.AllowLayerRaycasts(conveyor.gameObject.layer))
		{
			return;
		}
		Vector3 toConveyor = conveyor.transform.position - origin;
		float along = toConveyor.x * direction.x + toConveyor.y * direction.y + toConveyor.z * direction.z;
		if (along < 0f || along >= nearestDistance)
		{
			return;
		}
		Vector3 closest = origin + direction * along;
		if ((conveyor.transform.position - closest).magnitude <= AgentHitRadius)
		{
			nearest = conveyor;
			nearestDistance = along;
		}
	}

	/// <summary>
	/// Makes the hit (or the hovered target panel icon) the highlighted target; the actions are
	/// re-assessed when it changed.
	/// </summary>
	public void SetHighlightFromCursorHit()
	{
		GridPos position = highlightedTarget.actionPosition;
		GameObject hitObject = null;
		InteractiveMenuElement menuElement = null;
		bool isAssigned = false;
		if (isOverMenus)
		{
			TargetItemIcon icon = highlightedMenuElement as TargetItemIcon;
			if (null != icon)
			{
				menuElement = icon;
				isAssigned = true;
			}
		}
		else if (hasCursorHit)
		{
			position = ApplySelectionRestrictions(cursorHitPosition);
			hitObject = cursorHitObject;
			isAssigned = true;
		}

		bool hasChanged = !hasHighlightKey
			|| isAssigned != highlightedTarget.isAssigned
			|| !position.Equals(lastHighlightPosition)
			|| hitObject != lastHighlightObject
			|| menuElement != lastHighlightMenuElement;
		if (!hasChanged)
		{
			return;
		}
		hasHighlightKey = true;
		lastHighlightPosition = position;
		lastHighlightObject = hitObject;
		lastHighlightMenuElement = menuElement;

		if (null != menuElement)
		{
			highlightedTarget.LoadMenuElement(menuElement);
		}
		else if (isAssigned)
		{
			highlightedTarget.Load(hitObject, position);
		}
		else
		{
			highlightedTarget.Clear();
		}
		highlightedActionPos = highlightedTarget.actionPosition;
		AssessCursorState();
	}

	/// <summary>
	/// While the button is held, placement keeps to the first height or to one axis from the first
	/// cell.
	/// </summary>
	private GridPos ApplySelectionRestrictions(GridPos position)
	{
		if (null == heldAction)
		{
			return position;
		}
		if (restrictSelectionDepth)
		{
			position = position.WithHeight(holdHeightRestriction);
		}
		if (restrictSelectionAxis || restrictSelectionStraightLine)
		{
			int dx = Mathf.Abs(position.x - firstBlockPosition.x);
			int dz = Mathf.Abs(position.z - firstBlockPosition.z);
			if (heldAxis == StructureDragDirection.None && (dx > 0 || dz > 0))
			{
				heldAxis = dx >= dz ? StructureDragDirection.X : StructureDragDirection.Z;
			}
			if (heldAxis == StructureDragDirection.X)
			{
				position = new GridPos(position.x, position.y, firstBlockPosition.z);
			}
			else if (heldAxis == StructureDragDirection.Z)
			{
				position = new GridPos(firstBlockPosition.x, position.y, position.z);
			}
		}
		return position;
	}

	public void SetHighlight(WorldEntity e)
	{
		highlightedWorldEntities.Clear();
		highlightedWorldEntities.AddEntity(e);
		TileHighlightManager.Instance.isHighlightStale = true;
	}

	public void ClearHighlight()
	{
		highlightedTarget.Clear();
		highlightedWorldEntities.Clear();
		cursorHitObject = null;
		hasCursorHit = false;
		hasHighlightKey = false;
		forceTargetRefresh = true;
	}

	/// <summary>
	/// The placed entity at the highlighted cell is looked through until the button is released,
	/// so holding does not build on top of it.
	/// </summary>
	public void SetCursorEntityAsIgnore()
	{
		hasIgnoredPosition = true;
		ignoredPosition = highlightedActionPos;
	}

	#endregion

	#region Selection

	public void ClearSelection()
	{
		if (!selectedWorldEntities.isAssigned && selectedWorldEntities.worldEntities.Count == 0)
		{
			return;
		}
		selectedWorldEntities.Clear();
		OnSelectionChanged();
	}

	public void SetSelection(WorldEntity e)
	{
		selectedWorldEntities.Clear();
		selectedWorldEntities.AddEntity(e);
		OnSelectionChanged();
	}

	public void SetSelectionFromHighlight()
	{
		selectedWorldEntities.CopyFromGroup(highlightedWorldEntities);
		OnSelectionChanged();
	}

	public void ToggleSelectionFromHighlight()
	{
		foreach (WorldEntity e in new List<WorldEntity>(highlightedWorldEntities.worldEntities))
		{
			selectedWorldEntities.Toggle(e);
		}
		OnSelectionChanged();
	}

	public void OnSelectionChanged()
	{
		forceTargetRefresh = true;
		TileHighlightManager.Instance.isHighlightStale = true;
		Menu.Instance.contextTipMenu.isStale = true;
		Menu.Instance.TestSelectionPanel();
	}

	public bool IsAgentSelected()
	{
		return selectedWorldEntities.containsBehaviorAgent;
	}

	public bool IsSelectionRotateable()
	{
		foreach (WorldEntity e in selectedWorldEntities.worldEntities)
		{
			if (e.IsRotatable())
			{
				return true;
			}
		}
		return false;
	}

	public bool IsSelectionDeletable()
	{
		foreach (WorldEntity e in selectedWorldEntities.worldEntities)
		{
			if (e.IsDeletable())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Deletes the deletable entities of the selection.
	/// </summary>
	public void OnDeletePressed()
	{
		if (moveTool.isMovingEntities)
		{
			return;
		}
		List<WorldEntity> toDelete = new List<WorldEntity>();
		foreach (WorldEntity e in selectedWorldEntities.worldEntities)
		{
			if (e.IsDeletable())
			{
				toDelete.Add(e);
			}
		}
		if (toDelete.Count == 0)
		{
			return;
		}
		ClearSelection();
		foreach (WorldEntity e in toDelete)
		{
			e.DeleteFromCursor();
		}
		ClearHighlight();
		GameManager.Instance.isSaveFileStale = true;
	}

	/// <summary>
	/// Copies the selection, without its workers, into a group to place with the cursor.
	/// </summary>
	public void CopyCurrentSelectionWithoutWorkers()
	{
		CursorActionPlaceGroup placeGroup = new CursorActionPlaceGroup();
		placeGroup.entityClipboard.LoadFromTargets(selectedWorldEntities, selectedWorldEntities.GetBase(), (int)ClipboardFilterFlags.Buildings);
		if (placeGroup.entityClipboard.groupData.Count == 0)
		{
			return;
		}
		ClearSelection();
		AssignPrimaryAction(placeGroup);
		placeGroup.entityClipboard.CalcValidity(highlightedActionPos);
	}

	#endregion

	#region Actions

	public bool IsAnyActionAssigned()
	{
		return !IsSelectToolActive;
	}

	/// <summary>
	/// Puts an entity on the cursor (from the build menu or the hotbar) if it is available.
	/// </summary>
	public void TrySetCursor(object obj)
	{
		object cursorObject = CursorObjectFor(obj);
		if (null == cursorObject)
		{
			return;
		}
		object availabilityObject = cursorObject;
		if (cursorObject is ItemType item && !Item.IsWorkerUnit(item))
		{
			availabilityObject = Item.NaturalResourceFromItem(item);
		}
		if (UnlockManager.GetAvailability(availabilityObject) != BuildObjectAvailability.Available)
		{
			Menu.ShowTimedMessage(TextDisplay.Text("Locked"));
			return;
		}
		AssignPrimaryActionFromObject(cursorObject);
	}

	/// <summary>
	/// The enum value an entity id or cursor object stands for.
	/// </summary>
	private static object CursorObjectFor(object obj)
	{
		if (obj is EntityId id)
		{
			switch (id.type)
			{
			case EntityType.Building:
				return id.AsBuilding;
			case EntityType.Structure:
				return id.AsStructure;
			case EntityType.ItemConveyor:
				return id.AsItemConveyor;
			case EntityType.CursorTool:
				return id.AsCursorTool;
			case EntityType.FarmingAction:
				return id.AsFarmingAction;
			case EntityType.NaturalResource:
				return Item.ItemFromNaturalResource(id.AsNaturalResource);
			case EntityType.Item:
				return Item.IsWorkerUnit(id.AsItem) ? (object)id.AsItem : null;
			default:
				return null;
			}
		}
		if (obj is NaturalResource resource)
		{
			return Item.ItemFromNaturalResource(resource);
		}
		return obj;
	}

	/// <summary>
	/// Makes the primary action the one for the object: a building, structure, farming action,
	/// worker, natural resource or cursor tool.
	/// </summary>
	public void AssignPrimaryActionFromObject(object obj)
	{
		obj = CursorObjectFor(obj);
		CursorAction action = null;
		switch (obj)
		{
		case BuildingType building:
			action = new CursorActionCreateBuilding(building);
			break;
		case StructureType structure:
			action = new CursorActionCreateStructure(structure);
			break;
		case FarmingAction farming:
			action = new CursorActionFarming(farming);
			break;
		case ItemType item:
			action = Item.IsWorkerUnit(item) ? (CursorAction)new CursorActionPlaceWorker(item) : new CursorActionPlaceAdminResources(item);
			break;
		case CursorTool tool:
			if (tool == CursorTool.Cancel || tool == CursorTool.Select || tool == CursorTool.None)
			{
				RevertToSelect();
				return;
			}
			action = new CursorActionTool(tool);
			break;
		}
		if (null == action)
		{
			Debug.LogWarning("No cursor action for " + obj);
			return;
		}
		AssignPrimaryAction(action);
	}

	private void AssignPrimaryAction(CursorAction action)
	{
		CancelHeldState();
		if (moveTool.isMovingEntities)
		{
			moveTool.ResetMoveAction();
		}
		removeResourceTool.Reset();
		primaryAction = action;

		CursorActionTool tool = action as CursorActionTool;
		if (null != tool && (tool.cursorTool == CursorTool.SelectBlock || tool.cursorTool == CursorTool.SelectColumn))
		{
			selectionTool.activeSelectionTool = tool.cursorTool;
		}
		else
		{
			selectionTool.activeSelectionTool = CursorTool.Select;
		}
		if (!IsSelectToolActive)
		{
			ClearSelection();
		}

		StructureOverlayLayer requiredLayer = action.RequiredOverlayLayer();
		if (requiredLayer == StructureOverlayLayer.None && cursorStructureType != StructureType.None)
		{
			requiredLayer = cursorStructureType.OverlayLayer();
		}
		if (requiredLayer != StructureOverlayLayer.None)
		{
			Menu.Instance.SetTargetOverlayState(requiredLayer);
		}

		userInput.OnCursorModeChanged();
		cursorPreview.isBuildPreviewStale = true;
		TileHighlightManager.Instance.areStaticHighlightsStale = true;
		hasHighlightKey = false;
		forceTargetRefresh = true;
		Menu.Instance.contextTipMenu.isStale = true;
		Menu.Instance.buildActionPanel.isStale = true;
	}

	/// <summary>
	/// Back to selecting, ending any move, drag or build in progress.
	/// </summary>
	public void RevertToSelect()
	{
		selectionTool.CancelDragSelection();
		if (primaryAction == selectAction && selectionTool.activeSelectionTool == CursorTool.Select)
		{
			CancelHeldState();
			return;
		}
		AssignPrimaryAction(selectAction);
	}

	/// <summary>
	/// Remembers what is being built, to come back to it with ToggleBackToBuildType.
	/// </summary>
	public void StoreBuildType()
	{
		storedBuildObject = IsAnyActionAssigned() && !(primaryAction is CursorActionTool) ? primaryAction.Value() : null;
	}

	public void ToggleBackToBuildType()
	{
		if (null != storedBuildObject)
		{
			AssignPrimaryActionFromObject(storedBuildObject);
			storedBuildObject = null;
		}
		else
		{
			RevertToSelect();
		}
	}

	/// <summary>
	/// After something was placed: the cursor goes back to selecting unless building several is
	/// on and another one can be placed.
	/// </summary>
	public void TestBuildCursorCancel()
	{
		if (Preferences.GetBoolValue("PrefInterfaceKeyBuildMultiple"))
		{
			object value = primaryAction.Value();
			bool isAvailable = true;
			if (value is BuildingType || value is StructureType || primaryAction is CursorActionPlaceWorker)
			{
				isAvailable = UnlockManager.GetAvailability(value) == BuildObjectAvailability.Available;
			}
			if (isAvailable && (GameManager.Instance.creativeMode || GameManager.CanPlayerAfford(primaryAction.totalBuildCost)))
			{
				return;
			}
		}
		RevertToSelect();
	}

	/// <summary>
	/// An overlay was shown: a structure of another overlay layer leaves the cursor.
	/// </summary>
	public void CheckCompatibilityWithLayer(StructureOverlayLayer layer)
	{
		StructureOverlayLayer structureLayer = cursorStructureType.OverlayLayer();
		if (cursorStructureType != StructureType.None && structureLayer != StructureOverlayLayer.None && structureLayer != layer)
		{
			RevertToSelect();
		}
		forceTargetRefresh = true;
	}

	/// <summary>
	/// The action a button works with: in selection mode the command when one applies and the
	/// targeting preference gives it to that button; otherwise the primary button's own action.
	/// </summary>
	private CursorAction ActionForButton(CursorAction buttonAction)
	{
		bool isSecondaryButton = buttonAction == secondaryAction;
		if (IsSelectToolActive && commandAction.selectionResult != SelectionResult.None)
		{
			if (Preferences.IsSecondaryTargeting == isSecondaryButton)
			{
				return commandAction;
			}
		}
		return isSecondaryButton ? null : primaryAction;
	}

	public void OnActionDown(CursorAction buttonAction)
	{
		if (isOverMenus)
		{
			return;
		}
		CursorAction action = ActionForButton(buttonAction);
		if (null == action)
		{
			return;
		}
		heldAction = action;
		heldAxis = StructureDragDirection.None;
		isPressFrame = true;
		if (action == commandAction)
		{
			LoadTargetCopy(behaviorStartTarget, highlightedTarget);
			targetDragDirection = TargetDragDirection.TargetingOrigin;
			forceTargetRefresh = true;
			return;
		}
		action.OnActionDown();
		if (null != heldAction)
		{
			forceTargetRefresh = true;
		}
	}

	public void OnActionHold(CursorAction buttonAction)
	{
		if (null == heldAction || isOverMenus)
		{
			return;
		}
		if (heldAction == commandAction)
		{
			TargetDragDirection next = IsSameTarget(behaviorStartTarget, highlightedTarget) ? TargetDragDirection.TargetingOrigin : TargetDragDirection.TargetingOther;
			if (next != targetDragDirection)
			{
				targetDragDirection = next;
				forceTargetRefresh = true;
			}
			return;
		}
		heldAction.OnActionHold();
	}

	public void OnActionRelease(CursorAction buttonAction)
	{
		CursorAction action = heldAction;
		if (null == action)
		{
			return;
		}
		if (action == commandAction)
		{
			AssessCursorState();
			PerformCursorAction(commandAction, true);
			targetDragDirection = TargetDragDirection.None;
			behaviorStartTarget.Clear();
		}
		else if (IsSelectToolActive && action == primaryAction)
		{
			selectionTool.EndDragSelection();
		}
		else if (structureDragDirection != StructureDragDirection.None && action is CursorActionCreateStructure)
		{
			AssessCursorState();
			PerformCursorAction(action, true);
			structureDragDirection = StructureDragDirection.None;
			pathPlannerItems.Clear();
			cursorPreview.previewPath.Clear();
		}
		CancelHeldState();
		forceTargetRefresh = true;
	}

	/// <summary>
	/// Ends what a held button was doing: drags, restrictions and the looked-through entity.
	/// </summary>
	private void CancelHeldState()
	{
		heldAction = null;
		heldAxis = StructureDragDirection.None;
		restrictSelectionDepth = false;
		restrictSelectionAxis = false;
		restrictSelectionStraightLine = false;
		hasIgnoredPosition = false;
		plannerLockedAxis = StructureDragDirection.None;
		if (structureDragDirection != StructureDragDirection.None)
		{
			structureDragDirection = StructureDragDirection.None;
			pathPlannerItems.Clear();
			cursorPreview.previewPath.Clear();
		}
		targetDragDirection = TargetDragDirection.None;
		behaviorStartTarget.Clear();
	}

	public void PerformCursorAction(CursorAction action)
	{
		PerformCursorAction(action, isPressFrame);
	}

	/// <summary>
	/// Performs the action if it is valid for the target and affordable; on a press the reason it
	/// is not is shown.
	/// </summary>
	private void PerformCursorAction(CursorAction action, bool showReason)
	{
		if (action.selectionResult != SelectionResult.Valid)
		{
			if (showReason && action.selectionResult == SelectionResult.Invalid)
			{
				Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(action.invalidReason));
				SoundManager.PlayInterfaceSoundEffect(SoundEffectType.PlaceBuildingError);
			}
			return;
		}
		if (!GameManager.Instance.creativeMode && !GameManager.CanPlayerAfford(action.totalBuildCost))
		{
			if (showReason)
			{
				Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(InvalidReason.CanNotAfford));
				SoundManager.PlayInterfaceSoundEffect(SoundEffectType.PlaceBuildingError);
			}
			return;
		}
		action.Perform();
		forceTargetRefresh = true;
		TileHighlightManager.Instance.areStaticHighlightsStale = true;
		Menu.Instance.buildActionPanel.isStale = true;
	}

	/// <summary>
	/// Escape leaves the current action; in selection mode it closes dismissable menus, then clears
	/// the selection, then (the Escape key) opens the game menu.
	/// </summary>
	public void Escape(bool isGlobalEscape)
	{
		if (null != heldAction && heldAction != primaryAction)
		{
			CancelHeldState();
			forceTargetRefresh = true;
			return;
		}
		if (!IsSelectToolActive || selectionTool.activeSelectionTool != CursorTool.Select)
		{
			primaryAction.Escape(isGlobalEscape);
			CancelHeldState();
			return;
		}
		if (isGlobalEscape && Menu.Instance.HideDismissableModalMenus())
		{
			return;
		}
		if (selectedWorldEntities.isAssigned)
		{
			ClearSelection();
			return;
		}
		if (isGlobalEscape && !Menu.Instance.IsGameMenuVisible())
		{
			Menu.Instance.ShowGameMenu();
		}
	}

	public void AltCursor()
	{
		primaryAction.OnAltCursorPressed();
		TriggerPreviewRefresh();
		Menu.Instance.contextTipMenu.isStale = true;
		Menu.Instance.buildActionPanel.isStale = true;
	}

	/// <summary>
	/// Turns what is being placed or moved, else the selected entities.
	/// </summary>
	public void RotateCursor(bool reverse)
	{
		if (IsSelectToolActive && IsSelectionRotateable())
		{
			foreach (WorldEntity e in selectedWorldEntities.worldEntities)
			{
				if (e.IsRotatable())
				{
					e.Rotate(reverse);
				}
			}
			SoundManager.PlayInterfaceSoundEffect(SoundEffectType.RotateCursor);
			TriggerPreviewRefresh();
			return;
		}
		primaryAction.RotateCursor(reverse);
		forceTargetRefresh = true;
	}

	public void ModifyToolSize(int change)
	{
		if (!primaryAction.IsAffectedByCursorSize())
		{
			return;
		}
		cursorToolRadius = Mathf.Clamp(cursorToolRadius + change, 0, MaxToolRadius);
		TriggerPreviewRefresh();
	}

	/// <summary>
	/// Upgrades the selected building with its first available upgrade it can afford.
	/// </summary>
	public void TryUpgradeCurrent()
	{
		Building building = selectedWorldEntities.SingleBuilding();
		if (null == building)
		{
			return;
		}
		List<RecipeType> availableTypes = building.AvailableRecipeTypes();
		foreach (RecipeType recipeType in Crafting.PotentialRecipeTypesForBuilding(building.type))
		{
			Recipe recipe = Crafting.GetRecipe(recipeType);
			if (null == recipe || recipe.category != RecipeCategory.Upgrade || !availableTypes.Contains(recipeType))
			{
				continue;
			}
			List<ItemList> upgradeLevels;
			if (Crafting.upgradeLevels.TryGetValue(recipeType, out upgradeLevels))
			{
				int level = building.LevelOfUpgrade(recipeType);
				if (level < upgradeLevels.Count)
				{
					recipe = new Recipe(recipeType);
					recipe.LoadDynamicInput(upgradeLevels[level]);
				}
			}
			CraftResult result = GameManager.CanAfford(recipe, building);
			if (result != CraftResult.Valid)
			{
				Menu.ShowTimedMessage(TextDisplay.LabelForCraftError(result));
				return;
			}
			GameManager.SpendRecipe(recipe, building);
			building.OnCrafted(RecipeInstance.Create(recipe));
			building.CalcEntityAlertState();
			Menu.Instance.actionButtonPanel.Redraw();
			return;
		}
	}

	/// <summary>
	/// Activates the logic structure under the cursor, else the selected ones.
	/// </summary>
	public void TryActivateCurrent()
	{
		LogicStructure logic = highlightedTarget.GetLogicStructure();
		if (null != logic)
		{
			logic.ManuallyActivate();
			return;
		}
		foreach (WorldEntity e in selectedWorldEntities.worldEntities)
		{
			LogicStructure selectedLogic = e.GetLogicStructure();
			if (null != selectedLogic)
			{
				selectedLogic.ManuallyActivate();
			}
		}
	}

	#endregion

	#region Moving and trains

	public bool IsPickedUp(WorldEntity e)
	{
		return moveTool.isMovingEntities && moveTool.entityClipboard.ContainsEntity(e);
	}

	/// <summary>
	/// The one entity being moved, or null when none or several are.
	/// </summary>
	public WorldEntity SinglePickedUpTarget()
	{
		if (moveTool.isMovingEntities && moveTool.entityClipboard.groupData.Count == 1)
		{
			return moveTool.entityClipboard.groupData[0].copiedEntity;
		}
		return null;
	}

	/// <summary>
	/// The highlighted rail mover with a free hitch, other than the one being moved.
	/// </summary>
	public bool TryGetHighlightedTrainAttachPoint(out ItemConveyor attachPoint)
	{
		attachPoint = highlightedTarget.conveyor;
		if (null == attachPoint || null == attachPoint.occupiedNode || null != attachPoint.childMover)
		{
			attachPoint = null;
			return false;
		}
		if (attachPoint.type != ItemType.RailCart && attachPoint.type != ItemType.SteamTrainEngine)
		{
			attachPoint = null;
			return false;
		}
		if (IsPickedUp(attachPoint))
		{
			attachPoint = null;
			return false;
		}
		return true;
	}

	public bool IsDraggingToTarget()
	{
		return targetDragDirection != TargetDragDirection.None;
	}

	private static void LoadTargetCopy(CursorTarget copy, CursorTarget source)
	{
		if (!source.isAssigned)
		{
			copy.Clear();
		}
		else if (null != source.menuElement)
		{
			copy.LoadMenuElement(source.menuElement);
		}
		else
		{
			copy.Load(source.gameObject, source.actionPosition);
		}
	}

	private static bool IsSameTarget(CursorTarget a, CursorTarget b)
	{
		if (a.isAssigned != b.isAssigned)
		{
			return false;
		}
		if (null != a.behaviorTarget || null != b.behaviorTarget)
		{
			return a.behaviorTarget == b.behaviorTarget;
		}
		return a.actionPosition.Equals(b.actionPosition);
	}

	/// <summary>
	/// Keeps the command drag's end state current while the command button is held.
	/// </summary>
	private void UpdateTargetDrag()
	{
		if (targetDragDirection == TargetDragDirection.None)
		{
			return;
		}
		targetDragDirection = IsSameTarget(behaviorStartTarget, highlightedTarget) ? TargetDragDirection.TargetingOrigin : TargetDragDirection.TargetingOther;
	}

	/// <summary>
	/// The item types a command carries: the hovered target panel icon's item, else what the target
	/// (or the start of a drag) yields.
	/// </summary>
	private void LoadTransferItemTypes()
	{
		transferItemTypes.Clear();
		CursorTarget source = targetDragDirection == TargetDragDirection.TargetingOther ? behaviorStartTarget : highlightedTarget;
		if (source.isActionIconTarget)
		{
			if (source.actionIconItem != ItemType.None)
			{
				transferItemTypes.Add(source.actionIconItem);
			}
			return;
		}
		if (null != source.itemSource && null == source.building && null == source.conveyor)
		{
			transferItemTypes.Add(source.itemSource.item);
		}
	}

	#endregion

	#region Path drawing

	/// <summary>
	/// Holds a pipe drag to the height it began at.
	/// </summary>
	public void AssignPlannerLockedAxis()
	{
		plannerLockedAxis = StructureDragDirection.Y;
	}

	/// <summary>
	/// Plans the straight run of path pieces from firstBlockPosition toward the highlighted cell,
	/// along the axis the cursor moved farthest on.
	/// </summary>
	private void UpdateStructureDrag()
	{
		if (structureDragDirection == StructureDragDirection.None)
		{
			return;
		}
		CursorActionCreateStructure action = primaryAction as CursorActionCreateStructure;
		pathPlannerItems.Clear();
		cursorPreview.previewPath.Clear();
		if (null == action)
		{
			structureDragDirection = StructureDragDirection.None;
			return;
		}

		GridPos start = firstBlockPosition;
		GridPos end = highlightedActionPos;
		int dx = end.x - start.x;
		int dy = end.y - start.y;
		int dz = end.z - start.z;
		bool isPipe = action.structureCursorType == StructureCursorType.Pipe;
		if (dx == 0 && dz == 0 && (dy == 0 || !isPipe))
		{
			structureDragDirection = StructureDragDirection.Origin;
			return;
		}

		GridPos lineEnd;
		int dir;
		if (isPipe && plannerLockedAxis == StructureDragDirection.None && Mathf.Abs(dy) > Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dz)))
		{
			structureDragDirection = StructureDragDirection.Y;
			lineEnd = new GridPos(start.x, end.y, start.z);
			dir = dy > 0 ? GridData.dirUp : GridData.dirDown;
		}
		else if (Mathf.Abs(dx) >= Mathf.Abs(dz))
		{
			structureDragDirection = StructureDragDirection.X;
			lineEnd = new GridPos(end.x, start.y, start.z);
			dir = dx > 0 ? GridData.dirE : GridData.dirW;
		}
		else
		{
			structureDragDirection = StructureDragDirection.Z;
			lineEnd = new GridPos(start.x, start.y, end.z);
			dir = dz > 0 ? GridData.dirN : GridData.dirS;
		}

		List<GridPos> positions = new List<GridPos>();
		if (structureDragDirection == StructureDragDirection.X)
		{
			GridPos.AddDeltaXToList(start, lineEnd, positions);
		}
		else if (structureDragDirection == StructureDragDirection.Z)
		{
			GridPos.AddDeltaZToList(start, lineEnd, positions);
		}
		else
		{
			GridPos.AddDeltaYToList(start, lineEnd, positions);
		}
		positions.Add(lineEnd);

		// Ground paths follow the terrain; pipes and anything raised keep the first height.
		bool followsTerrain = !isPipe && start.y < GridPos.minOverlayLayer && start.y == BlockManager.Instance.GetTerrainGlobalMinY(start.x, start.z);
		int pathDir = structureDragDirection == StructureDragDirection.X ? 1 : 0;
		for (int i = 0; i < positions.Count; i++)
		{
			GridPos p = positions[i];
			if (followsTerrain)
			{
				p = p.WithHeight(BlockManager.Instance.GetTerrainGlobalMinY(p.x, p.z));
			}
			PathPlannerItem item = new PathPlannerItem();
			item.type = action.structureType;
			item.position = p;
			item.facingDir = structureDragDirection == StructureDragDirection.Y ? derivedPlacementDir : dir;
			item.pathDir = structureDragDirection == StructureDragDirection.Y ? -1 : pathDir;
			Block block = BlockManager.Instance.GetBlock(p);
			item.layerResult = null != block ? block.LayerResultForPotentialStructure(action.structureType) : StructureLayerResult.DefaultValid;
			item.inletDir = i == 0 ? MoveDir.None : GridPos.MoveDirForGlobalDir(GridData.Inverse(dir));
			item.outletDir = i == positions.Count - 1 ? MoveDir.None : GridPos.MoveDirForGlobalDir(dir);
			pathPlannerItems.Add(item);
			cursorPreview.previewPath.Add(p);
		}
	}

	/// <summary>
	/// A planned run is valid only if every piece is.
	/// </summary>
	private void ValidateStructureDrag()
	{
		if (pathPlannerItems.Count == 0)
		{
			return;
		}
		foreach (PathPlannerItem item in pathPlannerItems)
		{
			InvalidReason reason = primaryAction.TileActionResult(item.position);
			if (reason != InvalidReason.None && reason != InvalidReason.Ignore)
			{
				primaryAction.invalidReason = reason;
				primaryAction.selectionResult = SelectionResult.Invalid;
				return;
			}
		}
		primaryAction.invalidReason = InvalidReason.None;
		primaryAction.selectionResult = SelectionResult.Valid;
	}

	#endregion

	#region Building links

	/// <summary>
	/// What a building of the type placed here would cover and link to: its cells, its link
	/// positions, the water beside it and the markets or houses it would join.
	/// </summary>
	public void CalcPotentialCursorLinks(BuildingType type, GridPos position, int facingDir)
	{
		Building.GetOccupyingPositions(type, position, facingDir, highlightedPositions);
		Building.LoadPotentialLinkedPositions(potentialLinkedPositions, type, position, facingDir);

		isCurrentBuildingWaterConsumer = Building.CanConnectToWater(type);
		if (isCurrentBuildingWaterConsumer)
		{
			foreach (GridPos p in Building.FoundationOuterPositions(type, position, facingDir, false))
			{
				if (BlockManager.Instance.IsWaterSupplier(p))
				{
					potentialWaterLinks.Add(p);
				}
			}
			isBuildPlacementWaterAdjacent = potentialWaterLinks.Count > 0;
		}

		if (type == BuildingType.Lodge)
		{
			foreach (BuildingType marketType in Crafting.marketTypes)
			{
				HashSet<Building> markets = BuildingManager.Instance.buildings.GetList(marketType);
				if (null == markets)
				{
					continue;
				}
				foreach (Building b in markets)
				{
					Market market = b as Market;
					if (null != market && GridPos.IsSetInSet(market.cachedInfluenceNetwork, highlightedPositions))
					{
						potentialLinkedBuildings.Add(market);
					}
				}
			}
		}
		else if (Crafting.GetCachedBuildingDef(type).isMarket)
		{
			foreach (House house in BuildingManager.Houses())
			{
				if (house.block.Position.IsInRadius(position, Data.MarketMaxBlockRadius))
				{
					potentialLinkedBuildings.Add(house);
				}
			}
		}
	}

	#endregion
}
