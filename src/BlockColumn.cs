using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The registered blocks of one grid column, by height. blockMaxY is the highest block below the
/// overlay layers, or -BlockManager.maxY when there is none.
/// </summary>
public class BlockColumn : IEnumerable<Block>
{
	public Dictionary<int, Block> blocks = new Dictionary<int, Block>();
	public int blockMaxY = -BlockManager.maxY;

	public void Register(Block b, int y)
	{
		blocks[y] = b;
		if (y < GridPos.minOverlayLayer && y > blockMaxY)
		{
			blockMaxY = y;
		}
	}

	public void Remove(int y)
	{
		if (blocks.Remove(y) && y == blockMaxY)
		{
			CalcColumnMetadata();
		}
	}

	public void CalcColumnMetadata()
	{
		blockMaxY = -BlockManager.maxY;
		foreach (int y in blocks.Keys)
		{
			if (y < GridPos.minOverlayLayer && y > blockMaxY)
			{
				blockMaxY = y;
			}
		}
	}

	public IEnumerator<Block> GetEnumerator()
	{
		return blocks.Values.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
