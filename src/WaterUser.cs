using UnityEngine;

public class WaterUser : MonoBehaviour 
{
	public float capacity;

	public float fillRate;
	public float useRate;

	public float fill; // how full you are right now

	public float requestedThisFrame; // how much you want
	public float providedThisFrame; // how much you got

	public Block block;
	
	void Update()
	{
		// how much water if empty?
		fill = Mathf.Clamp(fill - (useRate * TimeManager.deltaGameTime), 0, capacity);
		
		float spaceAvailable = capacity - fill;
		
		requestedThisFrame = Mathf.Clamp(fillRate * TimeManager.deltaGameTime, 0, spaceAvailable);
		
		providedThisFrame = GetWater(requestedThisFrame);
		
		fill += providedThisFrame;
	}

	public void LoadBlock(Block block)
	{
		this.block = block;
	}

	public float GetWater(float fillThisFrame)
	{
		// With no neighboring water or nothing requested, no water is provided.
		if (block.data.numWaterNeighbors == 0 || fillThisFrame <= 0)
		{
			return 0;
		}

		float amp = 0;

		return amp;
	}
}
