/*
 * A MultiPath rail that loses rotational power over time and re-renders when its power state
 * flips. Update drains the rotational power ProgressValue by 0.5 per unit of game time. When that
 * value flips, CalcRotationalPowerState reads its fill state, tells any RailCart occupying the
 * rail's nav node to recheck, and refreshes the renders. Powered rails then re-tint their belt
 * surfaces to match the supply state.
 */
using UnityEngine;

public class Rail : MultiPath {

    #region Power
    public bool isRotationalPowerSupplied;
    public ProgressValue rotationalPowerProgress;
    #endregion

    protected void Update() {
        // The null-conditional leaves rails without a rotational power value untouched.
        rotationalPowerProgress?.ModifyValue(-TimeManager.deltaGameTime * 0.5f);
    }

    protected override void OnProgressValueFlipped(ProgressValue v) {
        if (v.progressType == ItemType.UtilityRotationalPower) {
            CalcRotationalPowerState();
        }
    }

    private void CalcRotationalPowerState() {
        isRotationalPowerSupplied = false;
        // isRotationalPowerSupplied stays false when the rail has no rotational power value at
        // all.
        if (progressValues.TryGetValue(ItemType.UtilityRotationalPower, out ProgressValue rotationalPowerStateValue)) {
            isRotationalPowerSupplied = rotationalPowerStateValue.fillState;
            // A cart standing on this rail re-tests its powered state straight away rather than
            // waiting to move.
            if (cachedNavNode?.occupyingAgent is RailCart agentCart) {
                agentCart.TestPoweredRailState();
            }
        }
        UpdatePathRenders();
    }

    // Turns off animations on powered rail materials if rail is unpowered
    public override void UpdatePathRenders() {
        base.UpdatePathRenders();

        foreach (GameObject pr in pathRenders) {
            // Only RailPowered rails are re-tinted, and only surfaces with material id 0 or 1.
            // Other ids keep whatever base.UpdatePathRenders assigned.
            if (null != pr && type == StructureType.RailPowered) {
                BeltSurface[] surfaces = pr.GetComponentsInChildren<BeltSurface>();
                if (surfaces != null) {
                    foreach (BeltSurface bs in surfaces) {
                        if (bs.materialId == 0) {
                            MaterialManager.AssignToPoweredRailChain(bs.r, false, isRotationalPowerSupplied);
                        }
                        else if (bs.materialId == 1) {
                            MaterialManager.AssignToPoweredRailChain(bs.r, false, isRotationalPowerSupplied);
                        } 
                    }
                }
            }
        }
    }
}
