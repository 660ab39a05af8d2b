/*
 * Stores one TerrainGenBlend value as a ScriptableObject asset.
 */
using UnityEngine;

// Map maker example:
// https://blogs.unity3d.com/2015/06/16/using-scriptableobjects-to-manage-settings-in-unity/
public class ScriptableTerrainGenBlend : ScriptableObject
{
	public TerrainGenBlend Value;
}
