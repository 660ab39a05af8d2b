/*
 * Animates a water pump from progress. The big wheel turns once per cycle and the pivot rocks up
 * to 20 degrees each way. The two pistons move in opposite directions around the rest positions
 * captured in Awake.
 */
using UnityEngine;

public class WaterPumpAnimator : EntityAnimator {
    public Transform bigWheel;
    public Transform pivot;
    public Transform piston1;
    public Transform piston2;
    public Vector3 p1;
    public Vector3 p2;

    // Use this for initialization
    protected void Awake()
    {
        p1 = piston1.transform.localPosition;
        p2 = piston2.transform.localPosition;
    }

    protected override void UpdateDisplay()
    {
        bigWheel.transform.localRotation = Quaternion.Euler(progress * 360f, 0, 0);
        float sine = Mathf.Sin (progress * Mathf.PI * 2);
        pivot.transform.localRotation = Quaternion.Euler(sine * 20, 0, 0);
        piston1.transform.localPosition = new Vector3 (p1.x, p1.y - 0.15f * sine, p1.z);
        // At progress 0.25, piston1 is 0.15 below its rest height and piston2 is 0.15 above.
        piston2.transform.localPosition = new Vector3 (p2.x, p2.y + 0.15f * sine, p2.z);

        float cos = Mathf.Cos (progress * Mathf.PI * 2);
        piston1.transform.localRotation = Quaternion.Euler (cos * -2, 0, 0);

    }
}
