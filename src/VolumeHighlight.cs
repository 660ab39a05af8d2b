/*
 * Places a highlight box over a cursor target: a behavior target first, otherwise a structure,
 * otherwise an overlay structure, otherwise it hides. Behavior targets are followed every frame,
 * because the component stays enabled with trackedTransform set, and the box is scaled to
 * CubeHighlightSize. Structures get a fixed unit cube with the component disabled, so Update
 * leaves the box where it was placed. Hide clears the tracking and deactivates the object.
 */
using UnityEngine;

// Special managed instancing
public class VolumeHighlight : MonoBehaviour
{
    public Transform trackedTransform;

    void Hide()
    {
        trackedTransform = null;
        enabled = false;
        gameObject.SetActive( false );
    }

    public void Update()
    {
        if ( null != trackedTransform )
        {
            transform.position = trackedTransform.position;
        }
    }

	public void ShowTarget( CursorTarget t)
    {
        if ( t == null || !t.isAssigned )
        {
            Hide();
            return;
        }
        
        // Tint the location
        if ( null != t.behaviorTarget )
        {
            ShowBehaviorTarget( t.behaviorTarget );
        }
        else if ( null != t.structure )
        {
            ShowStructure( t.structure );
        }
        else if ( null != t.overlayStructure )
        {
            ShowStructure( t.overlayStructure );
        }
        else
        {
            Hide();
        }
    }

    public void ShowBehaviorTarget( BehaviorTarget b )
    {
        if ( null == b )
        {
            Hide();
            return;
        }

        trackedTransform = b.transform;
        enabled = true;
        gameObject.SetActive( true );

        transform.position = b.transform.position;
        transform.localScale = b.CubeHighlightSize();
    }

    public void ShowStructure( Structure s )
    {
        if ( null == s )
        {
            Hide();
            return;
        }

        trackedTransform = null;

        // Disabling the component stops Update, so the box stays at the structure's position at
        // the time of the call.
        enabled = false;
        gameObject.SetActive( true );
        transform.position = s.transform.position;
        transform.localScale = new Vector3( 1, 1, 1 );
    }
}
