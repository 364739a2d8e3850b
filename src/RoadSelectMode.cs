/*
 * Road placement mode. Each Update turns the cursor's Road before the base update, placement is
 * checked with World.CanPlace on the cursor object, and aborting destroys the dragged road
 * buildings.
 */
using System.Collections.Generic;
using Assets.Code;
using Assets.Code.Interface;
using UnityEngine;

public class RoadSelectMode : SelectMode
{
    Cell LastCursorCell;
    List<Building> roadDrag = new List<Building>();

    public bool RoadAt(int x, int z)
    {
        // Scans roadDrag in order for any building whose cell is the one at (x, z).
        Cell c = World.inst.GetCellData(x, z);
        for (int i = 0; i < roadDrag.Count; i++)
            if (roadDrag[i].GetCell() == c)
                return true;
        return false;
    }

    public override void Update()
    {
        Building CursorObj = GameUI.inst.CursorObj;
        CursorObj.GetComponent<Road>().UpdateRotation();

        base.Update();
    }

    public override bool AcceptPlacement(Building CursorObj)
    {
        if (CanPlace() == PlacementValidationResult.Valid)
        {
            // Any valid placement returns true, but only cursor objects in the "path" category are
            // actually placed and selected.
            if (CursorObj.CategoryName == "path")
            {
                GameUI.inst.SelectCell(World.inst.Place(CursorObj));
            }

            return true;
        }
        return false;
    }
    public override void AbortPlacement()
    {
        for (int i = 0; i < roadDrag.Count; i++)
        {
            // Every dragged building except the last in the list is destroyed; the list is then
            // cleared, so the last one is no longer tracked here.
            if (i != roadDrag.Count - 1)
            {
                GameObject.Destroy(roadDrag[i].gameObject);
            }
        }
        roadDrag.Clear();
        base.AbortPlacement();
    }

    public override PlacementValidationResult CanPlace()
    {
        return World.inst.CanPlace(GameUI.inst.CursorObj);
    }
}
