using System.Collections.Generic;
using Priority_Queue;
using UnityEngine;

/// <summary>
/// A* search over the World's cells. A path is the list of cell centres from the start cell to
/// the end cell; blocked cells are never entered, except the start cell, and each step costs its
/// length plus the extra cost of the cell it enters.
/// </summary>
public class Pathfinder : MonoBehaviour
{
    public delegate bool blocksPathTest(Cell cell);
    public delegate int applyExtraCost(Cell cell);

    public static Pathfinder inst;

    int width, height;
    float[] cost;
    int[] from;
    // Search stamps: a cell's cost is valid when seen equals the current search, final when done does.
    int[] seen;
    int[] done;
    int search;
    SimplePriorityQueue<int> open = new SimplePriorityQueue<int>();

    // The four cardinal steps first, then the diagonals.
    static readonly int[] dx = { 1, -1, 0, 0, 1, 1, -1, -1 };
    static readonly int[] dz = { 0, 0, 1, -1, 1, -1, 1, -1 };

    void Awake()
    {
        inst = this;
    }

    public void InitGrid(int width, int height)
    {
        this.width = width;
        this.height = height;
        cost = new float[width * height];
        from = new int[width * height];
        seen = new int[width * height];
        done = new int[width * height];
        search = 0;
    }

    public void FindPath(Vector3 start, Vector3 end, ref List<Vector3> path, blocksPathTest blockTest, applyExtraCost costFunc, bool doDiagonal)
    {
        path.Clear();
        Cell startCell = World.inst.GetCellData(start);
        Cell endCell = World.inst.GetCellData(end);
        if (startCell == null || endCell == null || blockTest(endCell))
            return;

        Cell[] cells = World.inst.GetCellsData();
        int startIdx = startCell.z * width + startCell.x;
        int endIdx = endCell.z * width + endCell.x;
        search++;
        open.Clear();
        cost[startIdx] = 0;
        from[startIdx] = -1;
        seen[startIdx] = search;
        open.Enqueue(startIdx, 0);

        while (open.Count > 0)
        {
            int idx = open.Dequeue();
            if (idx == endIdx)
                break;
            // A cell can be queued more than once; only its cheapest entry is expanded.
            if (done[idx] == search)
                continue;
            done[idx] = search;

            int x = idx % width, z = idx / width;
            for (int d = 0; d < (doDiagonal ? 8 : 4); d++)
            {
                int nx = x + dx[d], nz = z + dz[d];
                if (nx < 0 || nz < 0 || nx >= width || nz >= height)
                    continue;
                int next = nz * width + nx;
                if (done[next] == search || blockTest(cells[next]))
                    continue;
                // A diagonal step may not cut past a blocked corner.
                if (d >= 4 && (blockTest(cells[z * width + nx]) || blockTest(cells[nz * width + x])))
                    continue;

                float g = cost[idx] + (d >= 4 ? 1.4142f : 1f) + costFunc(cells[next]);
                if (seen[next] == search && g >= cost[next])
                    continue;
                seen[next] = search;
                cost[next] = g;
                from[next] = idx;
                open.Enqueue(next, g + Estimate(nx, nz, endCell, doDiagonal));
            }
        }

        if (seen[endIdx] != search)
            return;
        for (int idx = endIdx; idx != -1; idx = from[idx])
            path.Add(cells[idx].Center);
        path.Reverse();
    }

    // Never more than the true cost, since every step costs at least its length.
    static float Estimate(int x, int z, Cell end, bool doDiagonal)
    {
        int ax = Mathf.Abs(end.x - x), az = Mathf.Abs(end.z - z);
        if (!doDiagonal)
            return ax + az;
        return Mathf.Max(ax, az) + 0.4142f * Mathf.Min(ax, az);
    }
}
