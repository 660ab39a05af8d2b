/*
 * Asset holding a mesh, a texture and material values, created from the editor's asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Mesh Def", menuName = "New Mesh Def")]
public class ScriptableMeshDef : ScriptableObject
{
    public Mesh mesh;
    public Texture2D texture;
    public float metallic;
    public float smoothness;
    public float wind;
}
