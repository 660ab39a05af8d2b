using UnityEngine;

/// <summary>
/// Holds no behaviour; its Start and Update are empty.
/// </summary>
public class WaterGeometry : MonoBehaviour 
{

	void Start()
	{
	}

	// Update is called once per frame
	void Update () 
	{
	}
}
