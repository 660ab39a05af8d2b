/*
 * One row of the worker overview, showing an agent's item icon and label plus a strip of task
 * icons that sums up its current commands. LoadAgent sets the agent's isOverviewCached flag and
 * builds the strip. Update rebuilds the strip whenever that flag has been cleared and destroys the
 * row once the agent reference is null. Task icons are wired for hover tooltips and clicks, and
 * clicking the row selects the agent and centers the camera on it.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorkerOverviewItem : ListButton
{
    public CostGrid taskIconGrid;
    public ItemAgent loadedAgent;
    public GameObject taskIconPrefab;

    public new void Update()
    {
        if ( null != loadedAgent && !loadedAgent.isOverviewCached )
        {
            // LoadAgent only appends icons, so the grid has to be emptied first.
            Menu.ClearGrid( taskIconGrid.grid );
            LoadAgent( loadedAgent );
        }

        if ( null == loadedAgent )
        {
            Destroy( gameObject );
        }
    }

    public void LoadAgent( ItemAgent agent )
    {
        loadedAgent = agent;
        loadedAgent.isOverviewCached = true;
        iconImage.sprite = IconManager.SpriteForItem( agent.type );
        buttonText.text = TextDisplay.LabelForItem( agent.type );

        // Check for builtin commands
        if ( MoveState.Idle == agent.moveState )
        {
            // An idle agent gets only the sleep icon, and its command behaviors are not examined.
            AddTaskIcon( EntityAlertType.AgentHasNoCommand, IconManager.Instance.agentSleep );
            return;
        }

        // Check for explicit discard commands
        foreach ( Behavior b in agent.commandBehaviors )
        {
            // The first DiscardItem ends loading: it adds icons for the item types to discard,
            // then an arrow and the drop-off target, and the later passes never run. Only
            // MoveToPosition behaviors listed before that discard add move icons.
            DiscardItem discard;
            if ( null != ( discard = b as DiscardItem ) )
            {
                ConfigureDiscardSource( discard );
                ConfigureDropoffTarget( discard );
                return;
            }

            MoveToPosition move;
            if ( null != ( move = b as MoveToPosition ) )
            {
                ConfigureMoveToPosition( move );
            }
        }

        // Check for explicit move commands
        foreach ( Behavior b in agent.commandBehaviors )
        {
            // Second pass: adds pickup icons, either from a direct PickUpItem or from a
            // SupplyItem's calculatedBehavior. That calculatedBehavior may instead be a
            // DropOffItem, which adds an arrow and the target.
            PickUpItem pickUp;

            if ( null != ( pickUp = b as PickUpItem ) )
            {
                ConfigurePickUpItem( pickUp );
            }
            else
            {
                SupplyItem supply;
                if ( null != ( supply = b as SupplyItem ) )
                {
                    if ( null != ( pickUp = supply.calculatedBehavior as PickUpItem ) )
                    {
                        ConfigurePickUpItem( pickUp );
                    }
                    else
                    {
                        DropOffItem dropOff;

                        if ( null != ( dropOff = supply.calculatedBehavior as DropOffItem ) )
                        {
                            ConfigureDropoffTarget( dropOff );
                        }
                    }
                }
            }
        }

        // Check for explicit dumps
        foreach ( Behavior b in agent.commandBehaviors )
        {
            // Third pass: only the first DropOffItem adds its arrow and target, then loading
            // stops.
            DropOffItem dropOff;
            if ( null != ( dropOff = b as DropOffItem ) )
            {
                ConfigureDropoffTarget( dropOff );
                return;
            }
        }
    }

    // Tooltips for icon grid
    public void OnHoveredIcon( InteractiveMenuElement element )
    {
        // The cast relies on the handler being attached only in AddTaskIcon, whose prefab provides
        // a DynamicItemIcon.
        DynamicItemIcon icon = ( DynamicItemIcon ) element;
        
        if ( null != icon.loadedObject )
        {
            NaturalResource resource;
            // A natural resource is converted to its item to find a label; other objects go
            // through GetLabel. The move icon has a null loadedObject, so it shows no tooltip.
            if ( icon.loadedObject is NaturalResource )
            {
                resource = ( NaturalResource ) icon.loadedObject;
                ItemType item = Item.ItemFromNaturalResource( resource );
                Menu.Instance.ShowTooltip( TextDisplay.LabelForNaturalResource( item ) );
                return;
            }
            
            Menu.Instance.ShowTooltip( TextDisplay.GetLabel( icon.loadedObject ) );
        }
    }

    public void OnHoveredOutIcon( InteractiveMenuElement element )
    {
        Menu.Instance.HideTooltip();
    }

    public override void OnClick()
    {
        base.OnClick();
        CustomCursor.Instance.SetSelection( loadedAgent );
        CameraManager.Instance.CenterOn( loadedAgent.gameObject, 0.5f );
    }
    public override void OnHover()
    {
        base.OnHover();
        CustomCursor.Instance.SetHighlight( loadedAgent );
    }
    public override void OnHoverOut()
    {
        base.OnHoverOut();
        CustomCursor.Instance.ClearHighlight();
    }

    public void AddArrowSpacer()
    {
        Instantiate( Menu.Instance.craftArrowPrefab, taskIconGrid.transform );
    }
    public DynamicItemIcon AddTaskIcon( object taskObject, Sprite s )
    {
        // With no sprite, nothing is created and null is returned; the callers here ignore the
        // return value.
        if ( null == s )
        {
            return null;
        }

        GameObject instance = Instantiate( taskIconPrefab, taskIconGrid.transform );
        instance.transform.localScale = Vector3.one;
        DynamicItemIcon icon = instance.GetComponent<DynamicItemIcon>();
        icon.iconImage.sprite = s;
        icon.text.text = string.Empty;
        icon.loadedObject = taskObject;

        // Each icon reports hovers both to the shared child-element handler and to the tooltip
        // handler, and it sends clicks to this row.
        icon.onHoverDelegate += OnHoveredChildElement;
        icon.onHoverDelegate += OnHoveredIcon;
        icon.onHoverOutDelegate += OnHoveredOutIcon;

        icon.clickResponder = this;

        return icon;
    }

    // For items that are part of behaviors
    void ConfigureMoveToPosition( MoveToPosition behavior )
    {
        AddTaskIcon( null, IconManager.Instance.move );
    }

    void ConfigureDiscardSource( DiscardItem behavior )
    {
        foreach ( ItemType type in behavior.validItemTypes )
        {
            AddTaskIcon( type, IconManager.SpriteForItem( type ) );
        }
    }

    void ConfigureDropoffTarget( DropOffItem behavior )
    {
        // The arrow is added even when the target is unassigned or has no matching icon.
        AddArrowSpacer();

        if ( TargetData.IsAssigned( behavior.moveItemTarget ) )
        {
            if ( null != behavior.moveItemTarget.behaviorTarget )
            {
                Building building;

                // Behavior targets other than buildings add no icon.
                if ( null != ( building = behavior.moveItemTarget.behaviorTarget as Building ) )
                {
                    AddTaskIcon( building.type, IconManager.SpriteForBuilding( building.type ) );
                }
            }
            else if ( null != behavior.moveItemTarget.structure )
            {
                AddTaskIcon( behavior.moveItemTarget.structure.type, Data.GetStructureDefDefault( behavior.moveItemTarget.structure.type ).icon );
            }
        }
    }

    void ConfigurePickUpItem( PickUpItem behavior )
    {
        TargetData target = behavior.moveItemTarget;
        if ( null != target )
        {
            if ( null != target.behaviorTarget )
            {
                Building building;
                if ( null != ( building = target.behaviorTarget as Building ) )
                {
                    AddTaskIcon( building.type, IconManager.SpriteForBuilding( building.type ) );
                }
                else
                {
                    ItemSource source;
                    if ( null != ( source = target.behaviorTarget as ItemSource ) )
                    {
                        // The icon stores a NaturalResource, so OnHoveredIcon takes its
                        // natural-resource branch for the tooltip.
                        AddTaskIcon( Item.NaturalResourceFromItem( source.item ), IconManager.SpriteForNaturalResource( source.item ) );
                    }
                }
            }
            else if ( null != target.structure )
            {
                AddTaskIcon( target.structure.type, Data.GetStructureDefDefault( target.structure.type ).icon );
            }
        }

        // The allowed item types follow the source icon, or stand alone when there is no target.
        foreach ( ItemType type in behavior.validItemTypes )
        {
            AddTaskIcon( type, IconManager.SpriteForItem( type ) );
        }
    }
}
