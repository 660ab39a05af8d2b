/*
 * Turns a click or drag over the highlighted target into an order for whatever is selected.
 * TargetActionResult runs inside the base AssessTarget on each highlight change. It both checks
 * the target and records in derivedPreviewType which kind of command applies. Perform later
 * switches on that same field, so it carries out whatever the last assessment decided. Logic links
 * are tested before cart hitching, and hitching before worker orders, so when several could apply,
 * linking wins. Worker orders also read the cursor's drag state (targetDragDirection and
 * behaviorStartTarget) to tell a drag between two targets from a single click.
 */
using System.Collections.Generic;
using UnityEngine;

/// Cursor action that commands the selection toward the highlighted target: selected logic
/// structures link to (or unlink from) it, a selected rail cart hitches to it, and selected
/// workers move there, harvest it, deliver to it, supply it, or, dragged from one building to
/// another, carry goods between the two.
public class CursorActionCommand : CursorAction {

    public CursorActionCommand () {
        // Init creates the cost list and the additional-structure list before anything reads them.
        Init();
    }

    public override object Value () {
        // Returning the select tool makes the inherited GetHeader and IconSprite show the select
        // tool's label and icon.
        return CursorTool.Select;
    }

    public override string Label () {
        return TextDisplay.Text(Strings.IssueCommand);
    }

    protected override PreviewType BasePreviewType () {
        // Each assessment starts at None, so a target that matches no command case leaves no
        // preview type; only the accepting branches below set one.
        return PreviewType.None;
    }

    /// Decides what the command does for the target (derivedPreviewType) and whether it can.
    public override InvalidReason TargetActionResult (CursorTarget target) {
        CursorTargetGroup selection = CursorAction.c.selectedWorldEntities;
        // Both a target and a selection are needed. Ignore makes AssessTarget report
        // SelectionResult.None rather than Invalid.
        if (!target.isAssigned || !selection.isAssigned) {
            return InvalidReason.Ignore;
        }

        LogicStructure targetLogic = target.GetLogicStructure();
        // Logic under the cursor that is itself selected is skipped, so a selected structure is
        // not offered a link to another member of the selection.
        if (null != targetLogic && !targetLogic.entity.isSelected) {
            bool hasLinkingLogic = false;
            bool isLinked = false;
            foreach (LogicStructure logic in SelectedLinkingLogic()) {
                hasLinkingLogic = true;
                // isLinked is ORed over every linking structure: if any one already links to the
                // target, the command becomes a removal, and Perform then unlinks the target from
                // all of them.
                isLinked |= logic.IsLinkedToOther(targetLogic);
            }
            // When no selected structure can link, the target's logic is ignored and the checks go
            // on to carts and workers.
            if (hasLinkingLogic) {
                derivedPreviewType = isLinked ? PreviewType.RemoveLogicLink : PreviewType.AddLogicLink;
                return InvalidReason.None;
            }
        }

        ItemConveyor attachPoint;
        ItemConveyor selectedCart = selection.SingleSelectedEntity() as ItemConveyor;
        // Hitching needs the entity from SingleSelectedEntity to be a cart of an attachable type
        // and an attach point found on the highlighted train. That attach point must not be the
        // cart itself.
        if (null != selectedCart && ItemConveyor.CanBeAttachedAsChildMover(selectedCart.type)
            && CursorAction.c.TryGetHighlightedTrainAttachPoint(out attachPoint) && attachPoint != selectedCart) {
            derivedPreviewType = PreviewType.AttachToParentMover;
            return InvalidReason.None;
        }

        // Worker orders need a behavior agent in the selection; a conveyor that is itself selected
        // is not a destination.
        if (!selection.containsBehaviorAgent || (null != target.conveyor && target.conveyor.isSelected)) {
            return InvalidReason.Ignore;
        }
        // Another worker under the cursor is for selecting, not a destination.
        if (null != target.agent) {
            return InvalidReason.Ignore;
        }

        CursorTarget start = CursorAction.c.behaviorStartTarget;
        // During a drag the start decides the order, and the end only has to be something workers
        // can target. Example: dragging from a bare resource to a building gives Harvest,
        // delivered to the building. Dragging from one building to another gives ItemPickup,
        // carrying from the first to the second.
        if (CursorAction.c.targetDragDirection == TargetDragDirection.TargetingOther) {
            if (null == target.behaviorTarget) {
                return InvalidReason.TargetNotCompatibleWithAction;
            }
            // The null building test sends a building that is also an item source to the pick-up
            // branch instead of harvest.
            if (null != start.itemSource && null == start.building) {
                derivedPreviewType = PreviewType.Harvest;
                return HarvestResult(start.itemSource.item);
            }
            if (null != start.behaviorTarget) {
                derivedPreviewType = PreviewType.ItemPickup;
                return InvalidReason.None;
            }
            return InvalidReason.TargetNotCompatibleWithAction;
        }

        // On a single click, a bare resource is harvested. A building gets either a drop-off or a
        // supply run, and any other spot with a navigation node is a move target.
        if (null != target.itemSource && null == target.building) {
            derivedPreviewType = PreviewType.Harvest;
            return HarvestResult(target.itemSource.item);
        }
        if (target.behaviorTarget is Building) {
            derivedPreviewType = AreAgentsCarrying() ? PreviewType.ItemDropoff : PreviewType.Supply;
            return InvalidReason.None;
        }
        if (null != target.TargetNode()) {
            derivedPreviewType = PreviewType.Move;
            return InvalidReason.None;
        }
        // No item source, building or navigation node under the cursor means there is nowhere for
        // the workers to go.
        return InvalidReason.CanNotNavigate;
    }

    /// Valid when at least one selected worker can harvest the item.
    InvalidReason HarvestResult (ItemType item) {
        foreach (WorldEntity e in CursorAction.c.selectedWorldEntities.worldEntities) {
            ItemAgent agent = e as ItemAgent;
            if (null != agent && agent.CanHarvest(item)) {
                return InvalidReason.None;
            }
        }
        return InvalidReason.AgentCanNotHarvest;
    }

    /// <summary>
    /// Returns true as soon as one selected worker has a non-empty inventory, and that one worker
    /// turns a building click into a drop-off for the whole selection.
    /// </summary>
    bool AreAgentsCarrying () {
        foreach (WorldEntity e in CursorAction.c.selectedWorldEntities.worldEntities) {
            ItemAgent agent = e as ItemAgent;
            if (null != agent && null != agent.inventory && agent.inventory.Count() > 0) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// TargetActionResult and Perform both call this, so the structures linked at Perform come from
    /// the selection at that moment, not from a list kept at assessment.
    /// </summary>
    List<LogicStructure> SelectedLinkingLogic () {
        List<LogicStructure> result = new List<LogicStructure>();
        foreach (WorldEntity e in CursorAction.c.selectedWorldEntities.worldEntities) {
            LogicStructure logic = e.GetLogicStructure();
            if (null != logic && logic.CanLinkToChildTargets()) {
                result.Add(logic);
            }
        }
        return result;
    }

    /// The command is given on release, with the start and end of the drag.
    public override void OnActionDown () {
    }

    /// <summary>
    /// Holding does nothing either, so a drag never issues repeated commands.
    /// </summary>
    public override void OnActionHold () {
    }

    public override void Perform () {
        base.Perform();
        CursorTarget target = CursorAction.c.highlightedTarget;
        // Move, Harvest, ItemDropoff, Supply and ItemPickup all fall to the default branch and go
        // to CommandAgents.
        switch (derivedPreviewType) {
        case PreviewType.AddLogicLink:
        case PreviewType.RemoveLogicLink:
            LogicStructure targetLogic = target.GetLogicStructure();
            foreach (LogicStructure logic in SelectedLinkingLogic()) {
                if (derivedPreviewType == PreviewType.AddLogicLink) {
                    logic.LinkStructure(targetLogic);
                } else {
                    logic.UnlinkStructure(targetLogic);
                }
            }
            // The links changed, so the tile highlights that show them must be redrawn.
            TileHighlightManager.Instance.isHighlightStale = true;
            break;
        case PreviewType.AttachToParentMover:
            ItemConveyor attachPoint;
            ItemConveyor cart = CursorAction.c.selectedWorldEntities.SingleSelectedEntity() as ItemConveyor;
            // The attach point is looked up again rather than kept from the assessment.
            // SetLinkState receives the train's attach point first and the cart second.
            if (null != cart && CursorAction.c.TryGetHighlightedTrainAttachPoint(out attachPoint)) {
                ItemConveyor.SetLinkState(attachPoint, cart);
            }
            break;
        default:
            CommandAgents(target);
            break;
        }
        SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ConfirmCommand);
    }

    void CommandAgents (CursorTarget target) {
        TargetData end = new TargetData();
        end.LoadFromCursor(target);
        // end always comes from the highlighted target. start exists only for a TargetingOther
        // drag, so Harvest can tell a drag from a click by start being null.
        TargetData start = null;
        if (CursorAction.c.targetDragDirection == TargetDragDirection.TargetingOther) {
            start = new TargetData();
            start.LoadFromCursor(CursorAction.c.behaviorStartTarget);
        }
        List<ItemAgent> agents = new List<ItemAgent>();
        foreach (WorldEntity e in CursorAction.c.selectedWorldEntities.worldEntities) {
            // Only ItemAgent entities in the selection receive orders; other selected entities are
            // skipped.
            if (e is ItemAgent agent) {
                agents.Add(agent);
            }
        }
        foreach (ItemAgent agent in agents) {
            switch (derivedPreviewType) {
            case PreviewType.Move:
                agent.AssignAndRunMove(target.TargetNode());
                break;
            case PreviewType.Harvest:
                if (null != start) {
                    // Dragged from the resource to where the harvest goes.
                    agent.AssignAndRunHarvest(CursorAction.c.behaviorStartTarget.itemSource.item, start.TargetNavNode(), end);
                } else if (agent.CanHarvest(target.itemSource.item)) {
                    // A click harvest is given only to workers that can harvest the item, while a
                    // drag harvest is given to every worker. The resource's navigation node is
                    // both the work spot and, when there is no base, the drop-off.
                    agent.AssignAndRunHarvest(target.itemSource.item, end.TargetNavNode(), HarvestDropoff(end));
                }
                break;
            case PreviewType.ItemDropoff:
                agent.AssignAndRunDeliverAll(end);
                break;
            case PreviewType.Supply:
                // A supply run uses the clicked building as both of its targets.
                agent.AssignAndRunSupply(end, end);
                break;
            case PreviewType.ItemPickup:
                // ItemPickup is only chosen under the same TargetingOther drag that creates start,
                // so start is set here.
                agent.AssignAndRunDistribute(start, end);
                break;
            }
        }
    }

    /// A harvest ordered with a single click is brought to the base, or back to the resource's
    /// own tile when there is no base.
    TargetData HarvestDropoff (TargetData resource) {
        Building baseBuilding = GameManager.Instance.baseToDisplay;
        if (null != baseBuilding) {
            return new TargetData(baseBuilding);
        }
        return new TargetData(resource.TargetNavNode());
    }
}
