/*
 * Draws every tree as an instanced mesh from a fixed pool of 3 × 1023 slots. The first inUseCount
 * slots are live, and each slot owns one fixed entry in one of three matrix arrays. PlaceTree
 * fills the next free slot and records its index in the cell, while FellTree and RemoveTree
 * animate and free slots. Removal swaps the last live slot into the gap, so the live range stays
 * packed at the front. Every change to a tree's position, rotation or scale needs a following
 * UpdateMatrixFor, because Update draws only from the matrix arrays.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Assets;

public class TreeSystem : MonoBehaviour
{
    public struct TreeData
    {
        public Vector3 pos;
        public Vector3 scale;
        public Quaternion rotation;
        /// <summary>
        /// matrixList and matrixIdx are fixed when the pool is created and never move with the
        /// data, so slot n always writes matrices[n / 1023][n % 1023].
        /// </summary>
        public int matrixList;
        public int matrixIdx;
        public Cell owner;
    }

    public static TreeSystem inst;
    public Mesh treeMesh;
    public Material material;
    List<Matrix4x4[]> matrices = new List<Matrix4x4[]>();
    internal TreeData[] treeData;
    /// <summary>
    /// Default value returned by GetTree for -1, the id that cells use for an empty tree place.
    /// </summary>
    TreeData invalidData = new TreeData();
    int inUseCount = 0;
    public MinMax yScale = new MinMax(1f, 1.5f);

    Vector3 up = new Vector3(0,1,0);
	// Use this for initialization
	void Start () 
    {
        inst = this;
	}

    internal int GetTreeCount()
    {
        return inUseCount;
    }

    internal TreeData GetTree(int idx)
    {
        if (idx == -1)
            return invalidData;

        if(idx >= inUseCount)
            Debug.LogError("Stale idx");

        return treeData[idx];
    }

    void UpdateMatrixFor(int i)
    {
        matrices[treeData[i].matrixList][treeData[i].matrixIdx] = Matrix4x4.TRS(treeData[i].pos, treeData[i].rotation, treeData[i].scale);
    }

    void TryInit()
    {
        //Initial Creation of tree matrices
        if(matrices.Count == 0)
        {
            int numMatricesToUse = 3;
            // The three arrays give 3069 slots, and MaxTrees must stay below that.
            Debug.Assert(World.inst.MaxTrees < numMatricesToUse * 1023);

            for (int i = 0; i < numMatricesToUse; ++i)
            {
                matrices.Add(new Matrix4x4[1023]); //1023 is the max allowed for instanced drawing
            }

            treeData = new TreeData[numMatricesToUse * 1023];
            int cnt = 0;
            for (int i = 0; i < numMatricesToUse; ++i)
            {
                for (int j = 0; j < 1023; ++j)
                {
                    treeData[cnt].matrixList = i;
                    treeData[cnt].matrixIdx = j;
                    treeData[cnt].pos = new Vector3(Random.Range(0f, (float)World.inst.GridWidth), 0f, Random.Range(0f, (float)World.inst.GridHeight));
                    treeData[cnt].scale = Vector3.one;
                    treeData[cnt].rotation = Quaternion.identity;
                    UpdateMatrixFor(cnt);
                    cnt++;
                }
            }
        }
    }

    public void PlaceTree(Cell cell, bool growTrees = true)
    {
        TryInit();

        if (cell.Busy)
            return;

        //Find free slot
        int freeIdx = inUseCount;
        // The next free slot is always inUseCount, because removal keeps the live slots packed at
        // the front.
        if(freeIdx == treeData.Length)
        {
            Debug.Log("所有树木在使用，不能放置");
            return;
        }

        // Tries up to 20 random spots within 0.4 of the cell centre, rejecting any within 0.4 of
        // another tree in the same cell. After the last try the spot is used even if it still
        // overlaps.
        int tries = 20;

        Vector3 targetScale = Vector3.one;
        targetScale.y += yScale.Rand();
        // Random.Range(0, 10) > 3 holds for 4 through 9, so 6 trees in 10 get 0.1–0.2 narrower and
        // the rest 0.1 wider.
        float diameter = (Random.Range(0, 10) > 3) ? Random.Range(-0.2f, -0.1f) : 0.1f;
        targetScale.x += diameter;
        targetScale.z += diameter;
        
        Vector3 pos = cell.Center;
        bool overlap = false;
        do
        {
            pos.x = cell.Center.x + Random.Range(-0.4f, 0.4f);
            pos.y = 0f;
            pos.z = cell.Center.z + Random.Range(-0.4f, 0.4f);

            overlap = false;

            for (int i = 0; i < cell.TreeIds.Length; ++i)
            {
                if (cell.TreeIds[i] == -1)
                    continue;
                if (Vector3.SqrMagnitude(GetTree(cell.TreeIds[i]).pos - pos) < 0.4f * 0.4f)
                    overlap = true;
            }

            tries--;
        }while(overlap && tries > 0);

        //Place tree
        treeData[freeIdx].pos = pos;
        bool small = false;
        // small is always false, so a = 0.75 + value / 4, which lies between 0.75 and 1.
        float a = 0.75f + Random.value / 2f * ((small) ? 1f : 0.5f);
        if (growTrees)
        {
            // The cell stays busy until the 4 s growth tweens finish, and while it is busy
            // PlaceTree and FellAllTrees skip it.
            cell.AddBusy(this);

            Sequence treeGrow = DOTween.Sequence().Join(
                    DOTween.To(x =>
                    {
                        treeData[freeIdx].scale.x = x;
                        UpdateMatrixFor(freeIdx);
                    }, 0f, a, 4f)
                ).Join(
                    DOTween.To(y =>
                    {
                        treeData[freeIdx].scale.y = y;
                        UpdateMatrixFor(freeIdx);
                    }, 0f, a, 4f)
                ).Join(
                    DOTween.To(z =>
                    {
                        treeData[freeIdx].scale.z = z;
                        UpdateMatrixFor(freeIdx);
                    }, 0f, a, 4f)
                );

            treeGrow.AppendCallback(() => { cell.RemoveBusy(this); });
        }
        else
        {
            // Without growth, the shaped target scale is multiplied by a. With growth, the running
            // tweens write each axis from 0 up to the same a, replacing the shaped scale that is
            // set below.
            targetScale *= a;
        }
        treeData[freeIdx].scale = targetScale;
        // Yaw is a random 0–35 degrees plus 0, 45 or 90, since the integer Random.Range excludes
        // 3.
        treeData[freeIdx].rotation = Quaternion.AngleAxis(Random.value * 35f + Random.Range(0,3) * 45, up);
        UpdateMatrixFor(freeIdx);
        cell.AddTreeId(freeIdx);
        treeData[freeIdx].owner = cell;
        inUseCount++;
    }

    internal void FellTree(Cell cell, int idx)
    {
        // The tree is detached from the cell at once, so the cell no longer lists it while it
        // falls. Its slot stays live until the fall ends.
        cell.RemoveTreeId(idx);
        treeData[idx].owner = null;
        // Tips the tree 90 degrees about x over 1.3 s while speeding up, then sinks it 0.6 over 6
        // s, and finally frees the slot.
        Sequence treeFall = DOTween.Sequence().Append(
                DOTween.To(x => { 
                        Vector3 r = treeData[idx].rotation.eulerAngles; 
                        r.x = x; 
                        treeData[idx].rotation = Quaternion.Euler(r); 
                        UpdateMatrixFor(idx); 
                    }, 
                    treeData[idx].rotation.eulerAngles.x, 
                    treeData[idx].rotation.eulerAngles.x + 90f, 1.3f).SetEase(Ease.InCirc)
            ).Append(
            
                DOTween.To(y => { Vector3 p = treeData[idx].pos; p.y = y; treeData[idx].pos = p; UpdateMatrixFor(idx); }, treeData[idx].pos.y, treeData[idx].pos.y - 0.6f, 6f)
            );

        treeFall.AppendCallback(() => { RemoveTree(idx); });
    }

    internal void DeleteTreesAt(Cell c)
    {
        for (int i = 0; i < c.TreeIds.Length; ++i)
        {
            if (c.TreeIds[i] != -1)
                RemoveTree(c.TreeIds[i]);
            
            c.TreeIds[i] = -1;
        }
        c.TreeAmount = 0;
    }

    void RemoveTree(int idx)
    {
        if (idx >= inUseCount)
        {
            Debug.LogError("Stale idx");
            return;
        }

        // Swap-remove: with 10 live trees, removing slot 3 copies slot 9's transform into slot 3,
        // renumbers its owner cell from 9 to 3 and leaves 9 live. Only pos, scale and rotation are
        // copied, so slot 3 keeps writing its own matrix entry.
        int lastIdx = inUseCount - 1;
        TreeData left = treeData[idx];

        treeData[idx].pos = treeData[lastIdx].pos; ;
        treeData[idx].scale = treeData[lastIdx].scale;
        treeData[idx].rotation = treeData[lastIdx].rotation;

        // This is still the removed tree's owner, so it drops its id before the owner field is
        // overwritten.
        if (treeData[idx].owner != null)
            treeData[idx].owner.RemoveTreeId(idx);

        if(treeData[lastIdx].owner != null)
            treeData[lastIdx].owner.ReplaceTreeIdx(lastIdx, idx);

        treeData[idx].owner = treeData[lastIdx].owner;
        UpdateMatrixFor(idx);

        inUseCount--;
    }

    internal void FellAllTrees(Cell cell)
    {
        if (cell == null || cell.Busy)
            return;

        for (int i = 0; i < cell.TreeIds.Length; ++i)
        {
            if (cell.TreeIds[i] != -1)
            {
                FellTree(cell, cell.TreeIds[i]);
            }
        }
    }

    internal void Reset()
    {
        inUseCount = 0;
    }
    
    // Update is called once per frame
	void Update ()
    {
        TryInit();

        material.SetFloat("_Snow", TerrainGen.inst.GetSnowFade());
        material.SetVector("_SnowColor", TerrainGen.inst.snowColor);

        if (SystemInfo.supportsInstancing) {
            for (int i = 0; i < matrices.Count; ++i)
            {
                // The number of live slots in batch i: with 1500 live trees the three batches draw
                // 1023, 477 and 0.
                int cnt = Mathf.Clamp(inUseCount - i * 1023, 0, 1023);
                Graphics.DrawMeshInstanced(treeMesh, 0, material, matrices[i], cnt);
            }
        } else {
            for (int i = 0; i < matrices.Count; ++i)
            {
                int cnt = Mathf.Clamp(inUseCount - i * 1023, 0, 1023);
                for (int j = 0; j < cnt; ++j) {
                    Graphics.DrawMesh( treeMesh, matrices[i][j], material, 0 );
                }
            }
        }
	}

    internal void ShakeTree(int idx, float duration)
    {
        // Shakes the tree's Euler angles for the given duration with strength 10, vibrato 10 and
        // randomness 90, rewriting its matrix on every step.
        Sequence treeShake = DOTween.Sequence().Append(
                DOTween.Shake(
                    () => { return treeData[idx].rotation.eulerAngles; }, 
                    x => 
                    { 
                        treeData[idx].rotation.eulerAngles = x;
                        UpdateMatrixFor(idx);
                    }, duration, 10f,10,90f, true
                     ));
    }
}
