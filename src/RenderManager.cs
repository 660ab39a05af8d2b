/*
 * Single scene component that decides what the world draws. It keeps a set of public switches and
 * compares each against its last applied copy every Update. On a change it walks the relevant
 * buildings, structures, resources, agents or terrain and turns their GameObjects or components on
 * or off. Init builds the keyed collections of MeshInstancers from the mesh defs and structure
 * prefabs, and Update then calls Render each frame to have those instancers draw according to the
 * instancing switches. Other code fetches instancers through the lookup methods, which choose
 * among variants by grid position, while Reset and OnDisable tear the instancers down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

// A Manager to control what is rendered and how. Exists as a single instance in the scene.
public class RenderManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and returned by Instance; a second copy in the scene would overwrite it with
    /// whichever Awake runs last.
    /// </summary>
    static RenderManager _instance;

    // Last applied values of the switches below
    bool _hideTerrain;
    bool _hideBuildings;
    bool _hideResources;
    bool _hideStructures;
    bool _hideScaffolds;
    bool _hideStairs;
    bool _hideRails;
    bool _hideBridges;
    bool _hideBelts;
    bool _hideChutes;
    bool _hideRoads;
    bool _hideLogistic;
    bool _hideConveyors;
    bool _hidePlanters;
    bool _hideStone;
    bool _hideComputational;
    bool _hideLampLights;
    bool _hideRailCarts;
    bool _hideManaPipes;
    bool _hideFish;
    bool _hideTrees;
    bool _hideMinerals;
    bool _hideMana;
    bool _hideAgents;
    bool _hideWorkers;
    bool _hideWagons;
    bool _hideManaPipeItems;
    bool _useResourceLOD;
    bool _useMeshInstancedResources;
    bool _useTerrainShadows;
    bool _useTerrainHighRes;
    /// <summary>
    /// These applied copies start false, so any public switch already true before play is treated
    /// as a change and applied on the first Update; _useMeshInstancing alone is seeded in Init.
    /// </summary>
    bool _useMeshInstancing;

    // User settings for switches. Changes are applied in Update
    public bool hideTerrain;
    public bool hideBuildings;
    public bool hideResources;
    public bool hideFish;
    public bool hideTrees;
    public bool hideMinerals;
    public bool hideMana;
    public bool hideStructures;
    public bool hideScaffolds;
    public bool hideStairs;
    public bool hideRails;
    /// <summary>
    /// Has no applied copy and no Update block; Render reads it directly and only skips the
    /// instanced Grain draw.
    /// </summary>
    public bool hideGrain;
    public bool hideBridges;
    public bool hideBelts;
    public bool hideChutes;
    public bool hideRoads;
    public bool hideLogistic;
    public bool hideComputational;
    public bool hideConveyors;
    public bool hideAgents;        // all agents
    public bool hideWorkers;       // just workers
    public bool hideWagons;       // just wagons
    public bool hidePlanters;
    public bool hideStone;
    public bool hideLampLights;
    public bool hideRailCarts;
    public bool hideManaPipes;
    public bool hideManaPipeItems;
    public bool useResourceLOD;
    /// <summary>
    /// Changing this at runtime makes Update recreate the render of every item source and every
    /// structure.
    /// </summary>
    public bool useMeshInstancing;
    /// <summary>
    /// Resource instancers are drawn only when this and useMeshInstancing are both set.
    /// </summary>
    public bool useMeshInstancedResources;
    /// <summary>
    /// Like the resource switch, it only takes effect together with useMeshInstancing.
    /// </summary>
    public bool useMeshInstancedStructures;
    public bool useTerrainShadows;
    public bool useTerrainHighRes;
    /// <summary>
    /// Grass instancers are drawn on this switch alone, independent of useMeshInstancing.
    /// </summary>
    public bool useInstancedGrass;
    public bool alwaysRecreateInstanceBuffers;
    /// <summary>
    /// Gates the optional detail draws in Render for apple, berry, cotton, herb and pear; the gold
    /// ore detail is drawn without it.
    /// </summary>
    public bool useDetailInstances;
    public ShadowCastingMode shadowMode;

    // Collections of mesh instancers for resources and structures
    private DictionaryList<ItemType, MeshInstancer> resourceInstancers;     // Items in the world (may have many per type)
    private DictionaryList<ItemType, MeshInstancer> resourceDetailInstancers;     // Items in the world (may have many per type)
    Dictionary<StructureType, MeshInstancer> structureInstancers;   // Structures in the world (will have one per type)
    Dictionary<TerrainDetailType, MeshInstancer> detailInstancers;   // Detials in the world (will have one per type)

    // MeshDefs for resources are split into the main instance and and optional detail instance
    public ScriptableMeshDef airStone;      // Air Gem
    public ScriptableMeshDef airStone1;
    public ScriptableMeshDef appleTree;
    public ScriptableMeshDef appleTreeDetail;
    public ScriptableMeshDef berryBush;
    public ScriptableMeshDef berryBushDetail;
    public ScriptableMeshDef coal;
    public ScriptableMeshDef cotton;
    public ScriptableMeshDef cottonDetail;
    public ScriptableMeshDef earthStone;    // Earth Gem
    public ScriptableMeshDef earthStone1;   // Earth Gem
    public ScriptableMeshDef fireStone;     // Fire Gem
    public ScriptableMeshDef fireStone1;    // Fire Gem
    public ScriptableMeshDef goldOre;
    public ScriptableMeshDef goldOreDetail;
    public ScriptableMeshDef grain;
    public ScriptableMeshDef herb;
    public ScriptableMeshDef herbDetail;
    public ScriptableMeshDef ironOre;
    public ScriptableMeshDef mana;
    public ScriptableMeshDef mana1;
    public ScriptableMeshDef pearTree;
    public ScriptableMeshDef pearTreeDetail;
    public ScriptableMeshDef stone;
    public ScriptableMeshDef stone1;
    public ScriptableMeshDef sugar;
    public ScriptableMeshDef tomato;
    public ScriptableMeshDef tree;  // One of many while resource
    public ScriptableMeshDef tree1; // One of many while resource
    public ScriptableMeshDef waterStone;    // Water Gem
    public ScriptableMeshDef waterStone1;   // Water Gem

    /// <summary>
    /// Feeds the only terrain detail instancer, for grass.
    /// </summary>
    public ScriptableMeshDef detailGrass;

    // Keep track of instantiated prefabs for switching back from old rendering
    public HashSet<GameObject> tempRenderObjects;

    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Must run before Reset or OnDisable, and before Render whenever an instancing switch is on,
    /// since these read the collections created here without a null check.
    /// </summary>
    public void Init()
    {
        // Seeding the applied copy keeps the first Update from treating the Inspector value as a
        // change and rebuilding every render.
        _useMeshInstancing = useMeshInstancing;

        resourceInstancers = new DictionaryList<ItemType, MeshInstancer>(new ItemEqualityComparer(), 100);
        resourceDetailInstancers = new DictionaryList<ItemType, MeshInstancer>(new ItemEqualityComparer(), 100);
        structureInstancers = new Dictionary<StructureType, MeshInstancer>( new StructureEqualityComparer() );
        detailInstancers = new Dictionary<TerrainDetailType, MeshInstancer>(new TerrainDetailEqualityComparer());
        tempRenderObjects = new HashSet<GameObject>();

        // Mesh instancing disabled by preference
        if (Preferences.DisableMeshInstancing)
            return;
    
        // Create the full list of MeshInstancers
        AddInstancerForDef( ItemType.Coal, coal );
        AddInstancerForDef( ItemType.Grain, grain );
        AddInstancerForDef( ItemType.IronOre, ironOre );
        AddInstancerForDef( ItemType.Mana, mana );
        AddInstancerForDef( ItemType.Stone, stone );
        AddInstancerForDef( ItemType.Stone, stone1 );
        AddInstancerForDef( ItemType.Sugar, sugar );
        AddInstancerForDef( ItemType.Wood, tree );
        AddInstancerForDef( ItemType.Wood, tree1 );
        AddInstancerForDef( ItemType.GemRed, fireStone );
        AddInstancerForDef( ItemType.GemYellow, airStone );
        AddInstancerForDef( ItemType.GemPurple, earthStone );
        AddInstancerForDef( ItemType.GemAqua, waterStone );
        AddInstancerForDef( ItemType.GemRed, fireStone1 );
        AddInstancerForDef( ItemType.GemYellow, airStone1 );
        AddInstancerForDef( ItemType.GemPurple, earthStone1 );
        AddInstancerForDef( ItemType.GemAqua, waterStone1 );

        // These six types get a main instancer and a detail instancer under the same key, so one
        // item type finds both layers.
        AddInstancerForDef(ItemType.Apple, appleTree);
        AddDetailInstancerForDef(ItemType.Apple, appleTreeDetail);

        AddInstancerForDef(ItemType.Berries, berryBush);
        AddDetailInstancerForDef(ItemType.Berries, berryBushDetail);

        AddInstancerForDef(ItemType.Cotton, cotton);
        AddDetailInstancerForDef(ItemType.Cotton, cottonDetail);

        AddInstancerForDef(ItemType.GoldOre, goldOre);
        AddDetailInstancerForDef(ItemType.GoldOre, goldOreDetail);

        AddInstancerForDef(ItemType.Herb, herb);
        AddDetailInstancerForDef(ItemType.Herb, herbDetail);

        AddInstancerForDef(ItemType.Pear, pearTree);
        AddDetailInstancerForDef(ItemType.Pear, pearTreeDetail);

        // Structure instancers take mesh and texture from each type's default prefab rather than
        // from a mesh def.
        AddInstancerForDef(StructureType.SupportWalkable);
        AddInstancerForDef(StructureType.StoneArch);
        AddInstancerForDef(StructureType.StoneWall);
        AddInstancerForDef(StructureType.SupportHalf);
        AddInstancerForDef(StructureType.PillarScaffold);
        AddInstancerForDef(StructureType.PillarScaffoldStone);
        AddInstancerForDef(StructureType.HalfSupportRamp);
        AddInstancerForDef(StructureType.WoodBench);
        AddInstancerForDef(StructureType.StoneBench);
        AddInstancerForDef(StructureType.PottedPlant);
        AddInstancerForDef(StructureType.FlowerPlanterRect);
        AddInstancerForDef(StructureType.SignPost);

        AddInstancerForDef( TerrainDetailType.Grass, detailGrass );
    }

    /// <summary>
    /// Terrain details use RandomWind rotation, while item sources use SpecifiedWind; material
    /// properties from the def are applied before the instancer is stored.
    /// </summary>
    void AddInstancerForDef(TerrainDetailType type, ScriptableMeshDef meshDef)
    {
        // Add instancer
        MeshInstancer instancer = new MeshInstancer(meshDef.mesh, meshDef.texture, InstanceRotationMethod.RandomWind);
        instancer.ApplyDefPropertiesToMaterial(meshDef);
        // Dictionary.Add throws if the same detail type is registered twice.
        detailInstancers.Add(type, instancer);
    }

    /// <summary>
    /// Same as the resource overload but stores into the detail collection read by
    /// RandomDetailInstancerForItemSource and DrawInstancedResourceDetail.
    /// </summary>
    void AddDetailInstancerForDef(ItemType itemType, ScriptableMeshDef meshDef)
    {
        // Add instancer
        MeshInstancer instancer = new MeshInstancer(meshDef.mesh, meshDef.texture, InstanceRotationMethod.SpecifiedWind);
        instancer.ApplyDefPropertiesToMaterial(meshDef);
        resourceDetailInstancers.Add(itemType, instancer);
    }

    void AddInstancerForDef( ItemType itemType, ScriptableMeshDef meshDef)
    {
        // Add instancer
        MeshInstancer instancer = new MeshInstancer( meshDef.mesh, meshDef.texture, InstanceRotationMethod.SpecifiedWind);
        instancer.ApplyDefPropertiesToMaterial(meshDef);
        resourceInstancers.Add( itemType, instancer );      
    }

    /// <summary>
    /// Only prefabs with both a MeshRenderer and a MeshFilter somewhere in their hierarchy get an
    /// instancer, and the first of each found is used, so a multi-part prefab is drawn from one
    /// mesh.
    /// </summary>
    void AddInstancerForDef( StructureType structureType )
    {
        // Get instancer method from IsDirectionAgnostic        
        bool isDirectionAgnostic = !Structure.IsDirectionAgnostic( structureType );
        GameObject obj = Data.Instance.defaultStructureDefs[structureType].prefab;

        // Get mesh and material from prefab
        MeshRenderer renderer = obj.GetComponentInChildren<MeshRenderer>();
        MeshFilter filter = obj.GetComponentInChildren<MeshFilter>();
        InstanceRotationMethod method = isDirectionAgnostic ? InstanceRotationMethod.Specified : InstanceRotationMethod.RandomWind;
        if (null != renderer && null != filter)
        {
            // The explicit cast requires the material's main texture to be a Texture2D; unlike the
            // item instancers, no def properties are applied here.
            MeshInstancer instancer = new MeshInstancer(filter.sharedMesh, (Texture2D)renderer.sharedMaterial.mainTexture, method);
            // Add throws on a repeated structure type, so Init lists each type once.
            structureInstancers.Add( structureType, instancer );
        }
        else
            Debug.LogError( "Instancer couldn't find mesh or material for " + structureType );
    }

    // Provides access to the singleton
    public static RenderManager Instance
    {
        get { return _instance; }
    }

    // Update is responsible for controlling which things are shown or not and for new instancing
    void Update()
    {
        // Check for render setting settings changed
        if (useTerrainShadows != _useTerrainShadows)
        {
            // Each block copies the switch into its applied field before acting, so the costly
            // scans below run once per change rather than every frame.
            _useTerrainShadows = useTerrainShadows;
            TerrainManager.Instance.SetShadows( useTerrainShadows );
        }
        if (useTerrainHighRes != _useTerrainHighRes)
        {
            _useTerrainHighRes = useTerrainHighRes;
            TerrainManager.Instance.SetHighRes(useTerrainHighRes);
        }
        if (hideTerrain != _hideTerrain)
        {
            _hideTerrain = hideTerrain;
            // Only the Terrain component is disabled; the terrain GameObjects stay active.
            foreach (var pair in TerrainManager.Instance.terrainDictionary)
                pair.Value.terrain.enabled = !hideTerrain;
        }
        if (hideBuildings != _hideBuildings)
        {
            _hideBuildings = hideBuildings;
            foreach (var pair in BuildingManager.Instance.buildings.dictionary)
                foreach (var building in pair.Value)
                    building.gameObject.SetActive(!hideBuildings);
        }
        if (hideResources != _hideResources)
        {
            _hideResources = hideResources;
            // Every ItemSource target is toggled regardless of item type; per-type switches such
            // as hideFish that change in the same frame run afterwards and win for their types.
            foreach (var pair in TargetManager.Instance.targetDictionary)
                if (pair.Value is ItemSource)
                    pair.Value.gameObject.SetActive( !hideResources);
        }
        if (hideAgents != _hideAgents)
        {
            _hideAgents = hideAgents;
            // Blocks run in source order, so if hideAgents and hideWorkers change in the same
            // frame, workers end in the hideWorkers state.
            foreach (var agent in AgentManager.Instance.agents)
                agent.gameObject.SetActive(!hideAgents);
        }
        if (hideWorkers != _hideWorkers)
        {
            _hideWorkers = hideWorkers;
            foreach (var agent in AgentManager.Instance.agents)
                if (agent.type == ItemType.Worker)
                    agent.gameObject.SetActive(!hideWorkers);
        }
        if (hideWagons != _hideWagons)
        {
            _hideWagons = hideWagons;
            foreach (var agent in AgentManager.Instance.agents)
                if (agent.type == ItemType.Wagon)
                    agent.gameObject.SetActive(!hideWagons);
        }
        if (hideFish != _hideFish)
        {
            _hideFish = hideFish;
            SetResourceEnabled( ItemType.Fish, !hideFish );
        }
        if (hideTrees != _hideTrees)
        {
            // Nothing is deactivated here; hideTrees acts in Render by skipping the instanced Wood
            // draw.
            _hideTrees = hideTrees;
        }
        if (hideMinerals != _hideMinerals)
        {
            _hideMinerals = hideMinerals;
            SetResourceEnabled(ItemType.Stone, !hideMinerals);
            SetResourceEnabled(ItemType.Coal, !hideMinerals);
            SetResourceEnabled(ItemType.IronOre, !hideMinerals);
            SetResourceEnabled(ItemType.Gold, !hideMinerals);
        }
        if (hideMana != _hideMana)
        {
            _hideMana = hideMana;
            SetResourceEnabled(ItemType.Mana, !hideMana);
            SetResourceEnabled(ItemType.GemRed, !hideMana);
            SetResourceEnabled(ItemType.GemYellow, !hideMana);
            SetResourceEnabled(ItemType.GemBlue, !hideMana);
            SetResourceEnabled(ItemType.GemPurple, !hideMana);
        }
        if (hideStructures != _hideStructures)
        {
            _hideStructures = hideStructures;
            // Turns every structure on or off, so showing structures again also reveals any that
            // narrower switches such as hideRails had hidden, while those switches keep their
            // applied value.
            foreach (var pair in BuildingManager.Instance.structures.dictionary)
                foreach (var structure in pair.Value)
                    structure.gameObject.SetActive(!hideStructures);
        }
        if (hideScaffolds != _hideScaffolds)
        {
            _hideScaffolds = hideScaffolds;
            // SetEnabled scans every structure once per call, so each type listed costs a full
            // pass.
            SetEnabled(StructureType.SupportHalf, !hideScaffolds);
            SetEnabled(StructureType.HalfSupportRamp, !hideScaffolds);
        }
        if (hideStairs != _hideStairs)
        {
            _hideStairs = hideStairs;
            SetEnabled(StructureType.HalfStairs, !hideStairs);
        }
        if (hideRails != _hideRails)
        {
            _hideRails = hideRails;
            SetEnabled(StructureType.Rail, !hideRails);
            SetEnabled(StructureType.RailPowered, !hideRails);
            SetEnabled(StructureType.RailMagic, !hideRails);
        }
        if (hideBridges != _hideBridges)
        {
            _hideBridges = hideBridges;
            SetEnabled(StructureType.StoneBridge, !hideBridges);
            SetEnabled(StructureType.WoodBridge, !hideBridges);
            SetEnabled(StructureType.StoneArch, !hideBridges);
            SetEnabled(StructureType.SupportWalkable, !hideBridges);
        }
        if (hideBelts != _hideBelts)
        {
            _hideBelts = hideBelts;
            SetEnabled(StructureType.ConveyorBeltCloth, !hideBelts);
            SetEnabled(StructureType.ConveyorBelt, !hideBelts);
            SetEnabled(StructureType.ConveyorBeltMagic, !hideBelts);
        }
        if (hideChutes != _hideChutes)
        {
            _hideChutes = hideChutes;
            SetEnabled(StructureType.Chute, !hideChutes);
        }
        if (hideRoads != _hideRoads)
        {
            _hideRoads = hideRoads;
            SetEnabled(StructureType.FootPath, !hideRoads);
            SetEnabled(StructureType.Road, !hideRoads);
        }
        if (hidePlanters != _hidePlanters)
        {
            _hidePlanters = hidePlanters;
            SetEnabled(StructureType.FarmTile, !hidePlanters);
            SetEnabled(StructureType.TreePlanter, !hidePlanters);
            SetEnabled(StructureType.MineShaft, !hidePlanters);
        }
        if (hideManaPipes != _hideManaPipes)
        {
            _hideManaPipes = hideManaPipes;
            SetEnabled(StructureType.ManaPipe, !hideManaPipes);
            SetEnabled(StructureType.ManaConsumer, !hideManaPipes);
        }
        if (hideManaPipeItems != _hideManaPipeItems)
        {
            _hideManaPipeItems = hideManaPipeItems;
            // Only pooled items currently active in the hierarchy are touched, so idle pool
            // entries keep their inactive state.
            foreach(var obj in AgentManager.Instance.manaPipeItemPool)
                if(obj.gameObject.activeInHierarchy )
                    obj.gameObject.SetActive(!hideManaPipeItems);
        }
        if (hideStone != _hideStone)
        {
            _hideStone = hideStone;
            // Here hideStone hides stone walls, while Render uses the same switch to skip the
            // instanced Stone resource.
            SetEnabled(StructureType.StoneWall, !hideStone);
        }
        if (useResourceLOD != _useResourceLOD)
        {
            _useResourceLOD = useResourceLOD;
            foreach (var pair in TargetManager.Instance.targetDictionary)
            {
                if (pair.Value is ItemSource)
                {
                    ItemSource source = (ItemSource)pair.Value;
                    LODGroup group = source.GetComponent<LODGroup>();
                    // An existing LODGroup is only enabled or disabled; a new one is added only
                    // when turning LOD on, so switching off never adds components.
                    if (null != group)
                        group.enabled = useResourceLOD;
                    else if (useResourceLOD)
                    {
                        group = source.gameObject.AddComponent<LODGroup>();
                        Renderer[] rendererList;
                        Renderer[] rendererBuilding = source.gameObject.GetComponentsInChildren<MeshRenderer>();
                        rendererList = rendererBuilding;
                        // A single LOD with transition height 0.02 culls the source's mesh
                        // renderers once it covers less than 2% of the screen height; the renderer
                        // list is taken now, so renderers added later are not in the group.
                        group.SetLODs(new LOD[] { new LOD(0.02f, rendererList) });
                        group.RecalculateBounds();
                    }
                }
            }
        }

        if( hideLogistic != _hideLogistic )
        {
            _hideLogistic = hideLogistic;
            // Path logic, sensor and grabber structures count as logistic; when this and
            // hideComputational change in the same frame, the later block decides any structure
            // both select.
            foreach( var pair in BuildingManager.Instance.structures.dictionary )
                foreach( var structure in pair.Value )
                    if(      structure is PathLogicStructure 
                          || structure is SensorStructure 
                          || structure is Grabber )
                        structure.gameObject.SetActive( !hideLogistic );
        }

        if( hideComputational != _hideComputational )
        {
            _hideComputational = hideComputational;
            // Selection is by a non-null logicStructure rather than by type.
            foreach( var pair in BuildingManager.Instance.structures.dictionary )
                foreach( var structure in pair.Value )
                    if( structure.logicStructure != null)
                        structure.gameObject.SetActive( !hideComputational );
        }

        if( hideConveyors != _hideConveyors )
        {
            _hideConveyors = hideConveyors;
            foreach( var physicalMover in AgentManager.Instance.physicalMoverPool )
                if( physicalMover.gameObject.activeInHierarchy )
                    physicalMover.gameObject.SetActive( !hideConveyors );
        }

        if( hideLampLights != _hideLampLights )
        {
            _hideLampLights = hideLampLights;
            var lamps = BuildingManager.Instance.structures.GetList(StructureType.DecorativeLantern);

            // The null check covers a missing lantern list.
            if( lamps != null )
                foreach( Structure s in lamps )
                    s.GetComponentInChildren<Light>(true).enabled = !hideLampLights;
        }

        if( hideRailCarts != _hideRailCarts )
        {
            _hideRailCarts = hideRailCarts;
            foreach( RailCart railCart in AgentManager.Instance.railCarts )
                railCart.gameObject.SetActive( !hideRailCarts );
        }

        if (useMeshInstancedResources != _useMeshInstancedResources)
        {
            _useMeshInstancedResources = useMeshInstancedResources;

            // for now do nothing
            // going from non-instanced to instanced is easy, we just don't megre
            // going from instanced to non-instanced mean re-adding meshfilters and renderers.
        }

        if (useMeshInstancing != _useMeshInstancing)
        {
            _useMeshInstancing = useMeshInstancing;

            // re-create meshes for resources
            foreach (var pair in TargetManager.Instance.targetDictionary)
                if (pair.Value is ItemSource)
                    ((ItemSource)pair.Value).CreateRandomRender();

            foreach( var pair in BuildingManager.Instance.structures.dictionary )
                foreach( var structure in pair.Value )
                    structure.CreateRender();
        }

        // Render runs after all switches are applied, so changes made this frame are drawn in the
        // same frame.
        Render();
    }

    /// <summary>
    /// Called every frame from Update; resources and structures need useMeshInstancing plus their
    /// own switch, while grass needs only useInstancedGrass.
    /// </summary>
    public void Render()
    {
        // Resources
        if (useMeshInstancing && useMeshInstancedResources)
        {
            // Types with no instancer list draw nothing, since DrawInstancedResource skips a null
            // list.
            DrawInstancedResource(ItemType.GemYellow);
            DrawInstancedResource(ItemType.Apple);
            if (useDetailInstances)
                DrawInstancedResourceDetail(ItemType.Apple);
            DrawInstancedResource(ItemType.Berries);
            if (useDetailInstances)
                DrawInstancedResourceDetail(ItemType.Berries);
            DrawInstancedResource(ItemType.Coal);
            DrawInstancedResource(ItemType.Cotton);
            if (useDetailInstances)
                DrawInstancedResourceDetail(ItemType.Cotton);
            DrawInstancedResource(ItemType.GemPurple);
            DrawInstancedResource(ItemType.GemRed);
            DrawInstancedResource(ItemType.GoldOre);
            DrawInstancedResourceDetail(ItemType.GoldOre);
            // These hide checks skip only the instanced draw of that type and do not touch any
            // GameObject.
            if (!hideGrain)
                DrawInstancedResource(ItemType.Grain);
            DrawInstancedResource(ItemType.Herb);
            if (useDetailInstances)
                DrawInstancedResourceDetail(ItemType.Herb);
            DrawInstancedResource(ItemType.IronOre);
            if (!hideMana)
                DrawInstancedResource(ItemType.Mana);
            DrawInstancedResource(ItemType.Pear);
            if (useDetailInstances)
                DrawInstancedResourceDetail(ItemType.Pear);
            if (!hideStone)
                DrawInstancedResource(ItemType.Stone);
            DrawInstancedResource(ItemType.Sugar);
            DrawInstancedResource(ItemType.Tomato);
            if (!hideTrees)
                DrawInstancedResource(ItemType.Wood);
            DrawInstancedResource(ItemType.GemAqua);
        }

        // Structures
        if (useMeshInstancing && useMeshInstancedStructures)
        {
            // No per-type hide switch is consulted here; every registered structure instancer
            // draws.
            foreach( var pair in structureInstancers )
                pair.Value.Draw();
        }

        // Details
        if( useInstancedGrass )
        {
            foreach( var pair in detailInstancers )
                pair.Value.Draw();
        }        

    }

    public void SetWindMultiplier( float multiplier )
    {
        // The null checks let this run before Init; only resource and resource detail instancers
        // get the multiplier, while structure and grass instancers keep theirs.
        if( resourceInstancers != null )
            foreach( var pair in resourceInstancers.dictionary )
                foreach( MeshInstancer instancer in pair.Value )
                    instancer.SetWindMultiplier( multiplier );

        if( resourceDetailInstancers != null )
            foreach( var pair in resourceDetailInstancers.dictionary )
                foreach( MeshInstancer instancer in pair.Value )
                    instancer.SetWindMultiplier( multiplier );
    }

    // Removes all instancing and returns to normal renderer settings
    public void Reset()
    {
        // Each instancer is reset but kept in its collection; afterwards the prefab copies in
        // tempRenderObjects are destroyed and the set emptied.
        foreach (var pair in resourceInstancers.dictionary)
            foreach (MeshInstancer instancer in pair.Value)
                instancer.Reset();

        foreach (var pair in resourceDetailInstancers.dictionary)
            foreach (MeshInstancer instancer in pair.Value)
                instancer.Reset();

        foreach ( var pair in structureInstancers )
            pair.Value.Reset();

        foreach ( var pair in detailInstancers )
            pair.Value.Reset();

        foreach (var obj in tempRenderObjects)
            Destroy(obj.gameObject);
        // Destroy defers removal until after the current frame's update, but the set is cleared
        // now so it holds no references to objects being destroyed.
        tempRenderObjects.Clear();
    }

    // Draw a resource (if isntancer friendly)
    void DrawInstancedResource(ItemType type)
    {
        List<MeshInstancer> instancerList = resourceInstancers.GetList(type);
        if (instancerList != null)
            foreach (MeshInstancer instancer in instancerList)
                instancer.Draw();
    }

    /// <summary>
    /// Mirrors DrawInstancedResource for the detail layer.
    /// </summary>
    void DrawInstancedResourceDetail(ItemType type)
    {
        List<MeshInstancer> instancerList = resourceDetailInstancers.GetList(type);
        if (instancerList != null)
            foreach (MeshInstancer instancer in instancerList)
                instancer.Draw();
    }

    // Activates or deactivates every object of type t
    void SetEnabled(StructureType t, bool enable)
    {
        // Go through all structures and pick those of the given type
        foreach (var pair in BuildingManager.Instance.structures.dictionary)
            foreach (Structure obj in pair.Value)
                if (obj.type == t)
                    obj.gameObject.SetActive(enable);
    }

    // Activates or deactivates every object of type t
    void SetResourceEnabled(ItemType t, bool enable)
    {
        // Go through all targets and pick the item sources of the given type
        foreach (var pair in TargetManager.Instance.targetDictionary)
            if (pair.Value is ItemSource)
            {
                // Matching is on the source's item field, and each call scans every target once.
                ItemSource item = (ItemSource)pair.Value;
                if (item.item == t)
                    item.gameObject.SetActive(enable);
            }
    }

    void OnDisable()
    {
        // Disposes every instancer in all four collections without clearing the collections; it
        // needs Init to have run, since they are read without null checks.
        foreach (var pair in resourceInstancers.dictionary)
            foreach (MeshInstancer instancer in pair.Value)
                instancer.Dispose();

        foreach (var pair in resourceDetailInstancers.dictionary)
            foreach (MeshInstancer instancer in pair.Value)
                instancer.Dispose();

        foreach (var pair in structureInstancers)
            pair.Value.Dispose();

        foreach (var pair in detailInstancers)
            pair.Value.Dispose();
    }

    /// <summary>
    /// Returns null when the type has no instancer, including when Init returned early because of
    /// Preferences.DisableMeshInstancing.
    /// </summary>
    public MeshInstancer MeshInstancerForDetail( TerrainDetailType type )
    {
        MeshInstancer instancer;
        if( detailInstancers.TryGetValue( type, out instancer ) )
            return instancer;
        return null;
    }

    /// <summary>
    /// Also null for structure types whose prefab lacked a mesh renderer or filter at Init.
    /// </summary>
    public MeshInstancer MeshInstancerForStructure(StructureType type)
    {
        MeshInstancer instancer;
        if (structureInstancers.TryGetValue(type, out instancer))
            return instancer;
        return null;
    }

    public MeshInstancer RandomInstancerForItemSource(ItemType itemType, bool isGrown, GridPos p)
    {
        // Ungrown sources never get an instancer and return null before any lookup.
        if (!isGrown) return null;

        List<MeshInstancer> instancerList = resourceInstancers.GetList(itemType);
        if (instancerList != null)
        {
            if (instancerList.Count == 0)
                return null;
            else if( instancerList.Count == 1 )
                return instancerList[0];
            else
            {
                // generate random based on position
                int index = (GameUtility.GetWhiteNoise(p.x, p.z) % instancerList.Count);
                return instancerList[index];
            }
        }
        return null;
    }

    public MeshInstancer RandomDetailInstancerForItemSource(ItemType itemType, GridPos p)
    {
        // Unlike the main lookup, this one ignores growth, so the caller decides whether a detail
        // layer applies.
        List<MeshInstancer> instancerList = resourceDetailInstancers.GetList(itemType);
        if (instancerList != null)
        {
            if (instancerList.Count == 0)
                return null;
            else if (instancerList.Count == 1)
                return instancerList[0];
            else
            {
                // generate random based on position
                int index = (GameUtility.GetWhiteNoise(p.x, p.z) % instancerList.Count);
                return instancerList[index];
            }
        }
        return null;
    }

    public void DebugPrintInstancerDetails()
    {
        foreach (var pair in resourceInstancers.dictionary)
            foreach (MeshInstancer instancer in pair.Value)
            {
                int numInstances = instancer.numInstances;
            }                
                 
        foreach (var pair in resourceDetailInstancers.dictionary)
            foreach (MeshInstancer instancer in pair.Value)
            { 
                int numInstances = instancer.numInstances;
            }
    }

}
