/*
 * Positions and shapes a single highlight quad over the grid. Each Draw or Adjust method places
 * the transform, fills four corner heights, builds the tile's mesh the first time it is needed
 * through CreateCustomMesh, and hands the heights to MeshManager.AssignQuadHeights. The corner
 * array is a shared GameUtility buffer that is written and consumed within one call. Materials
 * come from MaterialManager and are swapped only when the requested highlight type differs from
 * loadedHighlightType. The Load methods reuse the same tile as a directional or access-point
 * marker instead.
 */
using UnityEngine;

[SelectionBase]
public class PreviewTile : MonoBehaviour {
    public MeshRenderer tileRenderer;
    public MeshFilter surfaceMeshFilter;
    /// <summary>
    /// meshData and surfaceMeshInstance are not serialized, so a tile loaded from a scene or prefab
    /// starts with meshData null and builds its mesh on first use.
    /// </summary>
    [System.NonSerialized]
    public Mesh surfaceMeshInstance;
    [System.NonSerialized]
    public MeshData meshData;
    public GridPos debugPos;
    public GroundFillState debugFillState;

    public HighlightType loadedHighlightType;

    /// <summary>
    /// Guarded on meshData, so repeated calls reuse the same Mesh rather than allocating a new one
    /// for every redraw.
    /// </summary>
    public void CreateCustomMesh() {
        if (meshData == null) {
            surfaceMeshFilter.sharedMesh = new Mesh();
            surfaceMeshInstance = surfaceMeshFilter.sharedMesh;
            meshData = new MeshData(surfaceMeshInstance);
        }
    }

    public void AdjustMeshAndMaterial(GridPos p, HighlightType highlightType) {
        AdjustMeshAndMaterial(p, highlightType, 0);
    }

    public void AdjustMeshAndMaterial(GridPos p, HighlightType highlightType, int facingDir) {
        debugPos = p;
        Vector3 worldPos = p.WorldVector;
        transform.position = worldPos;
        transform.localScale = Vector3.one;
        float worldBaseY = worldPos.y;
        // Corner heights are lifted above the ground by 0.25 when grass is enabled and by 0.1
        // otherwise.
        float wY = TerrainManager.Instance.isGrassEnabled ? 0.25f : 0.1f;
        // A shared buffer is filled here and passed straight to AssignQuadHeights below, so it
        // must not be held across calls.
        float[] heightCorners = GameUtility.reusableHeightCorners;
        // Positions at or above the overlay layer ignore terrain and get four equal corners,
        // giving a flat quad wY above the tile's origin.
        if (p.y >= GridPos.minOverlayLayer) {
            debugFillState = GroundFillState.None;
            for (int i = 0; i < 4; i++) {
                // Corner i is stored in the slot rotated back by facingDir, matching the rotation
                // applied to the transform below.
                heightCorners[GridData.Rotate(i, -facingDir)] = wY;
            }
        } else {
            GroundFillData fillData = BlockManager.Instance.FoundationDataForPos(p);
            GroundFillState fillState = fillData.fillState;
            debugFillState = fillState;
            for (int i = 0; i < 4; i++) {
                // Global corner heights are turned into offsets from the tile's own Y. For
                // example, a corner at 2.4 on a tile at Y 2 with grass enabled becomes 0.4 + 0.25
                // = 0.65.
                heightCorners[GridData.Rotate(i, -facingDir)] = fillData.GetGlobalCornerHeight(i) - worldBaseY + wY;
            }
        }
        CreateCustomMesh();
        MeshManager.AssignQuadHeights(meshData, heightCorners);
        transform.rotation = GridData.RotationForDir(facingDir);
        // Checking the cached type skips the material assignment when the tile keeps the same
        // highlight across redraws.
        if (highlightType != loadedHighlightType) {
            tileRenderer.sharedMaterial = MaterialManager.MaterialForHighlightType(highlightType);
            loadedHighlightType = highlightType;
        }
    }

    public void DrawScaledTile(Vector3 origin, HighlightType highlightType, int radius) {
        transform.position = origin;
        // A square of radius r covers 2r + 1 tiles per side, so radius 2 scales the unit quad to 5
        // by 5 around origin.
        float scaleRatio = radius * 2 + 1;
        transform.localScale = new Vector3(scaleRatio, 1, scaleRatio);
        float[] flatHeightCorners = GameUtility.flatHeightCorners;
        CreateCustomMesh();
        MeshManager.AssignQuadHeights(meshData, flatHeightCorners);
        transform.rotation = Quaternion.identity;
        if (highlightType != loadedHighlightType) {
            tileRenderer.sharedMaterial = MaterialManager.MaterialForHighlightType(highlightType);
            loadedHighlightType = highlightType;
        }
    }

    public void DrawFlatTile(GridPos p, HighlightType highlightType) {
        Vector3 worldPos = p.WorldVector;
        // Lifted by a fixed 0.05 with flat corners, so the tile ignores terrain shape and grass
        // height.
        float worldBaseY = 0.05f;
        transform.position = worldPos + new Vector3(0, worldBaseY, 0);
        transform.localScale = Vector3.one;
        float[] flatHeightCorners = GameUtility.flatHeightCorners;
        CreateCustomMesh();
        MeshManager.AssignQuadHeights(meshData, flatHeightCorners);
        transform.rotation = Quaternion.identity;
        if (highlightType != loadedHighlightType) {
            tileRenderer.sharedMaterial = MaterialManager.MaterialForHighlightType(highlightType);
            loadedHighlightType = highlightType;
        }
    }

    /// <summary>
    /// Parents the tile to the conveyor, so the 0.5 up, 1 forward offset is in the conveyor's local
    /// space and moves with it.
    /// </summary>
    public void LoadDirectional(ItemConveyor conveyor) {
        transform.SetParent(conveyor.transform);
        transform.localPosition = new Vector3(0, 0.5f, 1f);
        tileRenderer.sharedMaterial = MaterialManager.MaterialForAccess(AccessType.In);
    }

    public void LoadAccessPoint(AccessPoint a) {
        tileRenderer.sharedMaterial = MaterialManager.MaterialForAccess(AccessType.In);
        gameObject.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        gameObject.transform.position = a.worldVector + new Vector3(0, 0.5f, 0);
        // After sitting 0.5 above the access point, the marker is pulled back a quarter unit
        // opposite the access point's facing direction.
        gameObject.transform.localPosition += GridPos.VectorForBlockDir(a.localFacingDir) * -0.25f;
        gameObject.transform.rotation = a.IconRotation();
    }

    public void LoadFacingDirection() {
        tileRenderer.sharedMaterial = MaterialManager.MaterialForAccess(AccessType.In);
        gameObject.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        gameObject.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Shapes the quad to the given fill data using the same relative-height rule as
    /// AdjustMeshAndMaterial, but without facing rotation and without touching the material.
    /// </summary>
    public void LoadFillData(GridPos p, GroundFillData fillData) {
        Vector3 worldPos = p.WorldVector;
        transform.position = worldPos;
        transform.localScale = Vector3.one;
        float worldBaseY = worldPos.y;
        float wY = TerrainManager.Instance.isGrassEnabled ? 0.25f : 0.1f;
        float[] heightCorners = GameUtility.reusableHeightCorners;
        GroundFillState fillState = fillData.fillState;
        debugFillState = fillState;
        for (int i = 0; i < 4; i++) {
            heightCorners[i] = fillData.GetGlobalCornerHeight(i) - worldBaseY + wY;
        }
        CreateCustomMesh();
        MeshManager.AssignQuadHeights(meshData, heightCorners);
    }
}
