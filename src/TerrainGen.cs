/*
 * Builds and edits a tile map's terrain, split across child chunk objects, and keeps per-chunk
 * textures and shader values in step. One shared vertex grid of (2*xSize+1) by (2*zSize+1) points
 * underlies everything: tile (x, z) has its center vertex at (2x+1, 2z+1), and its edge and corner
 * vertices are one step away. Every height read or write goes through SetVert/GetVertY, which find
 * the chunk or chunks holding that vertex. GenerateLand must run first, because it creates the
 * chunks and textures and sets the sizes that the water, fertility, height and overlay code all
 * index with. Snow, overlay, territory and cursor changes are broadcast to every chunk, often
 * through DOTween tweens.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;

using Debug = UnityEngine.Debug;
using StackTrace = System.Diagnostics.StackTrace;

public class TerrainGen : MonoBehaviour
{
    /// <summary>
    /// Parameters for one style of inland water; GenerateWater picks one entry of settings at
    /// random per run. waterFreq scales the noise sample spacing, waterThreshold is the noise level
    /// below which a tile becomes water, and borderGrowth is the number of land-growing passes.
    /// </summary>
    [Serializable]
    public class WaterGenSettings
    {
        public float waterFreq = 5;
        public float waterThreshold = .3f;
        public int borderGrowth = 3;
    }
    /// <summary>
    /// Starts with two empty slots, which must be filled (for example in the inspector) before
    /// GenerateWater reads them.
    /// </summary>
    public WaterGenSettings[] settings = new WaterGenSettings[2];

    /// <summary>
    /// Set in Awake so other objects can reach this component; the last instance to wake wins.
    /// </summary>
    public static TerrainGen inst;

    public GameObject chunkPrefab;
    public List<TerrainChunk> terrainChunks;
    public int chunkSize;

    /// <summary>
    /// The territory textures are double-buffered: UpdateTerritoryTexture writes into
    /// newTerritoryTexture, hands both to the chunks to blend, then swaps the two references.
    /// </summary>
    Texture2D oldTerritoryTexture;
    Texture2D newTerritoryTexture;
    Texture2D overlayTexture;

    public Color tileColor = new Color(142f/255, 203f/255, 45f/255);
    public Color fertileColor = new Color(92f/255, 176f/255, 34f/255);
    /// <summary>
    /// This default equals the fertileColor default, so barren (0) and fertile (2) tiles share a
    /// color unless it is changed in the inspector.
    /// </summary>
    public Color barrenColor = new Color(92f/255, 176f/255, 34f/255);
    public Color shoreColor = new Color(210f/255, 180f/255, 140f/255);
    public Color snowColor = new Color(1, 1, 225f/255);

    public float SnowFadeTime = 3f;
    public float OverlayFadeTime = .15f;

    /// <summary>
    /// Edge oceans from MakeOcean are between MinOceanThickness and MaxOceanThickness tiles deep,
    /// depending on the noise value.
    /// </summary>
    public int MaxOceanThickness = 6;
    public int MinOceanThickness = 1;
    public float noiseIntensity = .01f;
    public float perlinExperiment = 0;

    /// <summary>
    /// Tile counts of the current map, set by GenerateLand; the vertex grid is twice each plus one.
    /// </summary>
    int xSize, zSize;
    int vertWidth, vertHeight;

    public float snowFade = 0;
    float pulse = 0;

    /// <summary>
    /// Records every overlay pixel written since the last clear, so ClearOverlay can reset just
    /// those pixels.
    /// </summary>
    List<Vector2> lastColoredPixels = new List<Vector2>(100);
    /// <summary>
    /// Reused buffer for the eight neighbors filled by GetNeighborCellsExtended in SetTileHeight,
    /// so no array is allocated per call.
    /// </summary>
    Cell[] scratchCells = new Cell[8];

    /// <summary>
    /// Tracks whether snow is shown or fading in; it keeps FadeInSnow and FadeOutSnow from starting
    /// the same tween twice.
    /// </summary>
    bool fade = false;
    float territoryFade = 0;
    bool lastTerritoryTypeRoads = false;

    void Awake() {
        inst = this;
    }

    /// <summary>
    /// Jumps straight to full snow or none, with a zero-length chunk fade, and syncs the fade flag
    /// so later FadeIn/FadeOut calls behave correctly.
    /// </summary>
    public void HardSetSnowFade(bool snow) {
        snowFade = (snow) ? 1 : 0;
        fade = snow;
        foreach (var chunk in terrainChunks) {
            chunk.SetSnowFade(snowFade, 0);
        }
    }

    public float GetSnowFade() {
        return snowFade;
    }

    /// <summary>
    /// Paints every tile the radius touches into the overlay buffer, then uploads the texture once
    /// and hands it to the chunks.
    /// </summary>
    void SetOverlayCircle(Vector3 s, float radius, Color col) {
        World.inst.ForEachTileTouchingRadius(s, radius, delegate (int x, int z, Cell c) {
            SetOverlayPixelColor(x, z, col);   
        });

        UpdateOverlayTextures();
    }

    /// <summary>
    /// Erases the previous circle without uploading, paints the new one, and lets SetOverlayCircle
    /// upload once; the overlay fade is then set to 1 at once rather than tweened.
    /// </summary>
    public void RedrawOverlayCircle(Vector3 s, float radius, Color col) {
        ClearOverlay(false);
        SetOverlayCircle(s, radius, col);
        FadeOverlay(1);
    }

    /// <summary>
    /// Does nothing before GenerateLand has made the texture. Pass false when more pixels will be
    /// painted before the next upload.
    /// </summary>
    public void ClearOverlay(bool updateToo = true) {
        if (overlayTexture == null) return;
        foreach (var pixel in lastColoredPixels) {
            overlayTexture.SetPixel((int)pixel.x, (int)pixel.y, Color.clear);
        }
        lastColoredPixels.Clear();

        if (updateToo) UpdateOverlayTextures();
    }



    /// <summary>
    /// Chunks run their own snow tweens; the tween below keeps the local snowFade in step so
    /// GetSnowFade reports the same value over time.
    /// </summary>
    public void FadeOutSnow() {
        if (!fade) return;
        fade = false;
        foreach (var chunk in terrainChunks) {
            chunk.SetSnowFade(0, SnowFadeTime);
        }
        DOTween.To(() => snowFade, value => snowFade = value, 0, SnowFadeTime);
    }

    public void FadeInSnow() {
        if (fade) return;
        fade = true;
        foreach (var chunk in terrainChunks) {
            chunk.SetSnowFade(1, SnowFadeTime);
        }
        DOTween.To(() => snowFade, value => snowFade = value, 1, SnowFadeTime);
    }

    public void FadeOutOverlay() {
        FadeOverlayOverTime(0, OverlayFadeTime);
    }

    public void FadeInOverlay() {
        FadeOverlayOverTime(1, OverlayFadeTime);
    }

    public void FadeOverlayOverTime(float endFade, float duration) {
        foreach (var chunk in terrainChunks) {
            chunk.SetOverlayFadeOverTime(endFade, duration);
        }
    }

    public void FadeOverlay(float endFade) {
        foreach (var chunk in terrainChunks) {
            chunk.SetOverlayFade(endFade);
        }
    }


    /// <summary>
    /// Vertex edits only mark a chunk dirty, so many SetVert calls in one frame lead to one
    /// FinalizeChanges per chunk here.
    /// </summary>
    void Update() {
        foreach (var chunk in terrainChunks) {
            if (chunk.dirtyVerts) {
                chunk.FinalizeChanges();
                chunk.dirtyVerts = false;
            }
        }
    }


    /// <summary>
    /// Drives pulse 0 → .15 → .05 → .15 → .05 → 0, five .1 s steps, .5 s in total, and pushes each
    /// value to all chunks as a highlight.
    /// </summary>
    public void PulseTerritory() {
        pulse = 0;
        var seq = DOTween.Sequence();
        for (int i = 0; i < 2; i++) {
            seq.Append(DOTween.To(() => pulse, p => pulse = p, .15f, .1f));
            seq.Append(DOTween.To(() => pulse, p => pulse = p, .05f, .1f));
        }
        seq.Append(DOTween.To(() => pulse, p => pulse = p, 0, .1f));
        // Runs independent of Time.timeScale, so the pulse still plays while the game is paused or
        // slowed.
        seq.SetUpdate(true);
        seq.OnUpdate(delegate () {
            foreach (var chunk in terrainChunks) {
                chunk.UpdateHighlight(pulse);
            }
        });
    }

    /// <summary>
    /// Tweens territoryFade to 1 or 0 over .5 s of unscaled time, pushing the value to every chunk
    /// on each update.
    /// </summary>
    public void ShowTerritory(bool show) {
        DOTween.To(() => territoryFade, p => territoryFade = p, (show) ? 1 : 0, .5f).SetUpdate(UpdateType.Normal, true)
            .OnUpdate(delegate() {
                foreach (var chunk in terrainChunks) {
                    chunk.UpdateFade(territoryFade);
                }
            });
    }

    /// <summary>
    /// One pixel per tile at index y*width + x: opaque white by default, fully transparent where
    /// the chosen coverage is above zero.
    /// </summary>
    public void UpdateTerritoryTexture(bool roads) {
        int width = World.inst.GridWidth;
        int height = World.inst.GridHeight;

        float time = Time.unscaledDeltaTime;

        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                Color col = new Color(1, 1, 1, 1);

                int index = y * width + x;

                Cell cell = World.inst.GetCellDataUnsafe(index);

                // && binds tighter than ||, so this reads as (roads and RoadConnectCoverage > 0)
                // or (not roads and RoadCoverage > 0).
                if (roads && cell.RoadConnectCoverage > 0 || !roads && cell.RoadCoverage > 0) {
                    col = new Color(0, 0, 0, 0);
                }
                newTerritoryTexture.SetPixel(x, y, col);
            }
        }
        newTerritoryTexture.Apply();
        // Passes 0 when the view switched between road modes and 1 when it is the same mode, as
        // the third argument to the chunks.
        SetTerritoryTextures(oldTerritoryTexture, newTerritoryTexture, (lastTerritoryTypeRoads != roads) ? 0 : 1);
        lastTerritoryTypeRoads = roads;

        // The swap makes the texture just written the "old" one for the next call, and the next
        // call overwrites the previous old one.
        var temp = oldTerritoryTexture;
        oldTerritoryTexture = newTerritoryTexture;
        newTerritoryTexture = temp;
    }

    public void UpdateCursorPosition(Vector4 packedCursorInfo) {
        foreach (var chunk in terrainChunks) {
            chunk.UpdateCursorPosition(packedCursorInfo);
        }
    }

    public void UpdateCursorColor(Color color) {
        foreach (var chunk in terrainChunks) {
            chunk.UpdateCursorColor(color);
        }
    }

    public void UpdateDimensions() {
        Vector4 size = new Vector4(transform.position.x, transform.position.z, World.inst.GridWidth, World.inst.GridHeight);
        foreach (var chunk in terrainChunks) {
            chunk.UpdateDimensions(size);
        }
    }

    /// <summary>
    /// Rebuilds the whole terrain for an xSize by zSize tile grid: sizes and clears the three
    /// textures, destroys the old chunks, and lays out new ones.
    /// </summary>
    public void GenerateLand(int xSize, int zSize) {
        if (oldTerritoryTexture == null) {
            oldTerritoryTexture = new Texture2D(xSize, zSize, TextureFormat.ARGB32, false);
            oldTerritoryTexture.filterMode = FilterMode.Point;

            newTerritoryTexture = new Texture2D(xSize, zSize, TextureFormat.ARGB32, false);
            newTerritoryTexture.filterMode = FilterMode.Point;

            overlayTexture = new Texture2D(xSize, zSize, TextureFormat.ARGB32, false);
            overlayTexture.filterMode = FilterMode.Point;
        }
        else {
            // After the first map the same textures are resized instead of recreated; the loop
            // below then fills every pixel again.
            oldTerritoryTexture.Resize(xSize, zSize);
            newTerritoryTexture.Resize(xSize, zSize);
            overlayTexture.Resize(xSize, zSize);
        }

        // Walks the textures row-major: i % xSize is the column, i / xSize the row.
        for (int i = 0; i < xSize * zSize; i++) {
            oldTerritoryTexture.SetPixel(i % xSize, i / xSize, Color.white);
            newTerritoryTexture.SetPixel(i % xSize, i / xSize, Color.white);
            overlayTexture.SetPixel(i % xSize, i / xSize, Color.clear);
        }
        oldTerritoryTexture.Apply();
        newTerritoryTexture.Apply();
        overlayTexture.Apply();

        // The null-check skips chunks whose GameObject is already gone.
        foreach (var chunk in terrainChunks) {
            if (chunk) Destroy(chunk.gameObject);
        }
        terrainChunks.Clear();
        this.xSize = xSize;
        this.zSize = zSize;

        // z is the outer loop and x the inner, so chunk index = gridX + gridZ * gridWidth, the
        // formula GlobalSpaceToChunkLocal uses.
        for (int z = 0; z < zSize; z += chunkSize)
            for (int x = 0; x < xSize; x += chunkSize) {
                var terrainChunk = Instantiate(chunkPrefab).GetComponent<TerrainChunk>();
                terrainChunk.transform.SetParent(transform, false);
                terrainChunk.name = "Chunk[" + x / chunkSize + "-" + z / chunkSize + "]";
                terrainChunk.SetColors(tileColor, fertileColor, shoreColor, snowColor);
                // Edge chunks are cut to fit: with xSize 100 and chunkSize 32, chunks start at 0,
                // 32, 64 and 96, and the last one is 4 tiles wide.
                terrainChunk.Generate(Mathf.Min(chunkSize, xSize - x), Mathf.Min(chunkSize, zSize - z));

                terrainChunk.transform.position = new Vector3(x, 0, z);
                terrainChunks.Add(terrainChunk);
            }
        UpdateTextures();
        UpdateDimensions();
        SetTerritoryTextures(oldTerritoryTexture, newTerritoryTexture, .1f);
    }

    public Vector2 GridDimensions() {
        return new Vector2(xSize, zSize);
    }

    public void CreateWater() {
        try {
            GenerateWater();
        }
        catch (ChunkException ex) {
            HandleException(ex);
        }
    }

    /// <summary>
    /// A vertex on a chunk border belongs to every chunk that touches it, so this returns all
    /// matches: one inside a chunk, two on an edge, up to four at a corner.
    /// </summary>
    IEnumerable<TerrainChunkSelection> GetChunksAffectedAt(int meshVertX, int meshVertZ) {
        var sel = new List<TerrainChunkSelection>();
        foreach (var chunk in terrainChunks) {
            var pastTerrainChunk = chunk;
            // A chunk placed at tile x starts at vertex 2x, because the vertex grid is twice as
            // fine as the tile grid.
            int chunkX = (int)Mathf.Round(pastTerrainChunk.transform.position.x) * 2;
            int chunkZ = (int)Mathf.Round(pastTerrainChunk.transform.position.z) * 2;

            int x = meshVertX - chunkX;
            int z = meshVertZ - chunkZ;

            // Inclusive upper bounds take in the far edge. With chunkSize 32, vertex 64 is local
            // 64 in the chunk at 0 and local 0 in the chunk at 32.
            if (x >= 0 && x <= pastTerrainChunk.SizeX * 2 && z >= 0 && z <= pastTerrainChunk.SizeZ * 2) {
                sel.Add(new TerrainChunkSelection(-1, pastTerrainChunk, x, z));
            }
        }
        return sel;
    }

    /// <summary>
    /// Maps a tile coordinate to its chunk and to the tile offset inside that chunk; it works in
    /// tiles, not mesh vertices.
    /// </summary>
    TerrainChunkSelection GlobalSpaceToChunkLocal(int globalX, int globalZ) {
        int gridX = globalX / chunkSize;
        int gridZ = globalZ / chunkSize;
        int gridWidth = Mathf.CeilToInt((float)xSize / chunkSize);

        // With xSize 100 and chunkSize 32, tile (70, 40) gives gridX 2, gridZ 1, gridWidth 4, so
        // index 6 and local (6, 8).
        int chunkIndex = gridX + gridZ * gridWidth;
        // Off-map tiles come back with a null chunk and local (0, 0).
        if (globalX < 0 || globalX >= xSize || globalZ < 0 || globalZ >= zSize) {
            return new TerrainChunkSelection(chunkIndex, null, 0, 0); //out of bounds
        }

        return new TerrainChunkSelection(chunkIndex, terrainChunks[chunkIndex], globalX % chunkSize, globalZ % chunkSize);
    }

    public void SetTerrainPixelColor(int x, int z, Color col) {
        var sel = GlobalSpaceToChunkLocal(x, z);
        sel.SelectedChunk.SetChunkPixelColor(sel.LocalX, sel.LocalZ, col);
    }

    /// <summary>
    /// Only writes into the CPU-side buffer; nothing shows until UpdateOverlayTextures applies it.
    /// </summary>
    public void SetOverlayPixelColor(int x, int z, Color col) {
        overlayTexture.SetPixel(x, z, col);
        lastColoredPixels.Add(new Vector2(x, z));
    }

    public void SetTerritoryTextures(Texture2D oldTex, Texture newTex, float blendTime) {
        foreach (var chunk in terrainChunks) {
            chunk.SetTerritoryTextures(oldTex, newTex, blendTime);
        }
    }

    public void UpdateTextures() {
        foreach (var chunk in terrainChunks) {
            chunk.ApplyMainTexture();
        }
    }

    /// <summary>
    /// Uploads the pixel edits to the GPU before the chunks receive the texture.
    /// </summary>
    public void UpdateOverlayTextures() {
        overlayTexture.Apply();
        foreach (var chunk in terrainChunks) {
            chunk.ApplyOverlayTexture(overlayTexture);
        }
    }

    public void FinalizeChanges() {
        foreach (var chunk in terrainChunks) {
            chunk.FinalizeChanges();
        }
    }

    /// <summary>
    /// Adds a low-frequency Perlin bump to vertices above -.5 (land) and leaves water vertices
    /// alone; with perlinExperiment at 0 the heights stay as they were.
    /// </summary>
    public void AddShape() {
        try {
            int meshWidth = xSize * 2 + 1;
            int meshLength = zSize * 2 + 1;

            for (int x = 0; x < meshWidth; x++) {
                for (int z = 0; z < meshLength; z++) {
                    float y = GetVertY(x, z);
                    // Water vertices sit at -1, so -.5 separates land from water here, as in
                    // IsWaterTile and IsVertIsland.
                    if (y > - .5f) {
                        SetVert(x, z, y + Mathf.PerlinNoise((float)x / meshWidth * 10, (float)z / meshLength * 10) * perlinExperiment);
                    }
                }
            }
        }
        catch (ChunkException ex) {
            HandleException(ex);
        }
    }

    /// <summary>
    /// Adds uniform random jitter in [-noiseIntensity, noiseIntensity] to every vertex, water
    /// included. SetVert writes shared border vertices into each chunk, so seams stay closed.
    /// </summary>
    public void AddNoise() {
        try {
            int meshWidth = xSize * 2 + 1;
            int meshLength = zSize * 2 + 1;

            for (int x = 0; x < meshWidth; x++) {
                for (int z = 0; z < meshLength;z++) {
                    SetVert (x, z, GetVertY(x,z) + (UnityEngine.Random.Range(-noiseIntensity, noiseIntensity)));
                }
            }
        }
        catch (ChunkException ex) {
            HandleException(ex);
        }
    }

    /// <summary>
    /// Generates water in stages: noisy ocean bands on all four edges, a thresholded Perlin mask,
    /// random disks grown around water, land-growing erosion passes, and finally SetWaterTile for
    /// every masked tile.
    /// </summary>
    void GenerateWater() {
        // The int overload of Random.Range excludes its maximum, so every index of settings can be
        // chosen.
        int genIndex = UnityEngine.Random.Range(0, settings.Length);
        float noiseScaleFreq = settings[genIndex].waterFreq;
        float noiseThreshold = settings[genIndex].waterThreshold;
        int growAmt = settings[genIndex].borderGrowth;

        //generate ocean edges
        MakeOcean(Direction.North);
        MakeOcean(Direction.South);
        MakeOcean(Direction.East);
        MakeOcean(Direction.West);

        bool[] tempWater = new bool[World.inst.GridWidth * World.inst.GridHeight];
        //set noise values
        float f = noiseScaleFreq + UnityEngine.Random.Range(-.1f, .1f);
        // A random offset of up to 100000 moves the sample window, so each run reads a different
        // part of the noise field.
        float offset = (World.inst.GridWidth + UnityEngine.Random.Range(0, 100000));
        for (int z = 0; z < World.inst.GridWidth; z++) {
            for (int x = 0; x < World.inst.GridHeight; x++) {
                // In these loops z runs over columns (GridWidth) and x over rows (GridHeight), so
                // the flat index is x * GridWidth + z.
                float noiseValue = Mathf.PerlinNoise(offset + (float)z / World.inst.GridWidth * f, offset + (float)x / World.inst.GridHeight * f);
                if (noiseValue < noiseThreshold) {
                    tempWater[x * World.inst.GridWidth + z] = true;
                }
            }
        }

        //grow water
        bool[] tempWater2 = new bool[World.inst.GridWidth * World.inst.GridHeight];
        // Growth reads tempWater and writes a copy, so disks added in this pass do not seed more
        // disks in the same pass.
        tempWater.CopyTo(tempWater2, 0);
        for (int z = 0; z < World.inst.GridWidth; z++) {
            for (int x = 0; x < World.inst.GridHeight; x++) {
                // Rolled for every cell, even for cells the next line skips.
                int chance = UnityEngine.Random.Range(0, 100);
                // Cells already made water by MakeOcean also seed growth, which brings the ocean
                // border into the mask.
                if (tempWater[x * World.inst.GridWidth + z] == false && World.inst.GetCellData(z, x).Type != ResourceType.Water) continue;
                // Random.Range(0, 100) gives 0..99, so values 76..99 pass: a 24% chance per water
                // cell.
                if (chance > 75) {
                    // Radius is 2, 3 or 4, since the maximum is excluded.
                    int size = UnityEngine.Random.Range(2, 5);
                    int minX = Mathf.Max(z - size, 0);
                    int minY = Mathf.Max(x - size, 0);
                    int maxX = Mathf.Min(z + size, World.inst.GridWidth - 1);
                    int maxY = Mathf.Min(x + size, World.inst.GridHeight - 1);
                    for (int i = minX; i <= maxX; i++) {
                        for (int j = minY; j <= maxY; j++) {
                            int dist = (i - z) * (i - z) + (j - x) * (j - x);
                            // Squared-distance test, so a circular disk is filled inside the
                            // clamped bounding square.
                            if (dist <= size*size) {
                                tempWater2[j * World.inst.GridWidth + i] = true;
                            }
                        }
                    }

                }
            }
        }
        //add back in border tiles
        tempWater = tempWater2;

        //grow bays into islands
        for (int i = 0; i < growAmt; i++) {
            // Each pass reads the previous mask and writes a fresh copy, so land grows by one ring
            // per pass rather than spreading across the whole pass.
            bool[] tempWater3 = new bool[World.inst.GridWidth * World.inst.GridHeight];
            tempWater.CopyTo(tempWater3, 0);

            // The 5-tile margin keeps the ±1 neighbor indices below inside the array and stops
            // them wrapping onto the next row.
            for (int z = 5; z < World.inst.GridWidth - 5; z++) {
                for (int x = 5; x < World.inst.GridHeight - 5; x++) {
                    // Each land tile clears water from its four orthogonal neighbors always, and
                    // from each diagonal with a 50% chance, giving ragged shorelines.
                    if (tempWater[x * World.inst.GridWidth + z] == false) {
                        tempWater3[(x + 1) * World.inst.GridWidth + z] = false;
                        tempWater3[(x - 1) * World.inst.GridWidth + z] = false;
                        tempWater3[x * World.inst.GridWidth + (z + 1)] = false;
                        tempWater3[x * World.inst.GridWidth + (z - 1)] = false;

                        if (UnityEngine.Random.value < .5f) {
                            tempWater3[(x + 1) * World.inst.GridWidth + (z + 1)] = false;
                        }
                        if (UnityEngine.Random.value < .5f) {
                            tempWater3[(x - 1) * World.inst.GridWidth + (z + 1)] = false;
                        }
                        if (UnityEngine.Random.value < .5f) {
                            tempWater3[(x + 1) * World.inst.GridWidth + (z - 1)] = false;
                        }
                        if (UnityEngine.Random.value < .5f) {
                            tempWater3[(x - 1) * World.inst.GridWidth + (z - 1)] = false;
                        }
                    }
                }
            }
            // Erosion only clears mask bits; tiles already made water in the world, such as the
            // edge oceans, stay water.
            tempWater = tempWater3;
        }

        //water pass 2
        for (int z = 0; z < World.inst.GridWidth; z++) {
            for (int x = 0; x < World.inst.GridHeight; x++) {
                // SetWaterTile ignores tiles that are already water, so mask tiles that overlap
                // the ocean band cost nothing.
                if (tempWater[x * World.inst.GridWidth + z] == true) {
                    SetWaterTile(z, x);
                }
            }
        }
    }

    /// <summary>
    /// Fills one map edge with water. A 1D Perlin row sets the depth per column (north/south) or
    /// per row (east/west), with a fresh random offset per edge.
    /// </summary>
    void MakeOcean(Direction dir) {
        float perlinOffset = UnityEngine.Random.value;
        if (dir == Direction.North || dir == Direction.South) {
            for (int cx = 0; cx < xSize; cx++) {
                // depth = floor(noise * (Max - Min)) + Min. With the defaults 6 and 1 and noise
                // .5, floor(2.5) + 1 gives 3 tiles.
                int depth = Mathf.FloorToInt(Mathf.PerlinNoise(perlinOffset + (float)cx / xSize, 0) * (MaxOceanThickness - MinOceanThickness)) + MinOceanThickness;

                for (int i = 0; i < depth; i++) {
                    // South counts down from row zSize-1, and North counts up from row 0.
                    SetWaterTile(cx, (dir == Direction.South) ? zSize - i - 1 : i);
                }
            }
        }
        if (dir == Direction.East || dir == Direction.West) {
            for (int cz = 0; cz < zSize; cz++) {
                int depth = Mathf.FloorToInt(Mathf.PerlinNoise(perlinOffset + (float)cz / zSize, 0) * (MaxOceanThickness - MinOceanThickness)) + MinOceanThickness;

                for (int i = 0; i < depth; i++) {
                    SetWaterTile((dir == Direction.East) ? xSize - i - 1 : i, cz);
                }
            }
        }

    }

    /// <summary>
    /// Stores the fertility level and recolors the tile: 2 uses fertileColor, 1 tileColor, 0
    /// barrenColor. Null and water cells are ignored, and other values are stored with no recolor.
    /// </summary>
    public void SetFertileTile(int x, int z, int fertility) {
        Cell cell = World.inst.GetCellData(x, z);
        if (cell == null || cell.Type == ResourceType.Water) return;

        cell.fertile = fertility;

        if (fertility == 2) {
            SetTerrainPixelColor(x, z, fertileColor);

        }
        if (fertility == 1) {
            SetTerrainPixelColor(x, z, tileColor);
        }
        if (fertility == 0) {
            SetTerrainPixelColor(x, z, barrenColor);
        }
    }

    /// <summary>
    /// Gives each land cell a fertility level in two passes: Perlin noise marks barren patches and
    /// scatters fertile tiles near water and trees, then a random pass swaps some 0 and 1 cells.
    /// </summary>
    public void GenerateFertileTiles() {
        float xOffset = UnityEngine.Random.value;
        float yOffset = UnityEngine.Random.value;

        int width = World.inst.GridWidth;
        int height = World.inst.GridHeight;

        for (int x = 0; x < width; x++) {
            for (int z = 0; z < height; z++) {
                Cell cell = World.inst.GetCellDataUnsafe(x, z);
                float scale = 6;
                float valX = (float)x / width;
                float valZ = (float)z / height;
                float val = Mathf.PerlinNoise(xOffset + valX * scale, yOffset + valZ * scale);

                // A second sample at half the frequency blocks barrenness over wide areas:
                // wherever it exceeds .4, val is forced to 0.
                float val2 = Mathf.PerlinNoise(xOffset + valX * scale/2, yOffset + valZ * scale / 2);
                if (val2 > .4f) {
                    val = 0;
                }

                // Barren cells skip the fertile scatter; cells matching neither branch keep
                // whatever fertile value they had.
                if (val > .3f) {
                    SetFertileTile(x, z, 0);
                    continue;
                } else if (cell.Type == ResourceType.Water || cell.TreeAmount > 0) {
                    // Water seeds a 5x5 block at 20% per tile and trees a 3x3 block at 10%; a tree
                    // cell uses the tree values even if it is also water.
                    int chanceRad = 20;
                    int rad = 2;
                    if (cell.TreeAmount > 0) {
                        rad = 1;
                        chanceRad = 10;
                    }

                    int minX = x - rad;
                    int minZ = z - rad;
                    int maxX = x + rad;
                    int maxZ = z + rad;
                    // The block can reach past the map edge; SetFertileTile returns early for any
                    // cell that comes back null.
                    for (int xx = minX; xx <= maxX; xx++) {
                        for (int zz = minZ; zz <= maxZ; zz++) {
                            int chance = UnityEngine.Random.Range(0, 100);
                            if (chance < chanceRad) {
                                SetFertileTile(xx, zz, 2);
                            }
                        }
                    }
                }

            }
        }

        //blur tileClass

        for (int x = 0; x < width; x++) {
            for (int z = 0; z < height; z++) {
                Cell cell = World.inst.GetCellDataUnsafe(x, z);
                // Values 81..99 pass, so 19% of barren cells become normal and 19% of normal cells
                // become barren; fertile (2) cells are never changed.
                if (cell.fertile == 0) {
                    int chance = UnityEngine.Random.Range(0, 100);
                    if (chance > 80) SetFertileTile(x, z, 1);
                } else if (cell.fertile == 1) {
                    int chance = UnityEngine.Random.Range(0, 100);
                    if (chance > 80) SetFertileTile(x, z, 0);
                }

            }
        }


    }



    /// <summary>
    /// Turns a land tile into water: it lowers the center vertex to -1, marks the cell as water,
    /// colors it as shore, opens edges toward water, and sinks corner vertices left stranded.
    /// </summary>
    public void SetWaterTile(int x, int z) {
        int meshX = x * 2 + 1;
        int meshZ = z * 2 + 1;

        Cell cell = World.inst.GetCellData(x, z);
        // Returning early for existing water lets overlapping ocean bands and masks call this
        // freely.
        if (cell.Type == ResourceType.Water) return;

        if (!ValidGridPos(x,z)) return;

        {
            // Lowering the center is what IsWaterTile checks, so neighbors processed later see
            // this tile as water.
            SetVert(meshX, meshZ, -1);
            cell.Type = ResourceType.Water;

            SetTerrainPixelColor(x, z, shoreColor);
            // Each edge midpoint is lowered only when the tile on that side is water or off the
            // map, so water tiles join into open channels.
            TryConnect(x, z, Direction.North);
            TryConnect(x, z, Direction.East);
            TryConnect(x, z, Direction.South);
            TryConnect(x, z, Direction.West);

            // After the edges drop, a corner vertex still at 0 with water on all four sides would
            // form a spike, so it is lowered too.
            if (IsVertIsland(meshX - 1, meshZ - 1)) {
                SetVert(meshX - 1, meshZ - 1, -1);
            }
            if (IsVertIsland(meshX + 1, meshZ + 1)) {
                SetVert(meshX + 1, meshZ + 1, -1);
            }
            if (IsVertIsland(meshX - 1, meshZ + 1)) {
                SetVert(meshX - 1, meshZ + 1, -1);
            }
            if (IsVertIsland(meshX + 1, meshZ - 1)) {
                SetVert(meshX + 1, meshZ - 1, -1);
            }


        }
    }

    /// <summary>
    /// Flattens the tile's full 3x3 vertex block to height 0, including edge and corner vertices
    /// shared with neighbor tiles.
    /// </summary>
    public void SetLandTile(int x, int z) {
        int meshX = x * 2 + 1;
        int meshZ = z * 2 + 1;

        Cell cell = World.inst.GetCellData(x, z);

        SetVert(meshX - 1, meshZ - 1, 0);
        SetVert(meshX, meshZ - 1, 0);
        SetVert(meshX + 1, meshZ - 1, 0);
        SetVert(meshX - 1, meshZ, 0);
        SetVert(meshX, meshZ, 0);
        SetVert(meshX + 1, meshZ, 0);
        SetVert(meshX - 1, meshZ + 1, 0);
        SetVert(meshX, meshZ + 1, 0);
        SetVert(meshX + 1, meshZ + 1, 0);

    }

    /// <summary>
    /// True only for an in-bounds vertex at exactly height 0 whose four orthogonal neighbors are at
    /// -.5 or lower or off the mesh; a vertex moved by noise never counts.
    /// </summary>
    bool IsVertIsland(int gridX, int gridZ) {
        if (VertOutOfBounds(gridX, gridZ)) return false;
        return(GetVertY(gridX, gridZ) == 0 && 
            (VertOutOfBounds(gridX - 1, gridZ) || GetVertY(gridX - 1, gridZ) <= -.5f) &&
            (VertOutOfBounds(gridX + 1, gridZ) || GetVertY(gridX + 1, gridZ) <= -.5f) &&
            (VertOutOfBounds(gridX, gridZ - 1) || GetVertY(gridX, gridZ - 1) <= -.5f) &&
            (VertOutOfBounds(gridX, gridZ + 1) || GetVertY(gridX, gridZ + 1) <= -.5f));
    }


    /// <summary>
    /// North and South step in x (-1 and +1), East and West step in z (+1 and -1). The same step
    /// from the center vertex reaches the shared edge midpoint.
    /// </summary>
    void TryConnect(int x, int z, Direction dir) {
        int otherX = 0;
        int otherZ = 0;
        if (dir == Direction.North) {
            otherX = -1;
            otherZ = 0;
        }
        if (dir == Direction.South) {
            otherX = 1;
            otherZ = 0;
        }
        if (dir == Direction.East) {
            otherX = 0;
            otherZ = 1;
        }
        if (dir == Direction.West) {
            otherX = 0;
            otherZ = -1;
        }

        bool shouldConnect = false;

        // An off-map neighbor counts as water, so tiles on the map edge open toward the border.
        bool isValid = ValidGridPos(x + otherX, z + otherZ);
        if (!isValid) {
            shouldConnect = true;
        } else if (IsWaterTile(x + otherX, z + otherZ)) {
            shouldConnect = true;
        }
        if (shouldConnect) {
            int meshX = x * 2 + 1;
            int meshZ = z * 2 + 1;

            // Center (2x+1) plus a ±1 step gives the vertex midway between this tile's center and
            // the neighbor's center.
            SetVert(meshX + otherX, meshZ + otherZ, -1);
        }
    }

    /// <summary>
    /// Valid vertex coordinates run 0 through 2*size inclusive, which is (2*size+1) vertices per
    /// axis.
    /// </summary>
    bool VertOutOfBounds(int gridX, int gridZ) {
        return (gridX < 0 || gridX > xSize * 2 || gridZ < 0 || gridZ > zSize*2);
    }

    /// <summary>
    /// Off-map positions count as water. Otherwise a tile is water when its center vertex is at -.5
    /// or below.
    /// </summary>
    public bool IsWaterTile(int x, int z) {
        if (!ValidGridPos(x, z)) return true;
        int meshX = x * 2 + 1, meshZ = z * 2 + 1;
        return GetVertY(meshX, meshZ) <= -.5f;
    }

    bool ValidGridPos(int x, int z) {
        return (x >= 0 && x < xSize && z >= 0 && z < zSize);
    }

    /// <summary>
    /// Sets a tile's center to height and carries that height to the edge and corner vertices that
    /// border water, moats or the map edge, leaving vertices shared with land neighbors untouched.
    /// </summary>
    public void SetTileHeight(Cell cell, float height) {
        int meshX = (int)cell.Position.x * 2 + 1;
        int meshZ = (int)cell.Position.z * 2 + 1;

        // scratchCells[0..7] are read below as N, NE, E, SE, S, SW, W, NW; a null entry counts as
        // open.
        World.inst.GetNeighborCellsExtended(cell, ref scratchCells);

        Func<Cell, bool> fn = delegate (Cell c) {
            return c == null || c.Type == ResourceType.Water || c.BottomStructureIs<Moat>();
        };

        bool north = fn(scratchCells[0]);
        bool ne = fn(scratchCells[1]);
        bool east = fn(scratchCells[2]);
        bool se = fn(scratchCells[3]);
        bool south = fn(scratchCells[4]);
        bool sw = fn(scratchCells[5]);
        bool west = fn(scratchCells[6]);
        bool nw = fn(scratchCells[7]);


        // The center is always set. Each edge vertex follows one neighbor flag, and each corner
        // needs its two edge flags and the diagonal: (meshX+1, meshZ+1) needs north, ne and east.
        SetVert(meshX, meshZ, height);

        if (north)
            SetVert(meshX + 1, meshZ, height);
        if (north && ne && east)
            SetVert(meshX + 1, meshZ + 1, height);
        if (east)
            SetVert(meshX, meshZ + 1, height);
        if (east && se && south)
            SetVert(meshX - 1, meshZ + 1, height);
        if (south)
            SetVert(meshX - 1, meshZ, height);
        if (south && sw && west)
            SetVert(meshX - 1, meshZ - 1, height);
        if (west)
            SetVert(meshX, meshZ - 1, height);
        if (west && nw && north)
            SetVert(meshX + 1, meshZ - 1, height);

    }

    public float GetTileHeight(Cell cell) {
        int meshX = (int) cell.Position.x * 2 + 1;
        int meshZ = (int) cell.Position.z * 2 + 1;

        return GetVertY(meshX, meshZ);
    }

    /// <summary>
    /// Writes the height into every chunk that shares the vertex, keeping chunk seams matched.
    /// </summary>
    public void SetVert(int meshX, int meshZ, float y) {
        var sels = GetChunksAffectedAt(meshX, meshZ);
        try {
            foreach (var selection in sels) {
                selection.SelectedChunk.SetVert(selection.LocalX, selection.LocalZ, y);
            }
        }
        catch (ChunkException ex) {
            // Adds the map size to the exception data before rethrowing; CreateWater, AddShape and
            // AddNoise catch it and pass it to HandleException.
            ex.args.Add("totalX", xSize);
            ex.args.Add("totalZ", zSize);
            throw ex;
        }
    }

    public float GetVertY(int meshX, int meshZ) {
        // Any chunk holding a shared vertex has the same value, so the first match is enough.
        // First() throws when no chunk holds the vertex.
        var sel = GetChunksAffectedAt(meshX, meshZ).First();
        return sel.SelectedChunk.GetVertY(sel.LocalX, sel.LocalZ);
    }

    /// <summary>
    /// Logs a warning that shows the call chain in nested form plus all key/value data gathered on
    /// the exception.
    /// </summary>
    void HandleException(ChunkException ex) {
        StackTrace st = new StackTrace(ex);

        string methodPath = string.Empty;
        // Frames are reversed so the outermost caller comes first; each later name is added after
        // a "(".
        foreach (StackFrame frame in st.GetFrames().Reverse()) {
            if (methodPath.Length > 0) {
                methodPath += "(";
            }
            methodPath += frame.GetMethod().Name;
        }
        // One ")" is added for each frame.
        foreach (StackFrame frame in st.GetFrames()) {
            methodPath += ")";
        }

        // Adds chunk size to the data, so the log holds the map size from SetVert and the chunk
        // size together.
        ex.args.Add("chunkSize", chunkSize);
        string exInfo = "[";
        foreach (var pair in ex.args) {
            if (exInfo.Length > 1) {
                exInfo += ", ";
            }
            exInfo += pair.Key + ": " + pair.Value;
        }
        exInfo += "]";
        Debug.LogWarning("TerrainChunk Logic Error. " + methodPath + exInfo);
    }
}
