/// <summary>
/// One overlay layer that the player can show: the layer and the grid height that stands for it
/// (GridPos.GridHeightForOverlayLayer).
/// </summary>
public class OverlayLayerConfig
{
	public StructureOverlayLayer layer;
	public int gridY;

	public OverlayLayerConfig(StructureOverlayLayer layer)
	{
		this.layer = layer;
		gridY = GridPos.GridHeightForOverlayLayer(layer);
	}
}
