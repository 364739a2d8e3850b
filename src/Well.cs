/*
 * Keeps built wells in a static list and turns them into a fire-protection value for each cell,
 * drawn as a blue overlay whose alpha is that value. Wells join the list when built or when they
 * load already built, and leave it on shutdown.
 */
using Assets.Code.Interface;
using System.Collections.Generic;
using UnityEngine;

public class Well : MonoBehaviour, IOverlayUser
{
    private Building b;
    private static List<Well> wells = new List<Well>();
    public float minProtectionRadius = 4;
    public float maxProtectionRadius = 7;

    Building GetBuilding()
    {
        if (!b)
        {
            b = GetComponent<Building>();
        } 
        return b;
    }

    void OnFinishedLoad()
    {
        if (GetBuilding().IsBuilt())
        {
            RegisterWell(this);
        }
    }

    static void RegisterWell(Well well)
    {
        wells.Add(well);
    }

    static void DeregisterWell(Well well)
    {
        wells.Remove(well);
    }

    static void RecreateWellMap()
    {
        for (int z = 0; z < World.inst.GridHeight; z++)
        {
            for (int x = 0; x < World.inst.GridWidth; x++)
            {
                float value = GetProtectionPercentageOfCell(World.inst.GetCellData(x,z));
                TerrainGen.inst.SetOverlayPixelColor(x, z, new Color(0.0f, 0.0f, 1.0f, value));
            }
        }
        TerrainGen.inst.UpdateOverlayTextures();
    }

    /// <summary>
    /// Any well closer than its min radius gives full protection. Between min and max radius, each
    /// well adds a linear share, and the shares are summed and capped at 1. With radii 4 and 7, a
    /// cell 5.5 away gets (7 - 5.5) / 3 = 0.5, and two such wells give 1.
    /// </summary>
    public static float GetProtectionPercentageOfCell(Cell cell)
    {
        float total = 0;
        for (int i = 0; i < wells.Count; i++)
        {
            Vector3 wellPosition = wells[i].GetBuilding().GetCell().Position;
            Well w = wells[i];

            float distance = Vector3.Distance(wellPosition, cell.Position);

            if(distance < w.minProtectionRadius)
            {
                return 1.0f;
            }
            if (distance > w.maxProtectionRadius)
            {
                continue;
            }

            total += (w.maxProtectionRadius - distance)/(w.maxProtectionRadius - w.minProtectionRadius);
        }
        return Mathf.Clamp(total, 0.0f, 1.0f);
    }


    #region Interface Implementations

    public bool OverlayWhenPlacing
    {
        get { return true; }
    }

    public bool OverlayWhenSelected
    {
        get { return true; }
    }

    public void DrawOverlay()
    {
        // A well still being placed joins the list only for this redraw, so the preview shows its
        // coverage, and is then removed.
        if (!GetBuilding().IsPlaced())
        {
            RegisterWell(this);
        }
        TerrainGen.inst.ClearOverlay(false);
        RecreateWellMap();
        TerrainGen.inst.FadeOverlay(1.0f);
        if (!b.IsPlaced())
        {
            DeregisterWell(this);
        }
    }

    #endregion

    void OnBuilt()
    {
        RegisterWell(this);
    }

    void OnShutdown()
    {
        DeregisterWell(this);
    }
}
