/*
 * Holds reusable vertex, normal, UV and index arrays for one mesh. ConfirmArrays sizes them for a
 * side count, callers fill them in place, and PushToMesh copies them in and recalculates normals
 * and bounds.
 */
using UnityEngine;

public class MeshData {

    public Mesh meshInstance;
    public Vector3[] v;
    public Vector3[] n;
    public Vector2[] uv;
    public int[] t;

    private int numInitializedSides;

    public MeshData(Mesh meshInstance) {
        this.meshInstance = meshInstance;
        numInitializedSides = -1;
    }

    /// <summary>
    /// Reallocates only when the side count changes, and the -1 start forces the first call to
    /// allocate. For example, 4 sides gives 22 vertices and 30 indices, and 0 sides gives 6 and 6.
    /// </summary>
    public void ConfirmArrays(int numSides) {
        if (numInitializedSides != numSides) {
            meshInstance.Clear();
            v = new Vector3[6 + 4 * numSides];
            n = new Vector3[6 + 4 * numSides];
            uv = new Vector2[6 + 4 * numSides];
            t = new int[6 * (numSides + 1)];
            numInitializedSides = numSides;
        }
    }

    public void PushToMesh() {
        meshInstance.vertices = v;
        meshInstance.normals = n;
        meshInstance.uv = uv;
        meshInstance.triangles = t;
        meshInstance.RecalculateNormals();
        meshInstance.RecalculateBounds();
    }

}
