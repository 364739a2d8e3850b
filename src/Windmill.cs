/*
 * Spins a windmill's blades while its building is open. Its zone is the cell plus the extended
 * neighbours, shown as a translucent blue overlay.
 */
using Assets.Code.Interface;
using UnityEngine;

public class Windmill : Tickable, IOverlayUser
{
    public Transform blades;

    private Building b;

    public float radius = 1.5f;

    private Color overlayColor = new Color(0.3f, 0.3f, 1.0f, 0.2f);

    private void Start ()
    {
        b = GetComponent<Building>();
    }
    private void OnInit ()
    {
        // Blades stay hidden until the building is built. The four child meshes switch to the
        // shared world material, so blades needs at least four children.
        blades.gameObject.SetActive(false);

        blades.GetChild(0).GetComponent<MeshRenderer>().material = World.inst.uniMaterial;
        blades.GetChild(1).GetComponent<MeshRenderer>().material = World.inst.uniMaterial;
        blades.GetChild(2).GetComponent<MeshRenderer>().material = World.inst.uniMaterial;
        blades.GetChild(3).GetComponent<MeshRenderer>().material = World.inst.uniMaterial;

    }
    public override void Tick(float dt)
    {
        base.Tick(dt);

        if (b != null)
        {
            // Blade visibility follows the build state on every tick. While the building is open,
            // the blades turn 30 degrees per unit of dt about their local x axis.
            blades.gameObject.SetActive(b.IsBuilt());
            if (b.IsOpen())
            {
                blades.Rotate(dt * -30f, 0, 0);
            }
        }
    }

    void OnBuilt()
    {
        blades.gameObject.SetActive(true);
    }

    /// <summary>
    /// True when c is one of the extended neighbours of the windmill's cell.
    /// </summary>
    public bool InZone(Cell c)
    {
        foreach (Cell item in World.inst.GetNeighborCellsExtended(b.GetCell()))
        {
            if (c == item) return true;
        }
        return false;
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
        Cell c = b.GetCell();

        TerrainGen.inst.ClearOverlay(false);
        TerrainGen.inst.SetOverlayPixelColor((int)c.Center.x, (int)c.Center.z, overlayColor);
        foreach (Cell item in World.inst.GetNeighborCellsExtended(c))
        {
            TerrainGen.inst.SetOverlayPixelColor((int)item.Center.x, (int)item.Center.z, overlayColor);
        }
        TerrainGen.inst.UpdateOverlayTextures();
        TerrainGen.inst.FadeOverlay(1.0f);
    }

    #endregion
}
