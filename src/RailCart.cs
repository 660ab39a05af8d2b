/*
 * Drives a rail vehicle, either a steam train engine or a plain rail cart, by adjusting
 * currentMoveSpeed and then handing off to the inherited movement update. Speed changes each time
 * a block is entered (slope, magic rail, powered rail, engine power) and through coast friction,
 * with lower bounds set by the gravity rule, manual pushing and power. Engines keep water and fuel
 * levels that drain while moving and refill one inventory item at a time, and they are powered
 * only while both levels are above zero. At active rail stops the vehicle loads or unloads items,
 * and an engine may be held at a train stop. Water, fuel and the tag are saved in AgentData, and
 * the powered state is recomputed once loading is finalized.
 */
using UnityEngine;
using System.Collections.Generic;

public class RailCart : AutoMover
{
    /// <summary>
    /// While set and the cart is selected, UpdateMove lifts speed to at least minManualPushSpeed
    /// and ApplySlopeEffect uses that as its lower clamp; it is cleared on the first update where
    /// the cart is not selected.
    /// </summary>
    public bool isManuallyPushing = false;

    // user-defined identifying label used to route trains
    public PropertyItem<string> signalTag;

    public int currentPathDir = 0;

    /// <summary>
    /// Created only for rail carts, and only while DebugCommands.isCapturingTrailer is false;
    /// CalcOverlayState shows it while the cart is selected or highlighted and has no parent mover.
    /// </summary>
    public PreviewTile directionalTile;

    public List<AgentAnimator> agentAnimators;

    // used to store state for steam train engines
    public Dictionary<ItemType, ProgressValue> progressValues;
    /// <summary>
    /// Floor that ApplyCoastFriction lifts speed to: 0 for engines and minPoweredCartSpeed (4) for
    /// rail carts.
    /// </summary>
    private float coastMin = 0;

    /// <summary>
    /// Set by ApplyGravityRule; when false, ApplySlopeEffect keeps speed at 1 or more instead of
    /// letting it reach 0.
    /// </summary>
    public bool followsGravity = false;

    /// <summary>
    /// True only for an engine whose water and fuel are both above zero; it gates fuel drain, the
    /// boost toward targetFueledSpeed and the smoke particles.
    /// </summary>
    public bool isCurrentlyPowered = false;

    public ParticleSystem particles;
    
    /// <summary>
    /// Speed change per slope step before the flat -0.1 drag: a ramp taken downhill gives 1.6 - 0.1
    /// = 1.5, uphill -1.7, and a steep rail downhill 3.1, all later halved by the 0.5 effect
    /// amount.
    /// </summary>
    private const float downhillAcceleration = 1.6f;
    private const float poweredRailMinimumSpeed = 3.0f;
    private const float maxFuelAcceleration = 2.0f;
    private const float targetFueledSpeed = 6.0f;
    private const float magicRailTargetSpeed = 8.0f;
    private const float magicRailAcceleration = 1.0f;
    private const float minPoweredCartSpeed = 4f;
    private const float minManualPushSpeed = 3.5f;

    /// <summary>
    /// Upper clamp in ApplySlopeEffect; the fuel boost that follows stops at targetFueledSpeed,
    /// which is below this.
    /// </summary>
    private const float maximumRailSpeed = 10.0f;


    /// <summary>
    /// Speed added by engine power at the last ApplySlopeEffect; UpdateMove multiplies it by frame
    /// time to drain water and fuel, so it is 0 whenever no boost was needed.
    /// </summary>
    private float fuelConsumptionRate = 0;

    /// <summary>
    /// Kept between 0 and 1 by Update, rising toward 1 while hoverTarget is set and falling
    /// otherwise; PositionForCurrentProgress lifts the model by up to 0.25 from it.
    /// </summary>
    private float hoverAnimationProgress = 0;

    /// <summary>
    /// True while the terrain node's path structure is a magic rail; only SetTerrainNode changes
    /// it.
    /// </summary>
    private bool hoverTarget;

    public ParticleSystem hoverParticles;

    public static float forwardMax = 8f;
    public static float reverseMax = 4f;
    
    /// <summary>
    /// rb is fetched before base.Awake runs; each particle manager exists only when its particle
    /// system is assigned, which is why Update calls them with the null-conditional operator.
    /// </summary>
    protected override void Awake()
    {
        rb = GetComponent<Rigidbody>();
        base.Awake();
        lastMoveDir = MoveDir.None;
        itemFilter = new PropertyItem<ItemType>(OnPropertyChanged);
        if (null != particles)
        {
            smokeParticleManager = new ParticleStateManager(particles);
        }
        if (null != hoverParticles)
        {
            hoverParticleManager = new ParticleStateManager(hoverParticles);
        }
    }

    protected void Update()
    {
        smokeParticleManager?.CalcParticleState(moveState == MoveState.Moving && isCurrentlyPowered);
        hoverParticleManager?.CalcParticleState(moveState == MoveState.Moving && TerrainPathStructure() == StructureType.RailMagic);

        // Rising at 3 per unit of game time reaches 1 in about a third of a unit, falling at 8
        // empties in about an eighth; both ends are clamped.
        if (hoverTarget)
        {
            if (hoverAnimationProgress < 1.0f)
            {
                hoverAnimationProgress += TimeManager.deltaGameTime * 3;
                if (hoverAnimationProgress > 1.0f)
                {
                    hoverAnimationProgress = 1.0f;
                }
            }
        }
        else
        {
            if (hoverAnimationProgress > 0)
            {
                hoverAnimationProgress -= TimeManager.deltaGameTime * 8;
                if (hoverAnimationProgress < 0)
                {
                    hoverAnimationProgress = 0;
                }
            }
        }
    }

    /// <summary>
    /// Engines get water and fuel levels, each wired to OnFuelStateChanged, plus a signal tag;
    /// carts get the coast floor and a directional preview tile. ApplyGravityRule runs last because
    /// it depends on type.
    /// </summary>
    protected override void LoadDef(AgentDefinition def)
    {
        base.LoadDef(def);
        if (type == ItemType.SteamTrainEngine)
        {
            progressValues = new Dictionary<ItemType, ProgressValue>();
            ProgressValue waterValue = new ProgressValue(ItemType.Water);
            progressValues[ItemType.Water] = waterValue;
            waterValue.onValueFlippedDelegate += OnFuelStateChanged;

            ProgressValue fuelValue = new ProgressValue(ItemType.FilterFuel);
            progressValues[ItemType.FilterFuel] = fuelValue;
            fuelValue.onValueFlippedDelegate += OnFuelStateChanged;

            // Only engines get a tag, so every other use of signalTag checks it for null.
            signalTag = new PropertyItem<string>(OnSignalTagChanged);
            coastMin = 0;
        }
        else if (type == ItemType.RailCart)
        {
            coastMin = minPoweredCartSpeed;
            if (!DebugCommands.isCapturingTrailer)
            {
                directionalTile = TileHighlightManager.GetPreviewTileUnpooled();
                directionalTile.LoadDirectional(this);
                directionalTile.gameObject.SetActive(false);
            }
        }

        ApplyGravityRule();
    }

    private void OnSignalTagChanged()
    {
    }

    /// <summary>
    /// Water and fuel are written only when the engine has those levels, and the tag only when
    /// signalTag exists, so a cart adds nothing beyond the base data.
    /// </summary>
    public override AgentData GetData()
    {
        AgentData data = base.GetData();
        if (null != progressValues)
        {
            if (progressValues.TryGetValue(ItemType.Water, out ProgressValue waterValue))
            {
                data.AddFloat("trainWater", waterValue.currentValue);
            }
            if (progressValues.TryGetValue(ItemType.FilterFuel, out ProgressValue fuelValue))
            {
                data.AddFloat("trainFuel", fuelValue.currentValue);
            }
        }
        if (null != signalTag)
        {
            data.AddProperty("tag", signalTag.value);
        }

        return data;
    }

    /// <summary>
    /// Saved levels are applied only when a matching level exists, so engine data loaded onto a
    /// cart is ignored; power is not recalculated here but in FinalizeLoadFromData.
    /// </summary>
    protected override void LoadFromData(AgentData data)
    {
        base.LoadFromData(data);
        if (data.TryGetFloat("trainWater", out float waterFloat))
        {
            if ((null != progressValues) && progressValues.TryGetValue(ItemType.Water, out ProgressValue waterValue))
            {
                waterValue.InitializeValue(waterFloat);
            }
        }
        if (data.TryGetFloat("trainFuel", out float fuelFloat))
        {
            if ((null != progressValues) && progressValues.TryGetValue(ItemType.FilterFuel, out ProgressValue fuelValue))
            {
                fuelValue.InitializeValue(fuelFloat);
            }
        }
        if (data.TryGetString("tag", out string tag))
        {
            signalTag?.InitializeValue(tag);
        }
    }

    /// <summary>
    /// Only the tag is copied from the pasted data; base.PasteData is not called, so nothing else
    /// changes.
    /// </summary>
    protected override void PasteData(AgentData data)
    {
        if (data.TryGetString("tag", out string tag))
        {
            signalTag?.InitializeValue(tag);
        }
    }


    /// <summary>
    /// Engines always follow gravity; rail carts do only when the rule set's derived minecart
    /// gravity state is true.
    /// </summary>
    public void ApplyGravityRule()
    {
        followsGravity = (type == ItemType.SteamTrainEngine)
                     || ((type == ItemType.RailCart) && GameManager.Instance.ruleSet.DerivedMinecartGravityState());
    }

    /// <summary>
    /// Indexes both levels directly, relying on LoadDef having added Water and FilterFuel for every
    /// engine.
    /// </summary>
    private void CalcPoweredState()
    {
        if ((type == ItemType.SteamTrainEngine) && (null != progressValues))
        {
            isCurrentlyPowered = (progressValues[ItemType.Water].currentValue > 0) && (progressValues[ItemType.FilterFuel].currentValue > 0);
        }
        else
        {
            isCurrentlyPowered = false;
        }
    }

    /// <summary>
    /// Paused game time or a cart held by the cursor skips the whole update, including base
    /// movement; otherwise the manual push floor, fuel drain and path retry all run before
    /// base.UpdateMove.
    /// </summary>
    protected override void UpdateMove()
    {
        float deltaTime = TimeManager.deltaGameTime;

        if (TimeManager.isPaused)
        {
            return;
        }

        // control suppression
        if (CustomCursor.Instance.IsPickedUp(this))
        {
            return;
        }

        if (isManuallyPushing)
        {
            if (!isSelected)
            {
                isManuallyPushing = false;
            }
            else if (currentMoveSpeed < minManualPushSpeed)
            {
                // With the rate zeroed, this frame's ConsumeFuel call drains nothing; the rate is
                // set again at the next ApplySlopeEffect.
                currentMoveSpeed = minManualPushSpeed;
                fuelConsumptionRate = 0;
            }
        }

        if (isCurrentlyPowered && (moveState == MoveState.Moving))
        {
            ConsumeFuel(fuelConsumptionRate * deltaTime);
        }

        if (moveState == MoveState.PendingPath)
        {
            RecalcPathFromOccupied();
        }

        base.UpdateMove();
    }

    /// <summary>
    /// Gives 0 for flat or non-MultiPath nodes, 1 for a ramp and 2 for a steep rail when climbing,
    /// negated when testMoveDir is the rail's downhill direction; a steep rail taken downhill gives
    /// -2.
    /// </summary>
    private static int RailSlope(NavData testNode, MoveDir testMoveDir)
    {
        int slope = 0;
        if (testNode.GetPathStructure() is MultiPath rail)
        {
            switch (rail.pathSlopeType)
            {
                case PathSlopeType.Ramp: { slope = 1; break; }
                case PathSlopeType.Steep: { slope = 2; break; }
            }
            if ((slope > 0) && (rail.pathDownhillSlopeDir == testMoveDir))
            {
                slope *= -1;
            }
        }
        return slope;
    }

    /// <summary>
    /// None when there is no terrain node or it has no cached path structure.
    /// </summary>
    private StructureType TerrainPathStructure()
    {
        if ((null == terrainNode) || (null == terrainNode.cachedPathStructure))
        {
            return StructureType.None;
        }
        else
        {
            return terrainNode.cachedPathStructure.type;
        }
    }

    private ParticleStateManager smokeParticleManager;
    private ParticleStateManager hoverParticleManager;

    /// <summary>
    /// hoverTarget flips only when the rail kind changes, so particles start or stop once per
    /// transition; StopEmitting lets particles already emitted finish.
    /// </summary>
    protected override void SetTerrainNode(NavData node)
    {
        base.SetTerrainNode(node);
        if (TerrainPathStructure() == StructureType.RailMagic)
        {
            if (!hoverTarget)
            {
                hoverTarget = true;
                if (null != hoverParticles)
                {
                    hoverParticles.Play();
                }
            }
        }
        else
        {
            if (hoverTarget)
            {
                hoverTarget = false;
                if (null != hoverParticles)
                {
                    hoverParticles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }
            }
        }
    }

    /// <summary>
    /// Called with effectAmount 0.5 from AdvanceOccupiedBlock. Trace for a powered engine on flat
    /// ordinary rail with no child mover at speed 5: accel -0.1 gives 4.95, the lower bound is 3 so
    /// it stays 4.95, then the boost is min(6 - 4.95, 2) = 1.05, ending at 6.0 with
    /// fuelConsumptionRate 1.05.
    /// </summary>
    protected override void ApplySlopeEffect(NavData slopeNode, float effectAmount)
    {
        if (null == terrainNode)
        {
            return;
        }

        Structure pathStructure = terrainNode.GetPathStructure();
        if ((null != pathStructure))
        {
            // The slope comes from slopeNode, while the rail kind below comes from the current
            // terrain node.
            int slope = RailSlope(slopeNode, moveDir);
            float accel = slope * (-downhillAcceleration) - 0.1f;
            // On magic rail uphill and drag are cancelled, and below 8 the cart gains at least 1
            // per step; a steep downhill value of 3.1 is kept as it is.
            if (pathStructure.type == StructureType.RailMagic)
            {
                if (accel < 0)
                {
                    accel = 0;
                }
                if ((currentMoveSpeed < magicRailTargetSpeed) && (accel < magicRailAcceleration))
                {
                    accel = magicRailAcceleration;
                }
            }
            currentMoveSpeed += accel * effectAmount;
            // Later rules override earlier ones: 0 or 1 from gravity, 3 on flat track without a
            // child mover, 3.5 while pushed, and at least 3 on a rail with rotational power
            // supplied.
            float clampLowerBound = 0f;
            if (!followsGravity)
            {
                clampLowerBound = 1f;
            }
            // not on a slope
            if ((slope == 0) && (null == childMover))
            {
                clampLowerBound = 3.0f;
            }
            if (isManuallyPushing)
            {
                clampLowerBound = minManualPushSpeed;
            }

            if ((pathStructure.type == StructureType.RailPowered) && (clampLowerBound < poweredRailMinimumSpeed))
            {
                if (pathStructure is Rail rail && rail.isRotationalPowerSupplied)
                {
                    clampLowerBound = poweredRailMinimumSpeed;
                }
            }

            currentMoveSpeed = Mathf.Clamp(currentMoveSpeed, clampLowerBound, maximumRailSpeed);

            fuelConsumptionRate = 0;
            // The boost closes at most 2 of the gap to 6 per block and is recorded as the fuel
            // rate; at speed 3 it adds 2, giving 5 and a rate of 2.
            if (isCurrentlyPowered && (currentMoveSpeed < targetFueledSpeed))
            {
                float powerContribution = Mathf.Clamp(targetFueledSpeed - currentMoveSpeed, 0, maxFuelAcceleration);
                fuelConsumptionRate = powerContribution;
                currentMoveSpeed += powerContribution;
                if (currentMoveSpeed > targetFueledSpeed)
                {
                    currentMoveSpeed = targetFueledSpeed;
                }
            }
        }
    }

    /// <summary>
    /// Raises speed to 3 while standing on a rail with rotational power supplied; terrainNode must
    /// not be null.
    /// </summary>
    public void TestPoweredRailState()
    {
        Structure structure = terrainNode.GetPathStructure();
        if (currentMoveSpeed < 3.0f)
        {
            if ((structure is Rail rail) && rail.isRotationalPowerSupplied)
            {
                currentMoveSpeed = 3.0f;
            }
        }
    }

    /// <summary>
    /// Speed is adjusted once per block entered, using lastPathNode after the base advance and half
    /// the slope effect.
    /// </summary>
    protected override void AdvanceOccupiedBlock(NavData testNode)
    {
        base.AdvanceOccupiedBlock(testNode);
        ApplySlopeEffect(lastPathNode, 0.5f);
    }

    /// <summary>
    /// The empty body replaces the inherited slope update, so slope changes to speed come only from
    /// ApplySlopeEffect.
    /// </summary>
    protected override void UpdateSpeedFromSlope(float simulationTime)
    {
    }

    /// <summary>
    /// Water drains at twice the fuel rate: a rate of 1.05 over 0.1 time units removes about 0.079
    /// fuel and 0.158 water.
    /// </summary>
    private void ConsumeFuel(float consumptionFactor)
    {

        if (null != progressValues)
        {
            if (consumptionFactor > 0)
            {
                ItemType fuelType = ItemType.FilterFuel;
                progressValues[fuelType].ModifyValue(-consumptionFactor * 0.75f);
                ItemType waterType = ItemType.Water;
                progressValues[waterType].ModifyValue(-consumptionFactor * 1.5f);
            }
        }
    }

    /// <summary>
    /// Runs when a level flips fill state; when a level empties it tries to refill from one
    /// inventory item, then recomputes power from both levels, and raises a removal event only if
    /// an item was taken.
    /// </summary>
    private void OnFuelStateChanged(ProgressValue v)
    {
        if (!v.fillState)
        {
            bool didConsume = TryConsumeFuelItem(v.progressType);
            CalcPoweredState();
            if (didConsume)
            {
                OnInventoryChanged(InventoryChangeMode.Remove);
            }
        }
    }

    /// <summary>
    /// Slows by 0.5 per unit of game time without going below zero, then lifts to coastMin, so a
    /// coasting rail cart never drops under 4.
    /// </summary>
    protected override void ApplyCoastFriction()
    {
        if (currentMoveSpeed > 0)
        {
            currentMoveSpeed -= TimeManager.deltaGameTime * 0.5f;
            if (currentMoveSpeed <= 0)
            {
                currentMoveSpeed = 0;
            }
        }
        if (currentMoveSpeed <= coastMin)
        {
            currentMoveSpeed = coastMin;
        }
    }

    public override void CalcOverlayState()
    {
        base.CalcOverlayState();
        if (null != directionalTile)
        {
            directionalTile.gameObject.SetActive((isSelected || isHighlighted) && (null == parentMover));
        }

        // The label is shown only while the alt menu is visible and the tag is non-empty.
        if (Menu.Instance.isAltMenuVisible)
        {
            if ((null != signalTag) && !string.IsNullOrEmpty(signalTag.value))
            {
                Menu.Instance.entityHighlightPanelPool.PooledObject().ShowLabelOverlay(this, signalTag.value);
            }
        }
    }

    public override void ConfigureForInventory()
    {
        // determined on event-basis
    }

    /// <summary>
    /// Pulls from the block at p: from a building, by recursive slot transfer limited to
    /// acceptedGoodsCache, or from the physical item carried on an item path structure. Transfer
    /// metadata or inventory events are raised only when something moved.
    /// </summary>
    private void TryTransferIn(GridPos p)
    {
        Block b = BlockManager.Instance.GetBlock(p);
        if (null == b)
        {
            return;
        }

        if (null != b.obstructingBuilding)
        {
            b.obstructingBuilding.ItemsPotentiallyAvailableForPickup();
            Inventory buildingInventory = b.obstructingBuilding.inventory;
            Inventory.TransferResultData transferResult = TransferSlotsInRecursive(buildingInventory, acceptedGoodsCache, int.MaxValue);
            if (transferResult.numTransfers > 0)
            {
                Inventory.FinalizeTransferMetadata(b.obstructingBuilding, this);
            }
        }
        else if (null != b.pathStructure && Structure.IsPhysicalItemPathStructure(b.pathStructure.type))
        {
            PhysicalItemMover pim = b.pathStructure.PhysicalItemToCollect();
            if (null != pim)
            {
                Inventory.TransferResultData transferResult = pim.inventory.TransferAllPossible(inventory, ItemsAccepted());
                if (transferResult.resultCode == ItemTransferResult.Success)
                {
                    OnInventoryChanged(InventoryChangeMode.Add);
                    pim.OnInventoryChanged(InventoryChangeMode.Remove);
                }
            }
        }
    }

    /// <summary>
    /// Pushes toward the neighbour at dirFromOccupied: into a building, limited to what it accepts,
    /// or onto a free item path by spawning a new PhysicalItemMover that carries one item.
    /// </summary>
    private void TryTransferOut(int dirFromOccupied)
    {
        NavData checkNavData = occupiedNode.navNeighbors[dirFromOccupied];
        if (null == checkNavData) { return; }
        Block b = checkNavData.parentBlock;
        if (null == b)
        {
            return;
        }
        if (null != b.obstructingBuilding)
        {
            Inventory buildingInventory = b.obstructingBuilding.inventory;
            Inventory.TransferResultData transferResult = TransferSlotsOutRecursive(buildingInventory, b.obstructingBuilding.ItemsAccepted(), int.MaxValue);
            if (transferResult.numTransfers > 0)
            {
                Inventory.FinalizeTransferMetadata(this, b.obstructingBuilding);
            }
        }
        else if (null != b.pathStructure && Structure.IsPhysicalItemPathStructure(b.pathStructure.type))
        {
            // An occupied path node is skipped, so at most one spawned item waits on it.
            if (checkNavData.isOccupied)
            {
                return;
            }
            // Only items that pass the path's filter are sent; None means nothing qualifies and no
            // mover is created.
            ItemType transferType = inventory.AnyItem(b.pathStructure.pathFilter);
            if (transferType == ItemType.None)
            {
                return;
            }
            // The new mover starts at 0.51 of the way from the cart's node onto the path and moves
            // at 2 only if its node has a default direction.
            PhysicalItemMover newPim = (PhysicalItemMover)AgentManager.Instance.CreateConveyor(ItemType.PhysicalItemMover, checkNavData);
            Item.TryTransfer(transferType, 1, 1, inventory, newPim.inventory);
            newPim.ConfigureForInventory();
            newPim.moveDir = newPim.occupiedNode.DefaultMoveDir();
            if (newPim.moveDir != MoveDir.None)
            {
                newPim.currentMoveSpeed = 2.0f;
            }
            newPim.lastPathNode = occupiedNode;
            newPim.nextPathNode = checkNavData;
            newPim.progressToNextNodePosition = (0.5f + 0.01f);
            newPim.pathState = PathfindState.Valid;
            newPim.moveState = MoveState.Moving;
            newPim.MoveToCurrentPositionAndRotation();

            OnInventoryChanged(InventoryChangeMode.Remove);
        }
    }

    /// <summary>
    /// The non-short-circuit | attempts both the Water and the FilterFuel refill even when the
    /// first succeeds; power is recomputed only when currently unpowered.
    /// </summary>
    public override void ProcessInventoryChange(InventoryChangeMode changeMode)
    {
        if ((changeMode == InventoryChangeMode.Add)
            && (TryConsumeFuelItem(ItemType.Water) | TryConsumeFuelItem(ItemType.FilterFuel)))
        {
            if (!isCurrentlyPowered)
            {
                CalcPoweredState();
            }
        }
        base.ProcessInventoryChange(changeMode);
    }

    /// <summary>
    /// Refills only an empty level: it removes one matching item and adds 1, so each item gives one
    /// unit; returns false for carts, for levels above zero or when none is in stock.
    /// </summary>
    private bool TryConsumeFuelItem(ItemType t)
    {
        if ((null != progressValues) && progressValues.TryGetValue(t, out ProgressValue value))
        {
            if (value.currentValue <= 0)
            {
                ItemType type = value.progressType;
                if (inventory.Count(type) > 0)
                {
                    inventory.RemoveItem(type);
                    value.ModifyValue(1);
                    return true;
                }
            }
        }
        return false;
    }

    protected override void UpdateWhileAtTarget()
    {
        TestRailStopInteraction();
        recalcCooldown = 0.5f;
    }

    /// <summary>
    /// The rail stop check runs first; if it set WaitingForBuilding, the cart pauses in place
    /// instead of taking the base arrival path.
    /// </summary>
    protected override void OnFullyArrivedAtOccupiedNode()
    {
        if (occupiedNode == null)
        {
            return;
        }
        TestRailStopInteraction();

        if (moveState == MoveState.WaitingForBuilding)
        {
            PauseAtOccupiedNode();
        }
        else
        {
            base.OnFullyArrivedAtOccupiedNode();
        }
    }

    /// <summary>
    /// Requires occupiedNode. Engines may be held at a train stop or loaded at an Out rail stop;
    /// rail carts unload toward facingDir at an In stop and load from the block offset by facingDir
    /// at an Out stop.
    /// </summary>
    private void TestRailStopInteraction()
    {
        Structure structure = occupiedNode.GetOverlayStructure();
        if ((structure is RailStop stop) && (stop.IsActive()))
        {
            if (type == ItemType.SteamTrainEngine)
            {
                if (structure.type == StructureType.TrainStop)
                {
                    if (stop.ShouldStopTrain(this))
                    {
                        moveState = MoveState.WaitingForBuilding;
                        stop.NotifyLinkedBuildingOfArrivingTrain();
                    }
                }
                else if ((structure.type == StructureType.RailStop) && (stop.accessType.value == AccessType.Out))
                {
                    TryTransferIn(stop.block.Position.Offset(stop.facingDir));
                }
            }
            else if (type == ItemType.RailCart)
            {
                if (structure.type == StructureType.RailStop)
                {
                    if (stop.accessType.value == AccessType.In)
                    {
                        TryTransferOut(stop.facingDir);
                    }
                    else if (stop.accessType.value == AccessType.Out)
                    {
                        TryTransferIn(stop.block.Position.Offset(stop.facingDir));
                    }
                }
            }
        }
    }

    protected override Vector3 PositionForCurrentProgress()
    {
        var basePos = base.PositionForCurrentProgress();
        if (hoverAnimationProgress > 0)
        {
            float influence = hoverAnimationProgress * 0.25f;
            return new Vector3(basePos.x, basePos.y + influence, basePos.z);
        }
        else
        {
            return basePos;
        }
    }

    public override Quaternion RotationForCurrentProgress()
    {
        if (moveDir != MoveDir.None)
        {
            // Simply rotating with the current move direction isn't particularly reflective of what the train is doing at the moment -
            // e.g. when an in-direction changes, it's normal for the train to move through the curve before reaching the actual
            // new direction. Pushing it toward the new direction during this early phase makes it look like it's moving
            // somewhat sideways. To avoid this, we do a partial rotation toward the next direction earlier than the actual
            // next move phase.
            float postArrivalTolerance = 0.2f;
            // For progress below 0.3 it blends from the last direction, at a weight of 0.5 to 1
            // (progress 0.15 gives 0.75); from 0.7 on it blends toward the queued direction, up to
            // 0.5 (progress 0.85 gives 0.25); between those it faces moveDir exactly.
            if (progressToNextNodePosition < 0.5f - postArrivalTolerance)
            {
                float endLerpDistance = 0.5f - postArrivalTolerance;
                if ((moveDir != lastMoveDir) && (lastMoveDir != MoveDir.None))
                {
                    float influence = Mathf.InverseLerp(0, endLerpDistance, progressToNextNodePosition);
                    Quaternion lastQuat = Quaternion.LookRotation(GridPos.VectorForBlockDir(lastMoveDir));
                    Quaternion moveQuat = Quaternion.LookRotation(GridPos.VectorForBlockDir(moveDir));
                    return Quaternion.Lerp(lastQuat, moveQuat, (influence * 0.5f) + 0.5f);
                }
            }
            else if (progressToNextNodePosition >= 0.5f + postArrivalTolerance)
            {
                float startLerpDistance = 0.5f + postArrivalTolerance;
                if ((moveDir != queuedMoveDir) && (queuedMoveDir != MoveDir.None))
                {
                    float influence = Mathf.InverseLerp(startLerpDistance, 1, progressToNextNodePosition);
                    Quaternion moveQuat = Quaternion.LookRotation(GridPos.VectorForBlockDir(moveDir));
                    Quaternion queuedQuat = Quaternion.LookRotation(GridPos.VectorForBlockDir(queuedMoveDir));
                    return Quaternion.Lerp(moveQuat, queuedQuat, influence / 2.0f);
                }
            }
            return Quaternion.LookRotation(GridPos.VectorForBlockDir(moveDir));
        }
        // With no move direction there is no facing to derive, so the identity rotation is used.
        return Quaternion.identity;
    }

    public override void FinalizeLoadFromData()
    {
        base.FinalizeLoadFromData();
        // Runs after the saved water and fuel levels are applied, so power matches the loaded
        // state.
        CalcPoweredState();
    }

    protected override void OnFailedToFindValidAutoNode()
    {
        StopMovementAtEndOfPath();
        // Stops at the path end and waits 0.25 before another path attempt.
        recalcCooldown = 0.25f;
    }

    public override bool IsCompatibleWithPotentialNextNode(NavData node)
    {
        if (!base.IsCompatibleWithPotentialNextNode(node))
        {
            return false;
        }
        // Only rail nodes are accepted, on top of the base checks.
        return ((node.navPathType == NavPathType.Rail));
    }

    /// <summary>
    /// At a node (progress at or below 0) it turns to the next valid direction, stepping by +1 or
    /// -1; mid-segment it reverses the path and sets speed to 2, but only when there is a next
    /// node.
    /// </summary>
    public override void Rotate(bool reverse)
    {
        if (progressToNextNodePosition <= 0)
        {
            int rotationAmount = (reverse) ? -1 : 1;
            if (moveDir == MoveDir.None)
            {
                // default to following a straight line from out-direction
                TestRotationFrom(GridData.RotateMoveDir(MoveDir.N, rotationAmount), rotationAmount);
            }
            else
            {
                TestRotationFrom(GridData.RotateMoveDir(moveDir, rotationAmount), rotationAmount);
            }
        }
        else
        {
            if (nextPathNode != null)
            {
                ReversePath();
                currentMoveSpeed = 2;
            }
        }
    }

    /// <summary>
    /// Keeps the current direction if it is still valid here, or else steps by +1 from it, with N
    /// as the start when there is no direction.
    /// </summary>
    public void OnRepositionedFromCursor()
    {
        if (moveDir == MoveDir.None)
        {
            TestRotationFrom(MoveDir.N, 1);
        }
        else
        {
            TestRotationFrom(moveDir, 1);
        }
    }

    /// <summary>
    /// Tries initialTestDir and then up to three further steps of rotationAmount, and the first
    /// valid one wins; with no occupied node the first is accepted, and if none is valid moveDir
    /// stays as it was.
    /// </summary>
    public void TestRotationFrom(MoveDir initialTestDir, int rotationAmount)
    {
        for (int i = 0; i < 4; i++) // only up to four possible directions
        {
            MoveDir testDir = GridData.RotateMoveDir(initialTestDir, rotationAmount * i);
            if ((occupiedNode == null) || occupiedNode.IsValidRailCartDirection(testDir))
            {
                moveDir = testDir;
                pathState = PathfindState.Valid;
                MoveToCurrentPositionAndRotation();
                return;
            }
        }
    }

    public override bool IsRotatable()
    {
        return true;
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        // The cart is taken out of the manager's railCarts list only when updateMetadata is true.
        if (updateMetadata)
        {
            AgentManager.Instance.railCarts.Remove(this);
        }
        base.RemoveFromGame(updateMetadata);
    }
}
