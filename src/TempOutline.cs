/*
 * Holds an outline component and a mesh filter as plain references.
 */
using UnityEngine;
using cakeslice;

public class TempOutline : MonoBehaviour {

    public Outline outline;

    public MeshFilter meshFilter;
}
