using UnityEngine;

public class WaterBlock : MonoBehaviour
{
    GridData data { get => block.data; }
    
    /// <summary>
    /// Scales per-step fill, drain and evaporation amounts.
    /// </summary>
    float timeFactor = 0.02f;
    public void Reset()
    {
        current = Vector3.zero;
        fillThisUpdate = 0;
        drainThisUpdate = 0;
        didFillDown = false;
        maxOutfill = 0;
    }

    float evaporateSpeed = 0.03f;

    public void Evaporate()
    {
        // Water at rest is skipped by both evaporation and fill.
        if ( isAtRest )
        {
            return;
        }

        // Destroy water not flowing this check that is outside propagation range
        if ( lastCurrentMagnitude < 0.0001 )
        {
            // Handle edges by slowing down the draw
            if ( fill < 0.1f || fill > 0.95f )
            {
                fill -= evaporateSpeed * timeFactor;
                UpdateRender();
                if ( fill <= 0 )
                {
                    didEvaporate = true;
                    BlockManager.Instance.waterBlocksToDestroy.Add( this );
                }
            }
        }
    }

    public void ApplyFill()
    {
        if ( isAtRest )
        {
            return;
        }

        // Sources are constant as long as they are intact (not cut off from the floor)
        if ( isSource )
        {
            // A source adds 5 × 0.02 = 0.1 per step regardless of neighbours.
            fillThisUpdate = 5f * timeFactor;
        }

        fill += fillThisUpdate;
        fill -= drainThisUpdate;
        if ( drainThisUpdate > fillThisUpdate )
        {
            // Net drain beyond inflow is taken from pressure first.
            pressure -= drainThisUpdate - fillThisUpdate;
        }

        if ( fill > 1 )
        {
            // Fill above 1 is moved into pressure; e.g. fill 1.3 becomes 1 and adds 0.3 pressure
            // before the 0–1 clamp.
            float extra = fill - 1;
            fill -= extra; // clamp fill so water doesn't go off the top of stacked cubes
            pressure += extra; // convert extra water to pressure
        }

        pressure = Mathf.Clamp01( pressure );

        if ( isSource )
        {
            // Only sources are clamped to 0–1 here; other blocks may keep negative fill until
            // evaporation.
            fill = Mathf.Clamp01( fill ); // clamp so we don't run away
        }

        if ( null == waterRender )
        {
            Debug.Log( "Null wwater render on " + gameObject.name );
            return;
        }

        UpdateRender();

        DrawCurrent();
        lastCurrent = current;
        lastFillIn = fillThisUpdate;
        // Squared current times 1000 is the value Evaporate compares with 0.0001 to treat the
        // block as still.
        lastCurrentMagnitude = Vector3.SqrMagnitude( current ) * 1000;
    }

    public void UpdateRender()
    {
        // Turn off render when filling down
        if ( didFillDown )
        {
            waterRender.enabled = false;
            return;
        }

        // Turn off render if fill is negligble
        if ( fill <= 0 )
        {
            waterRender.enabled = false;
            return;
        }

        float localScaleY = Mathf.Clamp01( fill );
        waterRender.enabled = true;
        waterRender.transform.localScale = new Vector3( 1, localScaleY, 1 );
        // The mesh is scaled from its bottom: its centre at -0.5 + fill/2 keeps the base on the
        // cube floor, e.g. fill 0.4 centres at -0.3.
        waterRender.transform.localPosition = new Vector3( 0, -0.5f + ( localScaleY * 0.5f ), 0 );
    }

    void DrawAdvect( float amount, BlockDir dir, float h, Color c )
    {
        Vector3 offset3 = Vector3.up * fill;
        Vector3 origin = transform.position + offset3;
        origin += new Vector3( 0, h, 0 );
        Debug.DrawLine( origin, origin + GridPos.VectorForBlockDir( (int)dir ) * amount * 5f, c );
    }

    public float maxFill;
    public float fill;
    public MeshRenderer waterRender;
    public bool isSource;
    bool didFillDown;
    public float downFillPerSecond;

    // Debug
    public float fillThisUpdate, drainThisUpdate;

    // Flow testing
    public Vector3 current, lastCurrent;
    public float lastFillIn;
    public float lastCurrentMagnitude;

    public Vector3 debug0, debug1, debug2, debug3;

    public void FlowCurrent()
    {
    }

    // Able to support water across neighbors i.e. a downward slope
    [Range( 0, 1 )]
    public float pressure;

    void DrawCurrent()
    {
        Vector3 offset3 = Vector3.up * fill;
        Vector3 origin = transform.position + offset3;
        Debug.DrawLine( origin, origin + current * 5 , Color.red );
    }

    public float targetFlowOut;

    public void FlowDown()
    {
    }

    public bool isAtRest;

    public Block block;

    private bool didFillLastUpdate;

    public bool didEvaporate, didGetDestroyed;
    public float maxOutfill;
    public float evaporateCounter;
}
