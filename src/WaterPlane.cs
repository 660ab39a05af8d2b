/*
 * Holds a box collider reference for other components to use.
 */
using UnityEngine;

public class WaterPlane : MonoBehaviour 
{
	public BoxCollider attachedCollider;
}
