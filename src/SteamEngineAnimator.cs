/*
 * Animates a steam engine from progress. The wheel makes one full turn per progress cycle, and the
 * piston bobs and tilts in step.
 */
using UnityEngine;

public class SteamEngineAnimator : EntityAnimator {
    public Transform wheel;
    public Transform piston;
    public Vector3 p1;

    // Use this for initialization
    protected void Awake()
    {
        p1 = piston.transform.localPosition;
    }

    protected override void UpdateDisplay()
    {
        wheel.transform.localRotation = Quaternion.Euler(progress * 360f, 90, 0);
        float sine = Mathf.Sin (progress * Mathf.PI * 2);
        // At progress 0.25 the sine is 1, so the piston sits 0.15 below the rest height stored in
        // Awake.
        piston.transform.localPosition = new Vector3 (p1.x, p1.y - 0.15f * sine, p1.z);
        float cos = Mathf.Cos (progress * Mathf.PI * 2);
        piston.transform.localRotation = Quaternion.Euler (0, 0, cos * -5);
    }
}
