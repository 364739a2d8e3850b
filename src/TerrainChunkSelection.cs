/*
 * Records a chunk, its index and a tile position inside it; a null chunk marks an invalid
 * selection.
 */
using UnityEngine;

public class TerrainChunkSelection
{
    int index;
    TerrainChunk chunk;

    int localX, localZ;

    public TerrainChunkSelection(int index, TerrainChunk chunk, int localX, int localZ)
    {
        this.index = index;
        this.chunk = chunk;
        this.localX = localX;
        this.localZ = localZ;
    }

    public bool IsValid { get { return chunk != null; } }
    public int Index { get { return index; } }
    
    /// <summary>
    /// Reading an invalid selection logs an error and returns null or 0 instead of throwing.
    /// </summary>
    public TerrainChunk SelectedChunk { get { if (IsValid) { return chunk; } else { Debug.LogError("Accessing Invalid Chunk Selection"); return null; } } }
    public int LocalZ { get { if (IsValid) { return localZ; } else { Debug.LogError("Accessing Invalid Chunk Selection"); return 0; } } }
    public int LocalX { get { if (IsValid) { return localX; } else { Debug.LogError("Accessing Invalid Chunk Selection"); return 0; } } }
}
