/*
 * Holds up to six path pieces on one grid block (two straights and four corners, each joining two
 * of the direction indices 0 to 3) as bits of one integer, and derives rendering and movement
 * rules from that set. Neighbor directions choose which piece to add or remove. UpdatePathRenders
 * checks each set piece against the ground under the block to pick a straight, corner, ramp or
 * steep ramp prefab, then orients it and records it in additionalPathDef.
 * CalcAllowedMoveDirections turns the set into the per-direction outlet masks and inlet flags read
 * by AcceptsInputFrom and IsLocalPathOutletForMoveDir, so those answers only reflect a change once
 * it runs again. Only includedPaths is saved and loaded; all other state is rebuilt from it.
 */
using UnityEngine;

// Not a structure, a MultiPath is a combination of path types; it configs itself based on its neighbors
public class MultiPath : AgentPath
{
    /// <summary>
    /// Each path id is also its bit index in includedPaths and its slot in pathRenders; DirForPath
    /// gives the two direction indices it joins.
    /// </summary>
    public const int path0_StraightNS = 0;
    public const int path1_StraightEW = 1;
    public const int path2_CornerNE = 2;
    public const int path3_CornerSE = 3;
    public const int path4_CornerSW = 4;
    public const int path5_CornerNW = 5;

    /// <summary>
    /// Six path kinds, so includedPaths uses bits 0 to 5 and pathRenders has six slots.
    /// </summary>
    public const int pathMax = path5_CornerNW + 1;
    public const int pathUnassigned = -1;

    /// <summary>
    /// Width of each placeDir group in additionalPathDef: group d starts at bit d * 4.
    /// </summary>
    public const int renderBitOffset = 4;

    /// <summary>
    /// Bit p set means path id p is present, e.g. path0 and path3 together give 1 + 8 = 9. This is
    /// the only value saved.
    /// </summary>
    public int includedPaths;
	/// <summary>
	/// Render bits from AddRenderDef, reset by ClearPathRenders. Inside the group for the placed
	/// direction, bit (int)pathType - 1 is set.
	/// </summary>
	public int additionalPathDef;

    /// <summary>
    /// Rebuilt by CalcAllowedMoveDirections: entry d is a 4-bit mask of direction indices reachable
    /// when moving in direction d.
    /// </summary>
    public int[] localPathOutlets;   // an array by input direction, containing flags for which outlet directions are open
    public bool[] localPathInlets;  // which directions are acceptors

    /// <summary>
    /// Both slope fields are written by AddPath, so when several pieces are present the last one
    /// added sets them.
    /// </summary>
    public PathSlopeType pathSlopeType;  // the type of slope (at least in one direction) this path has reported
    public MoveDir pathDownhillSlopeDir;     // which direction is 'downhill' (down the ramp)

    protected override void Awake()
    {
		base.Awake();

        // One render slot per path id, filled by AddPath at the index of the path id.
        pathRenders = new GameObject[ pathMax ];

		// init path existence array
        localPathOutlets = new int[ 4 ];    
        localPathInlets = new bool[ 4 ];
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);

		// The key must match the one written in GetData. additionalPathDef and the direction
		// tables are not loaded; they come back from the render and connection updates.
		includedPaths = data.IntProperty("includedPaths");
	}

    public override void GetData(StructureData d)
    {
		base.GetData(d);

        d.AddInt("includedPaths", includedPaths);
    }

    public bool GetPathState( int pathDir )
    {
        // Shift binds tighter than &, so this tests bit pathDir of includedPaths.
        return ( 1 << pathDir & includedPaths ) > 0;
    }

    /// <summary>
    /// Replaces the whole set with one piece, e.g. pathDir 3 leaves includedPaths at 8.
    /// </summary>
    public void AssignSoloPathState(int pathDir)
    {
        includedPaths = 0;
        SetPathState(pathDir, true );
    }

    public void SetPathState( int pathDir, bool state ) 
    {
        if ( state )
        {
            includedPaths |= 1 << pathDir;
        }   
        else
        {
            includedPaths &= ~( 1 << pathDir );
        }  
    }

    public override void CalcNeighborPathConnections()
    {
       	// Base connections are computed first; the local outlet and inlet tables are then rebuilt
       	// from the current path set.
       	base.CalcNeighborPathConnections();

        CalcAllowedMoveDirections();

    }

    protected void AddRenderDef(PathEvaluation pathEvaluation)
    {
        // Example: if (int)pathType were 2 and placeDir 3, the bit is 2 << 12 = 8192.
        int bitValue = ToBitValue(pathEvaluation.pathType, pathEvaluation.placeDir);
		additionalPathDef |= bitValue;
    }

    public static int ToBitValue(AutoPathType pathType)
    {
        int iVal = (int) pathType;

		// Maps a path type to one bit inside a 4-bit group. The two-argument overload and
		// HasPathFromBitValue screen out None before calling this.
		return 1 << (iVal - 1);
    }
    public static int ToBitValue(AutoPathType pathType, int placeDir)
    {
		if (pathType == AutoPathType.None)
        {
            return 0;
        }

        int pathBitValue = ToBitValue(pathType);

        // Shifts the type bit into the group for placeDir, so each of the four directions gets its
        // own renderBitOffset-wide group.
        int iOffset = placeDir * renderBitOffset;

        return pathBitValue << iOffset;
    }

    public static bool HasPathFromBitValue(int bitValue, AutoPathType testPathType)
    {
        // Zero and negative values report no path.
        if ( bitValue <= 0 )
        {
            return false;
        }
       
        if ( testPathType == AutoPathType.None )
        {
            return false;
        }

        int pathBitValue = ToBitValue(testPathType);

		// Only the unshifted bit is tested, which is the group for placeDir 0. A value from
		// another direction matches only if it is shifted down first.
		return (bitValue & pathBitValue) > 0;
    }

    public override void UpdatePathRenders()
    {
        base.UpdatePathRenders();

        // Clears render objects and additionalPathDef before rebuilding, so pieces removed from
        // includedPaths lose their visuals.
        ClearPathRenders();

        for (int pathDir = 0; pathDir < pathMax; pathDir++)
        {
            if ( GetPathState(pathDir))
            {
                // Each present piece is matched to the ground under the block, and that match
                // chooses the prefab type and its facing.
                PathEvaluation result = TestPath(pathDir );

		        AddPath( result.pathType, pathDir, result.placeDir);

                AddRenderDef(result);
            }
        }
    }

    protected override void ClearPathRenders()
    {
        additionalPathDef = 0;

        base.ClearPathRenders();
    }

    public static int DirForPath( int pathDir, bool evalIn )
    {
        // Returns the two ends of a piece: evalIn true gives the first listed end, false the
        // second. Unknown ids fall through to 0.
        switch ( pathDir )
        {
            case path0_StraightNS:
            {
				return evalIn ? 0 : 2;
            }
            case path1_StraightEW:
            {
				return evalIn ? 1 : 3;
            }
            case path2_CornerNE:
            {
                 return evalIn ? 0 : 1;
            }
            case path3_CornerSE:
            {
                return evalIn ? 1 : 2;
            }
            case path4_CornerSW:
            {
    			return evalIn ? 2 : 3;
            }
            case path5_CornerNW:
            {
                return evalIn ? 3 : 0;
            }
        }

        return 0;
    }

    public override bool HasPathFacing( MoveDir moveDir  )
    {
        // True if any present piece has an end at moveDir. HasOutletFacing checks both ends, so no
        // piece has a fixed flow direction.
        for (int pathDir = 0; pathDir < pathMax; pathDir++)
        {
            if ( GetPathState(pathDir) )
            {
                if ( HasOutletFacing( pathDir, moveDir ) )
                {
                    return true;
                }
            }
        }

        return false;   
    }

    public override bool AcceptsInputFrom( MoveDir moveDir  )
    {
        return HasPathInletFacing( moveDir  );
    }

    public override bool HasPathInletFacing( MoveDir moveDir  )
    {
        // Reads the table filled by CalcAllowedMoveDirections, not the live path set.
        return localPathInlets[ (int) moveDir ];
    }




    public static PathEvaluation GetPathEvaluation( StructureType structureType, GridPos testPos, int pathDir, GroundFillData supportFillData )
    {
        // The two ends of the piece. A ramp is only placed when the ground's ramp direction equals
        // one of them.
        int firstPathCandidate  = DirForPath( pathDir, true );
        int secondPathCandidate = DirForPath( pathDir, false );

        bool isStraight = IsStraight( pathDir );

        if ( isStraight )
        {
            // Supported empty ground gives a flat straight with the flag set to true.
            if ( supportFillData.fillState == GroundFillState.EmptyButSupported )
            {
                return new PathEvaluation( AutoPathType.Straight, firstPathCandidate, true );
            }
            // if the ground is partial, uneven or a cliff, we can run straight paths over it but it's just a rendering
            if (
                ( supportFillData.fillState == GroundFillState.PartialUneven ) ||
                ( supportFillData.fillState == GroundFillState.CliffBase ) || 
                ( supportFillData.fillState == GroundFillState.CliffSide ) ||
                ( supportFillData.fillState == GroundFillState.SteepUneven )
             )
            {
                return new PathEvaluation( AutoPathType.Straight, firstPathCandidate, false );
            }

            // For a straight, a ramp running across it is ignored. Example: path1 joins 1 and 3,
            // so rampDir 0 gives a flat straight, while rampDir 3 gives a ramp placed facing 3.
            if (supportFillData.rampDir != firstPathCandidate && supportFillData.rampDir != secondPathCandidate)
            {
                return new PathEvaluation(AutoPathType.Straight, firstPathCandidate, false);
            }
            else if (supportFillData.fillState == GroundFillState.SteepRamp)
            {
                return new PathEvaluation(AutoPathType.SteepRamp, supportFillData.rampDir, true);
            }
            else
            {
                return new PathEvaluation(AutoPathType.Ramp, supportFillData.rampDir, true);
            }
        }
        else
        {
            // Corners never become ramps. Only the flag depends on the ground, and it is true just
            // for supported empty ground.
            return new PathEvaluation(AutoPathType.Corner, firstPathCandidate, supportFillData.fillState == GroundFillState.EmptyButSupported);
        }
    }

    public PathEvaluation TestPath( int pathDir )
    {
        // Looks up the ground data under this block; GetPathEvaluation turns it into a piece type
        // and facing.
        GroundFillData supportFillData = BlockManager.Instance.FoundationDataForPos( block.Position );

        return GetPathEvaluation( type, this.block.Position, pathDir, supportFillData );
    }

    protected virtual GameObject AddPath( AutoPathType pathType, int pathDir, int pathFacingDir )   
    {
        GameObject testPrefab = PrefabManager.SubPathPrefab( type, pathType );

        // A missing prefab is logged and nothing is placed. The slope fields keep their earlier
        // values, and the caller still records the render bit.
        if ( null == testPrefab )
        {
            Debug.LogError( "Null path prefab at " + block.Position  + " path " + pathType + " structure " + type );

            return null;
        }

        GameObject newPath = Instantiate( PrefabManager.SubPathPrefab( type, pathType ), transform.position, Quaternion.identity);
        
        // Passing true keeps the world position, so the piece stays at the block's position under
        // this object.
        newPath.transform.SetParent( transform, true );

        pathRenders[ pathDir ] = newPath;

        newPath.transform.rotation = GridData.RotationForDir( pathFacingDir );

        pathSlopeType = SlopeForPathType( pathType );

        if ( pathSlopeType == PathSlopeType.Ramp || pathSlopeType == PathSlopeType.Steep )
        {
            // For ramps the facing is the ground's ramp direction, so the downhill direction
            // follows the ramp.
            this.pathDownhillSlopeDir = GridPos.MoveDirForGlobalDir( pathFacingDir );
        }
        else
        {
            this.pathDownhillSlopeDir = MoveDir.None;
        }

        return newPath;
    }

    static PathSlopeType SlopeForPathType( AutoPathType testType )
    {
        // Only the two ramp types slope; straights, corners and None count as flat.
        switch ( testType )
        {
            case AutoPathType.Ramp:
            {
                return PathSlopeType.Ramp;
            }
            case AutoPathType.SteepRamp:
            {
                return PathSlopeType.Steep;
            }
        }

        return PathSlopeType.Flat;
    }

    public static bool IsStraight( int pathDir )
    {
        return pathDir == path0_StraightNS || pathDir == path1_StraightEW;
    }

    public static int OutletForInlet( int pathDir, int inletDir )
    {
		// Given one end of the piece, returns the other. Example: path5 with inlet 0 returns 3. An
		// inlet that is not an end is logged and gives -1.
		if (DirForPath(pathDir, true) == inletDir)
        {
            return DirForPath(pathDir, false);
        }
        else if (DirForPath(pathDir, false) == inletDir)
        {
            return DirForPath(pathDir, true);
        }

        Debug.LogError("! could not find outlet for inlet " + inletDir + " within pathDir " + pathDir);
        
        return -1;
    }

    public static bool HasOutletFacing( int pathDir, MoveDir testDir  )
    {
        if ( DirForPath( pathDir, true) == (int) testDir )
        {
            return true;
        }     

        return DirForPath( pathDir, false) == (int) testDir;
    }

    public string LabelForPath( int pathDir )
    {
        switch ( pathDir )
        {
            case path0_StraightNS: return "Straight 0-2"; 
            case path1_StraightEW: return "Straight 1-3";
            case path2_CornerNE: return "Corner 0-1";
            case path3_CornerSE: return "Corner 1-2";
            case path4_CornerSW: return "Corner 2-3";
            case path5_CornerNW: return "Corner 3-0";
            case pathUnassigned: return "Unassigned";
        }

        return "Unknown " + pathDir;
    }

    public void AppendPathDir( int pathDir )
    {
        // Ignores pathUnassigned. Unlike RemovePathDir, it does not update metadata near the
        // block.
        if ( pathDir != pathUnassigned )
        {
            SetPathState(pathDir, true );
        }
    }

    public void RemovePathDir( int pathDir )
    {
        // With a real id, a piece that is not present returns early, so no metadata update
        // happens. pathUnassigned clears this block and the facing neighbor pieces.
        if ( pathDir != pathUnassigned )
        {
            if ( GetPathState( pathDir ))
            {
                SetPathState(pathDir, false );
            }
            else
            {
                return;
            }
        }
        else
        {
            RemoveNeighborPathsFacingThis();

            includedPaths = 0;
        }

        BlockManager.Instance.UpdateMetadataNear( block );
    }

    public bool ShouldUpdateEndpoint()
    {
        // Chutes update their endpoint only with zero or one connected neighbor.
        if ( type == StructureType.Chute )
        {
            return numConnectedNeighbors <= 1;
        }
        else if ( Structure.IsRail(type) )
        {            
            // Rails qualify only with at most one present piece and at most one connected
            // neighbor. Zero of either still returns true.
            if ( numConnectedNeighbors > 2 )
            {
                return false;
            }

            bool hasOneDef = false;

            for ( int i = 0; i < pathMax; i++ )
            {
                if ( GetPathState( i ) )
                {
                    if ( hasOneDef )
                    {
                        return false;                            
                    }

                    hasOneDef = true;
                }
            }

            bool hasOneNeighbor = false;

            for ( int i = 0; i < 4; i++ )
            {
                if ( connectedNeighbors[ i ] )
                {
                    if ( hasOneNeighbor )
                    {
                        return false;                            
                    }

                    hasOneNeighbor = true;
                }
            }

            return true;
        }

        return true;
    }

    public override void RemoveNeighborPathsFacingThis()
    {
        // tell neighbors to remove our path dirs that face them
        for ( int neighborIndex = 0; neighborIndex < matchingNeighborStructures.Length; neighborIndex++ )
        {
            // A direct cast, so a non-null neighbor that is not a MultiPath throws
            // InvalidCastException.
            MultiPath testNeighbor = (MultiPath) matchingNeighborStructures[ neighborIndex ];

            if ( null != testNeighbor )
            {
                MoveDir towardsThis = GridData.InverseMove( GridData.moveDirections[ neighborIndex ] );

                // Runs only when the neighbor keeps some piece that does not touch this block.
                // Example: a neighbor with path0 (0-2) and path1 (1-3) and towardsThis 2 loses
                // path0 and keeps path1. A neighbor whose only pieces face this block keeps them.
                if ( testNeighbor.HasPathExcludingOutlet( towardsThis ) )
                {
                    for ( int pathDir = 0; pathDir < MultiPath.pathMax; pathDir++ )
                    {
                        if ( testNeighbor.GetPathState( pathDir ) )
                        {
                            if ( HasOutletFacing( pathDir, towardsThis ) )
                            {                                
                                testNeighbor.SetPathState( pathDir, false );
                            }
                        }
                    }
                }
            }
        }
    }

    public int PathDirForAppendingNeighbor( int dirToNewNeighbor )
    {
        // Pairs the new direction with the first connected neighbor in index order 0 to 3. With no
        // connected neighbor the result is pathUnassigned.
        for (int neighborIndex = 0; neighborIndex < 4; neighborIndex++)
        {
            if ( connectedNeighbors[ neighborIndex ] )
            {
                return PathDirForNeighborDirs( neighborIndex, dirToNewNeighbor );
            }
        }

        return MultiPath.pathUnassigned;
    }

    public static int PathDirForNeighborDirs( int dirToNeighbor1, int dirToNeighbor2 )
    {
        // The order of the two directions does not matter: {0,2} gives path0, {1,3} path1, {0,1}
        // path2, {1,2} path3, {2,3} path4, {3,0} path5. Equal or out-of-range indices give
        // pathUnassigned.
        if ( dirToNeighbor1 == dirToNeighbor2 )
        {
            return MultiPath.pathUnassigned;
        }

        //first north
        if ( dirToNeighbor1 == 0 )
        {
            if ( dirToNeighbor2 == 1 )
            {
                return MultiPath.path2_CornerNE;
            }
            else if ( dirToNeighbor2 == 2 )
            {
                return MultiPath.path0_StraightNS;
            }
            else if ( dirToNeighbor2 == 3 )
            {
                return MultiPath.path5_CornerNW;
            }
        }

        // first east
        else if ( dirToNeighbor1 == 1 )
        {
            if ( dirToNeighbor2 == 0 )
            {
                return MultiPath.path2_CornerNE;
            }
            else if ( dirToNeighbor2 == 2 )
            {
                return MultiPath.path3_CornerSE;
            }
            else if ( dirToNeighbor2 == 3 )
            {
                return MultiPath.path1_StraightEW;
            }
        }

        // first south
        else if ( dirToNeighbor1 == 2 )
        {
            if ( dirToNeighbor2 == 0 )
            {
                return MultiPath.path0_StraightNS;
            }
            else if ( dirToNeighbor2 == 1 )
            {
                return MultiPath.path3_CornerSE;
            }
            else if ( dirToNeighbor2 == 3 )
            {
                return MultiPath.path4_CornerSW;
            }
        }     

        // first west
        else if ( dirToNeighbor1 == 3 )
        {
            if ( dirToNeighbor2 == 0 )
            {
                return MultiPath.path5_CornerNW;
            }
            else if ( dirToNeighbor2 == 1 )
            {
                return MultiPath.path1_StraightEW;
            }
            else if ( dirToNeighbor2 == 2 )
            {
                return MultiPath.path4_CornerSW;
            }
        }  

        return MultiPath.pathUnassigned;
    }

    public bool HasPathExcludingOutlet( MoveDir testDir )
    {
        for ( int pathDir = 0; pathDir < MultiPath.pathMax; pathDir++ )
        {
            if ( GetPathState(pathDir) )
            {
                // True if a present piece has neither end at testDir, i.e. it would remain after
                // pieces touching testDir were removed.
                if ( DirForPath(pathDir, true) != (int) testDir  && DirForPath(pathDir, false) != (int) testDir )
                {
                    return true;
                }
            }
        }

        return false;
    }

    // get localized knowledge about which move directions are available
    public virtual void CalcAllowedMoveDirections()
    {
        foreach ( MoveDir testDir in GridData.cardinalMoveDirections )
        {
            int testDirI = (int) testDir;

            // testDir is the travel direction, so the block is entered from the inverse side.
            localPathOutlets[ testDirI ] = 0;

            MoveDir inverse = GridData.InverseMove( testDir );

            int inverseI = (int) inverse;

            for ( int pathDir = 0; pathDir < MultiPath.pathMax; pathDir++ )
            {
                // Every present piece with an end at the entry side adds both its ends. Example:
                // moving in 0 (entry 2) with path0 and path4 present gives bits 2, 0 and 3, so the
                // mask is 13.
                if ( HasOutletFacing( pathDir, inverse ) && GetPathState( pathDir ) )
                {
                    // inlet!
                    localPathOutlets[ testDirI ] |= ( 1 << inverseI );

                    int oppositeOutlet = OutletForInlet( pathDir, inverseI );

                    localPathOutlets[ testDirI ] |= ( 1 << oppositeOutlet );
                }
            }

            // If no piece touches the entry side, the mask becomes 15 when any present piece
            // touches testDir and stays 0 otherwise. The test does not depend on outletI.
            if ( localPathOutlets[ testDirI ] == 0 )
            {
                for ( int outletI = 0; outletI < 4; outletI++ )
                {
                    if ( HasPathFacing( testDir ) )
                    {
                        localPathOutlets[ testDirI ] |= ( 1 << outletI );
                    }
                }
            }
        }

        foreach ( MoveDir testDir in GridData.cardinalMoveDirections )
        {
            // Inlets are the directions where some present piece has an end.
            localPathInlets[ (int) testDir ] = HasPathFacing(testDir);
        }
    }

    public override bool IsLocalPathOutletForMoveDir (MoveDir moveDir, MoveDir outletDir)
    { 
        if ( moveDir == MoveDir.None )
        {
            // For outlet indices 0 to 3 this is always positive, so with no move direction every
            // outlet is allowed.
            return ( 1 << (int) outletDir ) > 0;
        }

        // Guards the array index, since localPathOutlets has only four entries.
        if ( (int) moveDir >= localPathOutlets.Length )
        {
            return false;
        }

        return ( localPathOutlets[ (int) moveDir ] & (1 << (int) outletDir   )) > 0;
    }

    public override string PrintDebug( MoveDir moveDir, MoveDir outletDir )
    {
        // Reports only the array length, not the mask contents.
        string debugResult = "moveDir " + moveDir + " outletDir " + outletDir + " localOutlets " + localPathOutlets.Length;

        return debugResult;
    }
}
