/*
 * Connects three menu elements to a rail cart. Forward acts while it is held, and stop and reverse
 * act when selected. Update mirrors the cart's move state by marking either stop or forward as
 * selected. Every handler does nothing while cart is null.
 */
using UnityEngine;

public class RailControlsButton : MonoBehaviour
{
    public RailCart cart;

    public InteractiveMenuElement forwardButton;
    public InteractiveMenuElement stopButton;
    public InteractiveMenuElement reverseButton;
    
    protected void Awake()
    {
        forwardButton.cursorPressStateDelegate += OnForwardPressStateChanged;
        stopButton.onSelectedDelegate += OnStopPressed;
        reverseButton.onSelectedDelegate += OnReversePressed;
    }

    protected void Update()
    {
        if(null != cart)
        {
            
            // The two states are exclusive: an idle cart selects stop, and any other move state
            // selects forward.
            stopButton.SetSelectionState(cart.moveState == MoveState.Idle);
            forwardButton.SetSelectionState(cart.moveState != MoveState.Idle);
        }
    }

    /// <summary>
    /// Pressing sets manual pushing. A cart with no next node is sent to find a path, and one with
    /// a node marks its path valid and starts moving. Releasing only clears isManuallyPushing and
    /// leaves moveState unchanged.
    /// </summary>
    void OnForwardPressStateChanged(InteractiveMenuElement element, bool nextState)
    {
        if(null == cart)
        {
            return;
        }
        cart.isManuallyPushing = nextState;
        if (nextState)
        {
            if(cart.nextPathNode == null)
            {
                cart.moveState = MoveState.PendingPath;
            } else
            {
                cart.pathState = PathfindState.Valid;
                cart.moveState = MoveState.Moving;
            }
        }
    }

    void OnReversePressed(InteractiveMenuElement element)
    {
        if(null != cart)
        {
            cart.Rotate(false);
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.RotateCursor);
        }
    }

    void OnStopPressed(InteractiveMenuElement element)
    {
        if(null == cart)
        {
            return;
        }
        // The speed is zeroed as well as set to idle, so the cart stops at once instead of keeping
        // its current speed.
        cart.currentMoveSpeed = 0f;
        cart.moveState = MoveState.Idle;
    }


}
