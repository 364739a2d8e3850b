/*
 * Chooses a castle wall mesh and its rotation from the four neighbor cells. A neighbor counts when
 * its bottom structure is a CastleBlock and its stack is at least as tall as this cell's. The
 * count picks Closed, Threeside, Opposite or Adjacent, Single, or Open, and the first child is
 * then turned around the footprint center. Placing or disabling a block refreshes the neighbors at
 * the matching height, and each stacked block adds or removes a point of life across the cell.
 */
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class CastleBlock : MonoBehaviour
{
    public Transform Open;
    public Transform Single;
    public Transform Opposite;
    public Transform Adjacent;
    public Transform Threeside;
    public Transform Closed;

    Building b;
    Cell c;

    void Awake()
    {
    }

    void Start()
    {
    }

    void OnInit()
    {
        // The block starts with its collider off and the Closed mesh; OnBuildingPlacement later
        // turns the collider on and looks up the cell that UpdateBlock and CompatibleAltitude
        // depend on.
        b = GetComponent<Building>();
        b.Stackable = true;
        GetComponent<BoxCollider>().enabled = false;
        Util.SetMesh(transform, Closed);
        b.UpdateMaterialSelection();
    }

    void ResetRotation()
    {
        // Turns the child by the negative of its current yaw, bringing it back to yaw 0 so later
        // RotatePiece turns start from a known base.
        transform.GetChild(0).RotateAround(transform.position + new Vector3(b.size.x / 2f, 0, b.size.z / 2f), new Vector3(0, 1, 0), -transform.GetChild(0).rotation.eulerAngles.y);
    }

    void RotatePiece(float degrees)
    {
        transform.GetChild(0).RotateAround(transform.position + new Vector3(b.size.x / 2f, 0, b.size.z / 2f), new Vector3(0, 1, 0), degrees);
    }

    bool CompatibleAltitude(Cell otherCell)
    {
        return otherCell != null && otherCell.BottomStructureIs<CastleBlock>() && (otherCell.CurrentStackHeight() >= c.CurrentStackHeight());
    }

    void UpdateBlock()
    {
        Cell[] Neighbors = World.inst.GetNeighborCells(c);
        ResetRotation();
        int compatibleCount = Neighbors.Where(x => CompatibleAltitude(x)).Count();

        if(compatibleCount == 0)
        {
            Util.SetMesh(transform, Closed);
            b.UpdateMaterialSelection();
        }
        else if(compatibleCount == 1)
        {
            Util.SetMesh(transform, Threeside);
            b.UpdateMaterialSelection();
            // Starts at 180 and turns back 90 for each incompatible neighbor before the compatible
            // one; for example, if only index 2 is compatible, the result is 180 - 90 - 90 = 0.
            RotatePiece(180);
            for(int i = 0; i < 4; i++)
            {
                if(CompatibleAltitude(Neighbors[i]))
                    break;
                else
                    RotatePiece(-90);
            }

        }
        else if(compatibleCount == 2)
        {
            bool adjacent = true;
            // adjacent stays true only when no two cyclically consecutive neighbors are both
            // compatible, meaning the pair is 0 and 2 or 1 and 3, and that case takes the Opposite
            // mesh.
            for(int i = 0; i < 4; ++i)
            {
                if(CompatibleAltitude(Neighbors[i]) && CompatibleAltitude(Neighbors[(i+1)%4]))
                {
                    adjacent =false;
                }
            }
            if(adjacent)
            {
                Util.SetMesh(transform, Opposite);
                b.UpdateMaterialSelection();
                if(CompatibleAltitude(Neighbors[1]) || CompatibleAltitude(Neighbors[3]))
                    RotatePiece(-90);
            }
            else
            {
                Util.SetMesh(transform, Adjacent);
                b.UpdateMaterialSelection();
                // Pair 0,1 ends at 180, pair 1,2 at 90, pair 3,0 at 270, and pair 2,3 stays at 0.
                if(!CompatibleAltitude(Neighbors[3]))
                {
                    RotatePiece(90);
                    if(!CompatibleAltitude(Neighbors[2]))
                        RotatePiece(90);
                }
                else if(!CompatibleAltitude(Neighbors[2]))
                    RotatePiece(270);
            }
        }
        else if(compatibleCount == 3)
        {
            Util.SetMesh(transform, Single);
            b.UpdateMaterialSelection();
            // Starts at 90 and turns back 90 for each compatible neighbor before the missing one;
            // a missing index 0 leaves 90, and a missing index 1 leaves 0.
            RotatePiece(90);
            for(int i = 0; i < 4; ++i)
            {
                if(!CompatibleAltitude(Neighbors[i]))
                    break;
                else
                    RotatePiece(-90);
            }

        }
        else if(compatibleCount == 4)
        {
            Util.SetMesh(transform, Open);
            b.UpdateMaterialSelection();
        }

        b.UpdateShaderHeight();
        b.SetScaffoldOverride(false);
    }

    void OnBuildingPlacement()
    {
        GetComponent<BoxCollider>().enabled = true;
        c = World.inst.GetCellData(transform.position);
        // A stack taller than this block's own height means something sits underneath; if the
        // element just below the top is a CastleBlock, it switches to the Open mesh with its
        // scaffold override set.
        if(c.CurrentStackHeight() > b.StackHeight)
        {
            // second from the top -- what's under me if I were built
            Building sft = c.OccupyingStructure.AsEnumerable().Reverse().Skip(1).Take(1).First();
            if(sft.GetComponent<CastleBlock>())
            {
                Util.SetMesh(sft.transform, sft.GetComponent<CastleBlock>().Open);
                sft.UpdateMaterialSelection();
                sft.SetScaffoldOverride(true);
            }
        }
        UpdateNeighborBlocks(c.CurrentStackHeight());
        UpdateBlock();
    }

    void OnBuilt()
    {
        // The top first copies the bottom's life and max life. A block that is itself the bottom
        // stops there; otherwise every building in the cell, the top included, gains one of each.
        c.TopStructure.Life = c.BottomStructure.Life;
        c.TopStructure.ModifiedMaxLife = c.BottomStructure.ModifiedMaxLife;
        if(GetComponent<Building>() == c.BottomStructure)
        {
            return;
        }
        foreach(var b in c.OccupyingStructure)
        {
            b.Life++;
            b.ModifiedMaxLife++;
        }
    }

    void OnDisable()
    {
        GetComponent<BoxCollider>().enabled = false;
        c = World.inst.GetCellData(transform.position);
        // Refreshes neighbors at the height this block reached, then the cell's new top block, and
        // finally lowers each remaining building's max life by one, capping its life at the new
        // max.
        UpdateNeighborBlocks(c.CurrentStackHeight() + b.StackHeight);
        if(c.TopStructureIs<CastleBlock>())
        {
            c.TopStructure.GetComponent<CastleBlock>().UpdateBlock();
        }
        foreach(var x in c.OccupyingStructure)
        {
            x.ModifiedMaxLife--;
            if(x.Life > x.ModifiedMaxLife)
            {
                x.Life = x.ModifiedMaxLife;
            }
        }
    }

    void UpdateNeighborBlocks(int stackHeight)
    {
        Cell[] Neighbors = World.inst.GetNeighborCells(c);
        for(int i = 0; i < 4; ++i)
        {
            if(Neighbors[i] == null)
                continue;
            // A neighbor is refreshed only when its stack is exactly this height, and only through
            // its topmost structure.
            if(Neighbors[i].CurrentStackHeight() == stackHeight)
            {
                var block = Neighbors[i].OccupyingStructure.Last().GetComponent<CastleBlock>();
                if(block != null)
                    block.UpdateBlock();
            }
        }
    }
}
