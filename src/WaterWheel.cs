using UnityEngine;

[SelectionBase]
public class WaterWheel : Structure
{
    WaterColumn underColumn;

    public Transform rotationOrigin;
    
    public float frameRotation = 0;
    
    public float outputPercent;

    protected override void Awake()
    {
        // must initialize this before Structure is set up
        outputPercent = 1f;
        base.Awake();
    }

    void Update()
    {
        if (outputPercent > 0f)
        {
            // Spin speed scales with outputPercent; at 1, a 0.1s frame turns 0.4 * 25 = 10
            // degrees.
            frameRotation = TimeManager.deltaGameTime * 4f * outputPercent;
            rotationOrigin.Rotate(transform.right, frameRotation * 25f, Space.World);
        }
    }

    void TestPowerState()
    {
        GridPos p = block.Position;
        underColumn = WaterManager.Instance.GetHighestWater(p.x, p.y, p.z);

        if (null != underColumn)
        {
            // Net flow is the flow out of the facing side minus the flow out of the opposite side.
            float primaryFlow = underColumn.outFlow[facingDir];

            // the opposing flow adds resistance, but is non-zero so the wheel keeps spinning
            float opposingFlow = underColumn.outFlow[GridData.Inverse(facingDir)];
            frameRotation = primaryFlow - opposingFlow;
            // the positive x direction seems dominant, so the result is inverted
            frameRotation *= -1;
        }
    }
}
