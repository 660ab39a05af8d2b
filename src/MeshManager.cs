/*
 * Builds small tile meshes from four corner heights ordered UR, LR, LL, UL (0 to 3), which sit at
 * x,z (0.5,0.5), (0.5,-0.5), (-0.5,-0.5) and (-0.5,0.5). MeshWithDirections returns a new mesh: a
 * floor quad inset to ±0.35, plus a strip out to the tile edge for each set bit of a four-bit
 * mask, with heights from CalcHeight. The static AssignQuadHeights and AssignMeshHeights instead
 * refill a reusable MeshData with a full unit quad, optionally walled down to base heights, and
 * push it to its mesh. Awake sets the singleton.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshManager : MonoBehaviour {

    public static int UR = 0;
    public static int LR = 1;
    public static int LL = 2;
    public static int UL = 3;

    public static MeshManager Instance {
        get {
            return instance;
        }
    }

    private static MeshManager instance;

    /// <summary>
    /// Scratch lists reused by MeshWithDirections and cleared at the start of each call.
    /// </summary>
    private List<Vector3> verts;
    private List<Vector3> normals;
    private List<Vector2> uvs;

    /// <summary>
    /// Per-direction flags decoded from the bitmask on each MeshWithDirections call.
    /// </summary>
    private bool[] dirs;

    #region MonoBehaviour

    private void Awake() {
        instance = this;

        verts = new List<Vector3>(20);
        normals = new List<Vector3>(20);
        uvs = new List<Vector2>();

        dirs = new bool[4];
    }


    #endregion MonoBehaviour


    /// <summary>
    /// Picks a plane through three corners by which side of the x = z diagonal the point is on; x
    /// and z run -0.5 to 0.5 and become lerp factors via +0.5. For x &lt;= z the LR corner is
    /// extrapolated as LL + UR - UL, so the bilinear blend reduces to the plane through LL, UL, UR;
    /// otherwise UL is extrapolated. Example: with UR = 1 and the others 0, at (-0.25, 0.25)
    /// backOutLR = 1, frontOutLL = 0, frontOutUR = 1, giving 0.25 + 0.02.
    /// </summary>
    private float CalcHeight(float x, float z, float[] corners) {
        float backOutLR;
        float backOutUL;
        float frontOutLL;
        float frontOutUR;

        float outHeight;

        if (x <= z)
        {
            backOutLR = corners[LL] + (corners[UR] - corners[UL]);
            // Mathf.Lerp clamps its factor to 0..1, so coordinates beyond ±0.5 take the edge
            // height.
            frontOutLL = Mathf.Lerp(corners[LL], corners[UL], z + 0.5f);
            frontOutUR = Mathf.Lerp(backOutLR, corners[UR], z + 0.5f);

            outHeight = Mathf.Lerp(frontOutLL, frontOutUR, x + 0.5f);
        }
        else
        {
            backOutUL = corners[UR] + (corners[LL] - corners[LR]);
            frontOutLL = Mathf.Lerp(corners[LL], backOutUL, z + 0.5f);
            frontOutUR = Mathf.Lerp(corners[LR], corners[UR], z + 0.5f);

            outHeight = Mathf.Lerp(frontOutLL, frontOutUR, x + 0.5f);
        }

        return outHeight + 0.02f; // It needs to sit on the ground properly
    }

    private Vector3 GetVector(float x, float z, float[] corners) {
        return new Vector3(x, CalcHeight(x, z, corners), z);
    }

    /// <summary>
    /// Bit i of dirCombined adds a strip on one edge: bit 0 at z = 0.5, bit 1 at x = 0.5, bit 2 at
    /// z = -0.5, bit 3 at x = -0.5. Each strip joins two floor corners to two new edge vertices.
    /// For example, dirCombined = 5 sets bits 0 and 2, giving 10 vertices and 18 indices.
    /// </summary>
    public Mesh MeshWithDirections(int dirCombined, float[] corners) {

        Mesh outMesh = new Mesh();

        // Floor half-width; nzx and nzz put the strips' outer vertices on the tile edge at 0.5.
        float x = 0.35f;
        float z = 0.35f;

        float nzx = 0.5f;
        float nzz = 0.5f;

        outMesh.Clear();

        verts.Clear();
        normals.Clear();
        uvs.Clear();

        // set based bitmask
        for (int i = 0; i < dirs.Length; i++) {
            if ((1 << i & dirCombined) > 0) {
                dirs[i] = true;
            }
            else {
                dirs[i] = false;
            }
        }

        // calculate separate triangles
        int numTriangles = 1; // default floor one
        // Counts quads, not triangles: the floor plus one per set direction, each needing 6
        // indices below.
        for (int i = 0; i < dirs.Length; i++) {
            if (dirs[i])
            {
                numTriangles++;
            }
        }

        Vector3 urPoint = GetVector(x, z, corners);
        Vector3 lrPoint = GetVector(x, -z, corners);
        Vector3 llPoint = GetVector(-x, -z, corners);
        Vector3 ulPoint = GetVector(-x, z, corners);

        // create floor verts
        verts.Add(urPoint);
        // Two triangles with separate vertices, UR, LR, LL then LL, UL, UR, so indices 0 to 5 map
        // directly.
        verts.Add(lrPoint);
        verts.Add(llPoint);
        verts.Add(llPoint);
        verts.Add(ulPoint);
        verts.Add(urPoint);

        // Each floor triangle's flat normal is repeated on its three vertices, and the wall
        // vertices reuse one of these two.
        Vector3 normalLowerRight = NormalForTri(ulPoint, lrPoint, llPoint);
        Vector3 normalUpperLeft = NormalForTri(urPoint, lrPoint, ulPoint);

        normals.Add(normalUpperLeft);
        normals.Add(normalUpperLeft);
        normals.Add(normalUpperLeft);
        normals.Add(normalLowerRight);
        normals.Add(normalLowerRight);
        normals.Add(normalLowerRight);

        // create wall verts
        for (int i = 0; i < dirs.Length; i++) {
            if (dirs[i]) {
                // New pairs are appended in the same ascending direction order as the triangle
                // loop, which keeps verCount pointing at the right pair.
                if (i == 0)
                {
                    verts.Add(GetVector(-x, nzz, corners));
                    verts.Add(GetVector(x, nzz, corners));
                    normals.Add(normalUpperLeft);
                    normals.Add(normalUpperLeft);
                }
                if (i == 1)
                {
                    verts.Add(GetVector(nzx, z, corners));
                    verts.Add(GetVector(nzx, -z, corners));
                    normals.Add(normalUpperLeft);
                    normals.Add(normalUpperLeft);
                }
                if (i == 2)
                {
                    verts.Add(GetVector(x, -nzz, corners));
                    verts.Add(GetVector(-x, -nzz, corners));
                    normals.Add(normalLowerRight);
                    normals.Add(normalLowerRight);
                }
                if (i == 3)
                {
                    verts.Add(GetVector(-nzx, -z, corners));
                    verts.Add(GetVector(-nzx, z, corners));
                    normals.Add(normalLowerRight);
                    normals.Add(normalLowerRight);
                }
            }
        }

        outMesh.SetVertices(verts);
        outMesh.SetNormals(normals);

        // UVs are the planar x,z positions, so they span -0.5 to 0.5 rather than 0 to 1.
        foreach (Vector3 vert in verts) {
            uvs.Add(new Vector2(vert.x, vert.z));
        }
        outMesh.SetUVs(0, uvs);

        // set tris
        int[] tris = new int[numTriangles * 6];


        tris[0] = 0;
        tris[1] = 1;
        tris[2] = 2;

        tris[3] = 3;
        tris[4] = 4;
        tris[5] = 5;

        int verCount = 6;
        int triCount = 6;
        // add wall tris

        for (int i = 0; i < dirs.Length; i++) {
            if (dirs[i]) {
                // Floor vertex indices of the edge the strip attaches to: bit 0 uses UL and UR (4,
                // 5), bit 1 UR and LR (0, 1), bit 2 LR and LL (1, 2), bit 3 LL and UL (3, 4).
                int wallPointA = 0;
                int wallPointB = 0;
                if (i == 0)
                {
                    wallPointA = 4;
                    wallPointB = 5;
                }
                else if (i == 1)
                {
                    wallPointA = 0;
                    wallPointB = 1;
                }
                else if (i == 2)
                {
                    wallPointA = 1;
                    wallPointB = 2;
                }
                else if (i == 3)
                {
                    wallPointA = 3;
                    wallPointB = 4;
                }
                // Two triangles join floor edge A-B to the new pair at verCount and verCount + 1.
                tris[triCount] = wallPointA;
                tris[triCount + 1] = verCount;
                tris[triCount + 2] = wallPointB;

                tris[triCount + 3] = wallPointB;
                tris[triCount + 4] = verCount;
                tris[triCount + 5] = verCount + 1;

                verCount += 2;
                triCount += 6;
            }
        }

        outMesh.triangles = tris;

        return outMesh;
    }

    /// <summary>
    /// Unnormalized cross product of (p1 - p0) and (p2 - p0); its length is twice the triangle's
    /// area and its direction follows the winding.
    /// </summary>
    private static Vector3 NormalForTri(Vector3 p0, Vector3 p1, Vector3 p2) {
        var d0 = p1 - p0;
        var d1 = p2 - p0;

        return new Vector3(d0.y * d1.z - d0.z * d1.y, d0.z * d1.x - d0.x * d1.z, d0.x * d1.y - d0.y * d1.x);
    }

    /// <summary>
    /// Writes a six-vertex unit quad into meshData's zero-side arrays, with heights in UR, LR, LL,
    /// UL order. The triangles are UR-LR-LL and LL-UL-UR, and each corner takes the UV of its 0/1
    /// tile corner.
    /// </summary>
    public static void AssignQuadHeights(MeshData meshData, float[] heights) {
        Vector3[] verts = new Vector3[4];
        verts[0] = new Vector3(0.5f, heights[0], 0.5f);
        verts[1] = new Vector3(0.5f, heights[1], -0.5f);
        verts[2] = new Vector3(-0.5f, heights[2], -0.5f);
        verts[3] = new Vector3(-0.5f, heights[3], 0.5f);

        meshData.ConfirmArrays(0);

        Vector3[] v = meshData.v;
        Vector3[] n = meshData.n;
        Vector2[] uv = meshData.uv;
        int[] t = meshData.t;

        v[0] = verts[0];
        v[1] = verts[1];
        v[2] = verts[2];
        v[3] = verts[2];
        v[4] = verts[3];
        v[5] = verts[0];

        t[0] = 0;
        t[1] = 1;
        t[2] = 2;

        t[3] = 3;
        t[4] = 4;
        t[5] = 5;

        var normalLowerRight = NormalForTri(v[t[0]], v[t[1]], v[t[2]]);
        var normalUpperLeft = NormalForTri(v[t[3]], v[t[4]], v[t[5]]);

        // LR, both LL copies and UL get the average of both triangle normals; only the two UR
        // copies keep their own triangle's normal.
        Vector3 avgNormal = Vector3.Lerp(normalLowerRight, normalUpperLeft, 0.5f);
        n[0] = normalLowerRight;
        n[1] = avgNormal;
        n[2] = avgNormal;
        n[3] = avgNormal;
        n[4] = avgNormal;
        n[5] = normalUpperLeft;

        Vector2 uvUR = new Vector2(1.0f, 1.0f);
        Vector2 uvLR = new Vector2(1.0f, 0.0f);
        Vector2 uvLL = new Vector2(0.0f, 0.0f);
        Vector2 uvUL = new Vector2(0.0f, 1.0f);

        uv[0] = uvUR;
        uv[1] = uvLR;
        uv[2] = uvLL;
        uv[3] = uvLL;
        uv[4] = uvUL;
        uv[5] = uvUR;

        meshData.PushToMesh();
    }

    /// <summary>
    /// Works like AssignQuadHeights, but drawSides adds four wall quads from the top corners down
    /// to baseHeights, using ConfirmArrays(4) for 22 vertices and 30 indices. Switching drawSides
    /// between calls reallocates the arrays.
    /// </summary>
    public static void AssignMeshHeights(MeshData meshData, float[] heights, float[] baseHeights, bool drawSides) {
        // x, z height
        Vector3[] verts = new Vector3[4];
        verts[0] = new Vector3(0.5f, heights[0], 0.5f);
        verts[1] = new Vector3(0.5f, heights[1], -0.5f);
        verts[2] = new Vector3(-0.5f, heights[2], -0.5f);
        verts[3] = new Vector3(-0.5f, heights[3], 0.5f);

        Vector3[] baseVerts = new Vector3[4];
        baseVerts[0] = new Vector3(0.5f, baseHeights[0], 0.5f);
        baseVerts[1] = new Vector3(0.5f, baseHeights[1], -0.5f);
        baseVerts[2] = new Vector3(-0.5f, baseHeights[2], -0.5f);
        baseVerts[3] = new Vector3(-0.5f, baseHeights[3], 0.5f);

        int numWalls;

        if (drawSides) {
            numWalls = 4;
        }
        else {
            numWalls = 0;
        }

        meshData.ConfirmArrays(numWalls);

        Vector3[] v = meshData.v;
        Vector3[] n = meshData.n;
        Vector2[] uv = meshData.uv;
        int[] t = meshData.t;

        v[0] = verts[0];
        v[1] = verts[1];
        v[2] = verts[2];
        v[3] = verts[2];
        v[4] = verts[3];
        v[5] = verts[0];

        int wallVertIndex = 6;

        if (drawSides) {
            // x = .5
            v[wallVertIndex] = verts[0];
            v[wallVertIndex + 1] = baseVerts[0];
            v[wallVertIndex + 2] = baseVerts[1];
            v[wallVertIndex + 3] = verts[1];

            // z = -.5
            v[wallVertIndex + 4] = verts[1];
            v[wallVertIndex + 5] = baseVerts[1];
            v[wallVertIndex + 6] = baseVerts[2];
            v[wallVertIndex + 7] = verts[2];

            // x = -.5
            v[wallVertIndex + 8] = verts[2];
            v[wallVertIndex + 9] = baseVerts[2];
            v[wallVertIndex + 10] = baseVerts[3];
            v[wallVertIndex + 11] = verts[3];

            // z = .5
            v[wallVertIndex + 12] = verts[3];
            v[wallVertIndex + 13] = baseVerts[3];
            v[wallVertIndex + 14] = baseVerts[0];
            v[wallVertIndex + 15] = verts[0];
        }

        t[0] = 0;
        t[1] = 1;
        t[2] = 2;

        t[3] = 3;
        t[4] = 4;
        t[5] = 5;

        // Wall tx's vertices start at 6 + 4tx and its indices at 6 + 6tx. For example, tx = 2 uses
        // vertices 14 to 17 and indices 18 to 23, making triangles (14,15,17) and (17,15,16).
        for (int tx = 0; tx < numWalls; tx++) {
            int vertIndex = 6 + (tx * 4);
            int triIndex = 6 + (tx * 6);
            t[triIndex] = vertIndex;
            t[triIndex + 1] = vertIndex + 1;
            t[triIndex + 2] = vertIndex + 3;

            t[triIndex + 3] = vertIndex + 3;
            t[triIndex + 4] = vertIndex + 1;
            t[triIndex + 5] = vertIndex + 2;
        }

        var normalLowerRight = NormalForTri(v[t[0]], v[t[1]], v[t[2]]);
        var normalUpperLeft = NormalForTri(v[t[3]], v[t[4]], v[t[5]]);

        Vector3 avgNormal = Vector3.Lerp(normalLowerRight, normalUpperLeft, 0.5f);
        n[0] = normalLowerRight;
        n[1] = avgNormal;
        n[2] = avgNormal;
        n[3] = avgNormal;
        n[4] = avgNormal;
        n[5] = normalUpperLeft;

        if (drawSides) {
            // Each wall's four vertices share one fixed horizontal normal.
            Vector3 normalXPos = new Vector3(0, 0, -1);
            Vector3 normalZPos = new Vector3(-1, 0, 0);
            Vector3 normalXNeg = new Vector3(0, 0, 1);
            Vector3 normalZNeg = new Vector3(1, 0, 0);
            n[wallVertIndex] = normalXPos;
            n[wallVertIndex + 1] = normalXPos;
            n[wallVertIndex + 2] = normalXPos;
            n[wallVertIndex + 3] = normalXPos;

            n[wallVertIndex + 4] = normalZPos;
            n[wallVertIndex + 5] = normalZPos;
            n[wallVertIndex + 6] = normalZPos;
            n[wallVertIndex + 7] = normalZPos;

            n[wallVertIndex + 8] = normalXNeg;
            n[wallVertIndex + 9] = normalXNeg;
            n[wallVertIndex + 10] = normalXNeg;
            n[wallVertIndex + 11] = normalXNeg;

            n[wallVertIndex + 12] = normalZNeg;
            n[wallVertIndex + 13] = normalZNeg;
            n[wallVertIndex + 14] = normalZNeg;
            n[wallVertIndex + 15] = normalZNeg;
        }

        Vector2 uvUR = new Vector2(1.0f, 1.0f);
        Vector2 uvLR = new Vector2(1.0f, 0.0f);
        Vector2 uvLL = new Vector2(0.0f, 0.0f);
        Vector2 uvUL = new Vector2(0.0f, 1.0f);

        uv[0] = uvUR;
        uv[1] = uvLR;
        uv[2] = uvLL;
        uv[3] = uvLL;
        uv[4] = uvUL;
        uv[5] = uvUR;

        if (drawSides) {
            // Each wall maps the whole 0..1 texture: top A, base A, base B, top B get UR, LR, LL,
            // UL.
            uv[wallVertIndex] = uvUR;
            uv[wallVertIndex + 1] = uvLR;
            uv[wallVertIndex + 2] = uvLL;
            uv[wallVertIndex + 3] = uvUL;

            uv[wallVertIndex + 4] = uvUR;
            uv[wallVertIndex + 5] = uvLR;
            uv[wallVertIndex + 6] = uvLL;
            uv[wallVertIndex + 7] = uvUL;

            uv[wallVertIndex + 8] = uvUR;
            uv[wallVertIndex + 9] = uvLR;
            uv[wallVertIndex + 10] = uvLL;
            uv[wallVertIndex + 11] = uvUL;

            uv[wallVertIndex + 12] = uvUR;
            uv[wallVertIndex + 13] = uvLR;
            uv[wallVertIndex + 14] = uvLL;
            uv[wallVertIndex + 15] = uvUL;
        }

        meshData.PushToMesh();
    }
}
