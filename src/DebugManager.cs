/*
 * Holds inspector-visible debug state and a pool of preview tiles, reached through a static
 * Instance. FlushDebugTiles resets the pool, and AddDebugTile places one tile for a grid position
 * with its fill data. Both methods are Conditional on UNITY_EDITOR, so their calls vanish from
 * other builds. Both also read the static instance, which must already be set.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class DebugManager : MonoBehaviour {

  private static DebugManager _instance;

  public bool debugHouseNetworks;
  public bool displayPooledObjects;
  public bool drawPipeGrid;
  public bool isChangingBlockHeight;
  public bool cursorHitsTerrain;
  public bool cursorHitsOverlay;
  public GameObject cursorHitObject;

  public int layerMaskInt;
  public GridBounds gridBounds;
  public GridPos actionPosition;
  public int actionPositionY;


  public bool isDraggingRegion;
  public bool isSelectionHeld;
  public CursorTool selectionTool;
  public List<WorldEntity> selectedEntities;
  public List<WorldEntity> moveClipboard;
  public List<InvalidReason> moveValidity;

  public CursorTool activeCursorTool;

  public DynamicPool<PreviewTile> debugTilePool;


  public static DebugManager Instance { get { return _instance; } }

  // Shortcut to CustomCursor
  static CustomCursor c { get { return CustomCursor.Instance; } }

  [Conditional("UNITY_EDITOR")]
  public static void FlushDebugTiles() {
    DebugManager._instance.debugTilePool.Reset();
  }

  [Conditional("UNITY_EDITOR")]
  public static void AddDebugTile(GridPos p, GroundFillData fillData) {
    var o = DebugManager._instance.debugTilePool.PooledObject();
    // Raises the tile 0.2 units above the cell's world position.
    o.transform.position = p.WorldVector + new Vector3(0, 0.2f, 0);
    o.LoadFillData(p, fillData);
  }


}
