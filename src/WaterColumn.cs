/*
 * Simulates one cell of water as a column whose surface height is its depth, fillAmount, plus its
 * floor height, offset. LoadNeighbors links the column to nearby columns and finds the edge
 * heights water must clear on each side. Each frame, CalcFlowOut computes the outflow per side and
 * adds it to the neighbors' frameFlowIn. Flow then applies the summed inflow and outflow, so every
 * active column must finish CalcFlowOut before any column runs Flow. A column goes inactive after
 * a game second of near-zero flow and is woken again by neighbors, spills, moves or metadata
 * changes.
 */
using UnityEngine;
using System.Collections.Generic;

[SelectionBase]
public class WaterColumn : MonoBehaviour
{
	public float fillAmount;
	/// <summary>
	/// Floor height of the column, set by CalcDuctData or CalcLocalTerrainData.
	/// </summary>
	public float offset;

	public Block block;

	/// <summary>
	/// LoadNeighbors fills neighborMax entries; flow uses the first flowDirMax, and the manager's
	/// corner averaging also reads index plus four.
	/// </summary>
	public WaterColumn[] neighbors;
	/// <summary>
	/// Kept between frames, so the next CalcFlowOut builds on the damped value from the last one.
	/// </summary>
	public float[] outFlow;
	/// <summary>
	/// Flow only records this; fill changes come from frameFlowIn.
	/// </summary>
	public float[] inFlow;

	public Coord coord;

	const float pipeArea = 1; // m^2
	const float pipeLength = 1; // m

	public float frameFlowInDebug;
	/// <summary>
	/// Neighbors' CalcFlowOut adds to this during a frame, and Flow clears it afterwards.
	/// </summary>
	public float frameFlowIn;
	public float frameFlowOut;

	public MeshRenderer surfaceBox;
	public MeshRenderer surfaceRenderer;
	public MeshFilter surfaceMeshFilter;
	public Mesh surfaceMeshInstance;
	public MeshData meshData;

	public float[] internalEdges;
	public float[] neighborEdges;
	/// <summary>
	/// Per side, the higher of this column's edge and the neighbor's edge; the surface must rise
	/// above it for water to leave.
	/// </summary>
	public float[] flowEdges;

	public float[] globalCorners;
	public float[] localCorners;
	public float[] globalBaselines;
	/// <summary>
	/// Set for sides that carry flow or wait on an inactive neighbor; corner averaging reads these.
	/// </summary>
	public bool[] activeFlowDirections;
	/// <summary>
	/// Set for sides with no neighbor column where FallsIntoSea holds; such a side drains as if
	/// into water at sea level.
	/// </summary>
	public bool[] infiniteSinkDirections;


	/// <summary>
	/// Game time spent with flowDelta under 0.001; reaching 1 puts the column to sleep.
	/// </summary>
	public float lowFlowDuration;
	public float flowDelta;

	public WaterDuct parentDuct;
	public TerrainColumn parentTerrain;

	/// <summary>
	/// A frozen column sends no outflow but still takes in inflow while active.
	/// </summary>
	public bool frozen;

	/// <summary>
	/// Gives each column its own Mesh, so writing heights doesn't touch a mesh shared with other
	/// instances; OnDestroy frees it.
	/// </summary>
	void Awake()
	{
		outFlow = new float[TankManager.flowDirMax];
		inFlow = new float[TankManager.flowDirMax];
		neighbors = new WaterColumn[WaterManager.neighborMax];

		neighborEdges = new float[WaterManager.flowDirMax];
		flowEdges = new float[WaterManager.flowDirMax];
		activeFlowDirections = new bool[WaterManager.flowDirMax];
		infiniteSinkDirections = new bool[WaterManager.flowDirMax];

		localCorners = new float[4];
		globalCorners = new float[4];
		globalBaselines = new float[4];
		internalEdges = new float[4];

		// instantiate the mesh
		surfaceMeshFilter.sharedMesh = new Mesh();
		surfaceMeshInstance = surfaceMeshFilter.sharedMesh;
		meshData = new MeshData(surfaceMeshInstance);
	}

	public GridPos Position
	{
	    get { return block.Position; }
	}

	public void CalcDuctData()
	{
		if (null == parentDuct) return;

		// The duct floor is flat: the block's base height plus the duct's ground offset, used for
		// all four baselines.
		offset = Position.y * GridPos.blockHeight + parentDuct.groundOffset;

		for (int i = 0; i < 4; i ++)
		{
			globalBaselines[i] = offset;
			internalEdges[i] = Position.y + parentDuct.LocalHeightForSide(i);
		}
	}

	public void CalcLocalTerrainData()
	{
		if (null == parentTerrain) return;

		// For terrain water, offset is the block base, while the baselines and edges follow the
		// terrain's corners and edge minimums.
		offset = Position.y * GridPos.blockHeight;

		for (int i = 0; i < 4; i ++)
		{
			globalBaselines[i] = parentTerrain.GetGlobalCorner(i);
			internalEdges[i] = parentTerrain.GlobalEdgeMin(i);
		}		
	}

	public void ToggleFrozen()
	{
		frozen = !frozen;
		if (frozen) surfaceBox.material.color = Color.black;
		else surfaceBox.material.color = Color.white;
	}


	/// <summary>
	/// Example: a fillAmount of 0.3 over an offset of 2 gives a surface at 2.3.
	/// </summary>
	public float GlobalFill()
	{
		return fillAmount + offset;
	}


	/// <summary>
	/// Returns a neighbor only if it holds water; the four flow sides must also be marked active,
	/// while higher indices skip that check.
	/// </summary>
	public WaterColumn ActiveFlowNeighbor(int dirInt)
	{
		WaterColumn next = neighbors[dirInt];

		if (null != next && next.fillAmount > 0)
		{
			if (dirInt < WaterManager.flowDirMax)
			{
				if (! activeFlowDirections[dirInt]) return null;
			}

			return next;
		}
		return null;
	}


	public void PrintNeighbors()
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		for (int i = 0; i < WaterManager.neighborMax; i ++)
		{
			if (null != neighbors[i])
			{
				stringBuilder.Append(i + " ");
			}
		}
		Debug.Log(Position + " neighbors: " + stringBuilder);
	}


	public bool IsTerrainWater()
	{
		return null == parentDuct;
	}


	/// <summary>
	/// Must rerun whenever nearby geometry or columns change, as spills and metadata updates do.
	/// </summary>
	public void LoadNeighbors()
	{

		for (int i = 0; i < WaterManager.neighborMax; i ++)
		{
			GridPos targetPos = Position.Offset(i);

			if (!BlockManager.Instance.InBounds(targetPos))
			{
				neighbors[i] = null;
				continue;
			}

			bool isBlocked = false;


			var terrainState = BlockManager.Instance.TerrainFillStateForPos(targetPos);

			// A full terrain cell or a solid structure blocks entry from the side, so the search
			// goes upward from the higher of this row and the terrain's lowest block.
			if (terrainState.fillState == GroundFillState.Full)
			{
				isBlocked = true;
			}
			else
			{
				var nextBlock = BlockManager.Instance.GetBlock(targetPos);
				if (nextBlock != null && null != nextBlock.structure && nextBlock.structure.waterPermeability == WaterPermeability.Solid)
				{
					isBlocked = true;
				}
			}

			if (isBlocked)
			{
				var nextTerrain = BlockManager.Instance.GetTerrain(targetPos);
				if (nextTerrain == null)
				{
					neighbors[i] = null;
				}
				else
				{
					int lowestBlockForTerrain = Mathf.Max(Position.y, nextTerrain.globalMinBlockY);
					neighbors[i] = WaterManager.Instance.GetLowestWater(targetPos.x, lowestBlockForTerrain, targetPos.z);
				}
				
			}
			else
			{
				// An open cell is searched downward from this row for water that has settled
				// lower.
				neighbors[i] = WaterManager.Instance.GetHighestWater(targetPos.x, Position.y, targetPos.z);
			}

		}

		for (int i = 0; i < WaterManager.flowDirMax; i ++)
		{

			infiniteSinkDirections[i] = false;

			if (null != neighbors[i])
			{
				// Uses the neighbor's own edge on the side that faces back, index
				// GridData.Inverse(i).
				neighborEdges[i] = neighbors[i].internalEdges[GridData.Inverse(i)];
			}
			else
			{
				GridPos pos = Position.Offset(i);
				// With no neighbor column, the edge comes from the adjacent cell's geometry, plus
				// a check for a drop into the sea.
				neighborEdges[i] = WaterManager.Instance.HighestNeighborEdge(pos, GridData.Inverse(i));
				infiniteSinkDirections[i] = WaterManager.Instance.FallsIntoSea(pos);
			}

		}

		// Example: an own edge of 2.0 and a neighbor edge of 2.5 give a flow edge of 2.5.
		for (int i = 0; i < WaterManager.flowDirMax; i ++)
		{
			// get the higher of your two neighbors
			flowEdges[i] = Mathf.Max(neighborEdges[i], internalEdges[i]);
		}
	}

	public float minFlowPerSec = 0.1f;

	public void CalcFlowOut(float deltaTime)
	{
		if (frozen)
		{
			for (int i = 0; i < TankManager.flowDirMax; i ++)
			{
				outFlow[i] = 0;
			}
			frameFlowOut = 0;
			return;
		}

		float globalFill = this.GlobalFill();

		frameFlowOut = 0;

		for (int i = 0; i < TankManager.flowDirMax; i ++)
		{

			// find the flow edge, this is the highest internal edge crossing between you and your neighbor
			WaterColumn nextWater = neighbors[i];

			if (null == nextWater && !infiniteSinkDirections[i] && globalFill > flowEdges[i])
			{
				// iteratively create new water columns
				float divide = 0.1f;
				// epsilon is 0.05 for an excess up to 0.1 and falls to 0 at an excess of 1. An
				// excess of 0.04 gives epsilon 0.05 and no spill; an excess of 0.55 gives 0.025
				// and a spill.
				float epsilon = Mathf.InverseLerp(1, divide, globalFill - flowEdges[i]) * 0.05f;

				if (globalFill - flowEdges[i] > epsilon)
				{
					Debug.DrawLine(Position.WorldVector + Vector3.up, Position.Offset(i).WorldVector, Color.magenta, 3);
					nextWater = WaterManager.Instance.CreateOverflowWater(Position.Offset(i));

					if (null != nextWater)
					{
						// The new column and each of its neighbors reload their neighbor data, so
						// their links and edges include it.
						nextWater.isActive = true;
						nextWater.LoadNeighbors();

						// update all its neighbors
						for (int j = 0; j < TankManager.flowDirMax; j ++)
						{
							var neighborOfNext = nextWater.neighbors[j];
							if (null != neighborOfNext) neighborOfNext.LoadNeighbors();
						}
					}
				}

			}

			// A sink side gets outflow like a real neighbor, but nothing receives it, so that
			// water leaves the simulation.
			if (null != nextWater || infiniteSinkDirections[i])
			{
				if (flowEdges[i] >= globalFill)
				{
					// boundary is above me, no outflow in this dir
					outFlow[i] = 0;
					activeFlowDirections[i] = false;
				}
				else
				{
					float relativeHeight;
					if (null != nextWater)
					{
						// we connect with real water that we can move into
						relativeHeight = globalFill - nextWater.GlobalFill();
					}
					else
					{
						// our neighbor is either an infinite sink, or we fall into one
						// we model it as having a full neighbor at sea level
						relativeHeight = globalFill - BlockManager.seaLevel;
					}

					// An inactive neighbor is woken only once this surface is at least 0.02
					// higher; below that the side counts as active but moves nothing.
					if (null != nextWater && !nextWater.isActive)
					{
						if (relativeHeight < 0.02f)
						{
							// nothing can move yet
							outFlow[i] = 0;
							activeFlowDirections[i] = true;
							continue;
						}
						else
						{
							nextWater.isActive = true;
						}
					}

					minFlowPerFrame = minFlowPerSec * deltaTime;

					const float viscosity = 0.98f;
					const float massPerPipeArea = 1;

					// Damped previous flow plus gravity times the height difference. Example: a
					// prior flow of 0.1, deltaTime 0.02 and a difference of 0.5 give 0.098 + 0.098
					// = 0.196.
					float flowThisFrame = (outFlow[i] * viscosity) + deltaTime * massPerPipeArea * (9.8f * relativeHeight / pipeLength);

					// With a positive deltaTime, negative or tiny flows become zero, so water
					// moves only downhill.
					if (flowThisFrame < minFlowPerFrame) flowThisFrame = 0;

					frameFlowOut += flowThisFrame;

					outFlow[i] = flowThisFrame;
					activeFlowDirections[i] = true;


				}	
			}
			else
			{
				activeFlowDirections[i] = false;
			}


		}

		// Scales every side by the same factor so the total equals fillAmount. Example: outflows
		// of 0.4 and 0.2 from a fill of 0.3 become 0.2 and 0.1.
		if (frameFlowOut > 0 && frameFlowOut > fillAmount)
		{
			isCappingFlow = true;

			// cap the total out flow to this block's fill height
			float divFlowOut = frameFlowOut;
			frameFlowOut = 0;

			for (int i = 0; i < WaterManager.flowDirMax; i ++)
			{
				float ratio = outFlow[i] / divFlowOut;
				outFlow[i] = ratio * fillAmount;
				frameFlowOut += outFlow[i];
			}

		}
		else
		{
			isCappingFlow = false;
		}

		// Only sides with a neighbor column receive water here.
		for (int i = 0; i < WaterManager.flowDirMax; i ++)
		{
			if (outFlow[i] > 0)
			{
				var next = neighbors[i];
				if (null != next)
				{
					next.frameFlowIn += outFlow[i];
				}
			}
		}
	}


	public float minFlowPerFrame;
	public bool isCappingFlow;

	public bool isActive;
	public bool isSource;

	public float startFill;

	/// <summary>
	/// Must run after every active column's CalcFlowOut in the same frame.
	/// </summary>
	public void Flow()
	{
		startFill = fillAmount;

		for (int i = 0; i < TankManager.flowDirMax; i ++)
		{
			// the outflow in a particular direction gets assigned to our inflow from that direction
			int dirInt = GridData.Inverse(i);
			WaterColumn neighbor = neighbors[dirInt];

			if (null != neighbor)
			{
				inFlow[i] = neighbor.outFlow[i];
			}
		}

		fillAmount += frameFlowIn;
		fillAmount -= frameFlowOut;

		flowDelta = Mathf.Abs(frameFlowIn + frameFlowOut);

		if (flowDelta < 0.001f)
		{
			lowFlowDuration += TimeManager.deltaGameTime;

			if (lowFlowDuration >= 1)
			{
				isActive = false;
				lowFlowDuration = 0;
				// Rounds to thousandths; for example, 0.12345 becomes 0.123.
				fillAmount = Mathf.RoundToInt(fillAmount * 1000f) / 1000f;

				// set fill amount to match neighbor
				for (int i = 0; i < neighbors.Length; i++)
				{
					var next = neighbors[i];
					// A column that settles next to a source becomes a source itself, with its
					// surface matched to that neighbor's.
					if (null != next && next.isSource) 
					{
						isSource = true;
						fillAmount = next.GlobalFill() - offset;
						return;

					}
				}
			}
		}
		else
		{
			lowFlowDuration = 0;
		}

		frameFlowInDebug = frameFlowIn;
		frameFlowIn = 0;

		// Sources restore the fill they started the call with, so their level stays fixed.
		if (isSource) fillAmount = startFill;

	}
    
	public static float minFill = 0.00001f;
	public static float upperHeight = 10000f;


	/// <summary>
	/// Rebinds the column to another cell, creating an empty block there if needed. It then
	/// recomputes terrain data, wakes the column, drops its source status and redraws the surface.
	/// </summary>
	public void MoveToBlock(GridPos nextPos)
	{

		Block oldBlock = this.block;

		// delete the old
		oldBlock.waterColumn = null;
		WaterManager.Instance.waterColumnDict[oldBlock.Position] = null;

		// move to new
		Block nextBlock = BlockManager.Instance.GetBlock(nextPos);
        if (nextBlock == null)
        {
            nextBlock = BlockManager.Instance.CreateEmptyBlock(nextPos);
        }

		nextBlock.waterColumn = this;
		this.block = nextBlock;

		this.gameObject.transform.position = nextPos.WorldVector;
		WaterManager.Instance.waterColumnDict[nextPos] = this;

		CalcLocalTerrainData();
		isActive = true;
		isSource = false;
		WaterManager.Instance.UpdateMeshFromCorners(this);

	}

	/// <summary>
	/// Frees the mesh created in Awake.
	/// </summary>
	void OnDestroy()
	{
		if (null != surfaceMeshInstance) Destroy(surfaceMeshInstance);
	}


	/// <summary>
	/// Unbinds the column from the list, the dictionary and its block, optionally notifies the
	/// block, then destroys the object.
	/// </summary>
	public void RemoveFromGame(bool updateMetadata)
	{
		WaterManager.Instance.waterColumnList.Remove(this);
		block.waterColumn = null;
		WaterManager.Instance.waterColumnDict[Position] = null;

		if (updateMetadata)block.OnComponentRemoved();

		Destroy(this.gameObject);

	}

}
