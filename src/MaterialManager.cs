/*
 * Builds runtime copies of the game's materials and hands out shared instances of them to
 * renderers across the game. Awake clones the prefab materials assigned in the inspector and sets
 * depth, blending and render queue for opaque pipes, see-through overlays, sprites, belts, tile
 * previews and debug colors. It also sets the singleton that the static Assign and lookup methods
 * read. Update then animates those shared instances each frame: overlay fades follow per-layer
 * stale flags on Menu, while pipe emission and belt texture offsets scroll with game time.
 * Renderers receive sharedMaterial references, so one change here restyles every object that uses
 * that instance; OnDisable calls Destroy on the clones it lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaterialManager : MonoBehaviour
{
    /// <summary>
    /// Name of the color property that the glowing and hydrated preview tiles write their tint
    /// into.
    /// </summary>
    public static string PreviewTileColorProperty = "_Color";

    public static float BaseBeltSpeed = 1.05f;

    /// <summary>
    /// Static initializers run in textual order, so each queue below is built from the one above
    /// it. Moving a line above its source would make it read the default 0 instead. The resulting
    /// values are: background 4000, highlights 4001, pipe path 4002, pipe structures 4003, pipe
    /// items 4010, pipe overlays 4020, logistic icons 4025, cursor preview 4030.
    /// </summary>
    public static int RenderQueueTransparent = 3000;
    public static int RenderQueueOverlayBackground = RenderQueueTransparent + 1000;
    public static int RenderQueueOverlayHighlights = RenderQueueOverlayBackground + 1;
    public static int RenderQueuePipePath = RenderQueueOverlayHighlights + 1;
    public static int RenderQueuePipeStructures = RenderQueuePipePath + 1;
    public static int RenderQueuePipeItems = RenderQueuePipeStructures + 7;
    public static int RenderQueuePipeOverlays = RenderQueuePipeItems + 10;
    /// <summary>
    /// Built from RenderQueuePipeItems, not from RenderQueuePipeOverlays: 4010 + 15 gives 4025,
    /// which lands between the pipe overlays at 4020 and the cursor preview at 4030.
    /// </summary>
    public static int RenderQueueLogisticIconOverlays = RenderQueuePipeItems + 15;
    public static int RenderQueueCursorPreview = RenderQueuePipeOverlays + 10;

    /// <summary>
    /// When true, AssignToPipe, AssignToPipeJunction, AssignToMiningPath and AssignToMiningResource
    /// return without touching the renderer.
    /// </summary>
    public static bool useCameras = false;

    public Material terrainMaterialPrefab;
    [Header("Pipes")]
    public Material omniPipeMaterialPrefab;
    public Material omniJunctionMaterialPrefab;
    public Material manaPipeMaterialPrefab;
    public Material manaJunctionMaterialPrefab;
    public Material steamPipeMaterialPrefab;
    public Material steamJunctionMaterialPrefab;
    public Material waterPipeMaterialPrefab;
    public Material waterJunctionMaterialPrefab;
    public Material miningPathPrefab;
    public Shader opaquePipeShader;
    public Shader transparentPipeShader;
    public Material manaHighlightMaterial;
    public Material spriteMaterialPrefab;
    public Material poweredRailMaterial;

    [Header("Belts")]
    public Material beltMaterialPrefab;
    public Material beltClothMaterialPrefab;
    public Material beltMagicMaterialPrefab;
    public Material poweredRailChainMaterialPrefab;

    /// <summary>
    /// Each belt tier gets a normal and an inverted clone of the same prefab. The inverted one has
    /// its V texture scale flipped to -1, so the two share one scroll offset but show the texture
    /// mirrored.
    /// </summary>
    private Material beltMaterialInstance;
    private Material beltMaterialInstanceInverted;
    private Material beltClothMaterialInstance;
    private Material beltClothMaterialInstanceInverted;
    private Material beltMagicMaterialInstance;
    private Material beltMagicMaterialInstanceInverted;
    private Material poweredRailChainMaterialInstanceMoving;
    private Material gridPlaneMaterialInstance;

    [Header("Utility")]
    public Material debugMaterialPrefab;
    public Material logicPlaneMaterialPrefab;
    public Material logicTransparentPrefab;
    public Material logicTransparentOverlayPrefab;
    public Material areaOfEffectMaterialPrefab;
    public Material instancedMaterialPrefab;
    public Material instancedDirectionalMaterialPrefab;
    public Material instancedResourceMaterialPrefab;
    public Material instancedDetailMaterialPrefab;
    public Material groupSelectionCubePrefab;

    private Material groupSelectionCubeDefault;
    private Material groupSelectionCubeOverlay;

    /// <summary>
    /// Created in Awake rather than assigned in the inspector, so they are kept out of Unity
    /// serialization.
    /// </summary>
    [NonSerialized] public Material logicTransparentOn;
    [NonSerialized] public Material logicTransparentOff;

    [NonSerialized] public Material logicTransparentManaOverlayOn;
    [NonSerialized] public Material logicTransparentManaOverlayOff;
    [NonSerialized] public Material logicTransparentOmniOverlayOn;
    [NonSerialized] public Material logicTransparentOmniOverlayOff;
    [NonSerialized] public Material logicTransparentSteamOverlayOn;
    [NonSerialized] public Material logicTransparentSteamOverlayOff;
    [NonSerialized] public Material logicTransparentWaterOverlayOn;
    [NonSerialized] public Material logicTransparentWaterOverlayOff;

    public Material accessIn;
    public Material accessOut;
    public Material accessInOut;
    public Material logicOn;
    public Material logicOff;
    public Material logicStateOn;
    public Material logicStateOff;

    public Material logicOR;
    public Material logicAND;
    public Material logicNOT;
    public Material logicNOR;
    public Material logicNAND;
    public Material logicXOR;
    public Material signalGateOpen;
    public Material signalGateClosed;

    public Material previewTileValid;
    public Material previewTileSolid;
    private Material previewTileGlowing;
    private Material previewTileHydrated;
    private Material previewTileOverlay;

    public Material farmFurrowsDry;
    public Material farmFurrowsWatered;
    public Material farmTilePlain;
    public Material farmTileFertilized;

    /// <summary>
    /// Stays null until Awake reaches its assignment. Every static Assign or lookup method
    /// dereferences it, so calling them before this component has woken throws a
    /// NullReferenceException.
    /// </summary>
    private static MaterialManager instance;
    public static MaterialManager Instance
    {
        get
        {
            return MaterialManager.instance;
        }
    }

    private Material miningPathOverlay;
    private Material miningResourceOverlay;

    private Material waterPipe;
    private Material waterPipeOverlay;
    private Material waterJunction;
    private Material waterJunctionOverlay;
    private Material steamPipe;
    private Material steamPipeOverlay;
    private Material steamJunction;
    private Material steamJunctionOverlay;
    private Material manaJunction;
    private Material manaJunctionOverlay;
    private Material manaPipe;
    private Material manaPipeOverlay;
    private Material omniJunction;
    private Material omniJunctionOverlay;
    private Material omniPipe;
    private Material omniPipeOverlay;

    private Material defaultSpriteMaterial;
    private Material manaOverlaySpriteMaterial;
    private Material steamOverlaySpriteMaterial;
    private Material waterOverlaySpriteMaterial;
    private Material omniOverlaySpriteMaterial;
    private Material manaLogisticSpriteMaterial;
    private Material steamLogisticSpriteMaterial;
    private Material omniLogisticSpriteMaterial;
    private Material waterLogisticSpriteMaterial;
    private Material overlayHighlightMaterial;

    void Awake()
    {
        // Awake runs once per component before its first Update, so all the per-frame animation
        // below can assume these instances exist.
        Debug.Log("Material Manager Awake");
        // Mana
        manaJunction = new Material(manaJunctionMaterialPrefab);
        manaJunction.name = "Mana Junction";
        // Mana Junction Opaque
        SetOpaque(manaJunction);
        // Overlay variant of the same prefab. It is drawn on the transparent pipe shader through
        // terrain, and its queue is assigned after SetPipeOverlay because that helper leaves the
        // render queue alone.
        manaJunctionOverlay = new Material(manaJunctionMaterialPrefab);
        manaJunctionOverlay.name = "Mana Junction Overlay";
        // Mana Junction Overlay
        SetPipeOverlay(manaJunctionOverlay);
        manaJunctionOverlay.renderQueue = RenderQueuePipeStructures;
        // Mana Pipe
        manaPipe = new Material(manaPipeMaterialPrefab);
        manaPipe.name = "Mana Animated";
        SetOpaque(manaPipe);
        manaPipeOverlay = new Material(manaPipeMaterialPrefab);
        manaPipeOverlay.name = "Mana Animated Overlay";
        SetPipeOverlay(manaPipeOverlay);
        // Overlay pipes are created already front-culled with _Invert 1. The layer-inversion
        // toggle later flips only the opaque pipe and junction materials, because
        // SetInverted(layer, ...) asks for useOverlay false.
        SetInverted(manaPipeOverlay, true);
        manaPipeOverlay.renderQueue = RenderQueuePipePath;
        // Emission color is set only on some overlays (mana and omni). Steam and water keep
        // whatever emission their prefab carries.
        manaPipeOverlay.SetColor("_EmissionColor", new Color(0.0f, 0.75f, 1.0f, 0.85f));

        // Omni
        omniJunction = new Material(omniJunctionMaterialPrefab);
        omniJunction.name = "Omni Junction (Static)";
        SetOpaque(omniJunction);
        omniJunctionOverlay = new Material(omniJunctionMaterialPrefab);
        omniJunctionOverlay.name = "Omni Junction Overlay (Static)";
        SetPipeOverlay(omniJunctionOverlay);
        omniJunctionOverlay.renderQueue = RenderQueuePipeStructures;
        omniJunctionOverlay.SetColor("_EmissionColor", new Color(0.35f, 0.0f, 0.9f, 0.9f));
        omniPipe = new Material(omniPipeMaterialPrefab);
        omniPipe.name = "Omni Pipe Terrain (Animated)";
        SetOpaque(omniPipe);
        omniPipeOverlay = new Material(omniPipeMaterialPrefab);
        omniPipeOverlay.name = "Omni Pipe Overlay (Animated)";
        SetPipeOverlay(omniPipeOverlay);
        SetInverted(omniPipeOverlay, true);
        omniPipeOverlay.renderQueue = RenderQueuePipePath;
        omniPipeOverlay.SetColor("_EmissionColor", new Color(0.8f, 0, 1.0f, 0.75f));

        // Steam
        steamJunction = new Material(steamJunctionMaterialPrefab);
        steamJunction.name = "Steam Junction";
        // Steam Junction Opaque
        SetOpaque(steamJunction);
        steamJunctionOverlay = new Material(steamJunctionMaterialPrefab);
        steamJunctionOverlay.name = "Steam Junction Overlay";
        SetPipeOverlay(steamJunctionOverlay);
        steamJunctionOverlay.renderQueue = RenderQueuePipeStructures;
        steamPipe = new Material(steamPipeMaterialPrefab);
        steamPipe.name = "Steam Pipe Terrain";
        SetOpaque(steamPipe);
        steamPipeOverlay = new Material(steamPipeMaterialPrefab);
        steamPipeOverlay.name = "Steam Pipe Overlay";
        SetPipeOverlay(steamPipeOverlay);
        SetInverted(steamPipeOverlay, true);
        steamPipeOverlay.renderQueue = RenderQueuePipePath;

        // Water
        waterJunction = new Material(waterJunctionMaterialPrefab);
        waterJunction.name = "Water Junction";
        // Water Junction Opaque
        SetOpaque(waterJunction);
        waterJunctionOverlay = new Material(waterJunctionMaterialPrefab);
        waterJunctionOverlay.name = "Water Junction Overlay";
        SetPipeOverlay(waterJunctionOverlay);
        waterJunctionOverlay.renderQueue = RenderQueuePipeStructures;
        waterPipe = new Material(waterPipeMaterialPrefab);
        waterPipe.name = "Water Pipe Terrain";
        SetOpaque(waterPipe);
        waterPipeOverlay = new Material(waterPipeMaterialPrefab);
        waterPipeOverlay.name = "Water Pipe Overlay";
        SetPipeOverlay(waterPipeOverlay);
        SetInverted(waterPipeOverlay, true);
        waterPipeOverlay.renderQueue = RenderQueuePipePath;

        // Sprites
        miningPathOverlay = new Material(miningPathPrefab);
        miningPathOverlay.name = "Mining Path Overlay";
        // Mining path and mining resource come from the same prefab. They differ in queue (4000
        // versus 4020) and in the alpha fraction Update gives them (0.7 versus 1.0).
        SetFadedOverlay(miningPathOverlay);
        miningPathOverlay.renderQueue = RenderQueueOverlayBackground;
        miningResourceOverlay = new Material(miningPathPrefab);
        miningResourceOverlay.name = "Mining Resource Overlay";
        SetFadedOverlay(miningResourceOverlay);
        miningResourceOverlay.renderQueue = RenderQueuePipeOverlays;

        defaultSpriteMaterial = new Material(spriteMaterialPrefab);
        defaultSpriteMaterial.name = "Default Sprite";
        // Queue 2000 with depth write on and a LessEqual test makes default sprites sort and
        // occlude like opaque geometry. The overlay sprite helpers do the opposite.
        defaultSpriteMaterial.renderQueue = 2000;
        defaultSpriteMaterial.SetInt("_ZWrite", 1);
        defaultSpriteMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);

        // Overlay sprite and logistic sprite materials are identical except for their queue: 4010
        // for movers and 4025 for logistic icons.
        manaOverlaySpriteMaterial = OverlaySpriteMaterial("Mana Overlay Sprite");
        steamOverlaySpriteMaterial = OverlaySpriteMaterial("Steam Overlay Sprite");
        waterOverlaySpriteMaterial = OverlaySpriteMaterial("Water Overlay Sprite");
        omniOverlaySpriteMaterial = OverlaySpriteMaterial("Omni Overlay Sprite");
        manaLogisticSpriteMaterial = OverlayLogisticMaterial("Mana Overlay Logistics Sprite");
        steamLogisticSpriteMaterial = OverlayLogisticMaterial("Steam Overlay Logistics Sprite");
        waterLogisticSpriteMaterial = OverlayLogisticMaterial("Water Overlay Logistics Sprite");
        omniLogisticSpriteMaterial = OverlayLogisticMaterial("Omni Overlay Logistics Sprite");

        overlayHighlightMaterial = new Material(manaHighlightMaterial);
        overlayHighlightMaterial.name = "Overlay Highlight";
        // Starts pure white. Update only changes its alpha, which it takes from the strongest
        // overlay-layer fade this frame.
        overlayHighlightMaterial.SetColor("_Color", Color.white);
        overlayHighlightMaterial.SetColor("_EmissionColor", Color.white);
        SetFadedOverlay(overlayHighlightMaterial);
        overlayHighlightMaterial.renderQueue = RenderQueueOverlayHighlights;

        // Terrain Highlight
        previewTileGlowing = new Material(previewTileValid);
        previewTileGlowing.name = "Preview Tile Glowing";
        previewTileGlowing.SetColor(PreviewTileColorProperty, new Color(1.0f, 0.95f, 0.0f, 0.62f));
        previewTileOverlay = new Material(previewTileValid);
        previewTileOverlay.name = "Preview Tile Overlay";
        previewTileOverlay.renderQueue = RenderQueueOverlayHighlights;
        previewTileOverlay.SetInt("_ZWrite", 0);
        previewTileOverlay.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        previewTileHydrated = new Material(previewTileValid);
        previewTileHydrated.name = "Preview Tile Hydrated";
        previewTileHydrated.SetColor(PreviewTileColorProperty, new Color(0, 0.34f, 1f, 0.64f));

        // Belt
        beltMaterialInstance = new Material(beltMaterialPrefab);
        beltMaterialInstance.name = "Metal Belt";
        beltMaterialInstanceInverted = new Material(beltMaterialPrefab);
        beltMaterialInstanceInverted.name = "Metal Belt Inverted";
        // A V scale of -1 mirrors the texture vertically. With the offset shared with the normal
        // belt, scrolling appears in the opposite direction.
        beltMaterialInstanceInverted.mainTextureScale = new Vector2(1.0f, -1.0f);

        beltClothMaterialInstance = new Material(beltClothMaterialPrefab);
        beltClothMaterialInstance.name = "Cloth Belt";
        beltClothMaterialInstanceInverted = new Material(beltClothMaterialPrefab);
        beltClothMaterialInstanceInverted.name = "Cloth Belt Inverted";
        beltClothMaterialInstanceInverted.mainTextureScale = new Vector2(1.0f, -1.0f);

        beltMagicMaterialInstance = new Material(beltMagicMaterialPrefab);
        beltMagicMaterialInstance.name = "Magic Belt";
        beltMagicMaterialInstanceInverted = new Material(beltMagicMaterialPrefab);
        beltMagicMaterialInstanceInverted.name = "Magic Belt Inverted";
        beltMagicMaterialInstanceInverted.mainTextureScale = new Vector2(1.0f, -1.0f);

        poweredRailChainMaterialInstanceMoving = new Material(poweredRailChainMaterialPrefab);
        poweredRailChainMaterialInstanceMoving.name = "Powered Rail Chain";

        // Assigned partway through Awake, but Awake finishes in one call. All the materials below
        // therefore exist before any other component can read Instance after this Awake returns.
        instance = this;

        gridPlaneMaterialInstance = new Material(logicPlaneMaterialPrefab);

        debugBlue = new Material(debugMaterialPrefab);
        debugBlue.color = Color.blue;

        debugCyan = new Material(debugMaterialPrefab);
        debugCyan.color = Color.cyan;

        debugGrey = new Material(debugMaterialPrefab);
        debugGrey.color = Color.gray;

        debugMagenta = new Material(debugMaterialPrefab);
        debugMagenta.color = Color.magenta;

        debugWhite = new Material(debugMaterialPrefab);
        debugWhite.color = Color.white;

        debugYellow = new Material(debugMaterialPrefab);
        debugYellow.color = Color.yellow;

        debugRed = new Material(debugMaterialPrefab);
        debugRed.color = Color.red;

        debugGreen = new Material(debugMaterialPrefab);
        debugGreen.color = Color.green;

        logicTransparentOn = new Material(logicTransparentPrefab);
        logicTransparentOn.color = ColorManager.logicTransparentOn;
        logicTransparentOn.name = "Logic On";

        logicTransparentOff = new Material(logicTransparentPrefab);
        logicTransparentOff.color = ColorManager.logicTransparentOff;
        // Only the Off logic material gets _Metallic set to 1; the On one keeps the prefab value.
        logicTransparentOff.SetFloat("_Metallic", 1.0f);
        logicTransparentOff.name = "Logic Off";

        // Both states use the same base name; OverlayStateMaterial appends " On" or " Off".
        logicTransparentManaOverlayOn = OverlayStateMaterial("Mana Overlay Logic", true);
        logicTransparentManaOverlayOff = OverlayStateMaterial("Mana Overlay Logic", false);

        logicTransparentOmniOverlayOn = OverlayStateMaterial("Omni Overlay Logic", true);
        logicTransparentOmniOverlayOff = OverlayStateMaterial("Omni Overlay Logic", false);

        logicTransparentSteamOverlayOn = OverlayStateMaterial("Steam Overlay Logic", true);
        logicTransparentSteamOverlayOff = OverlayStateMaterial("Steam Overlay Logic", false);

        logicTransparentWaterOverlayOn = OverlayStateMaterial("Water Overlay Logic", true);
        logicTransparentWaterOverlayOff = OverlayStateMaterial("Water Overlay Logic", false);

        areaOfEffectInactive = new Material(areaOfEffectMaterialPrefab);
        // Inactive areas use a paler glow with a fade length of 4. The active and overlay versions
        // share a stronger green with a fade length of 10, and only the overlay version is moved
        // to queue 4020.
        areaOfEffectInactive.SetColor("_GlowColor", new Color(0.95f, 1f, 0.6f, 0.6f));
        areaOfEffectInactive.SetFloat("_FadeLength", 4f);

        areaOfEffectActive = new Material(areaOfEffectMaterialPrefab);
        areaOfEffectActive.SetColor("_GlowColor", new Color(0.39f, 1f, 0.39f, 1f));
        areaOfEffectActive.SetFloat("_FadeLength", 10f);

        areaOfEffectOverlay = new Material(areaOfEffectMaterialPrefab);
        areaOfEffectOverlay.SetColor("_GlowColor", new Color(0.39f, 1f, 0.39f, 1f));
        areaOfEffectOverlay.SetFloat("_FadeLength", 10f);
        areaOfEffectOverlay.renderQueue = RenderQueuePipeOverlays;

        fadedTerrainMaterial = new Material(terrainMaterialPrefab);
        fadedTerrainMaterial.SetFloat("_Fade", 0.45f);

        groupSelectionCubeDefault = new Material(groupSelectionCubePrefab);
        groupSelectionCubeDefault.name = "Group Selection Cube Default";
        groupSelectionCubeOverlay = new Material(groupSelectionCubePrefab);
        groupSelectionCubeOverlay.name = "Group Selection Cube Overlay";
        // Queue 4030 is the highest defined here, and ZTest Always keeps the overlay selection
        // cube visible over overlays and geometry.
        groupSelectionCubeOverlay.renderQueue = RenderQueueCursorPreview;
        groupSelectionCubeOverlay.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);

        // Caches the integer property ID once, so the per-frame SetFloat calls in Update avoid a
        // string lookup. Update depends on this being set in Awake.
        animationIdEmissionOffset = Shader.PropertyToID("_EmissionOffset");
    }

    /// <summary>
    /// Clones the sprite prefab for a mover icon on an overlay layer. No depth write and an
    /// always-pass depth test draw it on top of scene geometry, at the pipe items queue of 4010.
    /// </summary>
    private Material OverlaySpriteMaterial(string materialName)
    {
        Material material = new Material(spriteMaterialPrefab);
        material.name = materialName;
        material.renderQueue = RenderQueuePipeItems;
        material.SetInt("_ZWrite", 0);
        material.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        return material;
    }

    /// <summary>
    /// Same setup as OverlaySpriteMaterial but at queue 4025, so logistic icons draw after the pipe
    /// items and pipe overlays.
    /// </summary>
    private Material OverlayLogisticMaterial(string materialName)
    {
        Material material = new Material(spriteMaterialPrefab);
        material.name = materialName;
        material.renderQueue = RenderQueueLogisticIconOverlays;
        material.SetInt("_ZWrite", 0);
        material.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        return material;
    }

    /// <summary>
    /// Builds an On or Off logic marker for one overlay layer at queue 4020. The starting color
    /// comes from ColorManager, for example "Mana Overlay Logic" with state false gives "Mana
    /// Overlay Logic Off" with the Off color.
    /// </summary>
    private Material OverlayStateMaterial(string materialName, bool state)
    {
        Material material = new Material(logicTransparentOverlayPrefab);
        material.color = state ? ColorManager.logicTransparentOn : ColorManager.logicTransparentOff;
        material.name = state ? materialName + " On" : materialName + " Off";
        material.renderQueue = RenderQueuePipeOverlays;
        return material;
    }

    /// <summary>
    /// Makes a pipe material fully opaque: it swaps in the opaque shader, writes depth, turns off
    /// every alpha keyword and uses queue 2000. _Alpha is set to 0.25, but Update only writes
    /// _Alpha on overlay materials, so the opaque clones keep this value.
    /// </summary>
    private void SetOpaque(Material materialInstance)
    {
        materialInstance.shader = opaquePipeShader;
        materialInstance.SetInt("_ZWrite", 1);
        materialInstance.DisableKeyword("_ALPHATEST_ON");
        materialInstance.DisableKeyword("_ALPHABLEND_ON");
        materialInstance.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        materialInstance.renderQueue = 2000;
        materialInstance.SetFloat("_Alpha", 0.25f);
    }

    /// <summary>
    /// Standard alpha blending (SrcAlpha, OneMinusSrcAlpha) without depth write, with the depth
    /// test forced to Always so pipes show through terrain. The render queue is left as it is, so
    /// callers set it afterwards.
    /// </summary>
    private void SetPipeOverlay(Material materialInstance)
    {
        materialInstance.shader = transparentPipeShader;
        materialInstance.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        materialInstance.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        materialInstance.SetInt("_ZWrite", 0);
        materialInstance.DisableKeyword("_ALPHATEST_ON");
        materialInstance.EnableKeyword("_ALPHABLEND_ON");
        materialInstance.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        materialInstance.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        materialInstance.SetOverrideTag("RenderType", "Transparent");
    }

    /// <summary>
    /// Same blend, depth and tag settings as SetPipeOverlay, but it keeps the material's existing
    /// shader instead of switching to the transparent pipe shader.
    /// </summary>
    private void SetFadedOverlay(Material materialInstance)
    {
        materialInstance.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        materialInstance.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        materialInstance.SetInt("_ZWrite", 0);
        materialInstance.DisableKeyword("_ALPHATEST_ON");
        materialInstance.EnableKeyword("_ALPHABLEND_ON");
        materialInstance.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        materialInstance.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        materialInstance.SetOverrideTag("RenderType", "Transparent");
    }

    /// <summary>
    /// Premultiplied-alpha setup: One and OneMinusSrcAlpha with the _ALPHAPREMULTIPLY_ON keyword.
    /// The depth test is LessEqual, so the material is still hidden behind geometry, and it uses
    /// queue 3000.
    /// </summary>
    private void SetTransparent(Material materialInstance)
    {
        materialInstance.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        materialInstance.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        materialInstance.SetInt("_ZWrite", 0);
        materialInstance.DisableKeyword("_ALPHATEST_ON");
        materialInstance.DisableKeyword("_ALPHABLEND_ON");
        materialInstance.EnableKeyword("_ALPHAPREMULTIPLY_ON");
        materialInstance.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);
        materialInstance.SetOverrideTag("RenderType", "Transparent");
        materialInstance.renderQueue = 3000;
    }

    public Material physicalItemMaterialPrefab;
    /// <summary>
    /// Null until LoadPhysicalItemMaterials first runs. Keys are compared with ItemEqualityComparer
    /// instead of the default equality.
    /// </summary>
    public Dictionary<ItemType, Material> physicalItemMaterials;

    /// <summary>
    /// Can be called repeatedly. Existing materials are reused, and only their texture is refreshed
    /// from the cached item definition, so a reload does not create a second material per item
    /// type. Entries for types no longer in Crafting.physicalItemTypes are left in the dictionary.
    /// </summary>
    public void LoadPhysicalItemMaterials()
    {
        if (physicalItemMaterials == null)
        {
            physicalItemMaterials = new Dictionary<ItemType, Material>(new ItemEqualityComparer());
        }
        foreach (ItemType elementType in Crafting.physicalItemTypes)
        {
            Material material;
            if (!physicalItemMaterials.TryGetValue(elementType, out material))
            {
                material = new Material(physicalItemMaterialPrefab);
            }
            material.mainTexture = Crafting.GetCachedItemDef(elementType).physicalItemTexture;
            physicalItemMaterials[elementType] = material;
        }
    }

    /// <summary>
    /// Texture offset added per second of game time before any tier multiplier. With
    /// BeltAnimationSpeed at 1, a beltSpeed of 0.5 moves a belt texture half a repeat each game
    /// second.
    /// </summary>
    public float beltSpeed;

    [NonSerialized] public Material debugWhite;
    [NonSerialized] public Material debugGrey;
    [NonSerialized] public Material debugYellow;
    [NonSerialized] public Material debugCyan;
    [NonSerialized] public Material debugMagenta;
    [NonSerialized] public Material debugBlue;
    [NonSerialized] public Material debugRed;
    [NonSerialized] public Material debugGreen;
    [NonSerialized] public Material areaOfEffectInactive;
    [NonSerialized] public Material areaOfEffectActive;
    [NonSerialized] public Material areaOfEffectOverlay;
    [NonSerialized] public Material fadedTerrainMaterial;

    /// <summary>
    /// Kept in the range 0 to 1 by the modulo in Update, so they stay small and keep float
    /// precision over long sessions.
    /// </summary>
    private float beltOffset;
    private float beltOffsetCloth;
    private float beltOffsetMagic;
    private float beltOffsetPoweredRail;

    private float manaPipeAnimation;
    private float omniPipeAnimation;
    private float steamPipeAnimation;
    private float waterPipeAnimation;

    void Update()
    {
        // Tracks the largest fade value among the layers refreshed this frame; layers that are not
        // stale do not count.
        float maxPlaneAnimation = 0f;

        // Only update the overlay states when they are marked stale
        if (Menu.Instance.manaLayerState.isMaterialStale)
        {
            Menu.Instance.manaLayerState.isMaterialStale = false;
            float planeAnimation = Menu.Instance.manaLayerState.planeAnimation;
            UpdateMaterialAlpha(planeAnimation, manaPipeOverlay, manaJunctionOverlay);
            UpdateMaterialColorClear(planeAnimation, logicTransparentManaOverlayOn, logicTransparentManaOverlayOff);
            UpdateMaterialColorWhite(planeAnimation, manaOverlaySpriteMaterial, manaLogisticSpriteMaterial);
            maxPlaneAnimation = Mathf.Max(maxPlaneAnimation, planeAnimation);
        }

        if (Menu.Instance.omniLayerState.isMaterialStale)
        {
            Menu.Instance.omniLayerState.isMaterialStale = false;
            float planeAnimation = Menu.Instance.omniLayerState.planeAnimation;
            UpdateMaterialAlpha(planeAnimation, omniJunctionOverlay, omniPipeOverlay);
            UpdateMaterialColorClear(planeAnimation, logicTransparentOmniOverlayOn, logicTransparentOmniOverlayOff);
            UpdateMaterialColorWhite(planeAnimation, omniOverlaySpriteMaterial, omniLogisticSpriteMaterial);
            maxPlaneAnimation = Mathf.Max(maxPlaneAnimation, planeAnimation);
        }

        if (Menu.Instance.steamLayerState.isMaterialStale)
        {
            Menu.Instance.steamLayerState.isMaterialStale = false;
            float planeAnimation = Menu.Instance.steamLayerState.planeAnimation;
            UpdateMaterialAlpha(planeAnimation, steamJunctionOverlay, steamPipeOverlay);
            UpdateMaterialColorClear(planeAnimation, logicTransparentSteamOverlayOn, logicTransparentSteamOverlayOff);
            UpdateMaterialColorWhite(planeAnimation, steamOverlaySpriteMaterial, steamLogisticSpriteMaterial);
            maxPlaneAnimation = Mathf.Max(maxPlaneAnimation, planeAnimation);
        }

        if (Menu.Instance.waterLayerState.isMaterialStale)
        {
            Menu.Instance.waterLayerState.isMaterialStale = false;
            float planeAnimation = Menu.Instance.waterLayerState.planeAnimation;
            UpdateMaterialAlpha(planeAnimation, waterJunctionOverlay, waterPipeOverlay);
            UpdateMaterialColorClear(planeAnimation, logicTransparentWaterOverlayOn, logicTransparentWaterOverlayOff);
            UpdateMaterialColorWhite(planeAnimation, waterOverlaySpriteMaterial, waterLogisticSpriteMaterial);
            maxPlaneAnimation = Mathf.Max(maxPlaneAnimation, planeAnimation);
        }

        if (Menu.Instance.miningLayerState.isMaterialStale)
        {
            Menu.Instance.miningLayerState.isMaterialStale = false;
            float planeAnimation = Menu.Instance.miningLayerState.planeAnimation;
            // Mining path overlays fade to at most 70% opacity, while resource overlays fade
            // fully. For example, planeAnimation 0.5 gives alpha 0.35 and 0.5.
            miningPathOverlay.color = new Color(1f, 1f, 1f, planeAnimation * 0.7f);
            miningResourceOverlay.color = new Color(1f, 1f, 1f, planeAnimation * 1f);
            maxPlaneAnimation = Mathf.Max(maxPlaneAnimation, planeAnimation);
        }

        // The highlight only changes when some refreshed layer has a fade above zero. If every
        // stale layer drops to 0 in one frame, the highlight keeps its previous alpha. For
        // example, mana stale at 0.4 with omni not stale gives highlight alpha 0.4.
        if (maxPlaneAnimation > 0f)
        {
            Color highlightColor = new Color(1f, 1f, 1f, maxPlaneAnimation);
            overlayHighlightMaterial.color = highlightColor;
        }

        // While paused, none of the offsets advance, so pipes and belts freeze in place.
        if (!TimeManager.isPaused)
        {
            // Each pipe type scrolls at twice its AutoMover speed, wrapped into 0 to 1. For
            // example, speed 0.5 and deltaGameTime 0.1 add 0.1, so an offset of 0.95 becomes 1.05
            // % 1 = 0.05.
            manaPipeAnimation = (manaPipeAnimation + TimeManager.deltaGameTime * AutoMover.ManaPipeSpeed * 2f) % 1.0f;
            omniPipeAnimation = (omniPipeAnimation + TimeManager.deltaGameTime * AutoMover.OmniPipeSpeed * 2f) % 1.0f;
            waterPipeAnimation = (waterPipeAnimation + TimeManager.deltaGameTime * AutoMover.WaterPipeSpeed * 2f) % 1.0f;
            steamPipeAnimation = (steamPipeAnimation + TimeManager.deltaGameTime * AutoMover.SteamPipeSpeed * 2f) % 1.0f;
            
            // The opaque and overlay materials of one pipe type get the same offset, so switching
            // a renderer between them keeps the flow in step.
            manaPipe.SetFloat(animationIdEmissionOffset, manaPipeAnimation);
            manaPipeOverlay.SetFloat(animationIdEmissionOffset, manaPipeAnimation);
            omniPipeOverlay.SetFloat(animationIdEmissionOffset, omniPipeAnimation);
            omniPipe.SetFloat(animationIdEmissionOffset, omniPipeAnimation);
            waterPipeOverlay.SetFloat(animationIdEmissionOffset, waterPipeAnimation);
            waterPipe.SetFloat(animationIdEmissionOffset, waterPipeAnimation);
            steamPipeOverlay.SetFloat(animationIdEmissionOffset, steamPipeAnimation);
            steamPipe.SetFloat(animationIdEmissionOffset, steamPipeAnimation);


            // A BeltAnimationSpeed of 0 leaves every belt and rail offset unchanged. A value of 1
            // moves all tiers at beltSpeed, and any other positive value gives each tier its own
            // multiplier.
            if (Preferences.BeltAnimationSpeed > 0)
            {
                if (Preferences.BeltAnimationSpeed == 1)
                {
                    beltOffset =                (beltOffset + TimeManager.deltaGameTime * beltSpeed)                  % 1.0f;
                    beltOffsetCloth =           (beltOffsetCloth + TimeManager.deltaGameTime * beltSpeed)             % 1.0f;
                    beltOffsetMagic =           (beltOffsetMagic + TimeManager.deltaGameTime * beltSpeed)             % 1.0f;
                    beltOffsetPoweredRail =     (beltOffsetPoweredRail + TimeManager.deltaGameTime * beltSpeed)       % 1.0f;
                }
                else
                {
                    // Tier multipliers: metal x2, cloth x1, magic x4, powered rail x1. With
                    // beltSpeed 0.5 and deltaGameTime 0.1, this adds 0.1, 0.05, 0.2 and 0.05.
                    beltOffset =                (beltOffset + TimeManager.deltaGameTime * beltSpeed * 2)                % 1.0f;
                    beltOffsetCloth =           (beltOffsetCloth + TimeManager.deltaGameTime * beltSpeed * 1)           % 1.0f;
                    beltOffsetMagic =           (beltOffsetMagic + TimeManager.deltaGameTime * beltSpeed * 4)           % 1.0f;
                    beltOffsetPoweredRail =     (beltOffsetPoweredRail + TimeManager.deltaGameTime * beltSpeed * 1)     % 1.0f;
                }

                // Only the offset is changed, not the scale, so the inverted clones keep their -1
                // V scale while sharing the normal belt's offset.
                beltMaterialInstance.                       SetTextureOffset("_MainTex", new Vector2(0, beltOffset));
                beltMaterialInstanceInverted.               SetTextureOffset("_MainTex", new Vector2(0, beltOffset));
                beltClothMaterialInstance.                  SetTextureOffset("_MainTex", new Vector2(0, beltOffsetCloth));
                beltClothMaterialInstanceInverted.          SetTextureOffset("_MainTex", new Vector2(0, beltOffsetCloth));
                beltMagicMaterialInstance.                  SetTextureOffset("_MainTex", new Vector2(0, beltOffsetMagic));
                beltMagicMaterialInstanceInverted.          SetTextureOffset("_MainTex", new Vector2(0, beltOffsetMagic));
                poweredRailChainMaterialInstanceMoving.     SetTextureOffset("_MainTex", new Vector2(0, beltOffsetPoweredRail));
            }
        }
    }

    /// <summary>
    /// Writes the same _Alpha value to each material passed in; an empty list does nothing.
    /// </summary>
    void UpdateMaterialAlpha(float animationValue, params Material[] materials)
    {
        foreach (Material material in materials)
        {
            material.SetFloat("_Alpha", animationValue);
        }
    }

    /// <summary>
    /// Sets each material to white, with the fade value as its alpha.
    /// </summary>
    void UpdateMaterialColorWhite(float animationValue, params Material[] materials)
    {
        Color lerpedColor = new Color(1f, 1f, 1f, animationValue);
        foreach (Material material in materials)
        {
            material.color = lerpedColor;
        }
    }

    /// <summary>
    /// Color.Lerp blends each channel from transparent black toward the On color. At 0.5, every
    /// channel, alpha included, is half the On color's value. Update passes both the On and Off
    /// material of a layer, so after a refresh both carry this same color.
    /// </summary>
    void UpdateMaterialColorClear(float animationValue, params Material[] materials)
    {
        Color lerpedColor = Color.Lerp(Color.clear, ColorManager.logicTransparentOn, animationValue);
        foreach (Material material in materials)
        {
            material.color = lerpedColor;
        }
    }

    /// <summary>
    /// Picks which layer's pipes to invert, in priority order: an active overlay view from Menu,
    /// then the overlay layer of the structure type held on the cursor (if it has one), then the
    /// pipe under the cursor. It returns None when none of these apply.
    /// </summary>
    StructureOverlayLayer GetCurrentInvertedLayer()
    {
        if (Menu.Instance.IsInOverlayState())
        {
            return Menu.Instance.OverlayState();
        }
        if (CustomCursor.Instance.cursorStructureType != StructureType.None)
        {
            StructureOverlayLayer layer = Data.GetStructureDefDefault(CustomCursor.Instance.cursorStructureType).overlayLayer;
            if (layer != StructureOverlayLayer.None)
            {
                return layer;
            }
        }
        {
            // The "as" cast yields null for a missing path structure or one that is not a
            // PipePath, so either case falls through to None.
            PipePath pathStructure = CustomCursor.Instance.highlightedTarget.pathStructure as PipePath;
            if (pathStructure != null)
            {
                return Data.GetStructureDefDefault(pathStructure.type).overlayLayer;
            }
        }
        return StructureOverlayLayer.None;
    }

    /// <summary>
    /// Meant to be called whenever the cursor or overlay state may have changed. It is cheap when
    /// nothing changes, because TryAssignInvertedLayer returns without work if the layer is the
    /// same.
    /// </summary>
    public void CalcInvertedPipes()
    {
        StructureOverlayLayer layerToInvert = GetCurrentInvertedLayer();
        TryAssignInvertedLayer(layerToInvert);
    }

    // This sets the currently inverted layer to only the assigned layer.
    public void TryAssignInvertedLayer(StructureOverlayLayer layerToInvert)
    {
        // Reverts the old layer before inverting the new one, so at most one layer's opaque pipes
        // are inverted at a time. Passing None clears the current inversion, and passing the same
        // layer does nothing.
        if (layerToInvert != invertedStructureLayer)
        {
            SetInverted(invertedStructureLayer, false);
            SetInverted(layerToInvert, true);
            invertedStructureLayer = layerToInvert;
        }
    }

    /// <summary>
    /// Inverts the opaque (non-overlay) pipe and junction materials of one layer. These are shared,
    /// so every renderer of that layer flips at once. None is ignored.
    /// </summary>
    private static void SetInverted(StructureOverlayLayer layer, bool state)
    {
        if (layer == StructureOverlayLayer.None)
        {
            return;
        }
        SetInverted(SharedPipeMaterial(layer, false), state);
        SetInverted(SharedPipeJunctionMaterial(layer, false), state);
    }

    /// <summary>
    /// Inverted means front-face culling plus _Invert 1; normal means back-face culling plus
    /// _Invert 0. A null material, such as the lookup result for a layer with no case, is skipped.
    /// </summary>
    private static void SetInverted(Material m, bool state)
    {
        if (null == m)
        {
            return;
        }
        if (state)
        {
            m.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Front);
            m.SetFloat("_Invert", 1f);
        }
        else
        {
            m.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Back);
            m.SetFloat("_Invert", 0f);
        }
    }

    /// <summary>
    /// Any type other than the three conveyor belt kinds leaves the renderer's material unchanged.
    /// </summary>
    public static void AssignToBelt(StructureType type, MeshRenderer r, bool inverted)
    {
        if (type == StructureType.ConveyorBelt)
        {
            r.sharedMaterial = inverted ? instance.beltMaterialInstanceInverted : instance.beltMaterialInstance;
        }
        else if (type == StructureType.ConveyorBeltCloth)
        {
            r.sharedMaterial = inverted ? instance.beltClothMaterialInstanceInverted : instance.beltClothMaterialInstance;
        }
        else if (type == StructureType.ConveyorBeltMagic)
        {
            r.sharedMaterial = inverted ? instance.beltMagicMaterialInstanceInverted : instance.beltMagicMaterialInstance;
        }
    }

    /// <summary>
    /// A powered chain gets the clone whose offset Update scrolls. An unpowered chain gets the
    /// prefab material itself, which Update never moves, so it appears still.
    /// </summary>
    public static void AssignToPoweredRailChain(MeshRenderer r, bool inverted, bool powered)
    {
        r.sharedMaterial = powered ? instance.poweredRailChainMaterialInstanceMoving : instance.poweredRailChainMaterialPrefab;
    }

    public static void AssignToManaIcon(MeshRenderer r, ItemType elementType)
    {
    }

    public static void AssignToOverlayHighlight(MeshRenderer r)
    {
        r.sharedMaterial = instance.overlayHighlightMaterial;
    }

    public static void AssignToDefaultSprite(SpriteRenderer r)
    {
        r.sharedMaterial = instance.defaultSpriteMaterial;
    }

    /// <summary>
    /// Any layer without a case, including None, leaves the renderer's material as it was.
    /// </summary>
    public static void AssignToOverlayMoverSprite(SpriteRenderer r, StructureOverlayLayer layer)
    {
        switch (layer)
        {
            default:
                break;
            case StructureOverlayLayer.Mana:
                r.sharedMaterial = instance.manaOverlaySpriteMaterial;
                break;
            case StructureOverlayLayer.Steam:
                r.sharedMaterial = instance.steamOverlaySpriteMaterial;
                break;
            case StructureOverlayLayer.Omni:
                r.sharedMaterial = instance.omniOverlaySpriteMaterial;
                break;
            case StructureOverlayLayer.Water:
                r.sharedMaterial = instance.waterOverlaySpriteMaterial;
                break;
        }
    }

    /// <summary>
    /// Same mapping as AssignToOverlayMoverSprite, but to the logistic materials at queue 4025.
    /// </summary>
    public static void AssignToOverlayLogisticSprite(SpriteRenderer r, StructureOverlayLayer layer)
    {
        switch (layer)
        {
            default:
                break;
            case StructureOverlayLayer.Mana:
                r.sharedMaterial = instance.manaLogisticSpriteMaterial;
                break;
            case StructureOverlayLayer.Steam:
                r.sharedMaterial = instance.steamLogisticSpriteMaterial;
                break;
            case StructureOverlayLayer.Omni:
                r.sharedMaterial = instance.omniLogisticSpriteMaterial;
                break;
            case StructureOverlayLayer.Water:
                r.sharedMaterial = instance.waterLogisticSpriteMaterial;
                break;
        }
    }

    /// <summary>
    /// Picks the layer's On or Off marker material. Unhandled layers leave the renderer untouched.
    /// </summary>
    public static void AssignToOverlayLogisticState(MeshRenderer r, StructureOverlayLayer layer, bool state)
    {
        switch (layer)
        {
            default:
                break;
            case StructureOverlayLayer.Mana:
                r.sharedMaterial = state ? Instance.logicTransparentManaOverlayOn : Instance.logicTransparentManaOverlayOff;
                break;
            case StructureOverlayLayer.Steam:
                r.sharedMaterial = state ? Instance.logicTransparentSteamOverlayOn : Instance.logicTransparentSteamOverlayOff;
                break;
            case StructureOverlayLayer.Omni:
                r.sharedMaterial = state ? Instance.logicTransparentOmniOverlayOn : Instance.logicTransparentOmniOverlayOff;
                break;
            case StructureOverlayLayer.Water:
                r.sharedMaterial = state ? Instance.logicTransparentWaterOverlayOn : Instance.logicTransparentWaterOverlayOff;
                break;
        }
    }

    /// <summary>
    /// Layer whose opaque pipes are currently inverted. It starts at the enum's default value and
    /// is only changed through TryAssignInvertedLayer.
    /// </summary>
    private StructureOverlayLayer invertedStructureLayer;
    private int animationIdEmissionOffset;

    /// <summary>
    /// Returns the shared junction material for a layer, either the overlay or the opaque version.
    /// Returns null for None or any layer without a case; the callers here check for that.
    /// </summary>
    public static Material SharedPipeJunctionMaterial(StructureOverlayLayer layer, bool useOverlay)
    {
        MaterialManager instance = MaterialManager.instance;
        switch (layer)
        {
            default:
                break;
            case StructureOverlayLayer.Steam:
                return useOverlay ? instance.steamJunctionOverlay : instance.steamJunction;
            case StructureOverlayLayer.Mana:
                return useOverlay ? instance.manaJunctionOverlay : instance.manaJunction;
            case StructureOverlayLayer.Omni:
                return useOverlay ? instance.omniJunctionOverlay : instance.omniJunction;
            case StructureOverlayLayer.Water:
                return useOverlay ? instance.waterJunctionOverlay : instance.waterJunction;
        }
        return null;
    }

    /// <summary>
    /// Returns the pipe counterpart of SharedPipeJunctionMaterial, with the same null result for
    /// unhandled layers.
    /// </summary>
    public static Material SharedPipeMaterial(StructureOverlayLayer layer, bool useOverlay)
    {
        MaterialManager instance = MaterialManager.instance;
        switch (layer)
        {
            default:
                break;
            case StructureOverlayLayer.Steam:
                return useOverlay ? instance.steamPipeOverlay : instance.steamPipe;
            case StructureOverlayLayer.Mana:
                return useOverlay ? instance.manaPipeOverlay : instance.manaPipe;
            case StructureOverlayLayer.Omni:
                return useOverlay ? instance.omniPipeOverlay : instance.omniPipe;
            case StructureOverlayLayer.Water:
                return useOverlay ? instance.waterPipeOverlay : instance.waterPipe;
        }
        return null;
    }

    /// <summary>
    /// Returns early when useCameras is set or the renderer is null. If the layer has no material,
    /// the renderer keeps its current one instead of being cleared.
    /// </summary>
    public static void AssignToPipe(MeshRenderer r, bool useOverlay, StructureOverlayLayer layer)
    {
        if (MaterialManager.useCameras || null == r)
        {
            return;
        }
        Material m = SharedPipeMaterial(layer, useOverlay);
        if (null != m)
        {
            r.sharedMaterial = m;
        }
    }

    public static void AssignToPipeJunction(MeshRenderer r, bool useOverlay, StructureOverlayLayer layer)
    {
        if (MaterialManager.useCameras || null == r)
        {
            return;
        }
        Material m = SharedPipeJunctionMaterial(layer, useOverlay);
        if (null != m)
        {
            r.sharedMaterial = m;
        }
    }

    /// <summary>
    /// Overlay selection cubes use the queue 4030, always-visible clone; other selection cubes use
    /// the default clone.
    /// </summary>
    public static void AssignToBlockSelect(Renderer r, bool isOverlay)
    {
        if (isOverlay)
        {
            r.sharedMaterial = instance.groupSelectionCubeOverlay;
        }
        else
        {
            r.sharedMaterial = instance.groupSelectionCubeDefault;
        }
    }

    /// <summary>
    /// Same guards as the pipe assigners: skipped when useCameras is set, and a null renderer is
    /// ignored.
    /// </summary>
    public static void AssignToMiningPath(Renderer r)
    {
        if (MaterialManager.useCameras)
        {
            return;
        }
        if (null != r) r.sharedMaterial = instance.miningPathOverlay;
    }

    public static void AssignToMiningResource(Renderer r)
    {
        if (MaterialManager.useCameras)
        {
            return;
        }
        if (null != r) r.sharedMaterial = instance.miningResourceOverlay;
    }

    /// <summary>
    /// Input and Output highlights reuse the access materials. Any type not listed here, including
    /// one added to HighlightType later, falls through to previewTileValid.
    /// </summary>
    public static Material MaterialForHighlightType(HighlightType type)
    {
        if (type == HighlightType.Glowing)
        {
            return instance.previewTileGlowing;
        }
        else if (type == HighlightType.Hydrated)
        {
            return instance.previewTileHydrated;
        }
        else if (type == HighlightType.Solid)
        {
            return instance.previewTileSolid;
        }
        else if (type == HighlightType.Input)
        {
            return instance.accessIn;
        }
        else if (type == HighlightType.Output)
        {
            return instance.accessOut;
        }
        else if (type == HighlightType.Overlay)
        {
            return instance.previewTileOverlay;
        }
        else
        {
            return instance.previewTileValid;
        }
    }

    /// <summary>
    /// Anything that is neither In nor Out gets the combined In/Out material.
    /// </summary>
    public static Material MaterialForAccess(AccessType type)
    {
        if (type == AccessType.In)
        {
            return instance.accessIn;
        }
        else if (type == AccessType.Out)
        {
            return instance.accessOut;
        }
        else
        {
            return instance.accessInOut;
        }
    }

    public void AssignGridPlaneMaterial(MeshRenderer r)
    {
        r.sharedMaterial = gridPlaneMaterialInstance;
    }

    /// <summary>
    /// p drives both the shader's _MainAlpha and the alpha argument of the dark grey tint. For
    /// example, p 0.5 passes 95 as the alpha to ColorFromRGBA.
    /// </summary>
    public void SetGridPlaneMaterialAnimation(float p)
    {
        gridPlaneMaterialInstance.SetFloat("_MainAlpha", p);
        gridPlaneMaterialInstance.color = ColorManager.ColorFromRGBA(30f, 30f, 30f, p * 190f);
    }

    /// <summary>
    /// Destroys the per-item materials and the clones made in Awake. Prefab materials assigned in
    /// the inspector are not destroyed here.
    /// </summary>
    void OnDisable()
    {
        if (physicalItemMaterials != null)
        {
            foreach (var kvp in physicalItemMaterials)
            {
                Destroy(kvp.Value);
            }
        }

        Destroy(manaJunction);
        Destroy(manaJunctionOverlay);
        Destroy(manaPipe);
        Destroy(manaPipeOverlay);
        Destroy(omniJunction);
        Destroy(omniJunctionOverlay);
        Destroy(omniPipe);
        Destroy(omniPipeOverlay);
        Destroy(manaOverlaySpriteMaterial);
        Destroy(omniOverlaySpriteMaterial);
        Destroy(steamOverlaySpriteMaterial);
        Destroy(waterOverlaySpriteMaterial);
        Destroy(manaLogisticSpriteMaterial);
        Destroy(omniLogisticSpriteMaterial);
        Destroy(steamLogisticSpriteMaterial);
        Destroy(waterLogisticSpriteMaterial);
        Destroy(overlayHighlightMaterial);
        Destroy(waterJunction);
        Destroy(waterJunctionOverlay);
        Destroy(waterPipe);
        Destroy(waterPipeOverlay);
        Destroy(steamJunction);
        Destroy(steamJunctionOverlay);
        Destroy(steamPipe);
        Destroy(steamPipeOverlay);
        Destroy(miningPathOverlay);

        Destroy(previewTileGlowing);
        Destroy(previewTileHydrated);
        Destroy(previewTileOverlay);

        Destroy(gridPlaneMaterialInstance);
        Destroy(debugBlue);
        Destroy(debugCyan);
        Destroy(debugGreen);
        Destroy(debugGrey);
        Destroy(debugMagenta);
        Destroy(debugRed);
        Destroy(debugWhite);
        Destroy(debugYellow);

        Destroy(beltMaterialInstance);
        Destroy(beltMaterialInstanceInverted);
        Destroy(beltClothMaterialInstance);
        Destroy(beltClothMaterialInstanceInverted);
        Destroy(beltMagicMaterialInstance);
        Destroy(beltMagicMaterialInstanceInverted);
        Destroy(poweredRailChainMaterialInstanceMoving);

        Destroy(logicTransparentOn);
        Destroy(logicTransparentOff);

        Destroy(logicTransparentManaOverlayOn);
        Destroy(logicTransparentManaOverlayOff);
        Destroy(logicTransparentOmniOverlayOn);
        Destroy(logicTransparentOmniOverlayOff);
        Destroy(logicTransparentSteamOverlayOn);
        Destroy(logicTransparentSteamOverlayOff);
        Destroy(logicTransparentWaterOverlayOn);
        Destroy(logicTransparentWaterOverlayOff);

        Destroy(areaOfEffectInactive);
        Destroy(areaOfEffectActive);
        Destroy(areaOfEffectOverlay);
        Destroy(fadedTerrainMaterial);

        Destroy(groupSelectionCubeDefault);
        Destroy(groupSelectionCubeOverlay);
    }
}
