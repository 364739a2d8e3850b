/*
 * Lowers a building's terrain cell to a water tile at height −1. While unplaced, it previews the
 * dip on the hovered cell and puts the cell back each frame. During construction it lowers the
 * cell from its recorded height in step with construction progress. The starting height is
 * recorded at placement, used to restore the cell on demolition and saved, and loading a built
 * moat applies the water cell again.
 */
using UnityEngine;
using Assets.Code;

[RequireComponent(typeof(Building))]
public class Moat : MonoBehaviour 
{
    Building b;

    [System.Serializable]
    public class MoatSaveData : SaveClass<Moat, MoatSaveData>
    {
        float startHeight;

        public override MoatSaveData Pack(Moat obj)
        {
            startHeight = obj.startHeight;
            return this;
        }
        public override Moat Unpack(Moat obj)
        {
            obj.startHeight = startHeight;
            Building b = obj.GetComponent<Building>();
            // Loading a built moat calls OnBuilt again so the cell is water and lowered.
            if (b.IsBuilt())
                obj.OnBuilt();

            return obj;
        }
    }

    void Awake()
    {
        b = GetComponent<Building>();
    }

    #region Building Events
    void OnBuilt()
    {
        b.GetCell().Type = ResourceType.Water;

        TerrainGen.inst.SetTileHeight(b.GetCell(), -1);
    }


    void OnDemolished()
    {
        TerrainGen.inst.SetTileHeight(b.GetCell(), startHeight);
        b.GetCell().Type = ResourceType.None;
    }

    float startHeight;

    /// <summary>
    /// The preview dip is undone first, so the recorded height is the real terrain rather than the
    /// −1 preview.
    /// </summary>
    void OnBuildingPlacement()
    {
        ResetPreviewCell();
        startHeight = TerrainGen.inst.GetTileHeight(b.GetCell());
    }

    void Update()
    {
        // Height slides from startHeight to −1 as constructionProgress goes from 0 to 1.
        if (b.IsBuilt() == false && b.IsPlaced() == true)
        {
            TerrainGen.inst.SetTileHeight(b.GetCell(), 
                                          Mathf.Lerp(startHeight, -1, b.constructionProgress));
        }

        // The previous frame's preview is undone every frame, so at most one cell is lowered and
        // only while the placement is still valid.
        ResetPreviewCell();
        if (b.IsPlaced() == false && World.inst.CanPlace(b) == PlacementValidationResult.Valid )
        {
            preview_LastCellAffected = b.GetCell();
            preview_LastCellAffectedHeight = TerrainGen.inst.GetTileHeight(preview_LastCellAffected);
            TerrainGen.inst.SetTileHeight(preview_LastCellAffected, -1);
        }
    }

    Cell preview_LastCellAffected;
    float preview_LastCellAffectedHeight;

    void OnDisable()
    {
        ResetPreviewCell();
    }

    void ResetPreviewCell()
    {
        if (preview_LastCellAffected != null)
        {
            TerrainGen.inst.SetTileHeight(preview_LastCellAffected, preview_LastCellAffectedHeight);
            preview_LastCellAffected = null;
        }
    }
    #endregion
}
