using UnityEngine;

/// <summary>
/// A switch either allows facingDir (off) or the configured onDirection (on).
/// </summary>
public class RailSwitch : Structure
{
    public bool state;

    public int onDirection;

    // these arrows are expected to be oriented facing north 
    public GameObject onArrow;

    public GameObject offArrow;

    public Transform onArrowPivot;

    public Transform offArrowPivot;

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.AddProperty("onDir", onDirection.ToString());
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        onDirection = data.IntProperty("onDir");
        UpdateArrowPositions();
    }

    /// <summary>
    /// Off gives facingDir, on gives onDirection.
    /// </summary>
    public int ActiveAllowedDirection()
    {
        // the inactive rail direction is always the face building
        if (!state)
        {
            return facingDir;
        }

        // otherwise return the configured direction
        return onDirection;
    }

    public void SetState(bool nextState)
    {
        if (nextState == state)
        {
            return;
        }

        state = nextState;
    }

    protected override void OnCreatedFromCursor(StructureType type)
    {
        base.OnCreatedFromCursor(type);
        // By default the on exit is straight through, opposite the facing side.
        onDirection = GridData.Inverse(facingDir);
    }

    public override void Rotate(bool reverse)
    {
        // Rotate turns whichever direction is shown now, so the on and off directions are rotated
        // separately.
        if (state)
        {
            // rotate the action direction when it is being displayed
            onDirection = GridData.Rotate(onDirection);
        }
        else
        {
            // just rotate the mesh when the blocking setting is being displayed
            base.Rotate(reverse);
        }
        UpdateArrowPositions();
    }

    public void UpdateArrowPositions()
    {
        onArrowPivot.rotation = GridData.RotationForDir(onDirection);
        offArrowPivot.rotation = GridData.RotationForDir(facingDir);
    }
}
