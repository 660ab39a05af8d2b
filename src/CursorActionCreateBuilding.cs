/*
 * Charges the building's cached cost once per previewed structure. It checks the type's count
 * limit first, then the shared tile rule, then the building's own placement rule at the placement
 * direction. Perform subtracts the assessed totalBuildCost from shared stock outside creative
 * mode. It then creates the building at actionPos facing derivedPlacementDir. The preview,
 * potential links and area highlights use the same building type.
 */
using UnityEngine;

/// Cursor action for placing a Building, paying its cost.
public class CursorActionCreateBuilding : CursorAction {
    public BuildingType buildingType;

    public CursorActionCreateBuilding (BuildingType b) {
        Init();
        buildingType = b;
    }

    public override object Value () {
        return buildingType;
    }

    public override string Label () {
        return TextDisplay.Text("Build");
    }

    protected override void PerformCalcTotalBuildCost () {
        // CalcTotalBuildCost calls this once per previewed structure, so a drag path of three
        // positions adds this cost three times.
        totalBuildCost.AddList(Crafting.GetCachedBuildingCost(buildingType));
    }

    /// The type's building limit comes first (houses report the house capacity), then the tiles.
    public override InvalidReason TargetActionResult (CursorTarget target) {
        if (!target.isAssigned) {
            return InvalidReason.Ignore;
        }
        int maxBuilding = GameManager.Instance.MaxForBuildingType(buildingType);
        // A negative maximum means no limit. With a maximum of 2 and two already built, placement
        // is refused even on a valid tile.
        if (maxBuilding >= 0 && BuildingManager.Instance.NumBuildingsOfType(buildingType) >= maxBuilding) {
            return buildingType == BuildingType.Lodge ? InvalidReason.NotEnoughHouseCapacity : InvalidReason.MaxBuildingCountReached;
        }
        return TileActionResult(actionPos);
    }

    public override InvalidReason TileActionResult (GridPos testPos) {
        // The base purchase rule runs first, so land that has not been bought reports that reason
        // before the building's own rule is tried.
        InvalidReason result = base.TileActionResult(testPos);
        if (result != InvalidReason.None) {
            return result;
        }
        return BlockValidator.CalcValidityBuilding(buildingType, testPos, CursorAction.c.derivedPlacementDir);
    }

    /// Buildings are placed one per press.
    public override void OnActionHold () {
    }

    public override void Perform () {
        base.Perform();
        // Charged before creation, since creating may take the cursor back to selecting.
        if (!GameManager.Instance.creativeMode) {
            GameManager.Instance.SubtractFromShared(totalBuildCost);
        }
        CursorAction.bm.CreateBuildingFromCursor(buildingType, actionPos, CursorAction.c.derivedPlacementDir);
        SoundManager.PlaySoundEffect(SoundEffectType.BuildBuilding);
    }

    public override void LoadPreview () {
        CursorAction.c.cursorPreview.LoadPrimaryBuildingPreview(buildingType);
    }

    public override void UpdatePreviewDisplay () {
        // The preview is placed with the type's render offset, not the base's zero offset.
        CursorAction.c.cursorPreview.PositionBuildPreview(Building.RenderOffset(buildingType));
    }

    public override void CalcPotentialLinks () {
        CursorAction.c.CalcPotentialCursorLinks(buildingType, actionPos, CursorAction.c.derivedPlacementDir);
    }

    public override void DrawActionHighlights (TileHighlightManager hm) {
        hm.DrawHighlightsForPlaceBuilding(buildingType);
    }

    public override void CalcStaticAreasOfEffect (TileHighlightManager hm) {
        hm.CalcStaticAreasOfEffect(buildingType);
    }
}
