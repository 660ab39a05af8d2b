/*
 * Handles the player's base. As its UpgradeBase level rises, it switches on more of its model
 * pieces. It raises an upgrade alert when the player can afford the next level's cost. It reports
 * the reached level as the MaxBaseLevel platform stat. It picks a spawn node two grid steps from
 * the base, in a direction derived from the camera's rotation. It saves and restores a rounded
 * counter value alongside the Building data.
 */
using UnityEngine;
using System.Collections.Generic;

public class Base : Building {
	public GameObject renderBase;
	public GameObject renderColumns;
	public GameObject renderUpperStory;
	public GameObject renderTowerFront;
	public GameObject renderTowerBack;
	public GameObject renderTowerSide1;
	public GameObject renderTowerSide2;
	public GameObject renderTowerCenter;

	public ProgressValueCounter omniTempleOutputCounter;

	protected override void Awake() {
		base.Awake();

		// The counter is created in Awake so GetData and LoadFromData have an object to read and
		// write. Its cap is set to 1000.
		omniTempleOutputCounter = new ProgressValueCounter();
		omniTempleOutputCounter.maxValue = 1000;
	}
    
    public override NavData AvailableSpawnPos( ItemType agentType ) {

        //get behaving area from camera.
		//want to invert to get "left wall of the base".

        float flooredRotation = Mathf.FloorToInt( (CameraManager.Instance.playerRotation + 45f) / 90 ) % 4;
		int playerRot = GridData.Inverse( (int)flooredRotation );

        GridPos p = block.Position;
		p = p.Offset( playerRot );

        // Offsetting twice in the same direction puts the spawn cell two grid steps from the base
        // block.
        GridPos spawnPos = p.Offset( playerRot );
		
		NavData spawnNode = NavManager.Instance.GetData( spawnPos );
		if( IsSpawnNodeValid( spawnNode, agentType ) ) {
            Debug.Log("  valid! "+spawnNode);
            return spawnNode;
        }

        // When the two-step cell is not a valid spawn node, the Building default search decides.
        return base.AvailableSpawnPos( agentType );
    }

	protected override EntityAlertType GetCurrentEntityAlertState() {
		List<ItemList> lists;
		if( Crafting.upgradeLevels.TryGetValue( RecipeType.UpgradeBase, out lists ) ) {
			int level = LevelOfUpgrade( RecipeType.UpgradeBase );
			// The upgrade level indexes the cost list for the next upgrade. Once the level reaches
			// the list's length, there is nothing left to buy, so no upgrade alert is raised.
			if( level < lists.Count ) {
				if( GameManager.CanPlayerAfford( lists[level] ) ) {
					return EntityAlertType.UpgradeReady;
				}
			}
		}
		return base.GetCurrentEntityAlertState();
	}

	public override void OnUpgraded() {
		base.OnUpgraded();
		UpdateDisplayForLevel();
		if( ! GameManager.Instance.creativeMode ) {
			// LevelOfUpgrade is zero-based, while the stat counts from 1, matching the value 1
			// reported when a new base is placed.
			int currentLevel = LevelOfUpgrade( RecipeType.UpgradeBase ) + 1;
			Platform.Instance.SetStat( StatType.MaxBaseLevel, currentLevel );
		}
	}

	protected override void OnCreatedFromCursor( BuildingType createdType ) {
		base.OnCreatedFromCursor( createdType );
		UpdateDisplayForLevel();
		Platform.Instance.SetStat( StatType.MaxBaseLevel, 1 );
	}

	public override BuildingData GetData() {
		BuildingData d = base.GetData();
		// A zero counter writes no key, so only bases with a positive value carry the entry.
		if( omniTempleOutputCounter.currentValue > 0f ) {
			d.AddInt( "omniOutput", Mathf.RoundToInt( omniTempleOutputCounter.currentValue ) );
		}
		return d;
	}

	protected override void LoadFromData( BuildingData data ) {
		base.LoadFromData( data );
		UpdateDisplayForLevel();
		omniTempleOutputCounter.InitializeValue( data.IntProperty( "omniOutput" ) );
	}

	public static int NumSlotsForLevel( int level ) {
		// Levels past the end of the table reuse its last entry. For example, with four entries,
		// level 6 reads index 3.
		if( level >= Data.Instance.numSlotsPerBaseLevel.Length ) {
			level = Data.Instance.numSlotsPerBaseLevel.Length - 1;
		}
		return Data.Instance.numSlotsPerBaseLevel[level];
	}

	public static int SlotCapacityForLevel( int level ) {
		if( level >= Data.Instance.slotCapacityPerBaseLevel.Length ) {
			level = Data.Instance.slotCapacityPerBaseLevel.Length - 1;
		}
		return Data.Instance.slotCapacityPerBaseLevel[level];
	}

	public void UpdateDisplayForLevel() {
		int level = LevelOfUpgrade( RecipeType.UpgradeBase );

		// Pieces switch on at fixed thresholds. At level 7, for example, the columns, front, back
		// and both side towers show but the center tower does not. renderBase and renderUpperStory
		// are not touched here.
		renderColumns.SetActive( level >= 1 );

		renderTowerFront.SetActive( level >= 3 );
		renderTowerBack.SetActive( level >= 5 );
		renderTowerSide1.SetActive( level >= 7 );
		renderTowerSide2.SetActive( level >= 7 );
		renderTowerCenter.SetActive( level >= 9 );
	}
}
