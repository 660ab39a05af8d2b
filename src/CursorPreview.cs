/*
 * Draws the cursor's placement ghosts, structure drag line, agent path and target arcs, and
 * logic-link arcs in a Unity grid-building scene. UpdatePreview is the entry point. When either
 * stale flag is set, it reloads the primary ghost through the cursor's targeting action, then
 * hides, places and tints it. It also rebuilds the extra ghosts for clipboard items, additional
 * structures and connector overlays, and redraws the pooled arcs. The agent path and arc lines are
 * refreshed on every call. Ghosts shown in the world are Instantiate copies of hidden templates,
 * cached per key under an inactive parent. All tinted ghosts share one material instance per tint,
 * so changing that material retints every ghost using it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads all cursor state through CustomCursor.Instance. The public Load, Append and Position
/// methods build or place the primary ghost, buildPreview, whenever they are called.
/// </summary>
public class CursorPreview : MonoBehaviour
{
    /// <summary>
    /// Created in Start from the move-preview prefab and kept for the component's life.
    /// PositionMovePreview shows it, and every HidePreview call hides it again.
    /// </summary>
    public GameObject movePreview;
    /// <summary>
    /// The single primary ghost. LoadPrimaryPreview replaces it and ClearBuildPreview destroys it.
    /// The positioning, hiding and tint methods check it for null, but the
    /// AppendFacingDirectionArrow overloads that read buildPreview.transform need it to exist.
    /// </summary>
    public GameObject buildPreview;
    /// <summary>
    /// Throwaway ghosts owned by this component. Awake replaces the list, and
    /// UpdateAdditionalPreviewPrefabs destroys and clears every entry before building the next set.
    /// </summary>
    public List<GameObject> additionalBuildPreviews;
    public GameObject blockCubePrefab;
    /// <summary>
    /// Instantiated by CreateBlockPreviewWithSprite for belts, pipes, rail and train stops and
    /// overlay-category structures; its BlockOutline sprite renderer carries the icon.
    /// </summary>
    public GameObject blockOutlineHalfPrefab;
    public GameObject lineRendererPrefab;
    /// <summary>
    /// Instantiated once per connector access flag by CreateConnectorPreviewWithModifier.
    /// </summary>
    public GameObject connectorPrefab;
    /// <summary>
    /// Source for every tint material made in Awake and for blockOutlineMaterial in Start; each is
    /// a new Material copy, so the asset itself is not changed.
    /// </summary>
    public Material previewMaterialPrefab;

    /// <summary>
    /// Cells of the current path, read by the structure drag line and the agent path line. The
    /// agent line requires at least two cells; the drag line draws whatever count the list holds.
    /// </summary>
    public List<GridPos> previewPath;

    /// <summary>
    /// Awake gives these scene renderers their default colours. itemTargetLine carries agent paths,
    /// arcLine the arc from the selected agents to a target, and previewLine the structure drag
    /// path.
    /// </summary>
    public LineRenderer currentTargetLine;
    public LineRenderer itemTargetLine;
    public LineRenderer previewLine;
    public LineRenderer arcLine;

    /// <summary>
    /// Supplies the arcs made by CreatePooledArc for logic links and sensor offsets.
    /// UpdateStaticTargetLines resets it before drawing, so arcs stay until the next stale refresh.
    /// </summary>
    public DynamicPool<CustomLineRenderer> lineRendererPool;

    private Material blockOutlineMaterial;

    // preview object pool
    private Dictionary<ItemType, GameObject> workerPreviewPrefabs;
    /// <summary>
    /// Template caches: one hidden ghost per key, built on first request and kept. Callers
    /// Instantiate from these rather than showing them. The enum-keyed caches are given custom
    /// equality comparers.
    /// </summary>
    private Dictionary<BuildingType, GameObject> buildingPreviewPrefabs;
    /// <summary>
    /// Keyed by structure type plus a modifier number, so every type and modifier combination gets
    /// its own template.
    /// </summary>
    private Dictionary<StructureRenderPair, GameObject> structurePreviewPrefabs;
    /// <summary>
    /// One shared Material per tint. Renderers receive it as sharedMaterial, so
    /// UpdatePreviewMaterialForOverlayState changes every ghost with that tint at once.
    /// </summary>
    private Dictionary<PreviewMaterialType, Material> previewMaterials;

    /// <summary>
    /// Two copies of previewLine's starting material that ShowStructureDragLine swaps between. The
    /// overlay copy passes the depth test everywhere and uses the cursor-preview queue, so the drag
    /// line shows through terrain.
    /// </summary>
    private Material previewLineNormal;
    private Material previewLineOverlay;

    private const float BuildPreviewScale = 1.0f;

    // a catchall parent for the preview prefabs
    private GameObject cursorPreviewPrefabParent;

    // indicates the build prefab must be reloaded before rendering
    public bool isBuildPreviewStale;
    /// <summary>
    /// Never set true here. When either flag is set, UpdatePreview redraws ghost placement, extra
    /// ghosts and static lines, then clears this flag.
    /// </summary>
    public bool isHighlightStale;

    cakeslice.Outline additionalOutline;

    /// <summary>
    /// Resolved on every access, so each use reads the current singleton.
    /// </summary>
    private CustomCursor cursor => CustomCursor.Instance;

    #region Setup

    /// <summary>
    /// Builds everything later methods assume exists: caches, arc pool, tint materials, line
    /// materials and the three selection cubes. Start hides the cubes created here, so Awake must
    /// run first, which Unity guarantees.
    /// </summary>
    private void Awake()
    {
        // setup pool parent
        cursorPreviewPrefabParent = new GameObject();
        cursorPreviewPrefabParent.name = "Preview Prefabs";
        // Templates parented here inherit the inactive state and never render. Instantiate copies
        // have no parent, so they come out active as long as the template's own active flag is
        // set.
        cursorPreviewPrefabParent.SetActive(false);

        structurePreviewPrefabs = new Dictionary<StructureRenderPair, GameObject>();
        buildingPreviewPrefabs = new Dictionary<BuildingType, GameObject>(new BuildingEqualityComparer());
        workerPreviewPrefabs = new Dictionary<ItemType, GameObject>(new ItemEqualityComparer());
        lineRendererPool = new DynamicPool<CustomLineRenderer>(lineRendererPrefab, 5, null, false);

        previewPath = new List<GridPos>();

        additionalBuildPreviews = new List<GameObject>();

        currentTargetLine.startColor = Color.white;
        currentTargetLine.endColor = Color.white;

        itemTargetLine.startColor = Color.cyan;
        itemTargetLine.endColor = Color.cyan;

        previewLine.startColor = Color.green;
        previewLine.endColor = Color.green;

        arcLine.startColor = Color.white;
        arcLine.endColor = Color.white;

        previewMaterials = new Dictionary<PreviewMaterialType, Material>(new PreviewTypeComparer());

        // Each tint is a separate copy of the preview material, so one tint's colour or depth
        // settings never touch the asset or the other tints.
        Material mat = new Material(previewMaterialPrefab);
        mat.color = ColorManager.previewTransparentGreen;
        previewMaterials[PreviewMaterialType.Valid] = mat;

        mat = new Material(previewMaterialPrefab);
        mat.color = ColorManager.previewTransparentRed;
        previewMaterials[PreviewMaterialType.Invalid] = mat;

        mat = new Material(previewMaterialPrefab);
        mat.color = ColorManager.previewTransparentWhite;
        previewMaterials[PreviewMaterialType.Neutral] = mat;

        mat = new Material(previewMaterialPrefab);
        mat.color = ColorManager.waterColor;
        previewMaterials[PreviewMaterialType.Watered] = mat;

        // ValidOverlay starts out already in overlay mode: cursor-preview queue and a depth test
        // that always passes, so it draws over terrain.
        mat = new Material(previewMaterialPrefab);
        mat.color = ColorManager.previewTransparentGreen;
        mat.renderQueue = MaterialManager.RenderQueueCursorPreview;
        mat.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        previewMaterials[PreviewMaterialType.ValidOverlay] = mat;

        // Both copies are taken before ShowStructureDragLine first swaps previewLine's
        // sharedMaterial, so both start from the scene's own line material.
        previewLineNormal = new Material(previewLine.sharedMaterial);
        previewLineNormal.name = "Preview Line Normal";
        previewLineNormal.SetOverrideTag("RenderType", "Transparent");
        previewLineNormal.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;

        previewLineOverlay = new Material(previewLine.sharedMaterial);
        previewLineOverlay.renderQueue = MaterialManager.RenderQueueCursorPreview;
        previewLineOverlay.name = "Preview Line Overlay";
        previewLineOverlay.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);

        // blockSelectionCube and blockSelectionCursor come from the same prefab.
        // UpdatePreviewPrefabDisplay toggles all three cubes from the selection tool.
        blockSelectionCube = Instantiate(PrefabManager.Instance.groupSelectionCube).GetComponent<GroupSelectionCube>();
        blockSelectionCursor = Instantiate(PrefabManager.Instance.groupSelectionCube).GetComponent<GroupSelectionCube>();
        columnSelectionCube = Instantiate(PrefabManager.Instance.columnSelectionCube).GetComponent<GroupSelectionCube>();
    }

    /// <summary>
    /// Switches every tint between through-terrain drawing and normal depth-tested transparency.
    /// Because ghosts hold these as shared materials, existing ghosts change immediately without
    /// being retinted. In normal mode, ValidOverlay also loses its through-terrain settings until
    /// the next call in an overlay state.
    /// </summary>
    public void UpdatePreviewMaterialForOverlayState()
    {
        if (Menu.Instance.OverlayState() != StructureOverlayLayer.None)
        {
            foreach (KeyValuePair<PreviewMaterialType, Material> entry in previewMaterials)
            {
                entry.Value.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
                entry.Value.renderQueue = MaterialManager.RenderQueueCursorPreview;
            }
        }
        else
        {
            foreach (KeyValuePair<PreviewMaterialType, Material> entry in previewMaterials)
            {
                entry.Value.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);
                entry.Value.renderQueue = MaterialManager.RenderQueueTransparent;
            }
        }
    }

    // Use this for initialization
    private void Start()
    {
        // A white copy of the preview material kept apart from the tint dictionary, so tint
        // switching never changes it.
        blockOutlineMaterial = new Material(previewMaterialPrefab);
        blockOutlineMaterial.color = ColorManager.previewTransparentWhite;

        movePreview = Instantiate(PrefabManager.Instance.movePreviewPrefab);
        movePreview.SetActive(false);
        movePreview.name = "Move Preview";

        // Hides the cubes made in Awake until the first display update decides their visibility.
        columnSelectionCube.gameObject.SetActive(false);
        blockSelectionCube.gameObject.SetActive(false);
        blockSelectionCursor.gameObject.SetActive(false);
    }

    #endregion

    /// <summary>
    /// The build flag forces a reload and a reload needs a redraw, so the outer test accepts either
    /// flag. The reload must come before UpdatePreviewPrefabDisplay, because that method hides,
    /// places and tints buildPreview. Dynamic lines run on every call regardless of the flags.
    /// </summary>
    public void UpdatePreview()
    {
        if (isHighlightStale || isBuildPreviewStale)
        {
            // update the prefab for use during a drag
            if (isBuildPreviewStale)
            {
                LoadCurrentPreviewPrefab();
                isBuildPreviewStale = false;
            }

            // update its position, orientation and validity
            UpdatePreviewPrefabDisplay();
            UpdateAdditionalPreviewPrefabs();

            // turn off all the tracking lines
            UpdateStaticTargetLines();

            isHighlightStale = false;
        }

        UpdateDynamicTargetLines();
    }

    #region Render

    /// <summary>
    /// Chooses an overload by the runtime type of the copied data, testing building data, then
    /// structure data, then agent data. The first match wins. Null data, or any other type, adds no
    /// ghost.
    /// </summary>
    private void ConfigurePreview(EntityClipboardItem clipboardItem)
    {
        if (clipboardItem.copiedData == null)
        {
            return;
        }

        if (clipboardItem.copiedData is BuildingData)
        {
            BuildingData buildingData = clipboardItem.copiedData as BuildingData;
            ConfigurePreview(buildingData, clipboardItem);
        }
        else if (clipboardItem.copiedData is StructureData)
        {
            StructureData structureData = clipboardItem.copiedData as StructureData;
            ConfigurePreview(structureData, clipboardItem);
        }
        else if (clipboardItem.copiedData is AgentData)
        {
            AgentData agentData = clipboardItem.copiedData as AgentData;
            ConfigurePreview(agentData, clipboardItem);
        }

        // other types could be supported
    }

    private void ConfigurePreview(AgentData data, EntityClipboardItem clipboardItem)
    {
        GridPos actualPos = clipboardItem.ActualPositionForOrigin(cursor.highlightedActionPos);

        // The copy goes into additionalBuildPreviews so the next rebuild destroys it. The tint
        // reflects this clipboard item's own placement validity.
        GameObject previewInstance = Instantiate(GetCachedWorkerPreviewPrefab(data.agentType));
        data.ConfigurePreview(previewInstance, actualPos);
        additionalBuildPreviews.Add(previewInstance);
        SetToPreviewMaterial(previewInstance, clipboardItem.IsValidPlacement() ? PreviewMaterialType.Valid : PreviewMaterialType.Invalid);
    }

    /// <summary>
    /// Structures with the "pd" property can show several path pieces. For each orientation index i
    /// from 0 to 3, ExtractedBits is called with width 4 and offset 4*i. A nonzero result gets one
    /// ghost, turned to i, for every non-None AutoPathType that MultiPath matches. For example, a
    /// nonzero value at i = 2 that matches two path types adds two ghosts turned to direction 2.
    /// </summary>
    private void ConfigurePreview(StructureData data, EntityClipboardItem clipboardItem)
    {
        GridPos actualPos = clipboardItem.ActualPositionForOrigin(cursor.highlightedActionPos);

        bool isValid = clipboardItem.IsValidPlacement();

        if (data.HasProperty("pd"))
        {
            int packedPathData = data.IntProperty("pd");
            for (int i = 0; i<4; i++)
            {
                int bitValue = GameUtility.ExtractedBits(packedPathData, 4, 4 * i);
                if (bitValue > 0)
                {
                    foreach (AutoPathType pathType in Enum.GetValues(typeof(AutoPathType)))
                    {
                        // None is skipped, so packed data never produces the plain single ghost.
                        if (pathType == AutoPathType.None)
                        {
                            continue;
                        }

                        if (MultiPath.HasPathFromBitValue(bitValue, pathType))
                        {
                            AddMultiPathPreview(data.structureType, actualPos, pathType, i, isValid);
                        }
                    }
                }
            }
            // Returning here keeps the plain ghost from also being added on top of the path
            // pieces.
            return;
        }

        AddMultiPathPreview(data.structureType, actualPos, AutoPathType.None, data.facingDir, isValid);
    }

    public void AddWorkerPreview(ItemType workerType, GridPos actualPos, int facingDir)
    {
    }

    /// <summary>
    /// The path type becomes the cache modifier, so each structure and path-type pair has its own
    /// template. The copy is placed at the cell's world vector and turned to the orientation index.
    /// </summary>
    private void AddMultiPathPreview(StructureType structureType, GridPos actualPos, AutoPathType autoPathType, int orientation, bool isValid)
    {
        StructureRenderPair pair = new StructureRenderPair(structureType, (int)autoPathType);
        GameObject previewInstance = Instantiate(GetCachedStructurePrefab(pair));

        // position the preview in the world
        previewInstance.transform.position = actualPos.WorldVector;
        previewInstance.transform.rotation = GridData.RotationForDir(orientation);

        additionalBuildPreviews.Add(previewInstance);
        SetToPreviewMaterial(previewInstance, isValid ? PreviewMaterialType.Valid : PreviewMaterialType.Invalid);
    }

    /// <summary>
    /// The facing arrow goes on the copy rather than the cached template, so templates stay
    /// arrow-free. The data's ConfigurePreview then receives the item's actual cell.
    /// </summary>
    private void ConfigurePreview(BuildingData data, EntityClipboardItem clipboardItem)
    {
        GameObject previewInstance = Instantiate(GetCachedBuildingPrefab(data.type));
        AppendFacingDirectionArrow(data.type, previewInstance.transform);
        data.ConfigurePreview(previewInstance, clipboardItem.ActualPositionForOrigin(cursor.highlightedActionPos));
        additionalBuildPreviews.Add(previewInstance);
        SetToPreviewMaterial(previewInstance, clipboardItem.IsValidPlacement() ? PreviewMaterialType.Valid : PreviewMaterialType.Invalid);
    }

    /// <summary>
    /// Rebuilds every extra ghost from scratch. It destroys the last set, then adds ghosts in this
    /// order: clipboard items for a group placement, clipboard items for an entity move, the
    /// primary action's additional structures, and finally connector ghosts for pipe and connector
    /// tools.
    /// </summary>
    private void UpdateAdditionalPreviewPrefabs()
    {
        for (int i = 0; i < additionalBuildPreviews.Count; i++)
        {
            Destroy(additionalBuildPreviews[i]);
        }

        // The list is the only record of these objects, so it is emptied right after they are
        // destroyed to keep destroyed entries from being reused.
        additionalBuildPreviews.Clear();

        // during a copy all prefabs are added
        CursorActionPlaceGroup actionGroup = cursor.primaryAction as CursorActionPlaceGroup;
        if (actionGroup != null)
        {
            foreach (EntityClipboardItem clipboardItem in actionGroup.entityClipboard.groupData)
            {
                ConfigurePreview(clipboardItem);
            }
        }

        if (cursor.moveTool.isMovingEntities)
        {
            foreach (EntityClipboardItem clipboardItem in cursor.moveTool.entityClipboard.groupData)
            {
                ConfigurePreview(clipboardItem);
            }
        }

        // Each additional structure is keyed by its type and connectorModifier, so connector
        // variants get their own template. Valid ones use ValidOverlay in overlay mode and Valid
        // otherwise; invalid ones are red in every mode.
        for (int i = 0; i<cursor.primaryAction.additionalStructures.Count; i++)
        {
            AdditionalStructure toAdd = cursor.primaryAction.additionalStructures[i];

            StructureRenderPair pair = new StructureRenderPair(toAdd.structureType, toAdd.connectorModifier);

            GameObject createdPrefab = Instantiate(GetCachedStructurePrefab(pair));
            toAdd.ConfigurePreview(createdPrefab);
            createdPrefab.name = "Additional Preview Render " + i + ":" + toAdd.structureType;
            additionalBuildPreviews.Add(createdPrefab);

            if (toAdd.isValid)
            {
                if (Menu.Instance.IsInOverlayState())
                {
                    SetToPreviewMaterial(createdPrefab, PreviewMaterialType.ValidOverlay);
                }
                else
                {
                    SetToPreviewMaterial(createdPrefab, PreviewMaterialType.Valid);
                }
            }
            else
            {
                SetToPreviewMaterial(createdPrefab, PreviewMaterialType.Invalid);
            }
        }

        // Each pipe tool, and its matching connector tool, reveals that network's connectors. For
        // example, with WaterPipe or WaterConnector as the cursor type, every WaterConnector on an
        // overlay block gets a ghost.
        if (cursor.cursorStructureType == StructureType.OmniPipe || cursor.cursorStructureType == StructureType.OmniConnector)
        {
            PreviewOverlayConnections(StructureType.OmniConnector);
        }

        if (cursor.cursorStructureType == StructureType.ManaPipe || cursor.cursorStructureType == StructureType.ManaConsumer)
        {
            PreviewOverlayConnections(StructureType.ManaConsumer);
        }

        if (cursor.cursorStructureType == StructureType.SteamPipe || cursor.cursorStructureType == StructureType.SteamConnector)
        {
            PreviewOverlayConnections(StructureType.SteamConnector);
        }

        if (cursor.cursorStructureType == StructureType.WaterPipe || cursor.cursorStructureType == StructureType.WaterConnector)
        {
            PreviewOverlayConnections(StructureType.WaterConnector);
        }
    }

    /// <summary>
    /// For every structure of this type that sits on an overlay block, shows a ghost of the type at
    /// the terrain position of the same x and z column. A null list from GetList draws nothing.
    /// </summary>
    private void PreviewOverlayConnections(StructureType type)
    {
        var structures = BuildingManager.Instance.structures.GetList(type);

        if (structures != null)
        {
            foreach (Structure structure in structures)
            {
                if (structure.block.isOverlay)
                {
                    GridPos terrainPos = BlockManager.Instance.GetTerrainPos(structure.block.Position.x, structure.block.Position.z);
                    Block terrainBlock = BlockManager.Instance.GetBlock(terrainPos);

                    // no preview if a connector is obstructed presently
                    if (terrainBlock != null)
                    {
                        if (terrainBlock.overlayStructure != null)
                        {
                            // Only a terrain block whose overlay structure has this same type is
                            // skipped. A different overlay type, no overlay structure, or a null
                            // terrain block still gets a ghost.
                            if (terrainBlock.overlayStructure.type == type)
                            {
                                continue;
                            }
                        }
                    }

                    // Modifier 0 selects the plain connector template. The copy gets identity
                    // rotation and the Valid tint whatever the overlay state.
                    StructureRenderPair spec = new StructureRenderPair(type, 0);
                    GameObject createdPrefab = Instantiate(GetCachedStructurePrefab(spec));
                    createdPrefab.name = "Additional Preview Render " + type;
                    createdPrefab.transform.position = terrainPos.WorldVector;
                    createdPrefab.transform.rotation = Quaternion.identity;

                    additionalBuildPreviews.Add(createdPrefab);
                    SetToPreviewMaterial(createdPrefab, PreviewMaterialType.Valid);
                }
            }
        }
    }

    /// <summary>
    /// Builds and caches the template on first request; later calls return that same hidden object,
    /// which callers copy with Instantiate.
    /// </summary>
    private GameObject GetCachedWorkerPreviewPrefab(ItemType type)
    {
        GameObject result;
        if (workerPreviewPrefabs.TryGetValue(type, out result))
        {
            return result;
        }
        
        GameObject prefab = AgentPrefab(type);
        result = ConvertedPreviewPrefab(prefab);
        HideDynamicPrefab(result);
        workerPreviewPrefabs[type] = result;
        return result;
    }

    /// <summary>
    /// Same caching scheme as the worker cache, keyed by building type.
    /// </summary>
    private GameObject GetCachedBuildingPrefab(BuildingType type)
    {
        GameObject result;
        if (buildingPreviewPrefabs.TryGetValue(type, out result))
        {
            return result;
        }

        GameObject prefab = Building.PrefabForBuilding(type);
        result = ConvertedPreviewPrefab(prefab);
        HideDynamicPrefab(result);
        buildingPreviewPrefabs[type] = result;
        return result;
    }

    /// <summary>
    /// SetParent keeps world position by default, so the template only changes parent and inherits
    /// the inactive state.
    /// </summary>
    private void HideDynamicPrefab(GameObject prefabToHide)
    {
        prefabToHide.transform.SetParent(cursorPreviewPrefabParent.transform);
    }

    /// <summary>
    /// Chooses a template in this order: conveyor belts get a half block with the OneWay icon;
    /// pipes a half block with no icon; rail stops and train stops the OneWay half block;
    /// connectors a built connector; then a structure-specific preview prefab; then the sub-path
    /// prefab for the modifier; then an icon block for overlay-category structures; last, the
    /// definition's own prefab. Both prefab lookups run even when an earlier case wins.
    /// </summary>
    public GameObject GetCachedStructurePrefab(StructureRenderPair type)
    {
        GameObject result;
        if (structurePreviewPrefabs.TryGetValue(type, out result))
        {
            return result;
        }

        GameObject customPrefab = Structure.SpecifiedPreviewPrefab(type.structureType);
        // Here the modifier is read as an AutoPathType, while the connector case reads the same
        // number as flag bits, so its meaning depends on the structure type.
        GameObject autoPathPrefab = PrefabManager.SubPathPrefab(type.structureType, (AutoPathType)type.modifier);

        if (Structure.IsConveyorBelt(type.structureType))
        {
            result = CreateBlockPreviewWithSprite(IconManager.SpriteForStructure(StructureType.OneWay));
        }
        else if (Structure.IsPipe(type.structureType))
        {
            result = CreateBlockPreviewWithSprite(null);
        }
        else if (type.structureType == StructureType.RailStop)
        {
            result = CreateBlockPreviewWithSprite(IconManager.SpriteForStructure(StructureType.OneWay));
        }
        else if (type.structureType == StructureType.TrainStop)
        {
            result = CreateBlockPreviewWithSprite(IconManager.SpriteForStructure(StructureType.OneWay));
        }
        else if (Structure.IsConnector(type.structureType))
        {
            result = CreateConnectorPreviewWithModifier(type);
        }
        else if (customPrefab != null)
        {
            result = ConvertedPreviewPrefab(customPrefab);
        }
        else if (autoPathPrefab != null)
        {
            result = ConvertedPreviewPrefab(autoPathPrefab);
        }
        else
        {
            StructureCategory category = Data.Instance.defaultStructureDefs[type.structureType].category;

            if (category == StructureCategory.Overlay)
            {
                result = CreateBlockPreviewWithSprite(IconManager.SpriteForStructure(type.structureType));
            }
            else
            {
                GameObject prefab = Data.Instance.defaultStructureDefs[type.structureType].prefab;
                result = ConvertedPreviewPrefab(prefab);
            }
        }

        result.transform.SetParent(cursorPreviewPrefabParent.transform);
        
        structurePreviewPrefabs[type] = result;
        
        HideDynamicPrefab(result);
        
        return result;
    }

    /// <summary>
    /// Nulls the field at once because Destroy is deferred until after the current update. Without
    /// that, null checks later in this frame would still find the old ghost.
    /// </summary>
    public void ClearBuildPreview()
    {
        if (buildPreview != null)
        {
            Destroy(buildPreview);
            buildPreview = null;
        }
    }

    /// <summary>
    /// Clears first, so a targeting action that loads nothing leaves no old ghost. With no
    /// targeting action, the primary ghost stays empty.
    /// </summary>
    private void LoadCurrentPreviewPrefab()
    {
        ClearBuildPreview();
        cursor.TargetingAction()?.LoadPreview();
    }

    /// <summary>
    /// Worker ghosts get their arrow at a fixed 1.0 local forward offset rather than one derived
    /// from a footprint.
    /// </summary>
    public void LoadPrimaryWorkerPreview(ItemType workerType)
    {
        LoadPrimaryPreview(AgentPrefab(workerType));
        AppendFacingDirectionArrow(1.0f);
    }

    /// <summary>
    /// A rail station also gets a second arrow at -2.25, behind the ghost, mirroring the 2.25 that
    /// a zero footprint override gives the front arrow.
    /// </summary>
    public void LoadPrimaryBuildingPreview(BuildingType buildingType)
    {
        LoadPrimaryPreview(Building.PrefabForBuilding(buildingType));
        AppendFacingDirectionArrow(buildingType, buildPreview.transform);

        if (buildingType == BuildingType.RailStation)
        {
            AppendFacingDirectionArrow(buildPreview.transform, -2.25f);
        }
    }

    /// <summary>
    /// Places the arrow just past the building's front: footprint override plus 0.25 along local z,
    /// with 0 treated as 2. For example, override 0 gives 2.25 and override 3 gives 3.25.
    /// </summary>
    public void AppendFacingDirectionArrow(BuildingType buildingType, Transform t)
    {
        int footprintOverride = Crafting.GetCachedBuildingDef(buildingType).footprintOverride;

        if (footprintOverride == 0) {
            footprintOverride = 2;
        }

        float zPos = footprintOverride + 0.25f;
                                                       
        AppendFacingDirectionArrow(t, zPos);
    }

    public void AppendFacingDirectionArrow(float zOffset)
    {
        AppendFacingDirectionArrow(buildPreview.transform, zOffset);
    }

    /// <summary>
    /// The arrow tile becomes a child of the given transform, so it moves, turns and is destroyed
    /// with the ghost. It sits 0.5 above the origin. SetToPreviewMaterial skips objects carrying
    /// PreviewTile, so the arrow keeps its own look under any tint.
    /// </summary>
    public void AppendFacingDirectionArrow(Transform t, float zOffset)
    {
        PreviewTile facingIndicator = TileHighlightManager.GetPreviewTileUnpooled();
        facingIndicator.transform.SetParent(t);
        facingIndicator.transform.localPosition = new Vector3(0, 0.5f, zOffset);
        facingIndicator.LoadFacingDirection();
    }

    /// <summary>
    /// Modifier 0 uses the connector definition's full prefab. Otherwise an empty root holds one
    /// connector part per flag: flag 1 adds an In part with identity rotation, and flag 2 adds an
    /// Out part turned to direction 2. Modifier 3 therefore shows both parts, and a nonzero
    /// modifier with neither flag yields an empty root.
    /// </summary>
    private GameObject CreateConnectorPreviewWithModifier(StructureRenderPair renderPair)
    {
        if (renderPair.modifier == 0)
        {
            return ConvertedPreviewPrefab(Data.Instance.defaultStructureDefs[renderPair.structureType].prefab);
        }

        GameObject result = new GameObject();
        result.name = "Preview " + renderPair;

        if (GameUtility.IsFlagSet(renderPair.modifier, 1) == true)
        {
            GameObject subOutline = ConvertedPreviewPrefab(connectorPrefab);
            subOutline.transform.SetParent(result.transform);
            subOutline.transform.localPosition = Vector3.zero;
            subOutline.transform.rotation = Quaternion.identity;

            BlockOutline partOutline = subOutline.GetComponent<BlockOutline>();
            if (null != partOutline)
            {
                partOutline.spriteRenderer.sprite = IconManager.SpriteForConnectorAccess(AccessType.In);
            }
        }

        if (GameUtility.IsFlagSet(renderPair.modifier, 2) == true)
        {
            GameObject subOutline = ConvertedPreviewPrefab(connectorPrefab);
            subOutline.transform.SetParent(result.transform);
            subOutline.transform.localPosition = Vector3.zero;
            subOutline.transform.rotation = GridData.RotationForDir(2);
            BlockOutline partOutline = subOutline.GetComponent<BlockOutline>();
            if (null != partOutline)
            {
                partOutline.spriteRenderer.sprite = IconManager.SpriteForConnectorAccess(AccessType.Out);
            }
        }

        return result;
    }

    /// <summary>
    /// A null sprite turns the sprite renderer off rather than leaving the prefab's own sprite
    /// visible. A prefab without BlockOutline is returned unchanged.
    /// </summary>
    private GameObject CreateBlockPreviewWithSprite(Sprite iconSprite)
    {
        GameObject result;
        result = Instantiate(blockOutlineHalfPrefab, Vector3.zero, Quaternion.identity);
        BlockOutline partOutline = result.GetComponent<BlockOutline>();
        if (null != partOutline)
        {
            if (null != iconSprite)
            {
                partOutline.spriteRenderer.enabled = true;
                partOutline.spriteRenderer.sprite = iconSprite;
            }
            else
            {
                partOutline.spriteRenderer.enabled = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Rail carts and steam train engines come from PrefabManager fields; every other worker type
    /// is resolved through ItemAgent.
    /// </summary>
    public GameObject AgentPrefab(ItemType workerType)
    {
        if (workerType == ItemType.RailCart)
        {
            return PrefabManager.Instance.railCart;
        }
        else if (workerType == ItemType.SteamTrainEngine)
        {
            return PrefabManager.Instance.steamTrainEngine;
        }
        return ItemAgent.AgentPrefab(workerType);
    }

    /// <summary>
    /// ConvertedPreviewPrefab returns null for a null prefab, which leaves buildPreview null.
    /// </summary>
    public void LoadPrimaryPreview(GameObject prefab)
    {
        ClearBuildPreview();
        buildPreview = ConvertedPreviewPrefab(prefab);
    }

    /// <summary>
    /// Copies only the visual part of a prefab. When the prefab or any child has a RenderRoot, only
    /// that object's subtree is instantiated, at the origin with identity rotation; otherwise the
    /// whole prefab is. A null prefab gives null.
    /// </summary>
    private GameObject ConvertedPreviewPrefab(GameObject sourcePrefab)
    {
        if (null == sourcePrefab)
        {
            return null;
        }

        RenderRoot rRoot = sourcePrefab.GetComponentInChildren<RenderRoot>();

        if (null != rRoot)
        {
            GameObject copiedRoot = Instantiate(rRoot.gameObject, Vector3.zero, Quaternion.identity);

            // With excludeSelf, the RenderRoot object's own components are dropped. Its children
            // move to a new bare object at the same position, and the copy is destroyed.
            if (rRoot.excludeSelf == true)
            {
                GameObject parentRoot = new GameObject();
                parentRoot.transform.position = copiedRoot.transform.position;
                // Children are collected first because reparenting while enumerating a Transform
                // changes the set being enumerated.
                List<Transform> temporaryChildList = new List<Transform>();
                foreach (Transform child in copiedRoot.transform)
                {
                    temporaryChildList.Add(child);
                }

                foreach (Transform child in temporaryChildList)
                {
                    child.SetParent(parentRoot.transform);
                }

                Destroy(copiedRoot);
                return parentRoot;
            }
            else
            {
                return copiedRoot;
            }
        }

        return Instantiate(sourcePrefab, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Sprite renderers keep their own materials, and objects carrying PreviewTile are left
    /// untouched. A tint type missing from the dictionary changes nothing. Assigning sharedMaterial
    /// avoids creating a material copy per renderer, so every ghost of one tint shares one
    /// material.
    /// </summary>
    private void SetToPreviewMaterial(GameObject root, PreviewMaterialType type)
    {
        Material material;
        if (!previewMaterials.TryGetValue(type, out material))
        {
            return;
        }

        Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            if (r is SpriteRenderer)
            {
                continue;
            }

            if (null != r.gameObject.GetComponent<PreviewTile>())
            {
                continue;
            }

            r.sharedMaterial = material;
        }
    }
    #endregion

    private void HidePreview()
    {
        if (null != buildPreview)
        {
            buildPreview.SetActive(false);
        }

        movePreview.SetActive(false);
    }

    /// <summary>
    /// Always shows the move ghost at the highlighted action cell with no offset, turned to the
    /// cursor's derived placement direction.
    /// </summary>
    public void PositionMovePreview()
    {
        movePreview.SetActive(true);
        movePreview.transform.position = BlockManager.CreateVectorForPos(cursor.highlightedActionPos, OffsetType.None);
        movePreview.transform.rotation = GridData.RotationForDir(cursor.derivedPlacementDir);
    }

    /// <summary>
    /// offsetType controls how CreateVectorForPos offsets the highlighted cell's world position.
    /// Nothing happens while buildPreview is null.
    /// </summary>
    public void PositionBuildPreview(OffsetType offsetType)
    {
        if (null != buildPreview)
        {
            buildPreview.SetActive(true);
            buildPreview.transform.position = BlockManager.CreateVectorForPos(cursor.highlightedActionPos, offsetType);
            buildPreview.transform.rotation = GridData.RotationForDir(cursor.derivedPlacementDir);
        }
    }

    /// <summary>
    /// Uses the given cell rather than the highlighted one and lifts the ghost by offset world
    /// units above the BlockAverage position; an offset of 0.5 raises it half a unit.
    /// </summary>
    public void PositionWorkerPreview(GridPos pos, float offset)
    {
        if (null != buildPreview)
        {
            buildPreview.SetActive(true);
            Transform pTransform = buildPreview.transform;
            pTransform.position = BlockManager.CreateVectorForPos(pos, OffsetType.BlockAverage) + new Vector3(0, offset, 0);
            pTransform.rotation = GridData.RotationForDir(cursor.derivedPlacementDir);
        }
    }

    /// <summary>
    /// Sets position only, so the rotation from the last placement stays.
    /// </summary>
    public void PositionBuildPreview(Vector3 worldPosition)
    {
        if (null != buildPreview)
        {
            buildPreview.SetActive(true);
            buildPreview.transform.position = worldPosition;
        }
    }

    /// <summary>
    /// Hides both ghosts first, so each early return leaves nothing shown: on no selection result,
    /// or on a structure drag past its origin, where UpdateStaticTargetLines draws the drag line
    /// instead. The tint is applied after the targeting action's UpdatePreviewDisplay, so it lands
    /// on whatever primary ghost exists at that point.
    /// </summary>
    private void UpdatePreviewPrefabDisplay()
    {
        HidePreview();

        CursorAction targetingAction = cursor.TargetingAction();

        if (cursor.primarySelectionResult == SelectionResult.None)
        {
            return;
        }

        if (cursor.structureDragDirection != StructureDragDirection.None && cursor.structureDragDirection != StructureDragDirection.Origin)
        {
           return;
        }

        // Reached only past both returns, so after an early return the cubes keep their last
        // visibility.
        columnSelectionCube.gameObject.SetActive(cursor.selectionTool.IsShowingColumnSelectionCube());
        blockSelectionCube.gameObject.SetActive(cursor.selectionTool.IsShowingBlockSelectionCube());
        blockSelectionCursor.gameObject.SetActive(cursor.selectionTool.IsShowingBlockCursor());

        targetingAction.UpdatePreviewDisplay();

        UpdatePreviewColorFromValidity();
    }

    /// <summary>
    /// Precedence for a valid selection is overlay first, then water adjacency, then tool.
    /// Building (tool None) and Move use green, and other tools use neutral white. Any selection
    /// result other than Valid is red.
    /// </summary>
    private void UpdatePreviewColorFromValidity()
    {
        if (null == buildPreview)
        {
            return;
        }
        
        if (cursor.primarySelectionResult == SelectionResult.Valid)
        {
            if (Menu.Instance.IsInOverlayState())
            {
                SetToPreviewMaterial(buildPreview, PreviewMaterialType.ValidOverlay);
            }
            else if (cursor.isBuildPlacementWaterAdjacent)
            {
                SetToPreviewMaterial(buildPreview, PreviewMaterialType.Watered);
            }
            else
            {
                if (cursor.cursorTool == CursorTool.None)
                {
                    SetToPreviewMaterial(buildPreview, PreviewMaterialType.Valid);
                }
                else if (cursor.cursorTool == CursorTool.Move)
                {
                    SetToPreviewMaterial(buildPreview, PreviewMaterialType.Valid);
                }
                else
                {
                    SetToPreviewMaterial(buildPreview, PreviewMaterialType.Neutral);
                }
            }
        }
        else
        {
            SetToPreviewMaterial(buildPreview, PreviewMaterialType.Invalid);
        }
    }

    /// <summary>
    /// Draws previewPath green when the selection is valid and red otherwise. In any overlay state
    /// it swaps in the material that ignores depth, so the path shows over terrain.
    /// </summary>
    private void ShowStructureDragLine()
    {
        previewLine.enabled = true;

        if (cursor.primarySelectionResult == SelectionResult.Valid)
        {
            ShowPreviewPath(previewLine, Color.green);
        }
        else
        {
            ShowPreviewPath(previewLine, Color.red);
        }

        if (Menu.Instance.OverlayState() != StructureOverlayLayer.None)
        {
            previewLine.sharedMaterial = previewLineOverlay;
        }
        else
        {
            previewLine.sharedMaterial = previewLineNormal;
        }
    }

    // these don't need to update every frame as unlike line points, they cannot transform with movement
    private void UpdateStaticTargetLines()
    {
        // The drag line is switched off and the pool reset first, so only what the chosen branch
        // and the link loops draw below remains.
        previewLine.enabled = false;

        lineRendererPool.Reset();

        LogicStructure highlightedLogicStructure = cursor.highlightedTarget.GetLogicStructure();

        // During any structure drag only the drag line is drawn; the return also skips the
        // existing-link arcs.
        if (cursor.structureDragDirection != StructureDragDirection.None)
        {
            ShowStructureDragLine();

            return;
        }
        else if (cursor.displayedPreviewType == PreviewType.SelectSensorOffset)
        {
            // One sensor-colour arc runs from each selected entity that has logic to the
            // highlighted target's world vector.
            foreach (WorldEntity selectedEntity in cursor.selectedWorldEntities.worldEntities)
            {
                if (null == selectedEntity.GetLogicStructure())
                {
                    continue;
                }

                CreatePooledArc(selectedEntity.transform.position, cursor.highlightedTarget.WorldVector(), ColorManager.sensorOffsetColor, ColorManager.sensorOffsetColor);
            }
        }
        else if (cursor.displayedPreviewType == PreviewType.RemoveSensorOffset)
        {
            foreach (WorldEntity selectedEntity in cursor.selectedWorldEntities.worldEntities)
            {
                // Only selected buildings get a removal arc; other entity kinds are skipped.
                if (!(selectedEntity is Building building))
                {
                    continue;
                }

                CreatePooledArc(selectedEntity.transform.position, cursor.highlightedTarget.WorldVector(), ColorManager.logicDestroyColor, ColorManager.logicDestroyColor);
            }
        }
        else if (cursor.displayedPreviewType == PreviewType.AddLogicLink)
        {
            // New-link arcs appear only when the targeting action's result is Valid and the
            // highlighted target has logic. One arc runs from each selected logic entity; the
            // removal branch below does the same in the destroy colour.
            if (cursor.TargetingAction().selectionResult == SelectionResult.Valid && highlightedLogicStructure != null)
            {
                foreach (WorldEntity w in cursor.selectedWorldEntities.worldEntities)
                {
                    LogicStructure structure = w.GetLogicStructure();
                    if (structure == null)
                    {
                        continue;
                    }

                    CreatePooledArc(w.ArrowTargetPosition(), cursor.highlightedTarget.ArrowTargetPosition(), ColorManager.logicCreateColor, ColorManager.logicCreateColor);
                }
            }
        }
        else if (cursor.displayedPreviewType == PreviewType.RemoveLogicLink)
        {
            if (cursor.TargetingAction().selectionResult == SelectionResult.Valid && highlightedLogicStructure != null)
            {
                foreach (WorldEntity w in cursor.selectedWorldEntities.worldEntities)
                {
                    LogicStructure structure = w.GetLogicStructure();

                    if (structure == null)
                    {
                        continue;
                    }

                    CreatePooledArc(w.ArrowTargetPosition(), cursor.highlightedTarget.ArrowTargetPosition(), ColorManager.logicDestroyColor, ColorManager.logicDestroyColor);
                }
            }
        }

        // Existing links are drawn for every selected logic structure and then for the highlighted
        // one, in every preview type except during a drag.
        foreach (WorldEntity w in cursor.selectedWorldEntities.worldEntities)
        {
            LogicStructure structure = w.GetLogicStructure();
            if (structure != null)
            {
                ShowLogicLinksExceptSelected(structure);
            }
        }

        if (highlightedLogicStructure != null)
        {
            ShowLogicLinksExceptSelected(highlightedLogicStructure);
        }
    }

    /// <summary>
    /// Each call starts with all three lines off and the item line reset to cyan, then enables only
    /// what the current agent targeting needs; with no agent selected nothing is shown. Dragging
    /// toward another target shows the path and an arc from the selected agents' average arrow
    /// position to the behaviour start target. Dragging at the origin shows only that arc.
    /// </summary>
    private void UpdateDynamicTargetLines()
    {
        itemTargetLine.enabled = false;
        currentTargetLine.enabled = false;
        arcLine.enabled = false;

        itemTargetLine.startColor = Color.cyan;
        itemTargetLine.endColor = Color.cyan;

        if (cursor.IsAgentSelected())
        {
            if (cursor.targetDragDirection == TargetDragDirection.TargetingOther)
            {
                ShowPreviewPath();
                SetLineArc(arcLine, cursor.selectedWorldEntities.AverageEntityArrowPosition(), cursor.behaviorStartTarget.ArrowTargetPosition());
            }
            else if (cursor.targetDragDirection == TargetDragDirection.TargetingOrigin)
            {
                SetLineArc(arcLine, cursor.selectedWorldEntities.AverageEntityArrowPosition(), cursor.behaviorStartTarget.ArrowTargetPosition());
            }
            else
            {
                // Pickup, harvest and dropoff rely on ShowPreviewPath() for the two-cell minimum;
                // Move and Supply make the same check inline. Every path drawn here is white.
                if (cursor.displayedPreviewType == PreviewType.ItemPickup || cursor.displayedPreviewType == PreviewType.Harvest)
                {
                    ShowPreviewPath();
                }
                else if (cursor.displayedPreviewType == PreviewType.ItemDropoff)
                {
                    ShowPreviewPath();
                    SetLineArc(arcLine, cursor.selectedWorldEntities.AverageEntityArrowPosition(), cursor.highlightedTarget.ArrowTargetPosition());
                }
                else if (cursor.displayedPreviewType == PreviewType.Move)
                {
                    if (previewPath.Count >= 2)
                    {
                        ShowPreviewPath(itemTargetLine, Color.white);
                    }
                }
                else if (cursor.displayedPreviewType == PreviewType.Supply)
                {
                    if (previewPath.Count >= 2)
                    {
                        ShowPreviewPath(itemTargetLine, Color.white);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Links in linkedStructures are drawn from this structure to the other, and links in
    /// parentLinks from the other to this structure, so logicStartColor always sits at the arc's
    /// start. Ends whose entity is selected are skipped. A sensor with a nonzero offset also gets
    /// an arc to its offset cell.
    /// </summary>
    private void ShowLogicLinksExceptSelected(LogicStructure structure)
    {
        if (structure.linkedStructures != null)
        {
            for (int i = 0; i < structure.linkedStructures.Count; i++)
            {
                LogicStructure other = structure.linkedStructures[i];
                if (other.entity.isSelected == false)
                {
                    CreatePooledArc(structure.entity.ArrowTargetPosition(), other.entity.ArrowTargetPosition(), ColorManager.logicStartColor, ColorManager.logicEndColor);
                }
            }
        }

        if (structure.parentLinks != null)
        {
            for (int i = 0; i < structure.parentLinks.Count; i++)
            {
                LogicStructure other = structure.parentLinks[i];
                if (other.entity.isSelected == false)
                {
                    CreatePooledArc(other.entity.ArrowTargetPosition(), structure.entity.ArrowTargetPosition(), ColorManager.logicStartColor, ColorManager.logicEndColor);
                }
            }
        }

        if (structure.entity is SensorStructure sensor)
        {
            GridPos offset = sensor.sensorOffset.value;
            if (!offset.Matches(GridPos.Zero))
            {
                Color col;

                // hack to visually dim the sensor offset color
                if (cursor.displayedPreviewType == PreviewType.SelectSensorOffset)
                {
                    // Multiplying a Color by 0.5 halves all four channels, alpha included, so an
                    // opaque colour becomes both darker and half transparent.
                    col = ColorManager.sensorOffsetColor * 0.5f;
                }
                else
                {
                    col = ColorManager.sensorOffsetColor;
                }

                // The arc starts at the sensor's arrow point but ends at the offset cell's plain
                // world vector.
                Vector3 sourceWorld = sensor.ArrowTargetPosition();
                GridPos actualPos = sensor.block.Position;
                actualPos = actualPos.Offset(sensor.sensorOffset.value);
                Vector3 destWorld = actualPos.WorldVector;
                CreatePooledArc(sourceWorld, destWorld, col, col);
            }
        }
    }

    /// <summary>
    /// Null nodes are dropped, so the line can have fewer points than there are nodes.
    /// </summary>
    private void ShowPreviewPath(LineRenderer line, List<NavData> nodes, Color c)
    {
        List<GridPos> positions = new List<GridPos>();
        for (int i = 0; i<nodes.Count; i++)
        {
            if (nodes[i] != null)
            {
                positions.Add(nodes[i].position);
            }
        }

        ShowPreviewPath(line, positions, c);
    }

    private void ShowPreviewPath(LineRenderer line, Color c)
    {
        ShowPreviewPath(line, previewPath, c);
    }

    /// <summary>
    /// Each point sits 0.5 above its cell's world vector, and the width is a constant 0.6. An empty
    /// list still enables the line, but with zero points it draws nothing.
    /// </summary>
    private void ShowPreviewPath(LineRenderer line, List<GridPos> positions, Color c)
    {
        line.enabled = true;

        line.positionCount = positions.Count;
        line.startWidth = 0.6f;
        line.endWidth = 0.6f;
        line.startColor = c;
        line.endColor = c;

        Vector3 offset = new Vector3(0, 0.5f, 0);
        for (int i = 0; i< positions.Count; i++)
        {
            line.SetPosition(i, positions[i].WorldVector + offset);
        }
    }

    /// <summary>
    /// Hides the item line when no target is suggested. Otherwise it arcs from the highlighted
    /// target to the suggestion, fading from cyan to white.
    /// </summary>
    private void ShowSupplyPreview()
    {
        if (!TargetData.IsAssigned(cursor.suggestedTarget))
        {
            itemTargetLine.enabled = false;
            return;
        }

        SetLineArc(itemTargetLine, cursor.highlightedTarget.ArrowTargetPosition(), cursor.suggestedTarget.GetWorldVector());
        itemTargetLine.startColor = Color.cyan;
        itemTargetLine.endColor = Color.white;
    }

    /// <summary>
    /// At least two cells are required, since a LineRenderer with one point draws no segment.
    /// </summary>
    private void ShowPreviewPath()
    {
        if (previewPath.Count >= 2)
        {
            ShowPreviewPath(itemTargetLine, Color.white);
        }
    }

    private void SetLineArc(LineRenderer r, Structure start, Structure end)
    {
        SetLineArc(r, start.ArrowTargetPosition(), end.ArrowTargetPosition());
    }

    /// <summary>
    /// Samples 20 points along the straight line from start to end, with t going from 0 to 1 in
    /// steps of 1/19, and lifts each by 3·sin(πt) world units. Both ends therefore stay on the line
    /// while the middle bows up; at i = 9, t is about 0.474 and the lift about 2.99. The width
    /// tapers from 0.5 at the start to 0.1 at the end.
    /// </summary>
    public void CreatePooledArc(Vector3 start, Vector3 end, Color startColor, Color endColor)
    {
        CustomLineRenderer obj = lineRendererPool.PooledObject();

        int lineCount = 20;
        obj.lineRenderer.positionCount = lineCount;
        obj.lineRenderer.startColor = startColor;
        obj.lineRenderer.endColor = endColor;
        obj.lineRenderer.startWidth = 0.5f;
        obj.lineRenderer.endWidth = 0.1f;
        obj.lineRenderer.numCapVertices = 5;

        for (int i = 0; i < lineCount; i++)
        {
            float t = i / (lineCount - 1.0f);

            Vector3 lerpPos = Vector3.Lerp(start, end, t);

            // add a little up arc, assume units are in world space
            float upArc = Mathf.Sin(t * Mathf.PI) * 3.0f;

            obj.lineRenderer.SetPosition(i, lerpPos + new Vector3(0, upArc, 0));
        }
    }

    /// <summary>
    /// Same arc shape as CreatePooledArc, but on the given renderer with 25 points. With an odd
    /// count the middle sample, i = 12, lands exactly on t = 0.5 and gets the full 3-unit lift.
    /// Colours and widths are left as they are.
    /// </summary>
    private void SetLineArc(LineRenderer r, Vector3 start, Vector3 end)
    {
        r.enabled = true;

        int lineCount = 25;
        r.positionCount = lineCount;

        for (int i = 0; i < lineCount; i++)
        {
            float t = i / (lineCount - 1.0f);

            Vector3 lerpPos = Vector3.Lerp(start, end, t);

            // add a little up arc, assume units are in world space
            float upArc = Mathf.Sin(t * Mathf.PI) * 3.0f;

            r.SetPosition(i, lerpPos + new Vector3(0, upArc, 0));
        }
    }

    /// <summary>
    /// Returns the enum name of the cursor's displayed preview type, read straight from the
    /// singleton.
    /// </summary>
    public string LabelForPreviewType()
    {
        return CustomCursor.Instance.displayedPreviewType.ToString();
    }

    /// <summary>
    /// Destroys the tint and line materials created in Awake.
    /// </summary>
    private void OnDisable()
    {
        foreach (KeyValuePair<PreviewMaterialType, Material> entry in previewMaterials)
        {
            Destroy(entry.Value);
        }

        Destroy(previewLineNormal);
        Destroy(previewLineOverlay);
    }


    #region Selection Cubes

    /// <summary>
    /// NonSerialized keeps Unity from saving these fields or showing them in the inspector; Awake
    /// creates the cubes from PrefabManager prefabs.
    /// </summary>
    [NonSerialized]
    public GroupSelectionCube blockSelectionCursor;

    [NonSerialized]
    public GroupSelectionCube blockSelectionCube;

    [NonSerialized]
    public GroupSelectionCube columnSelectionCube;
    #endregion
}
