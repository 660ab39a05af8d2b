/*
 * Owns every water column and runs the simulation: each frame, every active column computes its
 * outflow, then applies flow and rebuilds its surface mesh. CreateWaterColumn binds a new column
 * to a block and to either a duct or terrain, and records it in a list and a position dictionary.
 * The vertical stack scans supply WaterColumn with neighboring water, spill targets, edge heights
 * and sea drains. CornerAverage blends the surface heights of nearby columns into corner heights
 * for the mesh.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaterManager : MonoBehaviour 
{
	public List<WaterColumn> waterColumnList;

	/// <summary>
	/// Removal stores a null value instead of deleting the key; GetWater returns null in both
	/// cases.
	/// </summary>
	public Dictionary<GridPos,WaterColumn> waterColumnDict; // for faster lookups

	public GameObject waterColumnPrefab;

	private static WaterManager instance;
	public static WaterManager Instance
	{
		get{ return instance; }
	}


	public bool allowAdvance;

	public float flowOutAmount;

	/// <summary>
	/// Four flow sides; neighborMax adds four more indices that flow ignores and CornerAverage
	/// reads.
	/// </summary>
	public static int flowDirMax = 4;
	public static int neighborMax = 8;

	public bool drawLines;
	public bool calcFlow;

	void Awake()
	{
		// Columns reach the manager through Instance, so it must be set before they use it.
		instance = this;

		waterColumnDict = new Dictionary<GridPos,WaterColumn>();
		waterColumnList = new List<WaterColumn>();

		tempList = new List<WaterColumn>();

		drawLines = true;

		flowOutAmount = 0.1f;
		calcFlow = true;
	}


	/// <summary>
	/// Recomputes the floor and edges only for water that is bound to a duct.
	/// </summary>
	public void OnDuctDataChanged(GridPos pos)
	{
		WaterColumn water = GetWater(pos);

		if (null != water && null != water.parentDuct)
		{
			water.CalcDuctData();
		}
	}



	/// <summary>
	/// Scans down through the terrain's range for a duct or a solid structure. It places empty
	/// water in a duct, one cell above a full structure, or in the cell of a partial one, and falls
	/// back to the terrain's lowest block. Returns null without terrain, or when simple water would
	/// go below 0.
	/// </summary>
	public WaterColumn CreateOverflowWater(GridPos pos)
	{
		TerrainColumn overTerrain = BlockManager.Instance.GetTerrain(pos);

		if (overTerrain == null) return null;

		int min = overTerrain.globalMinBlockY;

		int maxCheck = pos.y;

		// find first block that isn't air
		for (int y = maxCheck; y >= min; y --)
		{
			if (GameManager.useSimpleWater && y < 0)
			{
				// cant make terrain water below sea level
				return null;
			}

			GridPos currentPos = new GridPos(pos.x, y, pos.z);

			var block = BlockManager.Instance.GetBlock(currentPos);

			if (block != null)
			{
				if (block.AttachedPathStructureType() == StructureType.WaterDuct)
				{
					// we made the water duct here
					Debug.Log("Found duct at " + currentPos);
					return CreateWaterColumn(currentPos, 0, true);
				}
				else
				{
					if (null != block.structure && block.structure.waterPermeability == WaterPermeability.Solid)
					{
						// blocked by block structure
						if (Structure.FillStateForStructure(block.structure.type) == GroundFillState.Full)
						{
							// we are blocked the way we came, water comes from above
							Debug.Log("Create overflow at UP " + currentPos.Up);
							return CreateWaterColumn(currentPos.Up, 0, true);
						}
						else
						{
							Debug.Log("Create overflow at SAME " + currentPos);
							return CreateWaterColumn(currentPos, 0, true);
						}

					}
				}
			}
		}

		// if you can't find a blocked block, start at the bottom and go up
		GridPos fallbackPos = new GridPos(pos.x, min, pos.z);
		return CreateWaterColumn(fallbackPos, 0, true);

	}

	/// <summary>
	/// Duct blocks bind the water to the duct; other positions bind it to terrain and reject
	/// duplicates. The column joins the list before binding, so a rejected one is taken out again.
	/// </summary>
	public WaterColumn CreateWaterColumn(GridPos position, float fillAmount, bool updateMetadata)
	{

		GameObject newGO = GameObject.Instantiate(waterColumnPrefab, position.WorldVector, Quaternion.identity);

		WaterColumn waterScript = newGO.GetComponent<WaterColumn>();

		waterColumnList.Add(waterScript);

		WaterDuct ductForWater = null;

		Block columnBlock = BlockManager.Instance.GetBlock(position);
		if (columnBlock == null)
		{
			columnBlock = BlockManager.Instance.CreateEmptyBlock(position);
		}
		else if (null != columnBlock.pathStructure && columnBlock.pathStructure.type == StructureType.WaterDuct)
		{
			ductForWater = (WaterDuct)columnBlock.pathStructure;
        }

		// bind the whole thing
		waterScript.block = columnBlock;
		waterScript.block.waterColumn = waterScript;
		waterScript.fillAmount = fillAmount;


		if (null != ductForWater)
		{
			// bind it to a duct
			waterScript.parentDuct = ductForWater;
			waterScript.CalcDuctData();
			waterColumnDict[position] = waterScript;

		}
		else
		{
			// bind it to a terrain
			GridPos terrainPos = position;

			// Only one terrain column may exist per position; the duplicate is discarded and
			// returns null.
			WaterColumn existingWater = GetWater(terrainPos);
			if (null != existingWater)
			{
				Debug.LogWarning("Creating duplicate water at" + position);
				waterColumnList.Remove(waterScript);
				// The block goes back to pointing at the column that was already there.
				waterScript.block.waterColumn = existingWater;
				Destroy(newGO);
				return null;
			}

			waterScript.parentTerrain = BlockManager.Instance.GetTerrain(terrainPos);
			waterColumnDict[terrainPos] = waterScript;
		}

		if (updateMetadata) BlockManager.Instance.UpdateMetadataNear(waterScript.block);

		return waterScript;
	}

	/// <summary>
	/// Walks upward and returns the first water found. It stops at the first cell that could hold
	/// water but holds none, so it only climbs through cells that can't hold water.
	/// </summary>
	public WaterColumn GetLowestWater(int x, int startY, int z)
	{
		for (int i = startY; i <= BlockManager.maxY; i ++)
		{
			GridPos pos = new GridPos(x, i, z);
			var block = BlockManager.Instance.GetBlock(pos);

			if (block != null && null != block.waterColumn)
			{
				return block.waterColumn;
			}

			if (BlockManager.Instance.CanContainWater(pos)) return null;
		}

		return null;
	}

	/// <summary>
	/// Walks downward and returns the first water found; a duct without water, or a cell that can't
	/// hold water, ends the search with null.
	/// </summary>
	public WaterColumn GetHighestWater(int x, int startY, int z)
	{
		for (int i = startY; i >= - BlockManager.maxY; i --)
		{
			GridPos pos = new GridPos(x, i, z);

			var block = BlockManager.Instance.GetBlock(pos);

			if (block != null && null != block.waterColumn)
			{
				return block.waterColumn;
			}
			if (block != null && block.AttachedPathStructureType() == StructureType.WaterDuct) return null;
			if (! BlockManager.Instance.CanContainWater(pos)) return null;
		}

		return null;
	}

	/// <summary>
	/// Terrain whose lowest block is at or above 0 gives false. Otherwise the result is true unless
	/// a solid structure lies between pos and row 0; for a pos.y below 0 the loop never runs.
	/// </summary>
	public bool FallsIntoSea(GridPos pos)
	{
		TerrainColumn overTerrain = BlockManager.Instance.GetTerrain(pos);
		if (overTerrain != null && overTerrain.globalMinBlockY >= 0)
		{
			return false;
		}

		for (int y = pos.y; y >= 0; y --)
		{
			GridPos thisPos = new GridPos(pos.x, y, pos.z);

			Block thisBlock = BlockManager.Instance.GetBlock(thisPos);

			if (thisBlock != null && null != thisBlock.structure && thisBlock.structure.waterPermeability == WaterPermeability.Solid)
			{
				return false;
			}
		}

		return true;
	}


	/// <summary>
	/// Height water must clear to flow into pos from side dirInt; with no terrain it returns
	/// maxWorldY, which acts as a wall.
	/// </summary>
	public float HighestNeighborEdge(GridPos pos, int dirInt)
	{
		TerrainColumn overTerrain = BlockManager.Instance.GetTerrain(pos);
		if (overTerrain == null)
		{
			return GameManager.maxWorldY;
		}
		else
		{
			float max = overTerrain.GlobalEdgeMin(dirInt);


			// Climbing from pos.y, the result is an empty cell's floor once the terrain edge is at
			// or below it, a non-solid block's floor, or a solid structure's edge when that lies
			// within its cell.
			for (int y = pos.y; y <= BlockManager.maxY; y ++)
			{
				GridPos thisPos = new GridPos(pos.x, y, pos.z);

				float minY = y * GridPos.blockHeight;
				float maxY = minY + GridPos.blockHeight;

				Block thisBlock = BlockManager.Instance.GetBlock(thisPos);

				if (thisBlock == null)
				{
					if (max <= minY)
					{
						return minY;
					}
				}
				else
				{
					if (null != thisBlock.structure && thisBlock.structure.waterPermeability == WaterPermeability.Solid)
					{
						float structureHeight = thisBlock.structure.GlobalEdgeMin(dirInt);

						if (structureHeight <= maxY)
						{
							return structureHeight;
						}
					}
					else
					{
						return minY;
					}
				}
			}
		}

		// If no opening is found up to maxY, the result is the top of the grid.
		return BlockManager.maxY * GridPos.blockHeight;

	}




	public WaterColumn GetWater(GridPos pos)
	{
		WaterColumn col;

		if (waterColumnDict.TryGetValue(pos, out col))
		{
			return col;
		}


		return null;
	}

	public void LoadAllNeighbors()
	{
		foreach (WaterColumn col in waterColumnList)
		{
			col.LoadNeighbors();
		}
	}







	/// <summary>
	/// Raises the nearest water at or above p to a fill of at least 0.4; if none is found and p is
	/// above sea level, spawns a new column with 0.5.
	/// </summary>
	public void AddWater(GridPos p)
	{
		WaterColumn lowest = GetLowestWater(p.x, p.y, p.z); 
		if (null != lowest)
		{
			// add to current stack
			lowest.fillAmount = Mathf.Max(lowest.fillAmount, 0.4f);
		}
		else if(p.y > BlockManager.seaLevel)
		{
			// spawn new source
			CreateWaterColumn(p, 0.5f, true);
		}
	}

	/// <summary>
	/// Wakes the columns at the changed positions and relinks them to the new geometry.
	/// </summary>
	public void OnMetadataChangedForPositions(HashSet<GridPos> positions)
	{
		foreach (GridPos pos in positions)
		{
			WaterColumn col = GetWater(pos);
			if (null != col)
			{
				col.isActive = true;
				col.LoadNeighbors();
			}
		}
	}

	List<WaterColumn> tempList;

	// Update is called once per frame
	void Update () 
	{


		if (TimeManager.isPaused) return;

		if (calcFlow)
		{
			// Every awake column works out its outflow before any column moves water
			// (WaterColumn.Flow); columns woken or spilled into meanwhile take part in the second pass.
			// CalcFlowOut adds the columns it spills into to waterColumnList, so the first pass walks
			// a copy.
			tempList.Clear();
			foreach (WaterColumn c in waterColumnList)
			{
				if (c.isActive)
				{
					tempList.Add(c);
				}
			}
			foreach (WaterColumn c in tempList)
			{
				c.CalcFlowOut(TimeManager.deltaGameTime);
			}
			foreach (WaterColumn c in waterColumnList)
			{
				if (c.isActive)
				{
					c.Flow();
					// Only active columns get a new mesh, built after their fill has changed.
					UpdateMeshFromCorners(c);
				}
			}
		}
	}


	/// <summary>
	/// Each corner's local height is the blended surface minus the floor offset, held at zero or
	/// above, then written with the baselines into the mesh.
	/// </summary>
	public void UpdateMeshFromCorners(WaterColumn c)
	{
		for (int i = 0; i < 4; i ++)
		{
			float max = 0;

			if (c.activeFlowDirections[i])
			{
				var neighbor = c.activeFlowDirections[GridData.Rotate(i)];
				
			}

			c.localCorners[i] = Mathf.Max(max, CornerAverage(i,c) - c.offset);
		}

		MeshManager.AssignMeshHeights(c.meshData, c.localCorners, c.globalBaselines, false);
		c.surfaceRenderer.enabled = true;
	}


	/// <summary>
	/// Debug view that sets all four corners to fillAmount, ignoring neighbors.
	/// </summary>
	public void UpdateMeshFromFlatHeight(WaterColumn c)
	{
		if (null == c) return;

		// this is debugging water flatly
		for (int i = 0; i < 4; i ++)
		{
			c.localCorners[i] = c.fillAmount;
		}

		MeshManager.AssignMeshHeights(c.meshData, c.localCorners, c.globalBaselines, false);
		c.surfaceRenderer.enabled = true;
	}



	/// <summary>
	/// Blends this column with its active neighbors at cornerIndex and
	/// GridData.Rotate(cornerIndex). With only one of them, it returns the higher of that neighbor
	/// and this column. With both, it averages the three; for example, 2.0, 2.2 and 2.4 give 2.2.
	/// </summary>
	public float CornerAverage(int cornerIndex, WaterColumn c)
	{
		int divisor = 0;


		float sum = 0;
		float global = c.GlobalFill();

		sum += global;
		divisor ++;

		int nextInt = GridData.Rotate(cornerIndex);

		WaterColumn nextNext = c.ActiveFlowNeighbor(cornerIndex);
		WaterColumn nextPrev = c.ActiveFlowNeighbor(nextInt);

		float nextNextFill = 0;
		float nextPrevFill = 0;

		if (null != nextNext)
		{
			if (null == nextPrev)
			{
				return Mathf.Max(global, nextNext.GlobalFill());
			}

			nextNextFill = nextNext.GlobalFill();
			sum += nextNextFill;
			divisor ++;

		}

		if (null != nextPrev)
		{
			if (null == nextNext)
			{
				return Mathf.Max(global, nextPrev.GlobalFill());
			}

			nextPrevFill = nextPrev.GlobalFill();
			sum += nextPrevFill;
			divisor ++;
		}




		// If either neighbor also flows along the other side, the corner takes the highest of the
		// three surfaces instead of their mean.
		if (null != nextNext && nextNext.activeFlowDirections[nextInt] || null != nextPrev && nextPrev.activeFlowDirections[cornerIndex])
		{
			WaterColumn opposite = c.ActiveFlowNeighbor(cornerIndex + 4);
			if (null != opposite)
			{
				sum += opposite.GlobalFill();
				divisor ++;
			}
			return Mathf.Max(global, nextNextFill, nextPrevFill); 
		}

		if (divisor == 0)
		{
			return c.GlobalFill();
		}

		return sum / (float)divisor;
	}


}
