/*
 * Tracks mouse selection in three modes: a screen-space box that selects agents and rail carts,
 * block selection over a 3D grid range, and column selection over whole block columns.
 * PerformSelection starts a press through BeginDragSelectionTest. UpdateHighlight in screen mode,
 * or OnHighlightChanged in block and column modes, turns a held press into a drag once the pointer
 * moves far enough. EndDragSelection then turns the drag into selected entities. The flags
 * isSelectionHeld, isDraggingRegion and isGroupBoundsActive, together with gridBounds and the drag
 * start position, are shared across these calls.
 */
using System;
using Pathfinding;
using UnityEngine;
using System.Collections.Generic;

public struct DragBounds {
  public float minX;
  public float minY;
  public float maxX;
  public float maxY;
  public float deltaX;
  public float deltaY;
  /// <summary>
  /// Orders the two corners so that min is at most max and neither delta is negative. For example,
  /// press (100,50) and current (40,80) give min (40,50), max (100,80), deltas (60,30) and a Center
  /// of (70,65).
  /// </summary>
  public DragBounds(Vector2 mouseDown, Vector2 current)
  {
    this.minX = Mathf.Min(mouseDown.x, current.x);
    this.minY = Mathf.Min(mouseDown.y, current.y);
    this.maxX = Mathf.Max(mouseDown.x, current.x);
    this.maxY = Mathf.Max(mouseDown.y, current.y);
    this.deltaX = this.maxX - this.minX;
    this.deltaY = this.maxY - this.minY;
  }
  public Vector2 Center() {
    return new Vector2(this.minX + this.deltaX * 0.5f, this.minY + this.deltaY * 0.5f);
  }
}

public class SelectionTool {
  static CustomCursor c { get { return CustomCursor.Instance; } }
  public bool isSelectionHeld;
  public bool isDraggingRegion;
  public bool isGroupBoundsActive;
  DragBounds dragBounds;
  public bool isBlockOrColumnMode;
  /// <summary>
  /// Action position under the cursor when the press began. It is one corner of gridBounds and the
  /// reference OnHighlightChanged compares against.
  /// </summary>
  GridPos cursorBeginDragPos;
  public readonly GridBounds gridBounds;

  public SelectionTool()
  {
    this.gridBounds = new GridBounds();
  }

  public bool IsChangingBlockHeight()
  {
    return this.isBlockSelection && c.userInput.isControlButtonDown;
  }

  CursorTool _activeSelectionTool;
  /// <summary>
  /// Setting the tool through this property keeps isBlockOrColumnMode in step; the three
  /// selection-mode properties read the backing field directly.
  /// </summary>
  public CursorTool activeSelectionTool {
    get {
      return this._activeSelectionTool;
    }
    set {
      this._activeSelectionTool = value;
      this.isBlockOrColumnMode = (this._activeSelectionTool == CursorTool.SelectBlock || this._activeSelectionTool == CursorTool.SelectColumn);
    }
  }
  public PreviewType specifiedPreviewType;

  public bool isScreenSelection
  {
    get { return this._activeSelectionTool == CursorTool.Select; }
  }

  public bool isBlockSelection
  {
    get { return this._activeSelectionTool == CursorTool.SelectBlock; }
  }

  public bool isColumnSelection
  {
    get { return this._activeSelectionTool == CursorTool.SelectColumn; }
  }
    
  public void UpdateHighlight()
  {
    if (this.isScreenSelection) {
      // Handle selection cases.
      this.dragBounds = new DragBounds(c.userInput.mouseDownPosition, c.userInput.lastMouse);
      if (this.isSelectionHeld && !this.isDraggingRegion) {
        // A press becomes a box drag once the pointer moves more than 16 units on either axis from
        // where it went down; smaller moves stay a click.
        if ((Mathf.Abs(this.dragBounds.deltaX) > 16.0f) || (Mathf.Abs(this.dragBounds.deltaY) > 16.0f)) {
          this.isDraggingRegion = true;
          if (!c.userInput.isShiftButtonDown) {
            c.ClearSelection();
          }
        }
      }
      if (this.isDraggingRegion) {
        // Update the box size.
        Menu.Instance.selectionCursorImage.enabled = true;
        // The position is converted from screen pixels to canvas units by 1/scaleFactor, and the
        // pixel size is shrunk by the same factor through localScale. For example, at scaleFactor
        // 2 a drag starting at pixel (200,100) anchors at (100,50). A scale factor that is not
        // positive keeps 1, so there is no division by zero.
        float currentScaleFactor = 1;
        if (Menu.Instance.canvas.scaleFactor > 0) {
          currentScaleFactor = 1.0f / Menu.Instance.canvas.scaleFactor;
        }
        Menu.Instance.selectionCursorRect.anchoredPosition = new Vector2(dragBounds.minX*currentScaleFactor, dragBounds.minY*currentScaleFactor);
        Menu.Instance.selectionCursorRect.sizeDelta = new Vector2(dragBounds.deltaX, dragBounds.deltaY);
        Menu.Instance.selectionCursorRect.localScale = new Vector3(currentScaleFactor, currentScaleFactor, currentScaleFactor);
      } else {
        Menu.Instance.selectionCursorImage.enabled = false;
      } // Dragging region check.
    }
    // During a screen-mode box drag the cursor hit info is not reloaded; block and column modes
    // always reload it.
    if (!this.isDraggingRegion || this.isBlockSelection || this.isColumnSelection) {
      Menu.Instance.selectionCursorImage.enabled = false;
      // Handle over cases.
      c.LoadCursorHitInfo();
    }

    // Common selection highlight logic. Only low overhead calls here.
    c.SetHighlightFromCursorHit();
  }

  public void PerformSelection(CursorAction action)
  {
    // The press is recorded before any early return, so a Ctrl-activated logic structure or a
    // RevealTerrain action still starts a possible drag.
    BeginDragSelectionTest();
    if (action.derivedPreviewType != PreviewType.RevealTerrain) {
      // Check to see if the cursor is pointing at a logic structure and CTRL is down.
      if (c.userInput.isControlButtonDown) {
        LogicStructure logic = c.highlightedTarget.GetLogicStructure();
        if (logic != null) {
          logic.ManuallyActivate();
          // Skip changing selection states.
          return;
        }
      }

      c.mouseDownTarget = c.highlightedTarget.agent;
      if (c.userInput.isShiftButtonDown) {
        // We're shift clicking, so toggle the selection state.
        c.ToggleSelectionFromHighlight();
      } else {
        c.SetSelectionFromHighlight();
      }
    }
  }

  public void OnHighlightChanged()
  {
    // In block and column modes a drag starts as soon as the highlighted grid position leaves the
    // press position, with no pixel threshold.
    if (this.activeSelectionTool == CursorTool.SelectBlock || this.activeSelectionTool == CursorTool.SelectColumn) {
      // Handle range bounds cases.
      if (this.isSelectionHeld && !this.isDraggingRegion) {
        // Track if the highlighted position moved from the start position.
        if (!c.highlightedActionPos.Matches(this.cursorBeginDragPos)) {
          this.isDraggingRegion = true;
          this.isGroupBoundsActive = true;
          if (!c.userInput.isShiftButtonDown) {
            c.ClearSelection();
          }
          this.AssessBlockHighlightRange();
        }
      }
      // Update range bounds if dragging.
      this.AssessBlockHighlightRange();
    }
  }

  /// <summary>
  /// Rebuilds gridBounds from the press position and the current highlighted position. It then
  /// fills the highlight with every existing block in that box in block mode, or every block of
  /// each column in its x-z range in column mode. For example, if the bounds span corners (2,0,5)
  /// and (4,1,3), the inclusive loops visit 3×2×3 = 18 positions.
  /// </summary>
  public void AssessBlockHighlightRange()
  {
    if (this.isDraggingRegion) {
      gridBounds.Reset();
      gridBounds.Assess(this.cursorBeginDragPos);
      gridBounds.Assess(c.highlightedTarget.actionPosition);

      if (this.activeSelectionTool == CursorTool.SelectBlock) {
        // Fill in the highlightedWorldEntities 
        c.highlightedWorldEntities.Clear();
        for (int x = gridBounds.minX; x <= gridBounds.maxX; x++) {
          for (int y = gridBounds.minY; y <= gridBounds.maxY; y++) {
            for (int z = gridBounds.minZ; z <= gridBounds.maxZ; z++) {
              Block block = BlockManager.Instance.GetBlock(new GridPos(x, y, z));
              if (block != null) {
                c.highlightedWorldEntities.AddBlock(block);
              }
            }
          }
        }
      } else if (this.activeSelectionTool == CursorTool.SelectColumn) {
        // Fill in the highlightedWorldEntities
        BlockColumn testBlockColumn;
        for (int x = gridBounds.minX; x <= gridBounds.maxX; x++) {
          for (int z = gridBounds.minZ; z <= gridBounds.maxZ; z++) {
              // Column mode takes every block in each column at any height; the y range of
              // gridBounds is not used.
              testBlockColumn = BlockManager.Instance.GetBlockColumn(x, z);
              if (testBlockColumn != null) {
                foreach (KeyValuePair<int, Block> entry in testBlockColumn.blocks) {
                  c.highlightedWorldEntities.AddBlock(entry.Value);
                }
              }
          }
        }
      }
    } // Dragging active.
  }

  public bool IsShowingBlockCursor()
  {
    return (this.isBlockOrColumnMode && !this.isDraggingRegion); 
  }

  /// <summary>
  /// In column mode the block cube follows the overlay state alone; in block mode it needs an
  /// active group or a drag.
  /// </summary>
  public bool IsShowingBlockSelectionCube()
  {
    if (this.isColumnSelection) {
      return Menu.Instance.IsInOverlayState();
    } else {
      return (this.isBlockSelection && (this.isGroupBoundsActive || this.isDraggingRegion));
    }
  }

  /// <summary>
  /// The column cube shows only outside the overlay state and only while a group or drag is active,
  /// so in column mode at most one of the two cubes is shown.
  /// </summary>
  public bool IsShowingColumnSelectionCube()
  {
    if (this.isColumnSelection && !Menu.Instance.IsInOverlayState()) {
      return (this.isGroupBoundsActive || this.isDraggingRegion);
    } else {
      return false;
    }
  }

  /// <summary>
  /// The three checks are independent, and each draws its preview from the current gridBounds or
  /// the highlighted position.
  /// </summary>
  public void UpdatePreviewDisplay()
  {
    if (this.IsShowingBlockSelectionCube()) {
      c.cursorPreview.blockSelectionCube.DisplayWithRange(this.gridBounds, false);
      MaterialManager.AssignToBlockSelect(c.cursorPreview.blockSelectionCube.GetComponent<MeshRenderer>(), Menu.Instance.IsInOverlayState());
    }
    if (this.IsShowingColumnSelectionCube()) {
      c.cursorPreview.columnSelectionCube.DisplayWithRange(this.gridBounds, true);
    }
    if (this.IsShowingBlockCursor()) {
      c.cursorPreview.blockSelectionCursor.DisplayAtPosition(c.highlightedTarget.actionPosition);
      MaterialManager.AssignToBlockSelect(c.cursorPreview.blockSelectionCursor.GetComponent<MeshRenderer>(), Menu.Instance.IsInOverlayState());
    }
  }

  /// <summary>
  /// Marks a press without a drag. isGroupBoundsActive is left unchanged, and only
  /// CancelDragSelection clears it.
  /// </summary>
  public void BeginDragSelectionTest()
  {
    this.isSelectionHeld = true;
    this.isDraggingRegion = false;
    // Record the CURRENT location as the mouse down position. Workaround for Steamworks lastMouse == (0, 0) whenever the mouse is down :-/
    c.userInput.mouseDownPosition = new Vector2(c.userInput.lastMouse.x, c.userInput.lastMouse.y);
    // Record the position under the cursor.
    this.cursorBeginDragPos = c.highlightedTarget.actionPosition;
  }

  public void CancelDragSelection()
  {
    this.isSelectionHeld = false;
    this.isDraggingRegion = false;
    this.isGroupBoundsActive = false;
    // Clear any highlighted selection.
    c.highlightedWorldEntities.Clear();
  }

  public void EndDragSelection()
  {
    this.isSelectionHeld = false;

    // A press that never became a drag changes no selection here; only the held flag is cleared.
    if (!this.isDraggingRegion) {
      // Ignore the mouse up.
      return;
    }

    this.isDraggingRegion = false;

    Camera cam = CameraManager.Instance.gameCamera;
    // The box corners are the recorded press position and the live Input.mousePosition, both in
    // screen pixels.
    Bounds viewportBounds = GetViewportBounds(cam, new Vector3(c.userInput.mouseDownPosition.x, c.userInput.mouseDownPosition.y), Input.mousePosition);
    // Don't clear if we are dragging across an existing selection.
    if (!c.userInput.isShiftButtonDown) {
      c.ClearSelection();
    }

    // Loop over all agents and check for any within the bounds.
    if (this.activeSelectionTool == CursorTool.SelectBlock) {
      for (int x = gridBounds.minX; x <= gridBounds.maxX; x++) {
        for (int y = gridBounds.minY; y <= gridBounds.maxY; y++) {
          for (int z = gridBounds.minZ; z <= gridBounds.maxZ; z++) {
            Block block = BlockManager.Instance.GetBlock(new GridPos(x, y, z));
            if (block != null) {
              c.selectedWorldEntities.AddBlock(block);
            }
          }
        }
      }
    } else if (this.activeSelectionTool == CursorTool.SelectColumn) {
      BlockColumn testBlockColumn;
      for (int x = gridBounds.minX; x <= gridBounds.maxX; x++) {
        for (int z = gridBounds.minZ; z <= gridBounds.maxZ; z++) {
            testBlockColumn = BlockManager.Instance.GetBlockColumn(x, z);
            if (testBlockColumn != null) {
              foreach (KeyValuePair<int, Block> entry in testBlockColumn.blocks) {
                c.selectedWorldEntities.AddBlock(entry.Value);
              }
            }
        }
      }
    } else {
      foreach (ItemAgent agent in AgentManager.Instance.agents) {
        // Agents that are already selected are skipped, so a shift-drag over an existing selection
        // adds no duplicates.
        if (!agent.isSelected && SelectionTool.IsWithinBounds(cam, viewportBounds, agent.SelectionOrigin())) {
          c.selectedWorldEntities.AddEntity(agent);
        }
      }

      foreach (RailCart railCart in AgentManager.Instance.railCarts) {
        if (!railCart.isSelected && SelectionTool.IsWithinBounds(cam, viewportBounds, railCart.SelectionOrigin())) {
          c.selectedWorldEntities.AddEntity(railCart);
        }
      }
    } // Block/column/agent.

    // Notifies once after all additions rather than once per entity.
    c.OnSelectionChanged();

    this.isDraggingRegion = false;
  }

  /// <summary>
  /// Screen points become viewport coordinates, which run from 0 to 1 across the view. For example,
  /// on a 1000 by 500 screen, (100,100) maps to (0.1,0.2). The z range spans the near to the far
  /// clip plane, so any depth between them passes.
  /// </summary>
  public static Bounds GetViewportBounds(Camera camera, Vector3 anchor, Vector3 outer)
  {
    var v1 = camera.ScreenToViewportPoint(anchor);
    var v2 = camera.ScreenToViewportPoint(outer);
    var min = Vector3.Min(v1, v2);
    var max = Vector3.Max(v1, v2);
    min.z = camera.nearClipPlane;
    max.z = camera.farClipPlane;

    var bounds = new Bounds();
    bounds.SetMinMax(min, max);
    return bounds;
  }

  static bool IsWithinBounds(Camera camera, Bounds viewportBounds, Vector3 position)
  {
    // Viewport z is the distance in front of the camera, so points behind it (negative z) or
    // beyond the far plane fail the test.
    var viewportPosition = camera.WorldToViewportPoint(position);
    return viewportBounds.Contains(viewportPosition);
  }

}
