/*
 * Draws the building and placement previews for the cursor: pooled ground tiles, area-of-effect
 * cubes and spheres, outline highlights on linked entities, and unpooled planes for the structure
 * overlay. UpdateInterface is the driver, and it works from three stale flags. Static flagged
 * positions are rebuilt first, through the cursor's primary action calling back into the
 * CalcStaticAreasOfEffect overloads and StaticFlag* helpers. Overlay planes are rebuilt next.
 * Last, the transient previews are cleared and redrawn. Static and transient visuals come from
 * separate pools, so each layer can be reset without disturbing the other, and
 * staticFlaggedPositions is what the transient tile pass reads to mark or skip cells.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileHighlightManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake and never cleared here, so the static helper HighlightExistingLink and every
    /// caller of Instance depend on Awake having already run.
    /// </summary>
    static TileHighlightManager _instance;
    private CustomCursor cursor {
        get { return CustomCursor.Instance; }
    }

    public static TileHighlightManager Instance {
        get {
            return _instance;
        }
    }

    /// <summary>
    /// Radius that the worker-placement cursor hands to DrawTerrainTiles: the cursor tile alone.
    /// </summary>
    public const int MAGENTA = 0;

    /// <summary>
    /// Grid cells that UpdateInterface draws into tilePoolStatic. It is rebuilt only when the
    /// static highlights are marked stale, and DrawPreviewTiles reads it to decide between glowing
    /// and skipped tiles.
    /// </summary>
    HashSet<GridPos> staticFlaggedPositions;
    /// <summary>
    /// Holds tiles that live until the next static rebuild. tilePool below is reset on every
    /// transient redraw by ClearBuildPreviews.
    /// </summary>
    public DynamicPool<PreviewTile> tilePoolStatic;
    public DynamicPool<PreviewTile> tilePool;
    public DynamicPool<PreviewLine> lineRendererPool;
    public DynamicPool<PreviewTile> tilePoolDebug;
    public DynamicPool<AreaOfEffect> areaOfEffectSpherePool;
    public DynamicPool<AreaOfEffect> areaOfEffectCubePool;
    public DynamicPool<AreaOfEffect> areaOfEffectCubePoolStatic;
    List<PreviewTile> manaPlaneHighlights;

    /// <summary>
    /// Every entity given a secondary outline since the last ClearBuildPreviews, so that call can
    /// set each one back to None. ApplySecondaryHighlight is the only place here that adds to it.
    /// </summary>
    public HashSet<WorldEntity> secondaryHighlights;
    /// <summary>
    /// Read by HighlightValidDropoffTargets. Nothing in this class adds to it.
    /// </summary>
    public HashSet<GridPos> validDropoffTargets;

    /// <summary>
    /// Reusable scratch set for DrawHighlightsForPlaceBuilding. It is cleared before use, so market
    /// influence cells shared by several markets get one tile each.
    /// </summary>
    HashSet<GridPos> tempPosSet;
    HashSet<GridPos> tempPosSet2;

    GameManager gm {
        get { return GameManager.Instance; }
    }
    /// <summary>
    /// Buildings picked during the static pass. They get static area cubes and water tiles but no
    /// per-cell tiles unless their positions are also flagged.
    /// </summary>
    HashSet<Building> staticFlaggedBuildings;

    // Triggered from cursor
    public bool isHighlightStale, areStaticHighlightsStale, areOverlayHighlightsStale;

    /// <summary>
    /// Every pool and set is created here, and each one must exist before the first
    /// UpdateInterface. The tile pools start at 20 objects and the others at 1.
    /// </summary>
    void Awake() {
        _instance = this;

        staticFlaggedPositions = new HashSet<GridPos>();
        tilePool = new DynamicPool<PreviewTile>(PrefabManager.Instance.buildTerrainPreview, 20, transform, true);
        tilePoolStatic = new DynamicPool<PreviewTile>(PrefabManager.Instance.buildTerrainPreview, 20, transform, true);
        lineRendererPool = new DynamicPool<PreviewLine>(PrefabManager.Instance.previewLinePrefab, 1, transform, false);
        areaOfEffectSpherePool = new DynamicPool<AreaOfEffect>(PrefabManager.Instance.areaOfEffectPrefab, 1, transform, false);
        areaOfEffectCubePool = new DynamicPool<AreaOfEffect>(PrefabManager.Instance.areaOfEffectCubePrefab, 1, transform, false);
        areaOfEffectCubePoolStatic = new DynamicPool<AreaOfEffect>(PrefabManager.Instance.areaOfEffectCubePrefab, 1, transform, false);
        manaPlaneHighlights = new List<PreviewTile>();
        secondaryHighlights = new HashSet<WorldEntity>();
        validDropoffTargets = new HashSet<GridPos>();
        tempPosSet = new HashSet<GridPos>();
        tempPosSet2 = new HashSet<GridPos>();
        staticFlaggedBuildings = new HashSet<Building>();
    }

    /// <summary>
    /// Runs the three stale stages in a fixed order. Static positions come first because the
    /// transient tile pass reads staticFlaggedPositions. The first two stages also set
    /// isHighlightStale, so any static or overlay change forces a transient redraw in the same
    /// call.
    /// </summary>
    public void UpdateInterface() {
        if (areStaticHighlightsStale) {
            // Both static pools are emptied before recalculating. Otherwise tiles from the
            // previous tool would stay alongside the new ones.
            tilePoolStatic.Reset();
            areaOfEffectCubePoolStatic.Reset();
            CalcStaticFlaggedPositions();
            DrawStaticAreaOfEffectForFlaggedBuildings();
            DrawStaticHighlightForFlaggedPositions(HighlightType.Default, 0.1f);
            areStaticHighlightsStale = false;
            isHighlightStale = true;
        }

        if (areOverlayHighlightsStale) {
            CreateOverlayPlaneHighlights(Menu.Instance.OverlayState());
            areOverlayHighlightsStale = false;
            isHighlightStale = true;
        }

        // Transient redraw. ClearBuildPreviews must run first, because it recycles tilePool and
        // strips the outlines that the steps below add again.
        if (isHighlightStale) {
            ClearBuildPreviews();

            DisplayPreviewLinks();

            // Action highlights are drawn only while the cursor points at an assigned target. A
            // null primaryAction is tolerated through the null-conditional call.
            if (cursor.highlightedTarget.isAssigned) {
                cursor.primaryAction?.DrawActionHighlights(this);
            }

            // Set when any selected entity's logic structure can link to child targets. Every
            // unselected logic structure is then outlined as a possible target.
            bool currentWorldEntitiesIncludesPotentialLinkTarget = false;
            foreach (WorldEntity w in cursor.selectedWorldEntities.worldEntities) {
                if ((w is Building) && Building.ShouldDisplayNaturalResourceAreaOfEffect((w as Building).type)) {
                    DrawNaturalResourceAreaOfEffect((w as Building).type, (w as Building).block.Position, true, false);
                }
                DrawHighlightsForWorldEntity(w);

                LogicStructure physicalConstraint = w.GetLogicStructure();
                if (physicalConstraint != null && physicalConstraint.CanLinkToChildTargets()) {
                    currentWorldEntitiesIncludesPotentialLinkTarget = true;
                }
            }

            if (currentWorldEntitiesIncludesPotentialLinkTarget) {
                foreach (LogicStructure constraint in BuildingManager.Instance.logicStructures) {
                    if (!constraint.entity.isSelected) {
                        ApplySecondaryHighlight(constraint.entity, SecondaryHighlightType.PotentialTargetIndicator);
                    }
                }
            }

            // ApplySecondaryHighlight overwrites the type, so this last pass makes ancillary
            // entities show LinkPreview even if an earlier step in this redraw gave them
            // PotentialTargetIndicator.
            foreach (WorldEntity w in cursor.ancillaryHighlightedEntities) {
                ApplySecondaryHighlight(w, SecondaryHighlightType.LinkPreview);
            }

            isHighlightStale = false;
        }
    }

    /// <summary>
    /// Outlines as link previews the existing buildings that the pending action's extra structures
    /// would connect to, plus the cursor's ancillary entities.
    /// </summary>
    void DisplayPreviewLinks() {
        // primaryAction may be null here as in UpdateInterface, and then no additional structures
        // are checked.
        if (null != cursor.primaryAction) {
            foreach (AdditionalStructure structure in cursor.primaryAction.additionalStructures) {
                // A dirTowardsLink of -1 marks a structure with no link direction, so there is no
                // linked position to look up.
                if (structure.dirTowardsLink == -1) { continue; }

                Building building = BlockManager.Instance.TryGetBuilding(structure.linkedPosition, false);
                if (null != building) {
                    ApplySecondaryHighlight(building, SecondaryHighlightType.LinkPreview);
                }
            }
        }

        foreach (WorldEntity w in cursor.ancillaryHighlightedEntities) {
            ApplySecondaryHighlight(w, SecondaryHighlightType.LinkPreview);
        }

    }

    /// <summary>
    /// Each target slot may be null. DrawHighlightsForWorldEntity returns early on null, so only
    /// the filled slots draw anything.
    /// </summary>
    public void DrawHighlightsForCursorTarget(CursorTarget target) {
        DrawHighlightsForWorldEntity(target.building);
        DrawHighlightsForWorldEntity(target.itemSource);
        DrawHighlightsForWorldEntity(target.structure);
        DrawHighlightsForWorldEntity(target.pathStructure);
        DrawHighlightsForWorldEntity(target.overlayStructure);

        // For a conveyor, the whole chain upstream and downstream gets ExistingLinkIndicator
        // outlines. The targeted conveyor itself is not outlined by this step.
        if (null != target.conveyor) {
            if (null != target.conveyor.parentMover) {
                HighlightParentMoversRecursively(target.conveyor.parentMover);
            }
            if (null != target.conveyor.childMover) {
                HighlightChildMoversRecursively(target.conveyor.childMover);
            }
        }
    }

    /// <summary>
    /// Follows parentMover links one step per call and stops at the first conveyor whose
    /// parentMover is null. Recursion depth equals the number of parents in the chain.
    /// </summary>
    void HighlightParentMoversRecursively(ItemConveyor conveyor) {
        ApplySecondaryHighlight(conveyor, SecondaryHighlightType.ExistingLinkIndicator);
        if (null != conveyor.parentMover) {
            HighlightParentMoversRecursively(conveyor.parentMover);
        }
    }

    /// <summary>
    /// Mirror of HighlightParentMoversRecursively that follows childMover instead.
    /// </summary>
    void HighlightChildMoversRecursively(ItemConveyor conveyor) {
        ApplySecondaryHighlight(conveyor, SecondaryHighlightType.ExistingLinkIndicator);
        if (null != conveyor.childMover) {
            HighlightChildMoversRecursively(conveyor.childMover);
        }
    }

    /// <summary>
    /// Returns on null. Buildings and item sources take separate branches, and the Structure check
    /// is a separate if, so a Structure also gets its links highlighted whatever branch ran before
    /// it.
    /// </summary>
    public void DrawHighlightsForWorldEntity(WorldEntity e) {
        if (null == e) { return; }
        if (e is Building) {
            Building b = (Building)e;
            b.HighlightAllEntityLinks();
            
            // Circle means area of effect
            DrawCircularAreaOfEffect(b, false);

            // Markets outline their linked houses and lay a solid tile 0.05 above each cell of
            // their cached influence network. HighlightConnectedToBuilding is not called for this
            // branch.
            if (b is Market) {
                Market market = b as Market;
                foreach (House house in market.linkedHouses) {
                    ApplySecondaryHighlight(house, SecondaryHighlightType.ExistingLinkIndicator);
                }

                foreach (GridPos influenceConnection in market.cachedInfluenceNetwork) {
                    PreviewTile t = tilePool.PooledObject();
                    t.AdjustMeshAndMaterial(influenceConnection, HighlightType.Solid);
                    t.transform.localPosition += new Vector3(0, 0.05f, 0);
                }
            }
            else if (b is House) {
                foreach (Market linkedMarket in (b as House).linkedMarkets) {
                    ApplySecondaryHighlight(linkedMarket, SecondaryHighlightType.ExistingLinkIndicator);
                }
            }
            else if (b is Mine) {
                foreach (GridPos p in (b as Mine).cachedMineShaftNetwork) {
                    PreviewTile t = tilePool.PooledObject();
                    GridPos pointShowPos = new GridPos(p.x, BlockManager.Instance.GetTerrainGlobalMinY(p.x, p.z), p.z);
                    t.AdjustMeshAndMaterial(pointShowPos, HighlightType.Solid);
                    t.transform.localPosition += new Vector3(0, 0.05f, 0);
                }

                // Plus links to planters and receivers
                HighlightConnectedToBuilding(b);
            }
            else {
                HighlightConnectedToBuilding(b);
            }

        }
        else if (e is ItemSource) {
            ItemSource itemSource = (ItemSource)e;
            itemSource.HighlightAllEntityLinks();
        }

        if (e is Structure) {
            Structure s = e as Structure;
            // Also highlight any linked targets
            s.HighlightAllEntityLinks();
        }        
    }

    /// <summary>
    /// Tiles only the positions in the resource tool's set that pass IsValidActionTarget, raised
    /// 0.2 so they sit above the other transient tiles.
    /// </summary>
    public void DrawPlaceResourceHighlightsForCursor() {
        foreach (GridPos pos in cursor.placeResourceTool.tempGridPosSet) {
            bool isValid = cursor.placeResourceTool.IsValidActionTarget(pos);
            if (!isValid) { continue; }
            PreviewTile newTile = tilePool.PooledObject();
            newTile.AdjustMeshAndMaterial(pos, HighlightType.Default);
            newTile.transform.localPosition += new Vector3(0, 0.2f, 0);
        }
    }

    /// <summary>
    /// Turns the value from NaturalResourceRadius into a width of 2*value+1 centred on the cell.
    /// For example, 3 gives a cube 7 cells wide, and 0 or less draws nothing.
    /// </summary>
    private void DrawNaturalResourceAreaOfEffect(BuildingType buildingType, GridPos center, bool active, bool isStatic) {
        int diameterInt = Building.NaturalResourceRadius(buildingType);
        if (diameterInt <= 0) { return; }

        float diameter = diameterInt * 2 + 1;
        DrawAreaOfEffect(center, diameter, active, isStatic);
    }
    /// <summary>
    /// Places one cube scaled scale by 100 by scale at the cell. isStatic picks the pool, which
    /// decides whether the cube lasts until the next static rebuild or only until the next
    /// transient redraw.
    /// </summary>
    public void DrawAreaOfEffect(GridPos p, float scale, bool active, bool isStatic) {
        float yScale = 100f;
        AreaOfEffect aoe;
        if (isStatic) {
            aoe = areaOfEffectCubePoolStatic.PooledObject();
        }
        else {
            aoe = areaOfEffectCubePool.PooledObject();
        }
        Transform t = aoe.transform;
        t.position = p.WorldVector;
        t.localScale = new Vector3(scale, yScale, scale);
        // Cells at or above the overlay layer always use the overlay material, whatever active
        // says. This is why the method returns here.
        if (p.y >= GridPos.minOverlayLayer) {
            aoe.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectOverlay;
            return;
        }

        if (active) {
            aoe.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectActive;
        }
        else {
            aoe.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectInactive;
        }
    }

    /// <summary>
    /// Markets get a sphere whose scale is twice MarketMaxBlockRadius. Farms, foresters and mines
    /// get one scaled by twice LinkResourceMaxRadius, but only when
    /// GameManager.useCircularResourceLinkRange is set.
    /// </summary>
    private void DrawCircularAreaOfEffect(Building b, bool active) {
        if (null == b) { return; }
        if (b.isMarket) {
            DrawCircularAreaOfEffect(b.block.Position, Data.MarketMaxBlockRadius * 2, active);
        }

        // Also applies to conduits, we just don't have any real resource structures drawing this for greater differentiation.
        if (GameManager.useCircularResourceLinkRange) {
            if (b.type == BuildingType.Farm || b.type == BuildingType.Forester || b.type == BuildingType.Mine) {
                DrawCircularAreaOfEffect(b.block.Position, Data.LinkResourceMaxRadius * 2, active);
            }
        }
    }

    // NOTE: cropped circle
    private void DrawCircularAreaOfEffect(GridPos p, float scale, bool active) {
        // Spheres always come from the transient pool, so they vanish at the next
        // ClearBuildPreviews.
        AreaOfEffect aoe = areaOfEffectSpherePool.PooledObject();
        aoe.transform.position = p.WorldVector;
        aoe.transform.localScale = new Vector3(scale, scale, scale);

        if (active) {
            aoe.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectActive;
        }
        else {
            aoe.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectInactive;
        }
    }

    /// <summary>
    /// Builds the placement preview for one building type. Lodges and markets have their own
    /// early-return paths. Every other type falls through to water links and then either the
    /// natural resource range or a square of terrain tiles around the cursor.
    /// </summary>
    public void DrawHighlightsForPlaceBuilding(BuildingType buildingType) {
        if (buildingType == BuildingType.Lodge) {
            // Draw area of effect on all markets, if they are influenced by this building, make bigger
            tempPosSet.Clear();
            // Every market gets its circle. Markets in potentialLinkedBuildings get an active
            // circle and a link outline, and their influence cells are gathered into tempPosSet.
            // The others get an inactive circle.
            foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary) {
                foreach (Building building in kvp.Value) {
                    if (!(building is Market)) { continue; }

                    if (cursor.potentialLinkedBuildings.Contains(building)) {
                        DrawCircularAreaOfEffect(building, true);
                        foreach (GridPos p in (building as Market).cachedInfluenceNetwork) {
                            tempPosSet.Add(p);
                        }
                        ApplySecondaryHighlight(building, SecondaryHighlightType.LinkPreview);
                    }
                    else {
                        DrawCircularAreaOfEffect(building, false);
                    }
                }
            }
            
            // Glowing influence tiles at 0.15 sit above the cursor footprint tiles at 0.05, so
            // overlapping cells show the influence colour.
            foreach (GridPos p in tempPosSet) {
                PreviewTile tile = tilePool.PooledObject();
                tile.AdjustMeshAndMaterial(p, HighlightType.Glowing);
                tile.transform.localPosition += new Vector3(0, 0.15f, 0);
            }

            foreach (GridPos p in cursor.highlightedPositions) {
                PreviewTile tile = tilePool.PooledObject();
                tile.AdjustMeshAndMaterial(p, HighlightType.Default);
                tile.transform.localPosition += new Vector3(0, 0.05f, 0);
            }

            return;
        }

        bool isMarket = Crafting.GetCachedBuildingDef(buildingType).isMarket;
        // Footprint cells are solid except where SkipHighlightDueToUnevenFillState holds, which
        // falls back to the default tile.
        if (isMarket) {
            DrawCircularAreaOfEffect(cursor.highlightedActionPos, Data.MarketMaxBlockRadius * 2, true);
            foreach (GridPos position in cursor.highlightedPositions) {
                HighlightType highlightType = HighlightType.Solid;
                if (SkipHighlightDueToUnevenFillState(position)) {
                    highlightType = HighlightType.Default;
                }
                PreviewTile tile = tilePool.PooledObject();
                tile.AdjustMeshAndMaterial(position, highlightType);
                tile.transform.localPosition += new Vector3(0, 0.25f, 0);
            }



            // Look for Houses that can connect to the new market
            foreach (House house in BuildingManager.Houses()) {
                if (cursor.potentialLinkedBuildings.Contains(house)) {
                    ApplySecondaryHighlight(house, SecondaryHighlightType.LinkPreview);
                }
                else if (house.IsLinkedToMarketType(buildingType)) {
                    ApplySecondaryHighlight(house, SecondaryHighlightType.ExistingLinkIndicator);
                }
            }

            // Readd area of effect draws since we need to draw around all markets individually
            foreach(KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary) {
                foreach (Building building in kvp.Value) {
                    if (building.type == buildingType) {
                        DrawCircularAreaOfEffect(building.block.Position, Data.MarketMaxBlockRadius * 2, false);
                    }
                }
            }

            return;
        }
        // Mine and PowerGear footprint tiles are drawn here and then carry on through the shared
        // steps below. Mine tiles are projected to terrain minimum Y first.
        if (buildingType == BuildingType.Mine) {
            foreach (GridPos position in cursor.highlightedPositions) {
                HighlightType highlightType = HighlightType.Solid;                
                PreviewTile tile = tilePool.PooledObject();
                GridPos pointShowPos = new GridPos(position.x, BlockManager.Instance.GetTerrainGlobalMinY(position.x, position.z), position.z);
                tile.AdjustMeshAndMaterial(pointShowPos, highlightType);
                tile.transform.localPosition += new Vector3(0, 0.25f, 0);
            }
        }
        else if (buildingType == BuildingType.PowerGear) {
            foreach (GridPos position in cursor.highlightedPositions) {
                HighlightType highlightType = HighlightType.Solid;
                PreviewTile tile = tilePool.PooledObject();
                tile.AdjustMeshAndMaterial(position, highlightType);
                tile.transform.localPosition += new Vector3(0, 0.25f, 0);
            }
        }

        foreach(GridPos waterPos in cursor.potentialWaterLinks) {

            tilePool.PooledObject().DrawFlatTile(waterPos, HighlightType.Hydrated);
        }

        // Fishery and WaterPump show a square of terrain tiles of their link range. Other resource
        // buildings tile their footprint, marking water-adjacent cells as Hydrated when the type
        // can connect to water, and then mark their candidate link cells.
        if (Building.ShouldDisplayNaturalResourceAreaOfEffect(buildingType)) {
            DrawNaturalResourceAreaOfEffect(buildingType, cursor.highlightedActionPos, true, false);
            // Show available resource positions and secondary highlight on grahable positions
            if (buildingType == BuildingType.Fishery) {
                DrawTerrainTiles(Data.LinkResourceRangeFishery);
            }
            else if (buildingType == BuildingType.WaterPump) {
                DrawTerrainTiles(Data.LinkResourceRangeWaterPump);
            }
            else {
                foreach (GridPos position in cursor.highlightedPositions) {
                    PreviewTile tile = tilePool.PooledObject();
                    if (Building.CanConnectToWater(buildingType) && BlockManager.Instance.IsWaterAdjacent(position)) {
                        tile.AdjustMeshAndMaterial(position, HighlightType.Hydrated);
                    }
                    else {
                        tile.AdjustMeshAndMaterial(position, HighlightType.Default);
                    }
                }
                
                foreach (GridPos position in cursor.potentialLinkedPositions) {
                    // Overlay-layer candidates are projected to the terrain minimum Y and shown as
                    // glowing tiles. They skip the block lookup below.
                    if (position.y >= GridPos.minOverlayLayer) {
                        PreviewTile tile = tilePool.PooledObject();
                        GridPos pointShowPos = new GridPos(position.x, BlockManager.Instance.GetTerrainGlobalMinY(position.x, position.z), position.z);
                        tile.AdjustMeshAndMaterial(pointShowPos, HighlightType.Glowing);
                        continue;
                    }

                    Block b = BlockManager.Instance.GetBlock(position);
                    // Highlight connected items if there are any
                    if (b != null && null != b.itemSource) {
                        ApplySecondaryHighlight(b.itemSource, SecondaryHighlightType.LinkPreview);
                    }
                    else {
                        PreviewTile tile = tilePool.PooledObject();
                        tile.AdjustMeshAndMaterial(position, HighlightType.Glowing);
                    }
                }
            }
        }
        else {
            // The terrain square radius for PowerGear is its pathing search's maxPathCost + 1. For
            // other types it is the footprint diameter + 3, so a footprint of 3 gives radius 6, a
            // 13 by 13 square.
            if (buildingType == BuildingType.PowerGear) {
                DrawTerrainTiles(NavManager.Instance.searchConditionPowerGear.maxPathCost + 1);
            } else {
                DrawTerrainTiles(Building.BuildingFootprintDiameter(buildingType) + 3);
            }
        }
    }

    public static void HighlightExistingLink(WorldEntity e) {
        Instance.ApplySecondaryHighlight(e, SecondaryHighlightType.ExistingLinkIndicator);
    }

    /// <summary>
    /// The set keeps one entry per entity, but the type is always overwritten, so the last call in
    /// a redraw decides the outline. CalcOutlineDisplay is called each time so the change is shown
    /// immediately.
    /// </summary>
    public void ApplySecondaryHighlight(WorldEntity e, SecondaryHighlightType highlightType) {
        if (!secondaryHighlights.Contains(e)) {
            secondaryHighlights.Add(e);
        }
        e.secondaryHighlightType = highlightType;
        e.CalcOutlineDisplay();
    }

    /// <summary>
    /// For each drop-off cell, a building there gets a target outline, and a cell with a path
    /// structure gets a transient 1-wide active cube.
    /// </summary>
    public void HighlightValidDropoffTargets() {
        foreach(GridPos p in validDropoffTargets) {
            Block block = BlockManager.Instance.GetBlock(p);
            if (null != block.building) {
                ApplySecondaryHighlight(block.building, SecondaryHighlightType.PotentialTargetIndicator);
            }
            if (null != block.pathStructure) {
                DrawAreaOfEffect(p, 1, true, false);
            }

        }
    }

    /// <summary>
    /// Shows a building's existing connections: water tiles, its natural resource range,
    /// house/market partners, the structures linked to a power gear, and its linked item sources.
    /// </summary>
    private void HighlightConnectedToBuilding(Building b) {
        if (b.linkedWaterPositions != null) {
            foreach (GridPos waterPos in b.linkedWaterPositions) {
                tilePool.PooledObject().DrawFlatTile(waterPos, HighlightType.Hydrated);
            }
        }

        if (Building.ShouldDisplayNaturalResourceAreaOfEffect(b.type)) {
            DrawNaturalResourceAreaOfEffect(b.type, b.block.Position, true, false);
        }

        if (b is House) {
            foreach (Market market in (b as House).linkedMarkets) {
                ApplySecondaryHighlight(market, SecondaryHighlightType.ExistingLinkIndicator);
            }
        }
        else if (b is Market) {
            foreach (House house in (b as Market).linkedHouses) {
                ApplySecondaryHighlight(house, SecondaryHighlightType.ExistingLinkIndicator);
            }
        }
        if (b.type == BuildingType.PowerGear) {
            foreach (Structure struc in b.linkedStructures.childEntities) {
                ApplySecondaryHighlight(struc, SecondaryHighlightType.ExistingLinkIndicator);
            }
        }
        foreach (ItemSource itemSource in b.linkedItemSources.childEntities) {            
            ApplySecondaryHighlight(itemSource, SecondaryHighlightType.ExistingLinkIndicator);
        }
    }

    /// <summary>
    /// Returns a tile outside any pool. The caller owns it and must destroy it. Here that is
    /// CreateOverlayPlaneHighlights, through manaPlaneHighlights.
    /// </summary>
    public static PreviewTile GetPreviewTileUnpooled() {
        return GameObject.Instantiate(PrefabManager.Instance.buildTerrainPreview).GetComponent<PreviewTile>();
    }

    /// <summary>
    /// Both static sets are cleared and then refilled by the primary action, which calls back into
    /// the CalcStaticAreasOfEffect overloads. With no primary action, both sets stay empty.
    /// </summary>
    private void CalcStaticFlaggedPositions() {
        staticFlaggedBuildings.Clear();
        staticFlaggedPositions.Clear();
        cursor.primaryAction?.CalcStaticAreasOfEffect(this);
    }

    /// <summary>
    /// The if/else chain picks at most one type-specific flagging path. After it, any structure
    /// types listed in Crafting.buildingPotentialStructureLinks for this building are flagged too,
    /// whichever branch ran.
    /// </summary>
    public void CalcStaticAreasOfEffect(BuildingType buildingType) {
        if (buildingType == BuildingType.Lodge) { // We want a different meaning for Lodge then for other structures
            StaticFlagMarketInfluenceGrid();
        }
        else if (buildingType == BuildingType.Market) {
            StaticFlagHouseInfluenceGrid();
        }
        else if (buildingType == BuildingType.Mine) {
            StaticFlagMiningInfluenceGrid();
            // We want to show connected mineshafts for Mines, but the other connections less so -- we are mostly concerned about where new shafts
            // can be connected from, not show old ones that are connected.
            StaticFlagStructuresOfType(StructureType.MineShaft);
        }
        else if (buildingType == BuildingType.Fishery) {
            StaticFlagBuildingsOfType(buildingType);
        }
        else if (buildingType == BuildingType.EarthShrine) {
            // We want to show connected targets for EarthShrines, since it's flexible for both type of resource targets.
            StaticFlagMiningInfluenceGrid();
            StaticFlagStructuresOfType(StructureType.MineShaft);
            StaticFlagBuildingsOfType(BuildingType.EarthShrine);
        }
        else if (Building.ShouldDisplayNaturalResourceAreaOfEffect(buildingType)) {
            StaticFlagBuildingsOfType(buildingType);
        }
        else if (buildingType == BuildingType.PowerGear) {
            // We want to display all nearby railed structures when placin a power gear.
            StaticFlagStructuresOfType(StructureType.RailPowered);
        }

        HashSet<StructureType> options;
        if(Crafting.buildingPotentialStructureLinks.TryGetValue(buildingType, out options)) {
            foreach(StructureType structureType in options) {
                StaticFlagStructuresOfType(structureType);
            }
        }
    }

    /// <summary>
    /// Planters flag the candidate link cells of the buildings that feed them. Omni planters add
    /// mines, earth shrines and the shaft network. House/market connectors flag both the house
    /// footprints and the market influence cells.
    /// </summary>
    public void CalcStaticAreasOfEffect(StructureType structureType) {
        if (structureType == StructureType.FarmTile) {
            StaticFlagPositionsForBuildingType(BuildingType.Farm);
        }
        else if (structureType == StructureType.TreePlanter) {
            StaticFlagPositionsForBuildingType(BuildingType.Forester);
        }
        else if (structureType == StructureType.OmniPlanter) {
            StaticFlagPositionsForBuildingType(BuildingType.Mine);
            StaticFlagPositionsForBuildingType(BuildingType.EarthShrine);
            StaticFlagMiningInfluenceGrid();
        }
        else if (structureType == StructureType.MineShaft) {
            StaticFlagMiningInfluenceGrid();
        }
        else if (Structure.IsHouseMarketConnector(structureType)) {
            StaticFlagHouseInfluenceGrid();
            StaticFlagMarketInfluenceGrid();
        }
    }

    /// <summary>
    /// ItemType.None flags nothing. An item matching several output filters flags each matching
    /// building group. Mines flag candidate positions, while farms and foresters flag only
    /// buildings.
    /// </summary>
    public void StaticFlagPlantingTargets(ItemType plantedItem) {
        if (plantedItem != ItemType.None) {
            if (Item.MatchesFilterCache(plantedItem, ItemType.FilterFarmOutput)) {
                StaticFlagBuildingsOfType(BuildingType.Farm);
            }
            if (Item.MatchesFilterCache(plantedItem, ItemType.FilterForesterOutput)) {
                StaticFlagBuildingsOfType(BuildingType.Forester);
            }
            if (Item.MatchesFilterCache(plantedItem, ItemType.FilterMineOutput)) {
                StaticFlagPositionsForBuildingType(BuildingType.Mine);
            }
        }
    }

    /// <summary>
    /// Draws one static tile per flagged cell at the given height. UpdateInterface passes Default
    /// at 0.1.
    /// </summary>
    void DrawStaticHighlightForFlaggedPositions(HighlightType highlightType, float yOffset) {
        foreach (GridPos p in staticFlaggedPositions) {
            PreviewTile t = tilePoolStatic.PooledObject();
            t.AdjustMeshAndMaterial(p, highlightType);
            t.transform.localPosition += new Vector3(0, yOffset, 0);
        }
    }

    /// <summary>
    /// Walks all building groups and keeps only those whose cached definition is a market. Each
    /// market's influence cells are added to the set, so overlapping networks add each cell once.
    /// </summary>
    public void StaticFlagMarketInfluenceGrid() {
        // Pull out all active markets and flag influenced positions
        foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary) {
            if (!Crafting.GetCachedBuildingDef(kvp.Key).isMarket) { continue; }

            foreach (Market market in kvp.Value) {
                foreach (GridPos p in market.cachedInfluenceNetwork) {
                    staticFlaggedPositions.Add(p);
                }
            }
        }
    }

    /// <summary>
    /// GetList may return null when there are no mines, which flags nothing.
    /// </summary>
    public void StaticFlagMiningInfluenceGrid() {
        HashSet<Building> mines = BuildingManager.Instance.buildings.GetList(BuildingType.Mine);
        if (mines != null) {
            foreach (Mine mine in mines) {
                foreach (GridPos p in mine.cachedMineShaftNetwork) {
                    staticFlaggedPositions.Add(p);
                }
            }
        }
    }

    /// <summary>
    /// Each building from BuildingManager.Houses is cast to House, and its cached navigation
    /// footprint cells are flagged.
    /// </summary>
    public void StaticFlagHouseInfluenceGrid() {
        foreach (Building b in BuildingManager.Houses()) {
            House house = b as House;
            foreach (GridPos p in house.cachedNavFootprint) {
                staticFlaggedPositions.Add(p);
            }
        }
    }

    /// <summary>
    /// Overlay structures are flagged at the terrain minimum Y of their column instead of their own
    /// height. This puts their static tile on the ground, where the transient tile pass can also
    /// match it.
    /// </summary>
    public void StaticFlagStructuresOfType(StructureType type) {
        HashSet<Structure> structures = BuildingManager.Instance.structures.GetList(type);
        if (structures != null) {
            foreach (Structure structure in structures) {
                if (structure.block.isOverlay) {
                    int currentElevation = BlockManager.Instance.GetTerrainGlobalMinY(structure.block.Position.x, structure.block.Position.z);
                    staticFlaggedPositions.Add(structure.block.Position.WithHeight(currentElevation));
                }
                else {
                    GridPos p = structure.block.Position;
                    staticFlaggedPositions.Add(p);
                }
            }
        }
    }

    /// <summary>
    /// Adds only the buildings. Their cells are not flagged, so they get static area cubes and
    /// water tiles from DrawStaticAreaOfEffectForFlaggedBuildings but no per-cell tiles.
    /// </summary>
    void StaticFlagBuildingsOfType(BuildingType type) {
        HashSet<Building> buildings = BuildingManager.Instance.buildings.GetList(type);
        if (buildings != null) {
            foreach(Building b in buildings) {
                staticFlaggedBuildings.Add(b);
            }
        }
    }

    /// <summary>
    /// Fills staticFlaggedPositions with each building's candidate link cells, based on its
    /// position and facing, and also records the building for its static area and water drawing.
    /// </summary>
    public void StaticFlagPositionsForBuildingType(BuildingType type) {
        HashSet<Building> buildings = BuildingManager.Instance.buildings.GetList(type);
        if (buildings != null) {
            foreach (Building b in buildings) {
                Building.LoadPotentialLinkedPositions(staticFlaggedPositions, type, b.block.Position, b.facingDir);
                staticFlaggedBuildings.Add(b);
            }
        }
    }

    /// <summary>
    /// Static cubes and water tiles use the static pools, so they stay until the next static
    /// rebuild instead of being cleared every frame.
    /// </summary>
    void DrawStaticAreaOfEffectForFlaggedBuildings() {
        foreach (Building building in staticFlaggedBuildings) {
            if (Building.ShouldDisplayNaturalResourceAreaOfEffect(building.type)) {
                DrawNaturalResourceAreaOfEffect(building.type, building.block.Position, true, true);
            }
            if (building.linkedWaterPositions != null) {
                foreach (GridPos waterPos in building.linkedWaterPositions) {
                    tilePoolStatic.PooledObject().AdjustMeshAndMaterial(waterPos, HighlightType.Hydrated);
                }
            }
        }
    }

    /// <summary>
    /// Only structures lying at their column's terrain minimum Y get a plane. Raised or buried ones
    /// are left out.
    /// </summary>
    void AddOverlayHighlightForGroundedStructures(StructureType structureType) {
        HashSet<Structure> structures = BuildingManager.Instance.structures.GetList(structureType);
        if (structures != null) {
            foreach (Structure structure in structures) {
                int currentElevation = BlockManager.Instance.GetTerrainGlobalMinY(structure.block.Position.x, structure.block.Position.z);
                if (structure.block.Position.y == currentElevation) {
                    AddOverlayHighlight(structure.transform.position, 1);
                }
            }
        }
    }
    /// <summary>
    /// The plane is unpooled and remembered in manaPlaneHighlights, so the next
    /// CreateOverlayPlaneHighlights destroys it.
    /// </summary>
    void AddOverlayHighlight(Vector3 position, int diameter) {
        PreviewTile plane = GetPreviewTileUnpooled();
        plane.transform.position = position;
        plane.transform.localScale = new Vector3(diameter, 1, diameter);
        manaPlaneHighlights.Add(plane);
        MaterialManager.AssignToOverlayHighlight(plane.tileRenderer);
    }

    /// <summary>
    /// Adds a 1-wide plane under each foundation cell that sits at terrain level. It adds a centre
    /// label only when at least one such cell exists, scaled 1.2 for buildings whose
    /// footprintOverride is 1 and 3 for all others.
    /// </summary>
    private void TryAddBuildingOverlayHighlights(Building b) {
        bool addLabel = false;
        foreach (GridPos p in Building.FoundationPositions(b.type, b.block.Position, b.facingDir)) {
            int currentElevation = BlockManager.Instance.GetTerrainGlobalMinY(p.x, p.z);

            if (p.y == currentElevation) {
                addLabel = true;
                AddOverlayHighlight(p.WorldVector, 1);
            }
        }

        if (addLabel) {
            // Draw a label for the building at the center
            PreviewTile label = GetPreviewTileUnpooled();
            label.transform.position = new Vector3(b.block.Position.x, b.transform.position.y, b.block.Position.z);
            if (Crafting.GetCachedBuildingDef(b.type).footprintOverride == 1) {
                label.transform.localScale = new Vector3(1.2f, 1, 1.2f);
            }
            else {
                label.transform.localScale = new Vector3(3, 1, 3);
            }
            
            manaPlaneHighlights.Add(label);
            MaterialManager.AssignToOverlayHighlight(label.tileRenderer);
        }
    }

    /// <summary>
    /// Destroys every plane from the previous call before rebuilding. A layer that matches none of
    /// the branches leaves the overlay empty. The Mining layer covers mines only, with no connector
    /// structures.
    /// </summary>
    void CreateOverlayPlaneHighlights(StructureOverlayLayer layer) {
        // Clear
        foreach (PreviewTile highlight in manaPlaneHighlights) {
            Destroy(highlight.gameObject);
        }

        manaPlaneHighlights.Clear();

        if (layer == StructureOverlayLayer.Steam) {
            foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary) {
                foreach (Building b in kvp.Value) {
                    TryAddBuildingOverlayHighlights(b);
                }
            }

            // Steam connector is an ignore grounded since you can walk over it
            AddOverlayHighlightForGroundedStructures(StructureType.SteamConnector);
        }
        else if (layer == StructureOverlayLayer.Omni) {
            foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary) {
                foreach (Building b in kvp.Value) {
                    TryAddBuildingOverlayHighlights(b);
                }
            }

            // Omni connector is an ignore grounded since you can walk over it
            AddOverlayHighlightForGroundedStructures(StructureType.OmniConnector);
        }
        else if (layer == StructureOverlayLayer.Water) {
            foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary) {
                foreach (Building b in kvp.Value) {
                    TryAddBuildingOverlayHighlights(b);
                }
            }

            // Water connector is an ignore grounded since you can walk over it
            AddOverlayHighlightForGroundedStructures(StructureType.WaterConnector);
        }
        else if (layer == StructureOverlayLayer.Mana) {
            foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary) {
                foreach (Building b in kvp.Value) {
                    TryAddBuildingOverlayHighlights(b);
                }
            }

            // Mana connector is an ignore grounded since you can walk over it
            AddOverlayHighlightForGroundedStructures(StructureType.ManaConsumer);
        }
        else if (layer == StructureOverlayLayer.Mining) {
            HashSet<Building> mines = BuildingManager.Instance.buildings.GetList(BuildingType.Mine);
            if (mines != null) {
                foreach (Building mine in mines) {
                    TryAddBuildingOverlayHighlights(mine);
                }
            }
        }
    }

    /// <summary>
    /// Passing int.MaxValue as the block distance means the distance cap never applies, so the full
    /// square of side 2*radius+1 is drawn. Flagged cells glow instead of being skipped.
    /// </summary>
    public void DrawTerrainTiles(int radius) {
        DrawPreviewTiles(radius, int.MaxValue, true);
    }

    /// <summary>
    /// Returns true for every fill state except EmptyButSupported.
    /// </summary>
    public static bool SkipHighlightDueToUnevenFillState(GridPos topPos) {
        return BlockManager.Instance.FoundationDataForPos(topPos).fillState != GroundFillState.EmptyButSupported;
    }

    /// <summary>
    /// Draws a square of flat tiles around origin. It skips columns that are missing or whose
    /// minimum block Y is above the cursor's action height.
    /// </summary>
    public void DrawFlatPreviewTiles(GridPos origin, int radius, HighlightType highlightType) {
        for (int x = -radius; x <= radius; x++) {
            for (int z = -radius; z <= radius; z++) {
                GridPos offsetPos = origin.Offset(new GridPos(x, 0, z));

                TerrainColumn column = BlockManager.Instance.GetTerrain(offsetPos);
                if (column == null || column.globalMinBlockY > cursor.highlightedTarget.actionPosition.y) { continue; }

                tilePool.PooledObject().DrawFlatTile(offsetPos, highlightType);
            }
        }
    }

    // Used when building placement is failed, but we still want to display roughly where things are connecting
    public void DrawOverlayTiles(GridPos origin, int radius) {
        // Places every cell of the square at height 1 through VectorWithHeight, with no terrain
        // lookup, so tiles appear even where the columns would reject placement.
        for (int x = -radius; x <= radius; x++) {
            for (int z = -radius; z <= radius; z++) {
                // Cap radius around the origin point
                GridPos offsetPos = new GridPos(origin.x + x, origin.y, origin.z + z);

                PreviewTile previewTile = tilePool.PooledObject();
                previewTile.DrawFlatTile(offsetPos, HighlightType.Overlay);
                previewTile.transform.position = offsetPos.VectorWithHeight(1);
            }
        }
    }

    /// <summary>
    /// Draws preview tiles around the cursor position, up to X radius around the cursor
    /// </summary>
    /// <param name="radius"></param>
    public void DrawPreviewTiles(int radius, int maxBlockDistance, bool highlightFlaggedTiles) {
        // Draws a square around the cursor action position, trimmed by Manhattan distance. For
        // example, radius 2 with maxBlockDistance 2 skips (2,1), whose sum is 3, leaving a diamond
        // of 13 cells. The method reads CustomCursor.Instance.primaryAction without a null check,
        // so it expects a primary action to be set.
        if (DebugCommands.hideHighlightTiles) { return; }

        for (int x = -radius; x <= radius; x++) {
            for (int z = -radius; z <= radius; z++) {
                // No longer apply circular footprint (orthodox grid)
                if (Mathf.Abs(x) + Mathf.Abs(z) > maxBlockDistance) { continue; }

                GridPos offsetPos = cursor.highlightedTarget.actionPosition.Offset(new GridPos(x, 0, z));

                TerrainColumn column = BlockManager.Instance.GetTerrain(offsetPos);

                GridPos pointShowPos;
                // Find the top most position in this column for the building and draw a highlight if the action is valid (i.e. path isnt' in the way)
                if (null != column && column.TryGetPreviewActionPos(offsetPos.y, out pointShowPos)) {
                    // If we were already going to show a highlight for the tile, don't bother to place another.
                    if (!highlightFlaggedTiles && staticFlaggedPositions.Contains(pointShowPos)) { continue; }

                    // Don't show structure highlights when nothing can be done with it.
                    if (CustomCursor.Instance.primaryAction.PreviewTileActionResult(pointShowPos) != PreviewActionResult.Valid) { continue; }

                    PreviewTile previewTile = tilePool.PooledObject();

                    HighlightType highlightType;

                    // First match wins: flagged cells glow, then cells the remove-resource tool
                    // highlights glow, then water-adjacent cells show Hydrated while the current
                    // building consumes water, and otherwise the tile is Default.
                    if (highlightFlaggedTiles && staticFlaggedPositions.Contains(pointShowPos)) {
                        highlightType = HighlightType.Glowing;
                    } else if (cursor.cursorTool == CursorTool.RemoveResource && cursor.removeResourceTool.IsHighlightedPosition(pointShowPos)) {
                        highlightType = HighlightType.Glowing;
                    } else if (CustomCursor.Instance.isCurrentBuildingWaterConsumer && BlockManager.Instance.IsWaterAdjacent(pointShowPos)) {
                        highlightType = HighlightType.Hydrated;
                    } else {
                        highlightType = HighlightType.Default;
                    }

                    previewTile.AdjustMeshAndMaterial(pointShowPos, highlightType);

                    // For belts, chutes and rails, a second tile shows the default access arrow.
                    // Inputs use dir as returned, and outputs use GridData.Inverse(dir).
                    if (cursor.cursorStructureType == StructureType.Chute ||
                       cursor.cursorStructureType == StructureType.ConveyorBelt ||
                       cursor.cursorStructureType == StructureType.ConveyorBeltCloth ||
                       cursor.cursorStructureType == StructureType.ConveyorBeltMagic ||
                       cursor.cursorStructureType == StructureType.Rail ||
                       cursor.cursorStructureType == StructureType.RailMagic) {

                        int dir;
                        AccessType access;
                        BuildingType type;

                        access = BlockManager.Instance.DefaultAccessForPos(cursor.cursorStructureType, pointShowPos, out dir, out type);

                        if (access == AccessType.In) {
                            tilePool.PooledObject().AdjustMeshAndMaterial(pointShowPos, HighlightType.Input, dir);
                        }
                        else if (access == AccessType.Out) {
                            tilePool.PooledObject().AdjustMeshAndMaterial(pointShowPos, HighlightType.Output, GridData.Inverse(dir));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets only the transient layer: tilePool, lines, spheres and non-static cubes, plus every
    /// secondary outline set since the last clear. Static pools and overlay planes are left as they
    /// are.
    /// </summary>
    private void ClearBuildPreviews() {
        tilePool.Reset();
        // Each entity's outline is set to None and recalculated before the set is cleared.
        // Otherwise the entity would keep showing its last highlight.
        foreach (WorldEntity worldEntity in secondaryHighlights) {
            worldEntity.secondaryHighlightType = SecondaryHighlightType.None;
            worldEntity.CalcOutlineDisplay();
        }
        secondaryHighlights.Clear();

        lineRendererPool.Reset();
        areaOfEffectSpherePool.Reset();
        areaOfEffectCubePool.Reset();
    }
}
