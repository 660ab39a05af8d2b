/*
 * Mining path segment tinted grey while no buildings are linked and white once any are. Placing or
 * removing it flags overlay highlights, linked mines and mine-shaft links as stale, so the network
 * is worked out again.
 */
using UnityEngine;

public class MineShaft : AgentPath
{
	private SpriteRenderer attachedSpriteRenderer;

	protected override void Awake()
	{
		base.Awake();
		attachedSpriteRenderer = GetComponentInChildren<SpriteRenderer>();
		MaterialManager.AssignToMiningPath(attachedSpriteRenderer);
		// Starts grey until CalcLinkageMetadata finds linked buildings.
		SetConnected(connected: false);
	}

	public override void CalcLinkageMetadata()
	{
		SetConnected(dynamicLinkedBuildings.Count > 0);
	}

	public void SetConnected(bool connected)
	{
		attachedSpriteRenderer.color = (connected ? Color.white : new Color(0.6f, 0.6f, 0.6f, 1f));
	}

	protected override void OnCreatedFromCursor(StructureType type)
	{
		base.OnCreatedFromCursor(type);
		TileHighlightManager.Instance.areOverlayHighlightsStale = true;
		BuildingManager.Instance.FlagLinkableMinesWithStaleMineShaftNetwork(block.Position);
	}

	public override void RemoveFromGame(bool updateMetadata)
	{
		// Linked mines are flagged only when removal updates metadata, before the base removal
		// runs.
		if (updateMetadata)
		{
			FlagConnectedMinesAsStale();
		}
		base.RemoveFromGame(updateMetadata);
	}

	public void FlagConnectedMinesAsStale()
	{
		BlockManager.Instance.areAnyMineShaftLinksStale = true;
		// Each linked building gets its metadata requeued; mines are also marked so their shaft
		// network is rebuilt.
		foreach (Building dynamicLinkedBuilding in dynamicLinkedBuildings)
		{
			BlockManager.Instance.TryQueueMetadata(dynamicLinkedBuilding.block.Position);
			if (dynamicLinkedBuilding is Mine mine)
			{
				mine.isMineShaftNetworkStale = true;
			}
		}
	}
}
