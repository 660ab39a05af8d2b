/*
 * Places and scales a selection cube around one grid cell or a range of grid cells.
 */
using UnityEngine;

public class GroupSelectionCube : MonoBehaviour {
    public void DisplayAtPosition(GridPos p) {
        transform.position = p.WorldVector;
        transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
    }

    public void DisplayWithRange(GridBounds bounds, bool isColumn) {
        Bounds b = bounds.GetWorldBounds();

        // Puts the cube at the centre of the bottom face of the range's world bounds.
        transform.position = b.center - new Vector3(0, b.extents.y, 0);
        if (isColumn) {
            // Column mode uses a fixed height of 100. The extra 1.1 on each axis makes the cube
            // slightly larger than the cells it covers.
            transform.localScale = new Vector3(b.size.x + 1.1f, 100f, b.size.z + 1.1f);
        } else {
            transform.localScale = new Vector3(b.size.x + 1.1f, b.size.y*2 + 1.1f, b.size.z + 1.1f);
        }
    }
}
