using UnityEngine;

/// <summary>
/// The grid plane over one terrain chunk that the logic overlay views draw on (TerrainManager
/// shows it and switches its colliders).
/// </summary>
public class LogicPlane : MonoBehaviour
{
	/// <summary>
	/// All planes share the grid plane material, which the overlay transition animates.
	/// </summary>
	void Awake()
	{
		MeshRenderer meshRenderer = GetComponentInChildren<MeshRenderer>();
		if (null != meshRenderer && null != MaterialManager.Instance)
		{
			MaterialManager.Instance.AssignGridPlaneMaterial(meshRenderer);
		}
	}
}
