/*
 * Draws a 32-segment range circle with a LineRenderer in local space around the middle offset. The
 * circle is visible only while the owning building is unplaced or its cell is selected. Callers
 * set Radius and middle, then call UpdateRadius. InRadius tests a point against the circle widened
 * by a second radius.
 */
using UnityEngine;

public class RadiusDisplay : MonoBehaviour
{
    LineRenderer lineRenderer;
    private Building b;
    public Vector3 middle = new Vector3(0.5f, 0.25f, 0.5f);
    public float Radius = 5;

    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.useWorldSpace = false;
        UpdateRadius();
        // The geometry is built once, then hidden until OnSelectionChanged enables it.
        lineRenderer.enabled = false;
    }
    public void UpdateRadius()
    {
        if (!lineRenderer) {
            lineRenderer = GetComponent<LineRenderer>();
        }
        Util.SetCircle(
            lineRenderer,
            middle,
            Radius,
            32
        );
    }

    void OnSelectionChanged()
    {
        if (!b) {
            b = GetComponent<Building>();
        }
        if(!lineRenderer) {
            lineRenderer = GetComponent<LineRenderer>();
        }
        Cell sel = GameUI.inst.GetCellSelected();
        if ( sel != null) {
            // An unplaced building always shows its ring once any cell is selected. A placed
            // building shows it only when its own cell is the selected one.
            lineRenderer.enabled =  !b.IsPlaced() || b.GetCell() == sel;
        } else {
            lineRenderer.enabled = false;
        }
    }
    internal bool InRadius(Vector3 pos, float r)
    {
        float d = Vector3.Distance(transform.position + middle, pos);
        // The bound is strict. With Radius 5 and r 1, only distances below 6 count as inside.
        return d < (r + Radius);
    }
}
