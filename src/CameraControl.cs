/// <summary>
/// Physics layers that a cursor action may accept in its raycasts (CursorAction.AllowLayerRaycasts);
/// layers 0, 8, 9, 10, 12 and 13 already have other meanings in the game's code.
/// </summary>
public static class CameraControl
{
	public const int Layer_PerchableOrbs = 14;

	public const int Layer_CraftingInteractables = 15;
}
