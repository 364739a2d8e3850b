/*
 * Holds one map tile: its terrain, its trees, its stacks of structures and the flags and costs
 * that road and path code read and write. Trees are kept as pool indexes in a slot array that
 * grows when full, with TreeAmount as the count of used slots. A cell can be marked busy by one
 * owner at a time and can carry extra objects looked up by type. Structure queries mostly read the
 * bottom of the main stack. Saving reads the type recorded by StorePostGenerationType, so that
 * call has to come after generation or the field's default is saved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One grid tile. OccupyingStructure is the stack of main structures from bottom to top;
/// SubStructure holds those that need nothing below them (piers, moats).
/// </summary>
public class Cell : IEmployer
{
    public readonly int x;
    public readonly int z;
    public Vector3 Center;
    public Vector3 Position;
    public Cell[] Neighbors = new Cell[0];
    public ResourceType Type;
    /// <summary>
    /// Set only by StorePostGenerationType; CellSaveData saves this, not Type.
    /// </summary>
    ResourceType postGenerationType;
    /// <summary>
    /// 0 barren, 1 normal, 2 fertile.
    /// </summary>
    public int fertile = 1;

    public int TreeAmount;
    /// <summary>
    /// Tree pool indexes, -1 for a free slot.
    /// </summary>
    public int[] TreeIds = new int[] { -1, -1, -1, -1 };

    public List<Building> OccupyingStructure = new List<Building>();
    public List<Building> SubStructure = new List<Building>();
    public List<GameObject> Models = new List<GameObject>();

    public object busyObj;
    List<object> associatedData = new List<object>();

    public int RoadCoverage;
    public int RoadConnectCoverage;
    public bool buildingAccess;
    public bool pathBlockedForVikings;
    public bool pathBlockedForVillagers;
    public int villagerFootPathCost;
    public int ogreFootPathCost;

    public Cell(int x, int z)
    {
        this.x = x;
        this.z = z;
    }

    public bool Busy
    {
        get { return busyObj != null; }
    }

    /// <summary>
    /// Overwrites any current owner without a check, so a second owner takes over and the first can
    /// no longer free the cell.
    /// </summary>
    public void AddBusy(object owner)
    {
        busyObj = owner;
    }

    /// <summary>
    /// Only the owner that made the cell busy frees it.
    /// </summary>
    public void RemoveBusy(object owner)
    {
        if (busyObj == owner)
        {
            busyObj = null;
        }
    }

    /// <summary>
    /// Scans in insertion order and returns the first entry of type T. For a value-type T, an
    /// absent entry and a zero value look the same.
    /// </summary>
    public T GetAssociatedData<T>()
    {
        for (int i = 0; i < associatedData.Count; i++)
        {
            if (associatedData[i] is T)
            {
                return (T)associatedData[i];
            }
        }
        return default(T);
    }

    public void AddAssociatedData(object data)
    {
        // Contains stops the same object being added twice, but two objects of one type can both
        // be stored; the earlier one wins in GetAssociatedData.
        if (!associatedData.Contains(data))
        {
            associatedData.Add(data);
        }
    }

    public void RemoveAssociatedData(object data)
    {
        associatedData.Remove(data);
    }

    public void AddTreeId(int id)
    {
        // Reuses the first free slot. When all slots are used, the array doubles: with four slots
        // full, i is 4, the array grows to 8 and the id goes to slot 4.
        int i = Array.IndexOf(TreeIds, -1);
        if (i < 0)
        {
            i = TreeIds.Length;
            Array.Resize(ref TreeIds, i * 2);
            // Array.Resize fills new slots with 0, which would read as tree index 0, so they are
            // reset to the free marker.
            for (int j = i; j < TreeIds.Length; j++)
            {
                TreeIds[j] = -1;
            }
        }
        TreeIds[i] = id;
        // Nothing checks for duplicates, so the same id added twice fills two slots and counts
        // twice.
        TreeAmount++;
    }

    public void RemoveTreeId(int id)
    {
        // Frees only the first slot holding the id; an id not present leaves the slots and
        // TreeAmount unchanged.
        int i = Array.IndexOf(TreeIds, id);
        if (i >= 0)
        {
            TreeIds[i] = -1;
            TreeAmount--;
        }
    }

    /// <summary>
    /// Renames an index in place without changing TreeAmount; an absent old index is ignored.
    /// </summary>
    public void ReplaceTreeIdx(int oldIdx, int newIdx)
    {
        int i = Array.IndexOf(TreeIds, oldIdx);
        if (i >= 0)
        {
            TreeIds[i] = newIdx;
        }
    }

    /// <summary>
    /// The first used tree slot, or -1.
    /// </summary>
    public int FirstTree()
    {
        for (int i = 0; i < TreeIds.Length; i++)
        {
            if (TreeIds[i] != -1)
            {
                return TreeIds[i];
            }
        }
        return -1;
    }

    public void StorePostGenerationType()
    {
        postGenerationType = Type;
    }

    /// <summary>
    /// The lowest main structure, else the lowest sub structure; the cell's structure for the
    /// name and category tests.
    /// </summary>
    public Building BottomStructure
    {
        get
        {
            if (OccupyingStructure.Count > 0)
            {
                return OccupyingStructure[0];
            }
            return SubStructure.Count > 0 ? SubStructure[0] : null;
        }
    }

    /// <summary>
    /// Reads only the main stack; TopMostStructure falls back to the sub stack when the main stack
    /// is empty.
    /// </summary>
    public Building TopStructure
    {
        get { return OccupyingStructure.Count > 0 ? OccupyingStructure[OccupyingStructure.Count - 1] : null; }
    }

    public Building TopSubStructure
    {
        get { return SubStructure.Count > 0 ? SubStructure[SubStructure.Count - 1] : null; }
    }

    public Building TopMostStructure
    {
        get { return TopStructure != null ? TopStructure : TopSubStructure; }
    }

    public bool BottomStructureIs<T>()
    {
        Building b = BottomStructure;
        return b != null && b.GetComponent<T>() != null;
    }

    public bool TopStructureIs<T>()
    {
        Building b = TopStructure;
        return b != null && b.GetComponent<T>() != null;
    }

    public bool StructureCompareUniqueName(string name)
    {
        Building b = BottomStructure;
        return b != null && b.UniqueName == name;
    }

    public bool StructureCompareUniqueNameAll(string name)
    {
        // Searches every structure in both stacks, unlike StructureCompareUniqueName, which checks
        // only BottomStructure.
        return OccupyingStructure.Exists(b => b.UniqueName == name) || SubStructure.Exists(b => b.UniqueName == name);
    }

    public bool StructureCompareCategory(string category)
    {
        Building b = BottomStructure;
        return b != null && b.CategoryName == category;
    }

    /// <summary>
    /// 0 when the cell is empty.
    /// </summary>
    public int StructureGetUniqueNameHash()
    {
        Building b = BottomStructure;
        return b != null ? b.uniqueNameHash : 0;
    }

    public int StructureGetCategoryHash()
    {
        Building b = BottomStructure;
        return b != null ? b.categoryHash : 0;
    }

    /// <summary>
    /// Sums the main stack only, so sub structures add no height: heights 1 and 2 give 3.
    /// </summary>
    public int CurrentStackHeight()
    {
        int height = 0;
        for (int i = 0; i < OccupyingStructure.Count; i++)
        {
            height += OccupyingStructure[i].StackHeight;
        }
        return height;
    }

    #region IEmployer, for clear-cut jobs
    /// <summary>
    /// As an employer the cell is always open, needs no skill and sends its worker to Center.
    /// </summary>
    public Vector3 GetPositionForPerson(Villager p)
    {
        return Center;
    }

    public bool IsOpen()
    {
        return true;
    }

    public void OnAssigned(Villager p)
    {
        p.SetWorkPosition(Center);
    }

    public string GetUsedSkill()
    {
        return "";
    }
    #endregion

    /// <summary>
    /// Saves the terrain as generated, so changes made by buildings (a moat's water) are not
    /// saved as terrain.
    /// </summary>
    [Serializable]
    public class CellSaveData
    {
        public ResourceType type;
        public int amount;
        public int fertile;

        public CellSaveData(Cell cell)
        {
            type = cell.postGenerationType;
            amount = cell.TreeAmount;
            fertile = cell.fertile;
        }
    }
}
