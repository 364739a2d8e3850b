using UnityEngine;

/// <summary>
/// Plants the first trees of a new map: forests grow where Perlin noise runs above
/// forestThreshold, on empty land only, thicker towards their middle, up to MaxTreesOnMap trees.
/// </summary>
public class TreeGrowth : MonoBehaviour
{
    // TreeSystem holds at most 3069 trees.
    public int MaxTreesOnMap = 3000;
    public float forestScale = 0.12f;
    public float forestThreshold = 0.5f;
    public int maxTreesPerCell = 3;

    public void GenerateTrees()
    {
        float ox = Random.Range(0f, 200f);
        float oz = Random.Range(0f, 200f);
        for (int x = 0; x < World.inst.GridWidth; x++)
        {
            for (int z = 0; z < World.inst.GridHeight; z++)
            {
                Cell cell = World.inst.GetCellData(x, z);
                if (cell.Type != ResourceType.None || cell.TreeAmount > 0)
                    continue;
                float n = Mathf.PerlinNoise(ox + x * forestScale, oz + z * forestScale);
                if (n < forestThreshold)
                    continue;
                int count = 1 + (int)((n - forestThreshold) / (1f - forestThreshold) * maxTreesPerCell);
                count = Mathf.Min(Mathf.Min(count, maxTreesPerCell), cell.TreeIds.Length);
                for (int i = 0; i < count && TreeSystem.inst.GetTreeCount() < MaxTreesOnMap; i++)
                    TreeSystem.inst.PlaceTree(cell, false);
            }
        }
    }
}
