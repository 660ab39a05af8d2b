/*
 * A MonoBehaviour holding a rail path type, a belt surface and two private direction fields.
 */
using UnityEngine;

public class RailPath : MonoBehaviour {

    #region TransitPathData
    public AutoPathType railPathType;
    public BeltSurface beltSurface;

    private int facingDirection;
    private int outletDir;
    #endregion
}
