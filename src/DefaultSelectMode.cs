/*
 * When CanPlace validates, the cursor building is moved to lastPos, placed in the world and its
 * cell selected; otherwise nothing is placed and false is returned.
 */
using UnityEngine;

public class DefaultSelectMode : SelectMode {
    public override bool AcceptPlacement(Building CursorObj) {
        if (CanPlace() == PlacementValidationResult.Valid) {
            CursorObj.transform.position = lastPos;
            GameUI.inst.SelectCell(World.inst.Place(CursorObj));
            return true;
        }
        return false;
    }

}
