/*
 * Holds prefab and texture references assigned in the Unity inspector and serves them through a
 * static singleton. Awake, or AwakeFromEditor, sets that singleton. LoadItemPrefabs must run after
 * it, and after Data.Instance.defaultItemDefs is filled, because it builds the object pools for
 * physical item renders from those definitions. PooledItemRender then takes a render from one of
 * three pools, chosen by item type: the package pool, a per-type pool when PrefabForPhysicalItem
 * yields a prefab, or the generic pool. SubPathPrefab maps a path structure type and a piece shape
 * to the prefab that draws that piece.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabManager : MonoBehaviour
{
    #region Properties

    /// <summary>
    /// Single prefab references and the lists below are plain inspector slots; nothing in this
    /// class checks them, so an unassigned slot simply reaches callers as null.
    /// </summary>
    public GameObject groundRender;
    public GameObject oneWayBlock;
    public GameObject logicPlanePrefab;
    public GameObject waterPlanePrefab;

    public GameObject harvester;
    public GameObject person;
    public GameObject wagon;
    public GameObject railCart;
    public GameObject steamTrainEngine;
    public GameObject fishingBoat;
    public GameObject caravan;
    public GameObject cargoBoat;

    public GameObject blockScaffold;

    [Header("Item Sources")]
    public List<GameObject> trees;
    public List<GameObject> appleTrees;
    public List<GameObject> pearTrees;
    public List<GameObject> growingFruitTrees;
    public List<GameObject> growingGrain;
    public List<GameObject> growingHerbs;
    public List<GameObject> growingBushes;
    public List<GameObject> growingTomatoes;
    public List<GameObject> sugarcane;

    public List<GameObject> fishSpawners;
    public List<GameObject> rockRenders;
    public List<GameObject> grainRenders;
    public List<GameObject> herbRenders;
    public List<GameObject> berryRenders;
    public List<GameObject> carrotRenders;
    public List<GameObject> potatoRenders;
    public List<GameObject> tomatoRenders;
    public List<GameObject> cottonRenders;
    public List<GameObject> cactusFruitRenders;
    public List<GameObject> dragonFruitRenders;
    public List<GameObject> ironRenders;
    public List<GameObject> coalRenders;
    public List<GameObject> goldRenders;
    public List<GameObject> manaRenders;
    public List<GameObject> gemRedRenders;
    public List<GameObject> gemOrangeRenders;
    public List<GameObject> gemYellowRenders;
    public List<GameObject> gemGreenRenders;
    public List<GameObject> gemAquaRenders;
    public List<GameObject> gemBlueRenders;
    public List<GameObject> gemPurpleRenders;
    public List<GameObject> gemPinkRenders;
    public GameObject genericItemSource;
    public GameObject miningSpriteRender;
    public GameObject omniPlanterStone;
    public GameObject omniPlanterCoal;
    public GameObject omniPlanterIronOre;

    public List<GameObject> terrainTreeRenders;
    public List<GameObject> terrainRockRenders;
    public List<GameObject> terrainGrainRenders;
    public List<GameObject> terrainCoalRenders;

    public GameObject detailApples;
    public GameObject detailPears;
    public GameObject detailBerries;
    public GameObject detailTomatoes;
    public GameObject detailCotton;
    public GameObject detailHerbs;
    public GameObject detailGoldOre;

    [Header("Terrain")]
    public List<Texture2D> grassTexturePrefabs;
    public List<Texture2D> terrainSplatTextures;

    [Header("Physical Items")]
    public GameObject genericPhysicalItem;
    public GameObject itemGrain;
    public GameObject itemPackage;
    public GameObject itemPlank;
    public GameObject itemStone;
    public GameObject itemStoneRed;
    public GameObject itemStoneYellow;
    public GameObject itemStoneAqua;
    public GameObject itemStonePurple;
    public GameObject itemIronOre;
    public GameObject itemGoldOre;
    public GameObject itemCoal;
    public GameObject itemStoneSlab;
    public GameObject itemWaterBucket;
    public GameObject itemWood;

    [Header("Structures")]
    public GameObject railPathStraight;
    public GameObject railPathCorner;
    public GameObject railPathRamp;
    public GameObject railPathRampSteep;
    public GameObject railPoweredPathStraight;
    public GameObject railPoweredPathCorner;
    public GameObject railPoweredPathRamp;
    public GameObject railPoweredPathRampSteep;
    public GameObject railMagicPathStraight;
    public GameObject railMagicPathCorner;
    public GameObject railMagicPathRamp;
    public GameObject railMagicPathRampSteep;
    public GameObject chutePathStraight;
    public GameObject chutePathCorner;
    public GameObject chutePathRamp;
    public GameObject chutePathRampSteep;
    public GameObject beltPathStraight;
    public GameObject beltPathRamp;
    public GameObject beltPathRampSteep;
    public GameObject steamPipeRender;
    public GameObject waterPipeRender;
    public GameObject manaPipeBase;
    public GameObject manaPipePathStraight;
    public GameObject manaProducer;
    public GameObject manaConsumer;
    public GameObject manaInfuser;
    public GameObject manaDiffuser;
    public GameObject manaCollector;
    public GameObject waterDuct;
    public GameObject waterWheel;
    public GameObject undefinedStructure;

    [Header("Buildings")]
    public GameObject bakery;
    public GameObject barn;
    public GameObject baseBuilding;
    public GameObject construction;
    public GameObject crate;
    public GameObject crusher;
    public GameObject diffuser;
    public GameObject enchanter;
    public GameObject extractor;
    public GameObject farmPrefab;
    public GameObject fancyFoods;
    public GameObject fishery;
    public GameObject foresterPrefab;
    public GameObject foundry;
    public GameObject generalGoodsStore;
    public GameObject enchantedForge;
    public GameObject hospital;
    public GameObject housePrefab;
    public GameObject incinerator;
    public GameObject infuser;
    public GameObject lumberMillPrefab;
    public GameObject market;
    public GameObject machineShop;
    public GameObject mill;
    public GameObject mine;
    public GameObject packager;
    public GameObject powerGear;
    public GameObject railDepot;
    public GameObject recharger;
    public GameObject school;
    public GameObject silo;
    public GameObject specialtyGoodsStore;
    public GameObject steamPowerPlant;
    public GameObject sheepPasturePrefab;
    public GameObject stockpile;
    public GameObject stoneMason;
    public GameObject teleporter;
    public GameObject tradingPost;
    public GameObject well;
    public GameObject garage;
    public GameObject voidBuilding;
    public GameObject workshop;
    public GameObject zipLine;
    public GameObject fireTemple;
    public GameObject waterTemple;
    public GameObject airTemple;
    public GameObject earthTemple;
    public GameObject omniTemple;
    public GameObject fireShrine;
    public GameObject waterShrine;
    public GameObject airShrine;
    public GameObject earthShrine;
    public GameObject waterPump;
    public GameObject houseRender1;
    public GameObject houseRender2;
    public GameObject houseRender3;
    public GameObject houseRender4;
    public GameObject houseRender5;

    [Header("Utility / Interface")]
    public GameObject cursorPreviewPrefab;
    public GameObject railPreviewPrefab;
    public GameObject blockPreviewPrefab;
    public GameObject movePreviewPrefab;
    public GameObject pathIndicator;
    public GameObject agentObstructionOutline;
    public GameObject oneWayPreviewPrefab;
    public GameObject navDataDebugPrefab;
    public GameObject exchangeIndicator;
    public GameObject itemTargetTrigger;
    public GameObject accessPointIndicator;
    public GameObject roadPreview;
    public GameObject buildTerrainPreview;
    public GameObject agentDebug;
    public GameObject terrainRevealTrigger;
    public GameObject debugTextMeshPrefab;
    public GameObject tempOutlinePrefab;
    public GameObject pipePlanePrefab;
    public GameObject groupSelectionCube;
    public GameObject columnSelectionCube;
    /// <summary>
    /// Typed as the ConsumptionItemIcon component rather than GameObject, so callers get the
    /// component directly without a GetComponent call.
    /// </summary>
    public ConsumptionItemIcon consumptionItemIcon;
    public GameObject stoneBoulder;
    public GameObject ironBoulder;
    public GameObject manaBoulder;
    public GameObject flourBoulder;
    public GameObject animalFeedBoulder;
    public GameObject physicalItemMover;
    public GameObject manaPipeItem;

    [Header("Effects")]
    public GameObject logicTransmissionParticles;
    public GameObject logicTransmissionEffect;
    public GameObject previewLinePrefab;
    public GameObject environmentalHighlight;
    public GameObject regenerateResourcesEffect;
    public GameObject squareBurstEffect;
    public GameObject areaOfEffectPrefab;
    public GameObject areaOfEffectCubePrefab;
    public GameObject targetingBurstEffect;
    public GameObject blinkingTile;

    /// <summary>
    /// Null until LoadItemPrefabs runs. It is built with ItemEqualityComparer, so key matching uses
    /// that comparer rather than the default enum comparison.
    /// </summary>
    public Dictionary<ItemType, DynamicPool<PhysicalItemRender>> specifiedPhysicalItemPools;

    /// <summary>
    /// Shared by every package item type; PooledItemRender loads the unpacked contents into each
    /// render it hands out instead of keeping one pool per package type.
    /// </summary>
    public DynamicPool<PhysicalItemRender> packagePool;
    /// <summary>
    /// Fallback pool for item types that have no dedicated prefab; its renders are configured per
    /// use through LoadItem.
    /// </summary>
    public DynamicPool<PhysicalItemRender> genericPhysicalItemPool;

    #endregion

    #region Static Properties

    /// <summary>
    /// Set by whichever PrefabManager last ran Awake or AwakeFromEditor; stays null until then, and
    /// every static function here dereferences it.
    /// </summary>
    private static PrefabManager instance;
    public static PrefabManager Instance { get { return instance; } }

    #endregion

    #region Lifecycle

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Has the same effect as Awake but can be called directly, so Instance can be set where Unity
    /// has not run Awake.
    /// </summary>
    public void AwakeFromEditor()
    {
        instance = this;
    }

    /// <summary>
    /// Reads fields through Instance rather than this, so the singleton must already point at this
    /// object or the pools are built from another manager's prefabs. Each pool is created with the
    /// same prefab-specific arguments pattern as the two fixed pools.
    /// </summary>
    public void LoadItemPrefabs()
    {
        // A fresh dictionary on every call, so calling this again drops the previous per-type
        // pools rather than adding to them.
        specifiedPhysicalItemPools = new Dictionary<ItemType, DynamicPool<PhysicalItemRender>>(new ItemEqualityComparer());

        packagePool = new DynamicPool<PhysicalItemRender>(Instance.itemPackage, 5, null, WorldEntity.OutlineExcludeLayer);
        genericPhysicalItemPool = new DynamicPool<PhysicalItemRender>(Instance.genericPhysicalItem, 5, null, WorldEntity.OutlineExcludeLayer);

        // Only item types present in the default definitions get a dedicated pool; a type missing
        // from them gets no entry even if PrefabForPhysicalItem has a prefab for it.
        foreach (KeyValuePair<ItemType, ItemDef> itemDef in Data.Instance.defaultItemDefs)
        {
            ItemType itemType = itemDef.Key;
            GameObject prefab = PrefabForPhysicalItem(itemType);

            // Types whose prefab is null get no entry and are served later from the generic pool.
            if (null != prefab)
            {
                DynamicPool<PhysicalItemRender> itemRenderPool = new DynamicPool<PhysicalItemRender>(
                    prefab,
                    5,
                    null,
                    WorldEntity.OutlineExcludeLayer);

                // Indexer assignment rather than Add, so a repeated key replaces the earlier pool
                // instead of throwing.
                specifiedPhysicalItemPools[itemType] = itemRenderPool;
            }
        }
    }

    #endregion
    
    #region Static Functions

    /// <summary>
    /// Requires LoadItemPrefabs to have run, since all three pools are read from the singleton.
    /// Each branch sets parentPool so the render knows which pool to go back to. Example: Stone
    /// maps to itemStone in PrefabForPhysicalItem, so it comes from its own pool with no LoadItem
    /// call, because the prefab is already specific. A type hitting the switch default goes to the
    /// generic pool and is given its type through LoadItem.
    /// </summary>
    public static PhysicalItemRender PooledItemRender(ItemType type)
    {
        // Checked first, so package types never reach the per-type lookup even though
        // PrefabForPhysicalItem also returns a prefab for them.
        if (Item.IsPackage(type))
        {
            PhysicalItemRender packageRender = instance.packagePool.PooledObject();
            packageRender.parentPool = instance.packagePool;
            // The render is loaded with the unpacked item type, not the package type itself.
            packageRender.LoadItem(Item.UnpackedItem(type));
            return packageRender;
        }
        else if (null != PrefabForPhysicalItem(type))
        {
            DynamicPool<PhysicalItemRender> pool = instance.specifiedPhysicalItemPools[type];

            PhysicalItemRender specifiedRender = pool.PooledObject();
            specifiedRender.parentPool = pool;

            return specifiedRender;
        }
        else
        {
            PhysicalItemRender genericRender = instance.genericPhysicalItemPool.PooledObject();
            genericRender.parentPool = instance.genericPhysicalItemPool;
            genericRender.LoadItem(type);
            return genericRender;
        }
    }

    /// <summary>
    /// Returns the dedicated render prefab for an item type, or null when the type should use the
    /// generic render. Only package types and the twelve types in the switch can get a prefab, and
    /// even those yield null if the inspector slot is empty.
    /// </summary>
    public static GameObject PrefabForPhysicalItem(ItemType type)
    {
        // Tested before the debug flag, so packages keep the package prefab even while icon
        // testing is on.
        if (Item.IsPackage(type))
        {
            return instance.itemPackage;
        }
        else if(DebugCommands.isTestingIcons)
        {
            return null;
        }
        else
        {
            switch (type)
            {
                case ItemType.Stone:
                    return Instance.itemStone;

                case ItemType.Coal:
                    return Instance.itemCoal;

                case ItemType.IronOre:
                    return Instance.itemIronOre;

                case ItemType.GoldOre:
                    return Instance.itemGoldOre;

                case ItemType.Grain:
                    return Instance.itemGrain;

                case ItemType.StoneSlab:
                    return Instance.itemStoneSlab;

                case ItemType.Plank:
                    return Instance.itemPlank;

                case ItemType.Wood:
                    return Instance.itemWood;

                // Only four gem colours have dedicated stone prefabs; any other gem type falls to
                // the default case and returns null.
                case ItemType.GemRed:
                    return Instance.itemStoneRed;

                case ItemType.GemYellow:
                    return Instance.itemStoneYellow;

                case ItemType.GemAqua:
                    return Instance.itemStoneAqua;

                case ItemType.GemPurple:
                    return Instance.itemStonePurple;

                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Returns null for any structure type or shape without a dedicated piece, so callers must
    /// handle null. Example: StructureType.Rail with AutoPathType.Corner returns railPathCorner,
    /// while a conveyor belt with Corner returns null because the belt branch has no corner case.
    /// </summary>
    public static GameObject SubPathPrefab(StructureType pathStructure, AutoPathType autoPathType)
    {
        // The pipe branches ignore autoPathType entirely and return one prefab for every shape.
        // Mana and omni pipes share the same straight mana piece.
        if (pathStructure == StructureType.ManaPipe)
        {
            return instance.manaPipePathStraight;
        }
        else if(pathStructure == StructureType.OmniPipe)
        {
            return instance.manaPipePathStraight;
        }
        else if (pathStructure == StructureType.SteamPipe)
        {
            return instance.steamPipeRender;
        }
        else if (pathStructure == StructureType.WaterPipe)
        {
            return instance.waterPipeRender;
        }
        else if(pathStructure == StructureType.Rail)
        {
            // The three rail families each accept the same four shapes; any other AutoPathType
            // value returns null.
            switch (autoPathType)
            {
                case AutoPathType.Straight:
                    return instance.railPathStraight;

                case AutoPathType.Corner:
                    return instance.railPathCorner;

                case AutoPathType.Ramp:
                    return instance.railPathRamp;

                case AutoPathType.SteepRamp:
                    return instance.railPathRampSteep;

                default:
                    return null;
            }
        }
        else if (pathStructure == StructureType.RailPowered)
        {
            switch (autoPathType)
            {
                case AutoPathType.Straight:
                    return instance.railPoweredPathStraight;

                case AutoPathType.Corner:
                    return instance.railPoweredPathCorner;

                case AutoPathType.Ramp:
                    return instance.railPoweredPathRamp;

                case AutoPathType.SteepRamp:
                    return instance.railPoweredPathRampSteep;

                default:
                    return null;
            }
        }
        else if (pathStructure == StructureType.RailMagic)
        {
            switch (autoPathType)
            {
                case AutoPathType.Straight:
                    return instance.railMagicPathStraight;

                case AutoPathType.Corner:
                    return instance.railMagicPathCorner;

                case AutoPathType.Ramp:
                    return instance.railMagicPathRamp;

                case AutoPathType.SteepRamp:
                    return instance.railMagicPathRampSteep;

                default:
                    return null;
            }
        }

        else if (Structure.IsConveyorBelt(pathStructure))
        {
            switch (autoPathType)
            {
                case AutoPathType.Straight:
                    return instance.beltPathStraight;

                case AutoPathType.Ramp:
                    return instance.beltPathRamp;

                case AutoPathType.SteepRamp:
                    return instance.beltPathRampSteep;

                default:
                    return null;
            }
        }
        else if (pathStructure == StructureType.Chute)
        {
            switch (autoPathType)
            {
                case AutoPathType.Straight:
                    return instance.chutePathStraight;

                case AutoPathType.Corner:
                    return instance.chutePathCorner;

                case AutoPathType.Ramp:
                    return instance.chutePathRamp;

                case AutoPathType.SteepRamp:
                    return instance.chutePathRampSteep;

                default:
                    return null;
            }
        }
        else
        {
            return null;
        }
    }

    #endregion
}
