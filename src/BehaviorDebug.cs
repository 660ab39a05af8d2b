/*
 * Fetches the sibling ItemAgent component in Awake and exposes it publicly.
 */
using UnityEngine;

public class BehaviorDebug : MonoBehaviour {
	public ItemAgent agent;

	private void Awake()
	{
		agent = GetComponent<ItemAgent>();
	}
}
