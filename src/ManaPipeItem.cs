using UnityEngine;

/// <summary>
/// A unit of element charge moving through mana pipes. It travels at its pipe's speed; on reaching a
/// connector whose building can take its element it stops there and hands its charge over, and it
/// leaves the game once the charge is spent. Pooled by AgentManager.
/// </summary>
public class ManaPipeItem : AutoMover
{
	/// <summary>
	/// Charge still to give; a new item carries 1.
	/// </summary>
	[System.NonSerialized] public float chargeRemaining;

	/// <summary>
	/// The element carried, read from the inventory by ConfigureForInventory.
	/// </summary>
	[System.NonSerialized] public ItemType carriedItem;

	/// <summary>
	/// The connector this item is giving its charge to, or null while it travels.
	/// </summary>
	[System.NonSerialized] public ManaConnector activeConsumer;

	/// <summary>
	/// The overlay layer of the pipes the item is in (None on terrain-level pipes); the item is
	/// drawn only while that layer is shown.
	/// </summary>
	[System.NonSerialized] public StructureOverlayLayer navigationLayer;

	public MeshRenderer itemRenderer;

	public ParticleSystem particles;

	private ParticleStateManager particleStateManager;

	private bool isLayerVisible = true;

	protected override void Awake() {
		base.Awake();
		if (null != particles) {
			particleStateManager = new ParticleStateManager(particles);
		}
	}

	public override void ResetState() {
		DetachFromConsumer();
		chargeRemaining = 0f;
		carriedItem = ItemType.None;
		navigationLayer = StructureOverlayLayer.None;
		isExitingConnector = false;
		base.ResetState();
	}

	public override void ConfigureForInventory() {
		base.ConfigureForInventory();
		carriedItem = inventory.AnyItem();
		if (null != itemRenderer) {
			MaterialManager.AssignToManaIcon(itemRenderer, carriedItem);
		}
		RecalcSpeed();
	}

	#region Movement
	/// <summary>
	/// Items move at the speed of the pipe they are in; mana pipes are the default.
	/// </summary>
	public override void RecalcSpeed() {
		Structure pipe = (terrainNode ?? occupiedNode)?.GetPathStructure();
		StructureType pipeType = (null == pipe) ? StructureType.ManaPipe : pipe.type;
		switch (pipeType) {
			case StructureType.OmniPipe:
				currentMoveSpeed = OmniPipeSpeed;
				break;
			case StructureType.SteamPipe:
				currentMoveSpeed = SteamPipeSpeed;
				break;
			case StructureType.WaterPipe:
				currentMoveSpeed = WaterPipeSpeed;
				break;
			default:
				currentMoveSpeed = ManaPipeSpeed;
				break;
		}
	}

	/// <summary>
	/// Slopes do not act inside pipes.
	/// </summary>
	protected override void UpdateSpeedFromSlope(float simulationTime) {
		RecalcSpeed();
	}

	protected override void SetTerrainNode(NavData node) {
		base.SetTerrainNode(node);
		RecalcSpeed();
		CalcLayerVisibility();
	}
	#endregion

	#region Consumers
	/// <summary>
	/// True while the item is held by a connector: either it already gives charge to one, or the
	/// active connector on its node takes it now. A connector that will not take it marks the item
	/// as exiting, so it may move on to another connector of the same building.
	/// </summary>
	public bool TryInterruptFromOverlay() {
		if (null != activeConsumer) {
			return true;
		}
		if (null == occupiedNode || isExitingConnector) {
			return false;
		}
		ManaConnector connector = occupiedNode.GetOverlayStructure() as ManaConnector;
		if (null == connector || !connector.IsActive()) {
			return false;
		}
		if (connector.TryAttachPipeItem(this)) {
			return true;
		}
		isExitingConnector = true;
		return false;
	}

	public void DetachFromConsumer() {
		if (null != activeConsumer) {
			activeConsumer.DetachPipeItem(this);
		}
	}

	/// <summary>
	/// Gives charge for the frame's game time; a spent item leaves the game. An item whose connector
	/// went away moves on.
	/// </summary>
	protected override void UpdateWhileAtTarget() {
		if (null == activeConsumer) {
			moveState = MoveState.PendingPath;
			RecalcPathFromOccupied();
			return;
		}
		activeConsumer.TryDisperse(this, TimeManager.deltaGameTime);
		if (chargeRemaining <= 0f) {
			DetachFromConsumer();
			RemoveFromGame(true);
		}
	}

	public override void RemoveFromGame(bool updateMetadata) {
		DetachFromConsumer();
		base.RemoveFromGame(updateMetadata);
	}
	#endregion

	#region Display
	/// <summary>
	/// Works out the layer from the node the item is in, and shows the item when that layer is on
	/// screen.
	/// </summary>
	public void CalcLayerVisibility() {
		NavData node = occupiedNode ?? terrainNode;
		navigationLayer = (null == node) ? StructureOverlayLayer.None : GridPos.OverlayLayerForGridHeight(node.position.y);
		ApplyLayerVisibility(navigationLayer == StructureOverlayLayer.None || Menu.Instance.OverlayState() == navigationLayer);
	}

	/// <summary>
	/// Called when an overlay layer is shown or hidden; only items in that layer change.
	/// </summary>
	public void SetEnabledLayer(StructureOverlayLayer layer, bool visibilityState) {
		if (layer != StructureOverlayLayer.None && layer == navigationLayer) {
			ApplyLayerVisibility(visibilityState);
		}
	}

	/// <summary>
	/// The particles run only while the item is shown and transmission effects are on.
	/// </summary>
	public void UpdateParticleState() {
		particleStateManager?.CalcParticleState(isLayerVisible && Preferences.IsShowingManaTransmissionEffects);
	}

	/// <summary>
	/// Only the renderers are switched: the object stays active, since an inactive pooled object
	/// counts as free.
	/// </summary>
	private void ApplyLayerVisibility(bool visibilityState) {
		isLayerVisible = visibilityState;
		if (null != itemRenderer) {
			itemRenderer.enabled = visibilityState;
		}
		UpdateParticleState();
	}
	#endregion

	#region Save
	public override AgentData GetData() {
		AgentData data = base.GetData();
		data.AddFloat("charge", chargeRemaining);
		return data;
	}

	protected override void LoadFromData(AgentData data) {
		base.LoadFromData(data);
		chargeRemaining = data.FloatProperty("charge");
	}

	public override void FinalizeLoadFromData() {
		base.FinalizeLoadFromData();
		ConfigureForInventory();
		CalcLayerVisibility();
	}
	#endregion
}
