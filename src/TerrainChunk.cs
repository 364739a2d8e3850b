/*
 * Builds and drives one rectangular piece of terrain: Generate makes a flat mesh of xSize by zSize
 * tiles and a texture with one pixel per tile, and the other methods change them afterwards.
 * SetVert and SetChunkPixelColor only edit cached lists, so FinalizeChanges or
 * RecomputeTextureAndNormals must run before the mesh and texture show the edits. The remaining
 * methods set shader values on the renderer's material, some at once and some tweened with
 * DOTween, and ChunkException wraps SetVert failures with the coordinates involved.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class TerrainChunk : MonoBehaviour
{
    private int xSize;
    private int zSize;
    
    /// <summary>
    /// Grid points per side, two per tile plus one, since each tile has corners, edge midpoints and
    /// a center: xSize 3 gives 7.
    /// </summary>
    private int meshSizeX;
    private int meshSizeZ;

    private Mesh mesh;
    private MeshRenderer meshRenderer;

    private List<Vector3> verticies;
    private List<int> indicies;
    private List<Vector2> uvs;

    /// <summary>
    /// For each grid point (x + z * meshSizeX), the indices of every vertex copy placed there;
    /// triangles share no vertices, so one point can hold up to eight copies.
    /// </summary>
    private List<List<int>> indexLookup;

    private Texture2D terrainTexture;
    private Color[] pixels;

    private Color tileColor;
    private Color fertileColor;
    private Color shoreColor;
    private Color snowColor;

    public bool dirtyVerts = false;
    
    public int SizeX { get { return xSize; } set { xSize = value; } }
    public int SizeZ { get { return zSize; } set { zSize = value; } }

    /// <summary>
    /// Call before Generate, which fills every pixel with tileColor.
    /// </summary>
    public void SetColors(Color tileColor, Color fertileColor, Color shoreColor, Color snowColor)
    {
        this.tileColor = tileColor;
        this.fertileColor = fertileColor;
        this.shoreColor = shoreColor;
        this.snowColor = snowColor;
    }

    public void Generate(int xSize, int zSize)
    {
        this.xSize = xSize;
        this.zSize = zSize;

        mesh = GetComponent<MeshFilter>().mesh;
        mesh.Clear();

        meshSizeX = (xSize * 2) + 1;
        meshSizeZ = (zSize * 2) + 1;

        verticies = new List<Vector3>();
        indicies = new List<int>();
        uvs = new List<Vector2>();
        indexLookup = new List<List<int>>(meshSizeX * meshSizeZ);
        for (int i = 0; i < indexLookup.Capacity; i++)
        {
            indexLookup.Add(new List<int>());
        }

        // Steps two grid points per pass, one tile each, and emits eight triangles fanning from
        // the tile center (x+1, z+1) through its four corners and four edge midpoints.
        for (int z = 0; z < meshSizeZ - 1; z+=2)
        {
            for (int x = 0; x < meshSizeX - 1; x+= 2)
            {
                AddVertex(x + 1, z + 1);
                AddVertex(x, z);
                AddVertex(x, z + 1);

                AddVertex(x+1, z+1);
                AddVertex(x + 1, z);
                AddVertex(x, z);

                AddVertex(x + 1, z + 1);
                AddVertex(x, z + 1);
                AddVertex(x, z + 2);

                AddVertex(x + 1, z + 1);
                AddVertex(x, z + 2);
                AddVertex(x + 1, z + 2);

                AddVertex(x + 1, z + 1);
                AddVertex(x + 1, z + 2);
                AddVertex(x + 2, z + 2);

                AddVertex(x + 1, z + 1);
                AddVertex(x + 2, z + 2);
                AddVertex(x + 2, z + 1);

                AddVertex(x + 1, z + 1);
                AddVertex(x + 2, z + 1);
                AddVertex(x + 2, z);

                AddVertex(x + 1, z + 1);
                AddVertex(x + 2, z);
                AddVertex(x + 1, z);
            }
        }
        
        mesh.SetVertices(verticies);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(indicies, 0);

        meshRenderer = GetComponent<MeshRenderer>();
        // One texel per tile with point filtering, so each tile shows a single flat color instead
        // of blending with its neighbors.
        terrainTexture = new Texture2D(xSize, zSize, TextureFormat.ARGB32, false, false);
        pixels = terrainTexture.GetPixels();
        terrainTexture.filterMode = FilterMode.Point;
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = tileColor;
        }
         
        RecomputeTextureAndNormals();
    }

    public void AddVertex(int x, int z)
    {
        // Halving makes a tile one unit wide, so grid x 3 sits at 1.5; UVs span 0 to 1 across the
        // chunk, so with meshSizeX 3, x 1 maps to 0.5.
        float xPos = x / 2f;
        float zPos = z / 2f;

        verticies.Add(new Vector3(xPos, 0, zPos));

        Vector2 uv = new Vector2((float)x / (meshSizeX - 1), (float)z / (meshSizeZ - 1));

        uvs.Add(uv);

        // Each call appends a fresh vertex, so its index is just its position and the triangle
        // list runs 0, 1, 2 and so on.
        int index = indicies.Count;
        indicies.Add(index);
        indexLookup[x + z * meshSizeX].Add(index);
    }

    public void RecomputeTextureAndNormals()
    {
        
        ApplyMainTexture();
        mesh.RecalculateNormals();
    }

    /// <summary>
    /// Call after SetVert edits so the mesh takes the new heights and normals are rebuilt from
    /// them.
    /// </summary>
    public void FinalizeChanges()
    {
        mesh.SetVertices(verticies);
        RecomputeTextureAndNormals();
    }
    
    public void ApplyMainTexture()
    {
        terrainTexture.SetPixels(pixels);
        terrainTexture.Apply(false, false);
        // meshRenderer.material gives this renderer its own material instance, so these shader
        // values affect only this chunk.
        meshRenderer.material.SetTexture("_MainTex", terrainTexture);
    }

    public void ApplyOverlayTexture(Texture overlayTexture)
    {
        meshRenderer.material.SetTexture("_OverlayTex", overlayTexture);
    }

    public void SetTerritoryTextures(Texture2D oldTex, Texture newTex, float blendTime)
    {
        meshRenderer.material.SetTexture("_TerritoryTexOld", oldTex);
        meshRenderer.material.SetTexture("_TerritoryTexNew", newTex);
        meshRenderer.material.SetFloat("_TerritoryBlend", 0f);

        // Restarts the blend at 0 and tweens it to 1; SetUpdate with true makes the tween ignore
        // Time.timeScale, unlike the snow fade.
        DOTween.To(() => { return meshRenderer.material.GetFloat("_TerritoryBlend");}, (float value) => { meshRenderer.material.SetFloat("_TerritoryBlend", value);}, 1f, blendTime).SetUpdate(UpdateType.Normal, true);
    }
    
    public void SetChunkPixelColor(int x, int z, Color color)
    {
        // Changes only the cached array, which the texture shows after ApplyMainTexture; pixels
        // are row-major, x + z * xSize.
        pixels[x + z * xSize] = color;
    }

    public void UpdateCursorPosition(Vector4 packedCursorInfo)
    {
        meshRenderer.material.SetVector("_Cursor", packedCursorInfo);
    }

    public void UpdateCursorColor(Color color)
    {
        meshRenderer.material.SetColor("_CursorColor", color);
    }

    public void UpdateDimensions(Vector4 dimensions)
    {
        meshRenderer.material.SetVector("_TerrainDimensions", dimensions);
    }

    public void UpdateHighlight(float intensity)
    {
        meshRenderer.material.SetFloat("_TerritoryPulse", intensity);
    }

    public void UpdateFade(float fade)
    {
        meshRenderer.material.SetFloat("_TerritoryFade", fade);
    }

    public void SetSnowFade(float endFade, float duration)
    {
        DOTween.To(() => { return meshRenderer.material.GetFloat("_SnowAlpha"); }, (float value) => { meshRenderer.material.SetFloat("_SnowAlpha", value); }, endFade, duration);
    }

    public void SetOverlayFade(float endFade)
    {
        meshRenderer.material.SetFloat("_OverlayAlpha", endFade);
    }

    public void SetOverlayFadeOverTime(float endFade, float duration)
    {
        DOTween.To(() => { return meshRenderer.material.GetFloat("_OverlayAlpha"); }, (float value) => { meshRenderer.material.SetFloat("_OverlayAlpha", value); }, endFade, duration).SetUpdate(UpdateType.Normal, true);
    }

    public bool IsWaterTile(int x, int z)
    {
        // A tile's center in mesh grid units, so tile (2, 3) maps to (5, 7); the tile counts as
        // water only when that height is exactly -1.
        int meshX = (x * 2) + 1;
        int meshZ = (z * 2) + 1;

        return GetVertY(meshX, meshZ) == -1;
    }

    public float GetVertY(int gridX, int gridZ)
    {
        return verticies[indexLookup[gridX + gridZ * meshSizeX][0]].y;
    }

    public void SetVert(int gridX, int gridZ, float y)
    {
        try
        {
            // Moves every copy at the point so the triangles around it stay joined.
            for (int i = 0; i < indexLookup[gridX + gridZ * meshSizeX].Count; i++)
            {
                int v = indexLookup[gridX + gridZ * meshSizeX][i];
                verticies[v] = new Vector3(verticies[v].x, y, verticies[v].z);
                dirtyVerts = true;
            }
        }
        catch (System.Exception e)
        {
            // Any failure, such as a grid point outside the lookup, is rethrown as ChunkException
            // with the inputs and sizes, keeping the original as the inner exception.
            Dictionary<string, object> args = new Dictionary<string, object>
            {
                { "gridX", gridX },
                { "gridZ", gridZ },
                { "sizeX", SizeX },
                { "sizeZ", SizeZ },
                { "meshSizeX", meshSizeX },
                { "meshSizeZ", meshSizeZ }
            };

            throw new ChunkException(e, args);
        }
    }

    bool VertOutOfBounds(int gridX, int gridZ)
    {
        return (gridX < 0 || gridX > meshSizeX || gridZ < 0 || gridZ > meshSizeZ);
    }
    
    void Update()
    {
        // meshRenderer is set only by Generate, so time is pushed only once the chunk exists.
        if (meshRenderer)
        {
            meshRenderer.material.SetFloat("_UnscaledTime", Time.unscaledTime);
        }
    }
}

public class ChunkException : System.Exception
{
    public Dictionary<string, object> args;

    public ChunkException(System.Exception e, Dictionary<string, object> args) : base("Chunk Exception", e)
    {
        this.args = args;
    }
}
