/*
 * Drives a grid-moving agent that carries items, picking which queued behavior to run, finding
 * paths for it and stepping node by node while reacting to other agents in the way. Player
 * commands build an ordered list of command behaviors through the AssignAndRun methods;
 * SelectCurrentBehavior then scans that list round-robin and makes the first eligible one current.
 * Update runs a per-frame state machine on moveState and pathState: it asks the current behavior
 * to assess, finalize or retarget, calls CalcBehaviorPath and SeekPath, and moves. Path progress
 * goes through OnPathComplete, AdvancePathToNextSegment and TryAdvancedOccupied. Blocked steps
 * mark nodes in encounteredObstructions and set a new moveState for the next frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[SelectionBase]
public class ItemAgent : ItemConveyor
{
    /// <summary>
    /// Slot where the round-robin scan in SelectCurrentBehavior starts. It is set to the slot of
    /// the behavior that was chosen, reset to 0 by ClearCommandBehavior, and saved and loaded under
    /// the "idx" key.
    /// </summary>
    public int commandBehaviorIndex = 0;
    public Behavior currentBehavior;
    public List<Behavior> commandBehaviors;
    public List<Behavior> defaultBehaviors;
    public List<NavData> pathNodes;
    public List<AgentAnimator> agentAnimators;
    /// <summary>
    /// Nodes that blocked a step since the last successful one. They are cleared when the agent
    /// advances, reaches its target or tries an alternate target.
    /// </summary>
    public HashSet<NavData> encounteredObstructions;

    [System.NonSerialized] public float baseMoveSpeed;
    [System.NonSerialized] public bool canPlant = false;
    [System.NonSerialized] public ItemType harvestableFilter = ItemType.None;

    public LineRenderer pathIndicator;

    /// <summary>
    /// Static, so the switch applies to every agent at once. When it is set, default behaviors are
    /// offered before command behaviors.
    /// </summary>
    public static bool useDefaultBehaviors = false;

    public bool debugPath = false;
    /// <summary>
    /// Set by TryAvoidanceNode so the one-step sidestep is not refused as unwalkable.
    /// AdvanceOccupiedBlock clears it once the step is taken.
    /// </summary>
    public bool tempIgnoreWalkability = false;

    /// <summary>
    /// Endpoints of the preview arc that UpdateAgentHighlight draws. RecalculateTargetTransforms
    /// derives them from the command behaviors, and no arc is drawn unless both are non-null.
    /// </summary>
    public TargetData targetTransformStart;
    public TargetData targetTransformEnd;

    HashSet<ItemType> uniqueOwnedItems;
    /// <summary>
    /// Reused buffer that TestInsertDiscard fills with owned item types that fall outside the
    /// requested set. AddDiscard copies its contents, so refilling it later does not change an
    /// existing discard behavior.
    /// </summary>
    HashSet<ItemType> tempItemsToDiscard;

    public bool isOverviewCached = false;

    /// <summary>
    /// Explicit cast, so it throws InvalidCastException if the inherited inventory is some other
    /// type.
    /// </summary>
    public SlotInventory slotInventory => (SlotInventory)inventory;

    protected override void Awake()
    {
        base.Awake();
        rb = GetComponent<Rigidbody>();
        // The collections are created here rather than at their declarations, so any method that
        // touches them assumes Awake has already run.
        pathNodes = new List<NavData>();
        encounteredObstructions = new HashSet<NavData>();
        defaultBehaviors = new List<Behavior>();
        commandBehaviors = new List<Behavior>();
        uniqueOwnedItems = new HashSet<ItemType>();
        tempItemsToDiscard = new HashSet<ItemType>();
    }

    protected override void LoadDef(AgentDefinition def)
    {
        base.LoadDef(def);
        canPlant = def.canPlant;
        baseMoveSpeed = def.defaultSpeed;
        harvestableFilter = def.harvestableFilter;
    }

    protected override void OnIdleStateChanged()
    {
        BuildActionPanel.SetStale();
        isOverviewCached = false;
    }

    public override AgentData GetData()
    {
        AgentData d = base.GetData();
        d.behaviors = new List<BehaviorData>();
        foreach (Behavior b in defaultBehaviors)
        {
            d.behaviors.Add(b.GetData());
        }
        foreach (Behavior b in commandBehaviors)
        {
            d.behaviors.Add(b.GetData());
        }
        d.AddInt("idx", commandBehaviorIndex);
        return d;
    }

    protected override void PasteData(AgentData data)
    {
        if(type == data.agentType)
        {
            // Pasting replaces all command behaviors and only works between agents of the same
            // type. The pasted move state is in place while the behaviors load, and then it is
            // replaced so that Update picks a behavior on a later frame.
            ClearCommandBehavior();
            MoveState pastedMoveState = MoveState.Idle;
            data.TryGetEnumProperty(data.moveState, ref pastedMoveState);
            this.moveState = pastedMoveState;
            LoadBehaviorFromData(data.behaviors);
            moveState = MoveState.RecalculatingBehavior;
        }
    }
    // Base implementation (empty behavior)
    // Subclasses can override to inject bot-specific default routines
    public virtual void LoadDefaultBehaviors() { }

    protected override void RecalcMoveSpeedForTerrain()
    {
        // The terrain factor is scaled by 0.1 and the speed is divided by the result. For example,
        // a factor of 10 gives 1 and keeps baseMoveSpeed, while a factor of 20 gives 2 and halves
        // it.
        float speedFactor = SpeedFactorForNode(terrainNode, moveDir) * 0.1f;
        currentMoveSpeed = (1 / speedFactor) * this.baseMoveSpeed;
    }

    public override NavData TargetNavNode()
    {
        return occupiedNode;
    }

    /// <summary>
    /// Pathfinds for the current behavior using its search condition. It refuses to path when the
    /// target cell holds an idle agent and the condition asks to be blocked by one, marking
    /// TargetBlocked instead so Update tries an alternate target.
    /// </summary>
    public void CalcBehaviorPath()
    {
        NavSearchCondition condition = currentBehavior.navSearchCondition;
        if(condition == null)
        {
            Debug.LogWarning("No search condition specified");
            return;
        }
        if (moveState == MoveState.AvoidingObstruction)
        {
            // While avoiding, occupied nodes are left out of the search. The flag stays on the
            // behavior's condition object after this call, and OnPathError checks it to end a
            // MoveToPosition in place.
            condition.excludeOccupied = true;
        }
        if (condition.isBlockedByIdleOccupied && condition.targetNode.isOccupied && condition.targetNode.occupyingAgent.moveState == MoveState.Idle)
        {
            Debug.LogWarning(this + " Blocked by idle " + condition.targetNode.occupyingAgent);
            moveState = MoveState.TargetBlocked;
            return;
        }
        SeekPath(occupiedNode, condition);
    }

    void UpdateAgentHighlight()
    {
        if ((isHighlighted || isSelected) || Menu.Instance.isAltMenuVisible)
        {
            // Counts the preview lines in use, so RemovePreviewLinesAbove can drop any extra lines
            // left from earlier frames.
            int arcIndex = 0;
            if (targetTransformStart != null && targetTransformEnd != null)
            {
                PreviewLine pathPreviewLine = GetPreviewLine(arcIndex);
                pathPreviewLine.SetArc(targetTransformStart.GetTargetingVector(), transform.position, targetTransformEnd.GetTargetingVector());
                arcIndex++;
            }

            RemovePreviewLinesAbove(arcIndex);

        }
        else
        {
            RemovePreviewLinesAbove(0);
        }
    }

    protected virtual void Update()
    {
        // The shared pathfinding counter is reset at the start of each agent's Update. SeekPath
        // rejects a path when the counter passes 100000 after a search.
        NavManager.Instance.safetyCount = 0;
        if (null != pathIndicator && null != currentBehavior && currentBehavior.targetNode != null)
        {
            pathIndicator.SetPosition(0, transform.position);
            pathIndicator.SetPosition(1, currentBehavior.targetNode.position.WorldVector);
        }

        UpdateAgentHighlight();

        // Behavior selection runs before the pause check, so commands given while paused take
        // effect at once. The cooldown itself only counts down while time runs.
        if (moveState == MoveState.RecalculatingBehavior && recalcCooldown <= 0)
        {
            SelectCurrentBehavior();
        }

        if (TimeManager.isPaused)
        {
            return;
        }

        if (recalcCooldown > 0)
        {
            recalcCooldown -= TimeManager.deltaGameTime;
            return;                
        }

        if (moveState == MoveState.Idle)
        {
            return;
        }

        // The state checks below are separate ifs, not else-ifs, so one frame can go from
        // retargeting to assessing, finalizing, pathing and moving in turn. currentBehavior is
        // checked again before each use because an earlier call may have cleared it.
        if(moveState == MoveState.TargetBlocked || pathState == PathfindState.Error)
        {
            if (null != currentBehavior)
            {
                currentBehavior.TryAlternateTarget();
                encounteredObstructions.Clear();
            }
        }
        if (moveState == MoveState.PendingAssess && null != currentBehavior)
        {
            currentBehavior.AssessTarget();
        }
        if (moveState == MoveState.PendingFinalize && null != currentBehavior)
        {
            currentBehavior.FinalizeTarget();
        }

        if (null != currentBehavior)
        {
            if (moveState == MoveState.PendingPath ||  moveState == MoveState.AvoidingObstruction)
            {
                // A new path is requested only when no path is pending or valid, so the search
                // runs once per PendingPath or AvoidingObstruction episode and not every frame.
                if (pathState == PathfindState.None)
                {
                    CalcBehaviorPath();
                    if(null != currentBehavior)
                    {
                        currentBehavior.requireUnobstructedPath = false;
                    }                    
                }
            }
            UpdateMove();
                        
            if (null != currentBehavior && moveState == MoveState.ReachedTarget)
            {
                currentBehavior.UpdateWhileAtTarget();
            }
            if (null != currentBehavior && currentBehavior.isInvalid)
            {
                // An invalid behavior is given up after 0.5 game seconds (5 × 0.1). Then
                // SelectCurrentBehavior looks for a replacement.
                QueueBehaviorRecalc(5f * 0.1f);
            }
        }
    }

    protected override void UpdateMove()
    {
        base.UpdateMove();
        if (agentAnimators != null)
        {
            foreach (AgentAnimator anim in agentAnimators)
            {
                anim.Animate(TimeManager.deltaGameTime * currentMoveSpeed);
            }
        }
    }

    protected override void OnFullyArrivedAtOccupiedNode()
    {
        // At the last path node the trip is over; otherwise the next segment starts.
        if (pathIndex == pathNodes.Count - 1)
        {
            OnReachedTarget();
        }
        else
        {
            AdvancePathToNextSegment();
        }
    }

    public void QueueBehaviorRecalc(float delayTime)
    {
        moveState = MoveState.RecalculatingBehavior;
        recalcCooldown = delayTime;
    }

    /// <summary>
    /// Tells whether a waiting agent should keep waiting for the occupant of the next node.
    /// Occupants that are stopped, blocked or rechecking end the wait, while occupants still in
    /// motion or pending keep it going. Any state not listed also keeps the wait going.
    /// </summary>
    private bool ShouldContinueWaiting(MoveState occupyingAgentState)
    {
        switch (occupyingAgentState)
        {
            case MoveState.Idle:
            case MoveState.ReachedTarget:
            case MoveState.WaitingForOccupiedNodeToClear:
            case MoveState.TargetBlocked:
            case MoveState.Invalid:
            case MoveState.RecalculatingBehavior:
                return false;

            case MoveState.Moving:
            case MoveState.AvoidingObstruction:
            case MoveState.PendingAssess:
            case MoveState.PendingFinalize:
            case MoveState.PendingPath:
                return true; 

            default:
                return true;
        }
    }

    protected override void AdvancePathToNextSegment()
    {
        // A null node in the path sets pathState to Error, and Update then tries an alternate
        // target.
        lastPathNode = pathNodes[pathIndex];
        if(lastPathNode == null)
        {
            pathState = PathfindState.Error;
            return;
        }
        // The clamp keeps the index in range. With 3 nodes and pathIndex 2 it stays at 2, so
        // nextPathNode equals lastPathNode.
        pathIndex = Mathf.Clamp(pathIndex + 1, 0, pathNodes.Count - 1);
        nextPathNode = pathNodes[pathIndex];

        if (TestReachBehaviorTarget())
        {
            OnReachedTarget();
        }
        else
        {
            TryAdvancedOccupied(nextPathNode);
        }
    }

    /// <summary>
    /// Decides whether the agent may step into testNode, and when it may not, which state to take
    /// from what the occupant is doing. Idle, moving, waiting, invalid or rechecking occupants, and
    /// occupants sitting on a different target, lead to avoidance. An occupant on the same target,
    /// or the target node itself, leads to TargetBlocked unless this is a plain move. Because
    /// shouldInterrupt never becomes true, an occupied node always ends the method before the
    /// walkability check.
    /// </summary>
    protected override void TryAdvancedOccupied(NavData testNode)
    {
        bool shouldInterrupt = false;

        if (testNode.isOccupied)
        {
            // --- Existing Checks ---
            if (moveState == MoveState.WaitingForOccupiedNodeToClear)
            {
                // While waiting, an occupant that is still active keeps the agent waiting, and a
                // red half-line to it is drawn for debugging. Otherwise the occupant is evaluated
                // again below.
                if (ShouldContinueWaiting(testNode.occupyingAgent.moveState))
                {
                    Vector3 ray1 = transform.position + Vector3.up;
                    Vector3 ray2 = testNode.worldVector + Vector3.up;
                    Vector3 ray3 = ray1 + (ray2 - ray1) * 0.5f;
                    Debug.DrawLine(ray1, ray3, Color.red);
                    return;
                }
            }
            
            // --- Target Node Logic ---
            if (IsBehaviorTargetNode(testNode))
            {
                // For a plain move, arriving next to an occupied destination counts as arriving.
                if (currentBehavior != null && currentBehavior.type == BehaviorType.MoveToPosition)
                {
                    OnReachedTarget();
                }
                else
                {
                    OnAdvanceBlockFailed(MoveState.TargetBlocked);
                }
            }
            
            // --- General Occupancy Logic ---
            else if (testNode.occupyingAgent.moveState == MoveState.Idle || testNode.occupyingAgent.moveState == MoveState.RecalculatingBehavior) // Form of wait behavior
            {
                encounteredObstructions.Add(testNode);
                OnAdvanceBlockFailed(MoveState.AvoidingObstruction);
            }
            else if (testNode.occupyingAgent.moveState == MoveState.Moving)
            {
                encounteredObstructions.Add(testNode);
                OnAdvanceBlockFailed(MoveState.AvoidingObstruction);
            }
            else if (testNode.occupyingAgent.moveState == MoveState.TargetBlocked)
            {
                encounteredObstructions.Add(testNode);
                OnAdvanceBlockFailed(MoveState.PendingAssess);
            }
            else if (testNode.occupyingAgent.moveState == MoveState.ReachedTarget)
            {
                // An agent that has reached its own different target will not move soon, so the
                // agent routes around it. An agent with the same target forms a queue, so the
                // target is treated as blocked.
                if (IsNodeBlockedByUnrelatedQueue(testNode))
                {
                    encounteredObstructions.Add(testNode);
                    OnAdvanceBlockFailed(MoveState.AvoidingObstruction);
                }
                else
                {
                    OnAdvanceBlockFailed(MoveState.TargetBlocked);
                }
            }
            else if (testNode.occupyingAgent.moveState == MoveState.AvoidingObstruction)
            {
                OnAdvanceBlockFailed(MoveState.WaitingForOccupiedNodeToClear);
            }
            else if (testNode.occupyingAgent.moveState == MoveState.WaitingForOccupiedNodeToClear)
            {
                if(testNode.occupyingAgent.nextPathNode == this.occupiedNode)
                {
                    shouldInterrupt = false;
                }
                encounteredObstructions.Add(testNode);
                OnAdvanceBlockFailed(MoveState.AvoidingObstruction);
            }
            else if (testNode.occupyingAgent.moveState == MoveState.Invalid)
            {
                encounteredObstructions.Add(testNode);
                OnAdvanceBlockFailed(MoveState.AvoidingObstruction);
            }
            else
            {
                OnAdvanceBlockFailed(MoveState.WaitingForOccupiedNodeToClear);
            }

            if(!shouldInterrupt)
            {
                return;
            }
        }

        // An unwalkable node on the path only blocks the target when it is the target itself. Any
        // other unwalkable node is marked as an obstruction to route around.
        if (!testNode.IsPotentiallyWalkable(type) && !tempIgnoreWalkability)
        {
            if (currentBehavior != null && currentBehavior.targetNode == testNode)
            {
                Debug.LogWarning(this + "  Encountered unwalkable at target node! set as blocked");
                OnAdvanceBlockFailed(MoveState.TargetBlocked);
            }
            else
            {
                Debug.LogWarning(this + " encountered unwalkable in path");
                encounteredObstructions.Add(testNode);
                OnAdvanceBlockFailed(MoveState.AvoidingObstruction);
            }
            return;
        }

        AdvanceOccupiedBlock(testNode);
    }

    protected override void AdvanceOccupiedBlock(NavData testNode)
    {
        // Taking a step clears the obstruction memory and the one-off walkability override before
        // the base class moves the occupancy.
        CheckExploration(testNode);
        encounteredObstructions.Clear();
        tempIgnoreWalkability = false;
        base.AdvanceOccupiedBlock(testNode);
    }

    /// <summary>
    /// Returns true when the occupant is an item agent whose current behavior aims at a different
    /// node than this agent's. Requires this agent's currentBehavior to be non-null.
    /// </summary>
    private bool IsNodeBlockedByUnrelatedQueue(NavData testNode)
    {
        if (Item.IsItemAgent(testNode.occupyingAgent.type))
        {
            ItemAgent blockingAgent = (ItemAgent)testNode.occupyingAgent;
            if (blockingAgent.currentBehavior != null && blockingAgent.currentBehavior.targetNode != currentBehavior.targetNode)
            {
                return true;
            }
        }
        return false;
    }

    protected override bool IsBehaviorTargetNode(NavData testNode)
    {
        // Requires currentBehavior to be non-null.
        return testNode == currentBehavior.targetNode;
    }

    void UpdateSight()
    {
        // Turns the rigidbody's transform toward the current path node at its own height, so the
        // turn stays horizontal.
        Vector3 targetVector = pathNodes[pathIndex].position.WorldVector;
        Vector3 correctedVector = new Vector3(targetVector.x, transform.position.y, targetVector.z);
        rb.transform.LookAt(correctedVector);
    }

    public bool IsIdle()
    {
        return moveState == MoveState.Idle;
    }

    protected override bool TestReachBehaviorTarget ()
    {
        if(null == currentBehavior)
        {
            return false;
        }


        NavSearchCondition condition = currentBehavior.navSearchCondition;
        if(condition == null)
        {
            Debug.LogWarning("No search condition specified on " + this);
            return false;
        }
        // A target counts as reached at the next node only when that node meets the search
        // condition and the behavior accepts being adjacent as arrival. Otherwise the agent keeps
        // stepping.
        return (condition.MeetsRequirement(nextPathNode) && currentBehavior.isTargetReachedWhenAdjacent);
    }

    /// <summary>
    /// Left empty, so the exploration call in AdvanceOccupiedBlock does nothing for this agent.
    /// </summary>
    protected override void CheckExploration(NavData testNode)
    {
    }

    /// <summary>
    /// Finds a path from the occupied node to whatever the condition accepts. Results go to
    /// OnPathComplete, and a null start, an empty result or an exceeded safety count go to
    /// OnPathError.
    /// </summary>
    public void SeekPath(NavData occupiedStartNode, NavSearchCondition condition)
    {
        if (occupiedStartNode == null)
        {
            OnPathError(PathErrorType.NullStartNode, condition);
            return;
        }
        // The agent is already on the target. If it is partway between nodes, a two-node path from
        // lastPathNode to nextPathNode lets it finish the step; otherwise it arrives at once.
        if (occupiedStartNode == condition.targetNode)
        {
            //  almost at the end of the line, already where we want to be
            pathState = PathfindState.Valid;

            if (progressToNextNodePosition > 0 && lastPathNode != null)
            {

                //  If we're currently moving to the next position, keep momentum going
                pathNodes.Clear();
                pathNodes.Add(lastPathNode);
                pathNodes.Add(nextPathNode);
                pathIndex = 1;
                moveState = MoveState.Moving;
            }
            else if(nextPathNode != null && lastPathNode != nextPathNode)
            {
                pathNodes.Clear();
                pathNodes.Add(lastPathNode);
                pathNodes.Add(nextPathNode);
                pathIndex = 1;
                moveState = MoveState.Moving;
            }
            else
            {
                OnReachedTarget();
            }
            return;
        }
        if (condition.targetNode != null)
        {
            // The search radius is twice the block distance to the target, with a minimum of 8. A
            // target 3 blocks away gives 8, and one 10 blocks away gives 20.
            int goalDistance = Mathf.Max(8, occupiedStartNode.position.BlockDistance(condition.targetNode.position) * 2);
            condition.maxBlockRadius = goalDistance;
        }
        condition.origin = occupiedStartNode.position;
        List<NavData> resultNodes = NavManager.Instance.NavPathWithCondition(occupiedStartNode, condition, this);
        if (resultNodes == null || resultNodes.Count == 0)
        {
            OnPathError(PathErrorType.ZeroPathLength, condition);
            return;
        }
        if (NavManager.Instance.safetyCount > 100000)
        {
            OnPathError(PathErrorType.SafetyCountExceeded, condition);
            return;
        }
        OnPathComplete(resultNodes);
    }

    protected override void OnReachedTarget()
    {
        StopMovementAtEndOfPath();
        encounteredObstructions.Clear();

        moveState = MoveState.ReachedTarget;
        currentBehavior.OnReachedTarget();
    }

    protected virtual bool TryOverrideBehavior()
    {   
        return false;
    }

    /// <summary>
    /// Tries each command behavior once, starting at commandBehaviorIndex and wrapping around. With
    /// 3 behaviors and index 2, the order is 2, 0, 1. foundValidCommand stays true only if every
    /// behavior that failed is permanently invalid. When nothing is chosen, the agent goes idle. A
    /// non-empty list queues another attempt in 1 second with the idle alert, whatever
    /// foundValidCommand holds, and an empty list shows the no-command alert.
    /// </summary>
    public void SelectCurrentBehavior()
    {
        bool foundValidCommand = true;
        if (useDefaultBehaviors)
        {
            for (int i = 0; i < defaultBehaviors.Count; i++)
            {
                Behavior b = defaultBehaviors[i];
                if (TrySetCurrent(b))
                {
                    Debug.Log("Selected a default behavior");
                    return;
                }
            }
        }
        for (int i = 0; i < commandBehaviors.Count; i++)
        {
            int behaviorIndex = (i + commandBehaviorIndex) % commandBehaviors.Count;
            Behavior b = commandBehaviors[behaviorIndex];
            if (TrySetCurrent(b))
            {
                commandBehaviorIndex = behaviorIndex;
                return;
            }
            if (!b.IsPermanentlyInvalid())
            {
                foundValidCommand = false;
            }
        }
        if (null != currentBehavior)
        {
            currentBehavior.OnRemovedFromCurrent();
        }
        SetAsIdle(); 
        

        // Only queue a recalc if we have a looping list of behaviors that are valid.
        // Otherwise, the agent will get spammed with repeat requests to find its target, when it is no longer available
        // Instead, we rely on the interrupts for when a behavior should restart
        if (!foundValidCommand)
        {
            QueueBehaviorRecalc(1f);
            SetEntityAlertState(EntityAlertType.AgentIsIdle);  // ! to show the agent is idle. Intended as a "go here" request,
            // better to have this other state for "you didn't set me up right" vs the 1 command bots that are just trying to find a task
        }
        else if (commandBehaviors.Count > 0)
        {
            QueueBehaviorRecalc(1f); // The behavior will just wait in place and tick down a path request until it is valid again.
            SetEntityAlertState(EntityAlertType.AgentIsIdle);
        }
        else
        {
            SetEntityAlertState(EntityAlertType.AgentHasNoCommand);
        }
    }

    /// <summary>
    /// Accepts b as the current behavior only if it is not permanently failed, still wants to be
    /// current, is not temporarily invalid and stays valid after AssessTarget. These checks change
    /// b.invalidReason even when b is rejected. On success, the old current behavior is notified,
    /// the cooldown is cleared and any alert is removed.
    /// </summary>
    public bool TrySetCurrent(Behavior b)
    {
        // e.g. No resource remaining, lack requirements for multiple behaviors
        if (b.invalidReason == InvalidBehaviorReason.PermanentFailure || b.invalidReason == InvalidBehaviorReason.PermanentlyRanOutOfHarvestTarget)
        {
            return false;
        }

        if (!b.ShouldBeCurrent())
        {
            // e.g. Behavior started with a pick up item, and has already picked up an item and moved on to the dropoff (ShouldBeCurrent = false)

            b.invalidReason = InvalidBehaviorReason.ShouldNotBeCurrent;
            return false;
        }
        if (b.IsTemporarilyInvalid())
        {
            // e.g. We don't have the requirements for a behavior, but we do for another
            // e.g. We have no harvestable target for a behavior for now, but we could be able to get one later

            return false;
        }

        b.invalidReason = InvalidBehaviorReason.None;
        b.AssessTarget();
        if (b.isInvalid)
        {
            // e.g Inventory is our of space when we assess the target for a pickup behavior
            return false;
        }

        if (null != currentBehavior && b != currentBehavior)
        {
            currentBehavior.OnRemovedFromCurrent();
        }
        currentBehavior = b;
        recalcCooldown = 0f;
        SetEntityAlertState(EntityAlertType.None);
        return true;
    }

    public void AssignAndRunMove(GridPos p)
    {
        AssignAndRunMove(NavManager.Instance.GetData(p));
    }

    /// <summary>
    /// Replaces all commands with one MoveToPosition to targetNode and selects it at once.
    /// </summary>
    public void AssignAndRunMove(NavData targetNode)
    {
        ClearCommandBehavior();
        MoveToPosition m = MoveToPosition.CreateMoveToPosition();
        m.AssignTarget(targetNode);
        m.category = BehaviorCategory.Command;
        AddCommandBehavior(m);
        SelectCurrentBehavior();
    }

    /// <summary>
    /// Does nothing when validTypes is null or empty. Otherwise ItemsNotInFilterList fills
    /// tempItemsToDiscard from the owned types and validTypes, and a non-empty result becomes a
    /// discard behavior.
    /// </summary>
    public void TestInsertDiscard(HashSet<ItemType> validTypes)
    {
        if (validTypes == null || validTypes.Count == 0)
        {
            return;
        }
        Item.ItemsNotInFilterList(uniqueOwnedItems, validTypes, tempItemsToDiscard);
        if(tempItemsToDiscard.Count > 0)
        {
            AddDiscard(tempItemsToDiscard);
        }
    }

    public DiscardItem CurrentDiscardBehavior()
    {
        foreach (Behavior b in commandBehaviors)
        {
            if (b.type == BehaviorType.DiscardItem)
            {
                return (DiscardItem)b;
            }
        }
        return null;
    }

    /// <summary>
    /// Keeps at most one DiscardItem among the commands by merging new types into the existing one
    /// without duplicates. A new one is inserted at slot 0, so the round-robin scan reaches it
    /// first after a reset index.
    /// </summary>
    public void AddDiscard(HashSet<ItemType> itemsToDiscard)
    {
        DiscardItem discardBehavior = CurrentDiscardBehavior();
        
        if (null != discardBehavior)
        {
            foreach (ItemType type in itemsToDiscard)
            {
                if (!discardBehavior.validItemTypes.Contains(type))
                {
                    discardBehavior.validItemTypes.Add(type);
                }
            }
        }
        else
        {
            discardBehavior = DiscardItem.CreateDiscardItem();
            discardBehavior.validItemTypes = new List<ItemType>();
            discardBehavior.validItemTypes.AddRange(itemsToDiscard);
            discardBehavior.itemAgent = this;
            commandBehaviors.Insert(0, discardBehavior);
        }
        discardBehavior.startPosition = occupiedNode.position.WorldVector;
        QueuePathRecalc();
        Debug.Break();
    }

    /// <summary>
    /// Refreshes uniqueOwnedItems after every inventory change, so the discard and deliver-all
    /// logic sees current holdings.
    /// </summary>
    public override void ProcessInventoryChange(InventoryChangeMode pendingInventoryChange)
    {
        base.ProcessInventoryChange(pendingInventoryChange);
        CalcInventoryMetadata();
    }

    public override void CalcInventoryMetadata()
    {
        base.CalcInventoryMetadata();
        inventory.CalcUniqueOwnedItems(uniqueOwnedItems);
    }

    /// <summary>
    /// One-shot plant of the cursor's item types at plantTarget, after any discard of items that do
    /// not match.
    /// </summary>
    public void AssignAndRunSinglePlant(TargetData plantTarget)
    {
        ClearCommandBehavior();
        TestInsertDiscard(CustomCursor.Instance.transferItemTypes.hashSet);
        PlantItem plantBehavior = PlantItem.CreatePlantItem();
        plantBehavior.ConfigurePlant(CustomCursor.Instance.transferItemTypes.hashSet, plantTarget.GetWorldVector());
        plantBehavior.moveItemTarget.Load(plantTarget); // don't validate to a tile
        AddCommandBehavior(plantBehavior);
        plantBehavior.isOneShot = true;
        SelectCurrentBehavior();
    }

    /// <summary>
    /// Builds a pickup, plant, harvest and dropoff chain in that list order. Pickup and plant both
    /// require plantable seeds. Harvest types come from the seeds, and seeds with no harvest result
    /// are skipped. The harvest search starts at the initial plant target when there is one,
    /// otherwise at the pickup target. Without a structure to plant into, the pickup and plant run
    /// only once.
    /// </summary>
    public void AssignAndRunPlant(HashSet<ItemType> seedTypes, TargetData pickupTarget, TargetData initialPlantTarget)
    {
        ClearCommandBehavior();
        TestInsertDiscard(CustomCursor.Instance.transferItemTypes.hashSet);
        PickUpItem pickUpBehavior = PickUpItem.CreatePickUpItem();
        pickUpBehavior.LoadFromTarget(pickupTarget, seedTypes);
        pickUpBehavior.startPosition = occupiedNode.position;
        AddCommandBehavior(pickUpBehavior);
        pickUpBehavior.AddRequirement(new BehaviorRequirementPlantable(seedTypes));

        PlantItem plantBehavior = PlantItem.CreatePlantItem();
        plantBehavior.ConfigurePlant(seedTypes, pickupTarget.GetWorldVector());
        AddCommandBehavior(plantBehavior);
        plantBehavior.AddRequirement(new BehaviorRequirementPlantable(seedTypes));

        HashSet<ItemType> harvestTypes = new HashSet<ItemType>();

        foreach (ItemType seedType in seedTypes)
        {
            ItemType harvestType = Item.ItemHarvestedFromSeed(seedType);
            if (harvestType != ItemType.None)
            {
                harvestTypes.Add(harvestType);
            }
        }

        NavData harvestNode;
        if (initialPlantTarget != null)
        {
            harvestNode = initialPlantTarget.TargetNavNode();
        }
        else
        {
            harvestNode = pickupTarget.TargetNavNode();
            Debug.Log("No initial plant target, derive node: " + harvestNode);
        }

        HarvestItem harvestBehavior = HarvestItem.CreateHarvestItem();
        harvestBehavior.ConfigureHarvestFromUnspecified(harvestTypes, harvestNode.position);
        
        AddCommandBehavior(harvestBehavior);
        AddDropoffBehavior(pickupTarget, null, harvestTypes);

        harvestBehavior.AssignDropoff(pickupTarget);
        DropOffItem finalDropoffBehavior = this.GetComponent<DropOffItem>();
        if (null != finalDropoffBehavior) // may not have a dropoff behavior if the final behavior is a house
        {
            finalDropoffBehavior.startPosition = harvestNode.position.WorldVector;
        }

        if(null == initialPlantTarget || null == initialPlantTarget.structure)
        {
            Debug.Log("One off plant!");
            plantBehavior.isOneShot = true;
            pickUpBehavior.isOneShot = true;
        }
        SelectCurrentBehavior();
    }

    /// <summary>
    /// The dropoff is added before the harvest, so the scan offers it first and an agent already
    /// holding items can deliver before harvesting. Every DropOffItem then starts its search from
    /// the harvest node.
    /// </summary>
    public void AssignAndRunHarvest(ItemType itemType, NavData initialHarvestNode, TargetData specifiedDropoff)
    {
        ClearCommandBehavior();
        TestInsertDiscard(CustomCursor.Instance.transferItemTypes.hashSet);
        HarvestItem harvestBehavior = HarvestItem.CreateHarvestItem();
        harvestBehavior.ConfigureHarvest(itemType, initialHarvestNode);
        HarvestItem initialHarvest = harvestBehavior;
        AddDropoffBehavior(specifiedDropoff, null, CustomCursor.Instance.transferItemTypes.hashSet);
        initialHarvest.AssignDropoff(specifiedDropoff);
        AddCommandBehavior(harvestBehavior);
        foreach(Behavior b in commandBehaviors)
        {
            if(b is DropOffItem)
            {
                ((DropOffItem)b).startPosition = initialHarvestNode.position.WorldVector;
            }
        }
        SelectCurrentBehavior();
    }

    public bool IsTargeting(NavData d)
    {
        for (int i = 0; i < commandBehaviors.Count; i++)
        {
            Behavior b = commandBehaviors[i];
            if (b.IsTargetingNode(d))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Works out arc endpoints from the command list in order. MoveToPosition with a node, or
    /// DeliverAll, sets both endpoints and stops. Harvest, pickup and supply set the start, and
    /// dropoff sets the end, with later behaviors overwriting earlier ones. For [PickUpItem,
    /// DropOffItem] the arc runs from the pickup target to the dropoff target. The scan stops at
    /// the first behavior that has no current target and keeps whatever was set so far.
    /// </summary>
    public void RecalculateTargetTransforms()
    {
        targetTransformStart = null;
        targetTransformEnd = null;

        for (int i = 0; i < commandBehaviors.Count; i++)
        {
            Behavior b = commandBehaviors[i];
            if (b.CurrentTarget() == null)
            {
                return;
            }

            if (b.type == BehaviorType.MoveToPosition)
            {
                MoveToPosition m = (MoveToPosition)b;
                if(m.targetNode == null)
                {
                    continue;
                }
                targetTransformStart = new TargetData((BehaviorTarget)this);
                targetTransformEnd = new TargetData(((MoveToPosition)b).targetNode);
                return;
            }
            if (b.type == BehaviorType.DeliverAll)
            {
                targetTransformStart = new TargetData((BehaviorTarget)this);
                targetTransformEnd = ((DeliverAll)b).moveItemTarget;
                return;
            }
            if (b.type == BehaviorType.HarvestItem)
            {
                targetTransformStart = ((HarvestItem)b).moveItemTarget;
            }
            if (b.type == BehaviorType.DropOffItem)
            {
                targetTransformEnd = ((DropOffItem)b).moveItemTarget;
            }
            if (b.type == BehaviorType.PickUpItem)
            {
                targetTransformStart = ((PickUpItem)b).moveItemTarget;
            }
            if (b.type == BehaviorType.SupplyItem)
            {
                SupplyItem s = (SupplyItem)b;
                if (null != s.calculatedBehavior)
                {
                    targetTransformStart = s.calculatedBehavior.CurrentTarget();
                }
            }
        }
    }

    /// <summary>
    /// With no item types on the cursor, the discard check uses the types the destination accepts.
    /// Supply is listed before the plain dropoff to the same target.
    /// </summary>
    public void AssignAndRunSupply(TargetData actualStart, TargetData actualEnd)
    {
        ClearCommandBehavior();

        if(CustomCursor.Instance.transferItemTypes.Count == 0)
        {
            if(null != actualEnd.behaviorTarget)
            {
                TestInsertDiscard(actualEnd.behaviorTarget.ItemsAccepted());
            }            
        }
        else
        {
            TestInsertDiscard(CustomCursor.Instance.transferItemTypes.hashSet);
        }

        SupplyItem supplyBehavior = SupplyItem.CreateSupplyItem();
        supplyBehavior.ConfigureSupply(actualEnd);
        DropOffItem dropOffItem = DropOffItem.CreateDropOffItem();
        dropOffItem.AssignTarget(actualEnd, null, CustomCursor.Instance.transferItemTypes.hashSet);
        AddCommandBehavior(supplyBehavior);
        AddCommandBehavior(dropOffItem);
        SelectCurrentBehavior();
    }

    /// <summary>
    /// Delivers the cursor's item types, or when the cursor has none, every type owned at this
    /// moment. That list is copied, so later inventory changes do not widen it.
    /// </summary>
    public void AssignAndRunDeliverAll(TargetData deliveryTarget)
    {
        Debug.Log("Assign and run deliver all " + deliveryTarget);
        ClearCommandBehavior();
        DeliverAll deliverAll = DeliverAll.CreateDeliverAll();
        deliverAll.AssignTarget(deliveryTarget);
        deliverAll.validItemTypes = new List<ItemType>();
        if(CustomCursor.Instance.transferItemTypes.Count > 0)
        {
            deliverAll.validItemTypes.AddRange(CustomCursor.Instance.transferItemTypes.hashSet);
        }
        else
        {
            deliverAll.validItemTypes.AddRange(uniqueOwnedItems);
        }
        AddCommandBehavior(deliverAll);
        SelectCurrentBehavior();
    }

    /// <summary>
    /// The dropoff is listed before the pickup, so a loaded agent delivers first. The pickup starts
    /// its search near the destination. SelectCurrentBehavior is not called here; Update chooses a
    /// behavior once the cooldown is zero.
    /// </summary>
    public void AssignAndRunDistribute(TargetData actualStart, TargetData actualEnd)
    {
        ClearCommandBehavior();
        // discard similar to supply, but the dropoffs are different so we need to handle it differently
        if(CustomCursor.Instance.transferItemTypes.Count > 0)
        {
            TestInsertDiscard(CustomCursor.Instance.transferItemTypes.hashSet);
        }
        else
        {
            TestInsertDiscard(actualEnd.ItemsAccepted());
        }

        PickUpItem pickUpBehavior = PickUpItem.CreatePickUpItem();
        pickUpBehavior.LoadFromTarget(actualStart, CustomCursor.Instance.transferItemTypes.hashSet);
        pickUpBehavior.AssignDropoff(actualEnd);
        
        NavData endNode = actualEnd.TargetNavNode();
        if(endNode == null)
        {
            Debug.LogError("TARGET END NODE IS NULL - IS THIS OK?");
        }
        else
        {
            pickUpBehavior.startPosition = endNode.position;
        }        
        AddDropoffBehavior(actualEnd, actualStart.behaviorTarget, CustomCursor.Instance.transferItemTypes.hashSet);
        AddCommandBehavior(pickUpBehavior);
        moveState = MoveState.RecalculatingBehavior; // make sure to queue for recalc, since we don't have a target yet
    }

    /// <summary>
    /// Chooses the dropoff kind. A target with no behavior target that is not a physical item-path
    /// structure gets a plain move that requires an item. A House gets HouseDeliver, and anything
    /// else gets DropOffItem with excludeTarget left out. specifiedDropoff is dereferenced on the
    /// plain-move check, so it must be non-null.
    /// </summary>
    public void AddDropoffBehavior(TargetData specifiedDropoff, BehaviorTarget excludeTarget, HashSet<ItemType> dropoffItems)
    {
        bool isPhysicalDropoffStructure = false;
        if(null != specifiedDropoff && null != specifiedDropoff.structure && Structure.IsPhysicalItemPathStructure(specifiedDropoff.structure.type))
        {
            isPhysicalDropoffStructure = true;
            TutorialManager.Instance.OnDroppedOffToStructure();
        }

        if (specifiedDropoff.behaviorTarget == null && !isPhysicalDropoffStructure)
        {
            // Original simple move behavior
            MoveToPosition moveBehavior = MoveToPosition.CreateMoveToPosition();
            moveBehavior.AssignTarget(specifiedDropoff.nodeTarget);
            moveBehavior.category = BehaviorCategory.Command;
            moveBehavior.requireItem = true;
            AddCommandBehavior(moveBehavior);
            return;
        }
        if (specifiedDropoff.behaviorTarget != null && specifiedDropoff.behaviorTarget is House)
        {
            HouseDeliver deliver = HouseDeliver.CreateHouseDeliver();
            deliver.AssignHouseDeliverTarget(specifiedDropoff, dropoffItems);
            AddCommandBehavior(deliver);
            return;
        }

        DropOffItem dropoffBehavior = DropOffItem.CreateDropOffItem();
        dropoffBehavior.AssignTarget(specifiedDropoff, excludeTarget, dropoffItems);
        AddCommandBehavior(dropoffBehavior);
        if(specifiedDropoff.behaviorTarget != null && specifiedDropoff.behaviorTarget is House)
        {
            // we have no position
            dropoffBehavior.isFlexibleHouseDropoff = true;
            dropoffBehavior.moveItemTarget.isSpecified = false;
        }
    }
    
    public void ClearCommandBehavior()
    {
        // Iterating a copy keeps the loop valid even if RemoveFromAgent alters commandBehaviors.
        List<Behavior> removeList = new List<Behavior>();
        removeList.AddRange(commandBehaviors);
        foreach (Behavior b in removeList)
        {
            b.RemoveFromAgent();
        }
        this.commandBehaviors.Clear();
        this.commandBehaviorIndex = 0;
        isOverviewCached = false;
    }

    /// <summary>
    /// List order matters, because SelectCurrentBehavior scans in this order from
    /// commandBehaviorIndex.
    /// </summary>
    public void AddCommandBehavior(Behavior b)
    {
        b.itemAgent = this;
        QueuePathRecalc();
        commandBehaviors.Add(b);
        isOverviewCached = false;
    }

    /// <summary>
    /// Looks for a free step to one side: the first of the four neighbours that exists and is
    /// unoccupied gets a two-node path, ignoring walkability for that single step. Returns false
    /// when all four are missing or occupied.
    /// </summary>
    public bool TryAvoidanceNode()
    {
        for (int i = 0; i < 4; i++)
        {
            NavData testNode = occupiedNode.navNeighbors[i];
            if (testNode != null && !testNode.isOccupied)
            {
                Debug.Log("Found avoidance node! " + testNode);
                tempIgnoreWalkability = true;
                OnPathComplete(new List<NavData>() { occupiedNode, testNode });
                return true;                
            }
        }
        return false;
    }

    public  void OnPathError(PathErrorType errorType, NavSearchCondition searchCondition)
    {
        // When the search left out occupied nodes for a plain move and still failed, the agent
        // stops where it is and counts as arrived.
        if(searchCondition.excludeOccupied && null != currentBehavior && currentBehavior.type == BehaviorType.MoveToPosition)
        {
            OnReachedTarget();
            return;
        }
        // Otherwise the cooldown holds Update for 1 game second. Then the Error path state makes
        // the current behavior try an alternate target.
        moveState = MoveState.Invalid;
        pathState = PathfindState.Error;
        recalcCooldown = 1f;
    }

    public override void SetAsIdle()
    {
        pathNodes.Clear();
        base.SetAsIdle();
        currentBehavior = null;
        RecalculateTargetTransforms();
    }

    public void OnPathComplete(List<NavData> resultNodes)
    {
        if(null != pathIndicator)
        {
            Destroy(pathIndicator.gameObject);
            pathIndicator = null;
        }
        pathState = PathfindState.Valid;
        if (null != pathIndicator)
        {
            this.pathIndicator.enabled = false;
        }
        pathNodes.Clear();
        pathNodes.AddRange(resultNodes);

        // With two or more nodes, a step already in progress keeps going. lastPathNode is put in
        // front and pathIndex set to 1, which is now the first node of the new result. From a
        // standstill, the path starts at index 0 and the first segment is entered at once.
        if (pathNodes.Count >= 2)
        {
            moveState = MoveState.Moving;
            if(progressToNextNodePosition > 0 && lastPathNode != null)
            {
                // Being in a state of progress to the next position means we're already in motion, if there's a previously saved last node in this pathfinding,
                //    just set our node index to 1 which is position of the lastpathnode and keep momentum going
                pathIndex = 1;
                pathNodes.Insert(0, lastPathNode);
            }
            else
            {
                pathIndex = 0;
                AdvancePathToNextSegment();
            }
        }
        else if(pathNodes.Count == 1)
        {
            Debug.LogWarning("Hasn't accounted for 1 path vector on " + gameObject.name);
            OnReachedTarget();
        }
        else
        {
            Debug.LogWarning("Hasn't accounted for 0 path vectors");
            moveState = MoveState.Invalid;
            pathIndex = 0;
            pathState = PathfindState.None;
        }
    }

    public bool IsNodeInPath(NavData testNode)
    {
        for (int i = 0; i < pathNodes.Count; i++)
        {
            NavData n = pathNodes[i];
            if (testNode == n)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Lets every default and command behavior react to a removed target. ReplaceTargetNode and
    /// IsTargeting look only at command behaviors.
    /// </summary>
    public void RemoveFromBehaviors(WorldEntity target)
    {
        List<Behavior> concatBehaviors = new List<Behavior>();
        concatBehaviors.AddRange(defaultBehaviors);
        concatBehaviors.AddRange(commandBehaviors);

        foreach (Behavior b in concatBehaviors)
        {
            b.OnTargetRemoved(target);
        }
    }

    /// <summary>
    /// Maps an agent item type to its prefab; any other type logs an error and returns null.
    /// </summary>
    public static GameObject AgentPrefab(ItemType type)
    {
        switch (type)
        {
            case ItemType.Wagon:
                return PrefabManager.Instance.wagon;
            case ItemType.Harvester:
                return PrefabManager.Instance.harvester;
            case ItemType.Worker:
                return PrefabManager.Instance.person;
            case ItemType.FishingBoat:
                return PrefabManager.Instance.fishingBoat;
            case ItemType.Caravan:
                return PrefabManager.Instance.caravan;
            case ItemType.CargoBoat:
                return PrefabManager.Instance.cargoBoat;
            default:
                Debug.LogError("No prefab for agent " + type);
                return null;
        }
    }

    public string Label()
    {
        return type.ToString();
    }

    public override string ToString()
    {
        return this.gameObject.name + "(" + targetID + ")";
    }

    public string Status()
    {
        if (null != currentBehavior)
        {
            return currentBehavior.title; 
        }
        else
        {
            return TextDisplay.Text("Idle");
        }
    }

    /// <summary>
    /// Checks the four direct neighbours, plus sub-node neighbours when sub-paths are on. A null
    /// occupied node means false.
    /// </summary>
    public bool IsAdjacent(NavData testNode)
    {
        if (occupiedNode == null)
        {
            Debug.Log("null occupied or null target transfer node, can't assess transfer");
            return false;
        }
        for (int i = 0; i < 4; i++)
        {
            if (occupiedNode.navNeighbors[i] == testNode)
            {
                return true;
            }
            if (useSubPaths && occupiedNode.subNodeNeighbors[i] == testNode)
            {
                return true;
            }
        }
        return false;
    }
    protected override void OnCreatedFromCursor(ItemType conveyorType)
    {
        base.OnCreatedFromCursor(conveyorType);
        BuildActionPanel.SetStale();
    }

    /// <summary>
    /// Loaded agents start with no command behaviors and no current behavior. Only the saved scan
    /// index is restored here, and behaviors are added later through LoadBehaviorFromData.
    /// </summary>
    protected override void LoadFromData(AgentData data)
    {
        base.LoadFromData(data);
        currentBehavior = null;
        ClearCommandBehavior();
        commandBehaviorIndex = data.IntProperty("idx");
    }

    public void LoadBehaviorFromData(List<BehaviorData> behaviorData)
    {
        // Empty or missing behavior data leaves the agent idle with the no-command alert.
        if (behaviorData == null || behaviorData.Count == 0)
        {
            SetAsIdle();
            SetEntityAlertState(EntityAlertType.AgentHasNoCommand);
            return;
        }
        foreach (BehaviorData b in behaviorData)
        {
            b.LoadBehaviorForAgent(this);
        }
    }

    /// <summary>
    /// Destroys all owned behaviors before the base removal. The agent is removed from AgentManager
    /// only when updateMetadata is set, and the build panel is not refreshed while the whole game
    /// is being cleared.
    /// </summary>
    public override void RemoveFromGame(bool updateMetadata)
    {
        if(!GameManager.isClearing)
        {
            BuildActionPanel.SetStale();
        }
        if (null != pathIndicator)
        {
            Destroy(pathIndicator.gameObject);
            pathIndicator = null;
        }
        foreach (Behavior b in commandBehaviors)
        {
            Behavior.BehaviorDestroy(b);
        }
        foreach (Behavior b in defaultBehaviors)
        {
            Behavior.BehaviorDestroy(b);
        }
        currentBehavior = null;
        commandBehaviors.Clear();
        defaultBehaviors.Clear();
        if (updateMetadata)
        {
            AgentManager.RemoveAgent(this);
        }
        base.RemoveFromGame(updateMetadata);
        isOverviewCached = false;
    }

    public void ReplaceTargetNode(NavData oldNode, NavData newNode)
    {
        foreach (Behavior b in commandBehaviors)
        {
            b.ReplaceTargetNode(oldNode, newNode);
        }
    }

    public bool CanHarvest(ItemType itemToPickup)
    {
        return Item.MatchesFilterCache(itemToPickup, harvestableFilter);
    }

    /// <summary>
    /// Shows the current behavior's icon. With no current behavior and a non-idle state, it falls
    /// back to the first pickup command's icon, and otherwise returns null.
    /// </summary>
    public Sprite HoverHeaderIcon()
    {
        if(null != currentBehavior)
        {
            return currentBehavior.Icon();
        }
        else if(moveState != MoveState.Idle)
        {
            foreach (Behavior b in commandBehaviors)
            {
                if (b is PickUpItem)
                {
                    return ((PickUpItem)b).Icon();
                }
            }
            return null;
        }
        
        return null;
    }

    public bool IsBehaviorIconFullAlpha(int index)
    {
        return currentBehavior != null && currentBehavior.IsIconFullAlpha(index);
    }
}
