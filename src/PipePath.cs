/*
 * Pipe segment that stores, per face, whether the pipe runs out, in, both or not at all. It
 * renders one straight stub per used face, plus a junction mesh. AddPipeDir records inlets and
 * outlets and detects crossovers on overlay layers, where a straight run passes through a
 * perpendicular one; on a crossover, outlets are limited to the mover's own direction. Flags are
 * saved as dir0 to dir3, plus dir4 and dir5 when six directions are used. UpdatePathRenders
 * rebuilds the stubs and then calls OrientPathRenders to rotate, scale and place them.
 */
using UnityEngine;

public class PipePath : AgentPath
{
	/// <summary>
	/// Face flags are bits: Out is 1, In is 2 and InOut (3) sets both, so the inlet and outlet
	/// tests each treat InOut as a match.
	/// </summary>
	public const int pathDirNone = 0;

	public const int pathDirOut = 1;

	public const int pathDirIn = 2;

	public const int pathDirInOut = 3;

	public int[] pathDirs;

	public MeshRenderer meshRenderer;

	public bool isCrossover;

	protected override void Awake()
	{
		base.Awake();
		// Both arrays are indexed by MoveDir; GetData and LoadFromData assume at least four
		// entries.
		pathDirs = new int[GameManager.maxPipeDirs];
		pathRenders = new GameObject[GameManager.maxPipeDirs];
	}

	public override void GetData(StructureData d)
	{
		base.GetData(d);
		d.AddInt("dir0", pathDirs[0]);
		d.AddInt("dir1", pathDirs[1]);
		d.AddInt("dir2", pathDirs[2]);
		d.AddInt("dir3", pathDirs[3]);
		if (GameManager.maxPipeDirs == 6)
		{
			d.AddInt("dir4", pathDirs[4]);
			d.AddInt("dir5", pathDirs[5]);
		}
		if (isCrossover)
		{
			d.AddBool("isCrossover", value: true);
		}
	}

	protected override void LoadFromData(StructureData data)
	{
		base.LoadFromData(data);
		pathDirs[0] = data.IntProperty("dir0");
		pathDirs[1] = data.IntProperty("dir1");
		pathDirs[2] = data.IntProperty("dir2");
		pathDirs[3] = data.IntProperty("dir3");
		if (GameManager.maxPipeDirs == 6)
		{
			pathDirs[4] = data.IntProperty("dir4");
			pathDirs[5] = data.IntProperty("dir5");
		}
		isCrossover = data.BoolProperty("isCrossover");
	}

	public virtual void AddPipeDir(MoveDir inletDir, MoveDir outletDir)
	{
		// Reset on every call, so only the run added last decides whether this is a crossover.
		isCrossover = false;
		// Checked only on overlay layers and only for a run going straight through, with the inlet
		// opposite the outlet. The cross axis is the outlet rotated one step, together with its
		// inverse.
		if (block.Position.y >= GridPos.minOverlayLayer && inletDir != MoveDir.None && outletDir != MoveDir.None && inletDir == GridData.InverseMove(outletDir))
		{
			MoveDir crossDir = GridData.RotateMoveDir(outletDir, 1);
			MoveDir otherCrossDir = GridData.InverseMove(crossDir);
			int crossFlags = pathDirs[(int)crossDir];
			int otherCrossFlags = pathDirs[(int)otherCrossDir];
			if (Structure.IsNonDirectionalPipe(type))
			{
				// Non-directional pipes count as crossing when both perpendicular faces are used
				// at all.
				if (crossFlags != pathDirNone && otherCrossFlags != pathDirNone)
				{
					isCrossover = true;
				}
			}
			else if (IsInverse(crossFlags, otherCrossFlags))
			{
				isCrossover = true;
			}
		}
		if (inletDir != MoveDir.None)
		{
			// Assignment overwrites any earlier flag on that face, so a face that was an inlet
			// becomes plain Out if later used as an outlet.
			pathDirs[(int)inletDir] = pathDirIn;
		}
		if (outletDir != MoveDir.None)
		{
			pathDirs[(int)outletDir] = pathDirOut;
		}
	}

	/// <summary>
	/// True only when the used faces are one face and its opposite. A single used face, or none,
	/// gives false, and any third face returns false at once.
	/// </summary>
	private bool IsStraight()
	{
		int firstFaceDir = -1;
		bool hasOppositeFace = false;
		for (int i = 0; i < pathDirs.Length; i++)
		{
			if (pathDirs[i] != pathDirNone)
			{
				if (firstFaceDir == -1)
				{
					firstFaceDir = GridData.faceDirections[i];
				}
				else if (GridData.faceDirections[i] == GridData.Inverse(firstFaceDir))
				{
					hasOppositeFace = true;
				}
				else
				{
					return false;
				}
			}
		}
		return hasOppositeFace;
	}

	protected override void ConfigureDisplay()
	{
		base.ConfigureDisplay();
		MaterialManager.AssignToPipeJunction(meshRenderer, block.isOverlay, pathTypeLayer);
	}

	public override void UpdatePathRenders()
	{
		base.UpdatePathRenders();
		// The junction mesh is hidden on straight runs, on crossovers and under an
		// item-transmitter overlay.
		bool showJunction = !IsStraight() && !isCrossover;
		if (block != null && null != block.overlayStructure && block.overlayStructure is PipeItemTransmitter)
		{
			showJunction = false;
		}
		meshRenderer.enabled = showJunction;
		ClearPathRenders();
		for (int i = 0; i < pathDirs.Length; i++)
		{
			if (pathDirs[i] != pathDirNone)
			{
				AddPathRender(i);
			}
		}
		OrientPathRenders();
	}

	private void AddPathRender(int dir)
	{
		// Every stub uses the straight sub-path prefab; OrientPathRenders turns it afterwards.
		GameObject pathRender = Object.Instantiate(PrefabManager.SubPathPrefab(type, AutoPathType.Straight), base.transform.position, Quaternion.identity);
		pathRender.transform.SetParent(base.transform, worldPositionStays: true);
		pathRenders[dir] = pathRender;
	}

	public override void RemoveFromGame(bool updateMetadata)
	{
		if (!GameManager.isClearing)
		{
			cachedNavNode?.ClearAutoMovers();
		}
		base.RemoveFromGame(updateMetadata);
	}

	public override MoveDir DefaultMoveDir(NavData originNode)
	{
		for (int i = 0; i < pathDirs.Length; i++)
		{
			// Only faces with the out bit count, and the lowest-index one with a matching neighbor
			// node is chosen.
			if ((pathDirs[i] & pathDirOut) <= 0)
			{
				continue;
			}
			NavData navData = originNode.matchingPathNeighbors[i];
			if (navData != null)
			{
				return (MoveDir)i;
			}
		}
		return MoveDir.None;
	}

	public void OrientPathRenders()
	{
		for (int i = 0; i < pathDirs.Length; i++)
		{
			if (pathDirs[i] == pathDirNone || !(null != pathRenders[i]))
			{
				continue;
			}
			int pathDir = pathDirs[i];
			GameObject pathRender = pathRenders[i];
			int dirInt = GridData.faceDirections[i];
			MaterialManager.AssignToPipe(pathRender.GetComponent<MeshRenderer>(), block.isOverlay, pathTypeLayer);
			// Outlet stubs take the face's rotation; In and InOut stubs take the inverse face's
			// rotation.
			if (pathDir == pathDirOut)
			{
				pathRender.transform.rotation = CylinderRotation(dirInt);
			}
			else
			{
				pathRender.transform.rotation = CylinderRotation(GridData.Inverse(dirInt));
			}
			// The up and down faces use half-length stubs at half the offset.
			if (dirInt == GridData.dirUp || dirInt == GridData.dirDown)
			{
				pathRender.transform.localScale = new Vector3(1f, 0.5f, 1f);
				pathRender.transform.localPosition = GridPos.VectorForBlockDir(dirInt) * 0.125f;
			}
			else
			{
				pathRender.transform.localScale = new Vector3(1f, 1f, 1f);
				pathRender.transform.localPosition = GridPos.VectorForBlockDir(dirInt) * 0.25f;
			}
			// Every stub is then raised 0.25 above the block origin.
			pathRender.transform.localPosition += new Vector3(0f, 0.25f, 0f);
		}
	}

	private Quaternion CylinderRotation(int dirInt)
	{
		switch (dirInt)
		{
		case 8:
			return Quaternion.Euler(0f, 0f, 0f);
		case 9:
			return Quaternion.Euler(0f, 0f, 180f);
		case 0:
			return Quaternion.Euler(90f, 0f, 0f);
		case 2:
			return Quaternion.Euler(-90f, 0f, 0f);
		case 1:
			return Quaternion.Euler(0f, 0f, -90f);
		case 3:
			return Quaternion.Euler(0f, 0f, 90f);
		// Directions not listed keep the identity rotation.
		default:
			return Quaternion.identity;
		}
	}

	public override bool HasPathFacing(MoveDir outletDir)
	{
		return pathDirs[(int)outletDir] != pathDirNone;
	}

	public override bool HasPathOutletFacing(MoveDir dir)
	{
		return (pathDirs[(int)dir] & pathDirOut) > 0;
	}

	public override bool HasPathInletFacing(MoveDir inletDir)
	{
		return (pathDirs[(int)inletDir] & pathDirIn) > 0;
	}

	public override bool IsLocalPathOutletForMoveDir(MoveDir moveDir, MoveDir outletDir)
	{
		// On a crossover, a moving agent may leave only in its own direction; with no move
		// direction the plain outlet test applies.
		if (isCrossover && moveDir != MoveDir.None && moveDir != outletDir)
		{
			return false;
		}
		return HasPathOutletFacing(outletDir);
	}

	public override void ClearPipeDir(MoveDir dir)
	{
		// Clearing any face also clears the crossover flag until AddPipeDir runs again.
		pathDirs[(int)dir] = pathDirNone;
		isCrossover = false;
	}

	public static bool IsInverse(int pathDir1, int pathDir2)
	{
		// Only an exact In/Out pair matches; None or InOut on either side gives false.
		if (pathDir1 == pathDirIn && pathDir2 == pathDirOut)
		{
			return true;
		}
		if (pathDir1 == pathDirOut && pathDir2 == pathDirIn)
		{
			return true;
		}
		return false;
	}
}
