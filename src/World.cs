/*
 * Keeps the map as a flat row-major array of Cell objects and answers every grid query the rest of
 * the game needs: cell lookup, neighbours, radius walks, diamond-shaped ring searches and path
 * requests handed to Pathfinder. Generate picks a size, Setup resets other systems and allocates
 * the cells, GenLand places water, stone, trees and terrain, and CombineStone then merges the
 * per-cell stone models into three meshes. CanPlace validates a building, PlaceInternal records it
 * in cells, Player lists and road coverage counters, and Unplace reverses that by calling
 * PlaceInternal with undo set. Update refreshes path costs and blocking flags for 300 cells per
 * frame and rebuilds rimCells when flagged. WorldSaveData packs the cells and replays them on load
 * through Setup.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Assets.Interface;
using Assets.Code;

/// <summary>
/// Single scene component reached through the static inst, which Awake assigns; static helpers such
/// as ApplyWaterPathCost and many other systems go through inst, so only one World should exist.
/// </summary>
public class World : MonoBehaviour
{
	/// <summary>
	/// Prefabs and materials used during generation: stoneModel is instantiated per rock by
	/// SetupStoneForCell, and the three stone materials decide which combined mesh a rock joins in
	/// CombineStone.
	/// </summary>
	public Villager personModel;
	public Tree treeModel;
	public GameObject stoneModel;
	/// <summary>
	/// lightStoneMaterial and darkStoneMaterial, together with uniMaterial, get their _Snow value
	/// rewritten every frame in Update.
	/// </summary>
	public Material lightStoneMaterial;
	public Material darkStoneMaterial;
    public Material ironDepositMaterial;

    public Material uniMaterial;
    public Material[] villagerColors;
    public Material[] villagerSkin;

	/// <summary>
	/// Row-major grid, index z * GridWidth + x; on a 20-wide grid cell (3, 2) is at 43. It stays
	/// null until Setup runs, which GetCellData and Update check for.
	/// </summary>
	private Cell[] cellData;
    public List<Texture2D>              screenshotTextures;
    private Timer                       screenshotTimer = new Timer(10);

	private int gridWidth, gridHeight;

	/// <summary>
	/// Random.Range on ints excludes its upper bound, so the grid size is drawn from Min to Max -
	/// 1, and equals Min when Min and Max are the same.
	/// </summary>
	public int	GridMinWidth = 20;
	public int	GridMinHeight = 20;
	public int	GridMaxWidth = 20;
	public int	GridMaxHeight = 20;

	[HideInInspector]
	public GameObject	resourceContainer;
    /// <summary>
    /// Scaled in Setup to GridWidth by GridHeight so it spans the whole map.
    /// </summary>
    public GameObject   Table;
	public TimelapseGif gifMakerTimelapse;

	public static World inst;
				/// <summary>
				/// Shared by every FindBestSuitedCell call and cleared per ring, so a priority
				/// callback must not call FindBestSuitedCell itself or it would empty the queue
				/// mid-search.
				/// </summary>
				private Priority_Queue.SimplePriorityQueue<Cell>									findQueue	= new Priority_Queue.SimplePriorityQueue<Cell>();

	/// <summary>
	/// Range for the random scale of the big rocks SetupStoneForCell creates; Stone cells ignore
	/// the range and start from bigRockSizeMax.
	/// </summary>
	public Vector3							bigRockSizeMin	= new Vector3(0.35f, 0.35f, 0.35f);
	public Vector3							bigRockSizeMax	= new Vector3(1.35f, 1.35f, 1.35f);
    /// <summary>
    /// Separate random stream for stone rolls. Setup seeds it with a fixed value and PlaceStone
    /// swaps it in and out, so stone types follow the same sequence on each new map while the
    /// global stream carries on untouched.
    /// </summary>
    private UnityEngine.Random.State       randomStoneState;

    /// <summary>
    /// Combined stone objects created on the first CombineStone call and reused afterwards; each
    /// regeneration only replaces their mesh contents.
    /// </summary>
    private GameObject                      lightStone;
    private GameObject                      darkStone;
    private GameObject                      ironStone;

    // Intended for use by non-critical tasks which need a list of all border tiles
    public Cell[]                           rimCells;
    /// <summary>
    /// Set by Setup and WorldSaveData.Unpack; the next Update rebuilds rimCells once and clears it.
    /// </summary>
    bool                                    regenRimCells   = false;

	/// <summary>
	/// Round-robin cursor into cellData for the per-frame path cost refresh in Update; it persists
	/// across frames and wraps to 0.
	/// </summary>
	int pathCostIdx = 0;

	/// <summary>
	/// Empty means no screenshot is pending; TakeScreenshot sets it and MakeScreenshot clears it
	/// after writing.
	/// </summary>
	string screenieSavePath				= "";
	
	/// <summary>
	/// Radii in cells used by PlaceInternal when adding road coverage around roads and piers.
	/// </summary>
	public int RoadBuildRadius = 2;
	public int PierBuildRadius = 1;
	/// <summary>
	/// Increased by each placement and decreased by each undo in PlaceInternal, reset to 0 by
	/// Setup. While it is 0, CanPlace skips the territory test and PlaceInternal teleports homeless
	/// villagers to the new building.
	/// </summary>
	public int BuildingCount = 0;
	
	/// <summary>
	/// Updated only for real placements, not for undo.
	/// </summary>
	public float timeLastPlaced			= -999f;

    private TreeGrowth treeGrowth;
	
#region Work Methods
	
	/// <summary>
	/// Floors x and z and keeps y: (3.7, y, -0.2) becomes (3, y, -1).
	/// </summary>
	public Vector3 SnapToGrid2D(Vector3 pos){
		float x = Mathf.Floor(pos.x);
		float y = pos.y;
		float z = Mathf.Floor(pos.z);
		return new Vector3 (x, y, z);
	}
	
	/// <summary>
	/// Rounds to the nearest cell corner, so (3.4, y, 3.6) becomes (3, y, 4); PlaceInternal uses
	/// this, while ToGridCoord floors.
	/// </summary>
	public Vector3 SnapToGrid2DR(Vector3 pos) {  // round
		float x = Mathf.Round (pos.x);
		float y = pos.y;
		float z = Mathf.Round (pos.z);
		return new Vector3 (x, y, z);
	}

    /// <summary>
    /// Returns the live array, so changes made through it affect the world.
    /// </summary>
    public Cell[] GetCellsData() {
		return cellData;
	}

    public int ScreenshotWidth                                     { get { return 800; } }
    /// <summary>
    /// Integer arithmetic: 800 / 4 = 200, times 3 gives 600, a 4:3 capture.
    /// </summary>
    public int ScreenshotHeight                                    { get { return ScreenshotWidth / 4 * 3; } }
    public int GridWidth                                           { get{ return gridWidth;} }
    public int GridHeight                                          { get{ return gridHeight;} }
	
	/// <summary>
	/// Half the grid size in world units, e.g. (10, 0, 10) for a 20 by 20 map.
	/// </summary>
	public Vector3 GridCenter() {
		return new Vector3(GridWidth / 2f, 0f, GridHeight / 2f);
	}

    /// <summary>
    /// Floors, so -0.3 gives -1; GetCellData(Vector3) truncates instead and would give 0 for the
    /// same value.
    /// </summary>
    public void ToGridCoord(Vector3 worldPos, out int x, out int z) {
        var snapped = SnapToGrid2D(worldPos);
        x = (int)snapped.x;
        z = (int)snapped.z;
    }
	
    /// <summary>
    /// No bounds or null check; only for indices already known to lie inside cellData.
    /// </summary>
    public Cell GetCellDataUnsafe(int i) {
        return cellData[i];
    }

	/// <summary>
	/// The index is computed first but used only after both coordinates pass the range checks, so
	/// (GridWidth, 0) is rejected even though its flat index would be inside the array. Returns
	/// null before Setup or off the grid.
	/// </summary>
	public Cell GetCellData(int x, int z) {
        int i	= z * GridWidth + x;
        return (cellData != null && x >= 0 && x < GridWidth && z >= 0 && z < GridHeight) ? cellData[i] : null;
	}

    /// <summary>
    /// Same row-major index as GetCellData without any checks; callers must clamp x and z first, as
    /// GetNonBusyTreeCellInRadius does.
    /// </summary>
    public Cell GetCellDataUnsafe(int x, int z) {
        int i   = z * GridWidth + x;
        return cellData[i];
    }
	
    /// <summary>
    /// Casts truncate toward zero, so coordinates between -1 and 0 map to row or column 0 instead
    /// of returning null.
    /// </summary>
    public Cell GetCellData(Vector3 worldPos) {
        return GetCellData((int)worldPos.x, (int)worldPos.z);
	}
	
	/// <summary>
	/// Compares against the integer half size with a strict &gt;, so on a 20-wide map x = 10 still
	/// counts as the low side. Returns 0 for high x and low z, 1 for low x and low z, 2 for low x
	/// and high z, 3 for high x and high z.
	/// </summary>
	public int GetQuadrant(Vector3 pos) {
		if (pos.z > GridHeight/2) {
			if (pos.x > GridWidth/2) {
				return 3;
			} else {
				return 2;
			}
		} else {
			if (pos.x > GridWidth/2) {
				return 0;
			} else {
				return 1;
			}
		}
	}

	/// <summary>
	/// Scans the 3 by 3 block including the centre cell itself; off-grid cells are skipped and the
	/// loop never exits early.
	/// </summary>
	public bool IsResourceAdjacent(int x, int z, ResourceType Type) {
		bool result = false;
		for (int i = x - 1; i < x-1+3; i++) {
			for (int j = z - 1; j < z-1+3; j++) {
				Cell CheckCell = GetCellData(i, j);
				if (CheckCell!=null)
					result |= CheckCell.Type == Type;
			}
		}
		return result;
	}

	public bool IsResourceAdjacentCardinal(int x, int z, ResourceType Type) {
		return GetCardinalAdjacentResource(x, z, Type) != null;
	}

	/// <summary>
	/// Checks +x, -x, +z, -z in that order and returns the first match, so with stone on both sides
	/// the +x cell wins.
	/// </summary>
	public Cell GetCardinalAdjacentResource(int x, int z, ResourceType T) {
		Cell resCell = GetCellData(x+1, z ); if (resCell != null && resCell.Type == T) return resCell;
		resCell = GetCellData(x-1, z ); if (resCell != null && resCell.Type == T) return resCell;
		resCell = GetCellData(x, z+1 ); if (resCell != null && resCell.Type == T) return resCell;
		resCell = GetCellData(x, z-1 ); if (resCell != null && resCell.Type == T) return resCell;
		return null;
	}

    /// <summary>
    /// Clears results, then scans the square of half-width (int)r around the truncated position,
    /// clamped to the grid. A cell is kept when it is not Busy, has trees, and at least one of its
    /// corners lies within r according to TileTouchingRadius.
    /// </summary>
    public void GetNonBusyTreeCellInRadius(Vector3 s, float r, ref List<Cell> results) {
        results.Clear();
        int sx = (int)s.x;
        int sz = (int)s.z;
        int ir = (int)r;
        int r2 = ir * ir;

        int cellXmin = Mathf.Max(sx - ir, 0);
        int cellZmin = Mathf.Max(sz - ir, 0);
        int cellXmax = Mathf.Min(sx + ir, World.inst.GridWidth - 1);
        int cellZmax = Mathf.Min(sz + ir, World.inst.GridHeight - 1);

        for (var x = cellXmin; x <= cellXmax; ++x) {
            for (var z = cellZmin; z <= cellZmax; ++z) {
                Cell cell = GetCellDataUnsafe(x, z);
                if (cell.Busy)
                    continue;
                if (cell.TreeAmount > 0 && TileTouchingRadius(cell, s, r)) {
                    results.Add(cell);
                }
            }
        }
    }

	/// <summary>
	/// Walks the cell's structure stack from the start: true when the stack is empty or b is
	/// reached before any unbuilt structure, false if an unbuilt one comes first or b is absent.
	/// With [built road, b] it returns true; with [unbuilt wall, b] it returns false.
	/// </summary>
	public bool BuildingBelowIsBuilt(Building b) {
		Cell c = b.GetCell();
		if (c.OccupyingStructure.Count == 0) {
			return true;
		}

		foreach (Building b2 in c.OccupyingStructure) {
			if (b2 == b) {
				return true;
			}
			if (!b2.IsBuilt()) {
				return false;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Fills slots 0 to 3 with +x, +z, -x, -z; off-grid neighbours become null, and the array must
	/// hold at least four entries.
	/// </summary>
	public void GetNeighborCells(Cell cell, ref Cell[] array) {
		array[0] = GetCellData(cell.x + 1, cell.z);
		array[1] = GetCellData(cell.x, cell.z + 1);
		array[2] = GetCellData(cell.x - 1, cell.z);
		array[3] = GetCellData(cell.x, cell.z - 1);
	}
	
    /// <summary>
    /// Allocates a new four-slot array per call; the ref overload avoids the allocation in loops.
    /// </summary>
    public Cell[] GetNeighborCells(Vector3 pos) {
        return GetNeighborCells(GetCellData(pos));
	}

    public Cell[] GetNeighborCells(Cell cell) {
		var result = new Cell[4];
        GetNeighborCells(cell, ref result);
		return result;
	}

	/// <summary>
	/// Fills eight slots counter-clockwise from +x, diagonals included, with null for off-grid
	/// cells.
	/// </summary>
	public void GetNeighborCellsExtended(Cell cell, ref Cell[] cells) {
		cells[0] = GetCellData(cell.x + 1, cell.z);
		cells[1] = GetCellData(cell.x + 1, cell.z + 1);
		cells[2] = GetCellData(cell.x, cell.z + 1);
		cells[3] = GetCellData(cell.x - 1, cell.z + 1);
		cells[4] = GetCellData(cell.x - 1, cell.z);
		cells[5] = GetCellData(cell.x - 1, cell.z - 1);
		cells[6] = GetCellData(cell.x, cell.z - 1);
		cells[7] = GetCellData(cell.x + 1, cell.z - 1);
	}

	public Cell[] GetNeighborCellsExtended(Cell cell) {
		var result = new Cell[8];
		GetNeighborCellsExtended(cell, ref result);
		return result;
	}
	
    /// <summary>
    /// Scans the clamped square, then keeps only cells whose squared distance is within radius
    /// squared and whose bottom structure is a built T. With radius 2, an offset of (2, 1) gives 5
    /// &gt; 4 and is ignored.
    /// </summary>
    public bool IsBuildingInRadius<T>(int x, int z, int radius) {
		int cellXmin	= Mathf.Max(0, x - radius);
		int cellZmin	= Mathf.Max(0, z - radius);
		int cellXmax	= Mathf.Min(x + radius, GridWidth - 1);
		int cellZmax	= Mathf.Min(z + radius, GridHeight - 1);

		for(int i = cellXmin; i <= cellXmax; i++)
			for(int j = cellZmin; j <= cellZmax; j++) {
				Cell cell = GetCellData(i, j);
				if (cell.BottomStructureIs<T>() && cell.BottomStructure.GetComponent<Building>().IsBuilt()) {     
					int r2 = (x - i) * (x - i) + (z - j) * (z - j);
					if(r2 <= radius * radius)
                        return true;
				}
			}
		return false;
	}

    /// <summary>
    /// Bottom structure of the cell, or null when the cell is off the grid.
    /// </summary>
    public Building GetBuildingAt(int x, int z) {
        Cell c = GetCellData(x, z);
        return c != null ? c.BottomStructure : null;
    }

    // Returns first cell in given radius from origin which match given predicate. Searches in circle around from inside out.
    public Cell FindMatchingSurroundingCell(Cell origin, bool testOrigin, int maxRadius, Predicate<Cell> match) {
        // A null origin returns null; with testOrigin the origin is tried before any ring.
        if (origin == null)  return null;

        if (testOrigin && match(origin))  return origin;

        // Walk around origin in circle
        if (maxRadius > 100)    maxRadius = 100;

        // Each ring visits the 4r cells whose |dx| + |dz| equals r, stepping diagonally from (0,
        // -r) around and ending back on it; r = 1 checks (1,0), (0,1), (-1,0), (0,-1). Radii above
        // 100 are cut to 100 first, and the first match in the nearest ring is returned.
        for (int r = 1; r <= maxRadius; ++r) {
            int dx = 0;
            int dz = -r;
            do {
                bool iLoIndex = (dx >= 0 && !(dx == 0 && dz > 0));
                bool iHiIndex = (dz < 0 || (dz == 0 && dx < 0));
                dx += iHiIndex ? 1 : -1;
                dz += iLoIndex ? 1 : -1;

                Cell c = GetCellData(origin.Center + new Vector3(dx, 0, dz));
                if (c != null && match(c))  return c;
            } while (dx != 0 || dz != -r);
        }

        return null;
    }

    /// <summary>
    /// Vector overload: off-grid positions return null without searching.
    /// </summary>
    public Cell FindMatchingSurroundingCell(Vector3 origin, bool testOrigin, int maxRadius, Predicate<Cell> match) {
        var cell = GetCellData(origin);

        return cell == null ? null : FindMatchingSurroundingCell(cell, testOrigin, maxRadius, match);
    }

    /// <summary>
    /// Callback for FindBestSuitedCell: a value of 0 or less rejects a cell, a positive value ranks
    /// it.
    /// </summary>
    public delegate float PredicatePriority<T>(T data);

    public delegate List<Cell> PathingFunction(Cell start, Cell end);

    /// <summary>
    /// Uses the same diamond rings as FindMatchingSurroundingCell but collects every
    /// positive-priority cell of a ring in findQueue, then returns the smallest priority, since
    /// SimplePriorityQueue dequeues its lowest value first. With testOrigin, any positive priority
    /// on the origin wins at once, and maxRadius is not capped here.
    /// </summary>
    public Cell FindBestSuitedCell(Cell origin, bool testOrigin, int maxRadius, PredicatePriority<Cell> priorityMatch) {
        if (origin == null)  return null;

        if (testOrigin) {
            float priority = priorityMatch(origin);
            if (priority > 0)
                return origin;
        }

        // Walk around origin in circle
        for (int r = 1; r <= maxRadius; ++r) {
            // Cleared per ring so candidates from different rings never compete.
            findQueue.Clear();

            int dx = 0;
            int dz = -r;
            do {
                bool iLoIndex = (dx >= 0 && !(dx == 0 && dz > 0));
                bool iHiIndex = (dz < 0 || (dz == 0 && dx < 0));
                dx += iHiIndex ? 1 : -1;
                dz += iLoIndex ? 1 : -1;

                Cell c = GetCellData(origin.Center + new Vector3(dx, 0, dz));
                if (c != null) {
                    float priority = priorityMatch(c);
                    if (priority > 0) {
                        findQueue.Enqueue(c, priority);
                    }
                }
            } while (dx != 0 || dz != -r);

            // The nearest ring that has any candidate decides, even if a farther ring holds a
            // lower priority.
            if (findQueue.Count > 0) {
                return findQueue.Dequeue();
            }
        }

        return null;
    }

    public Cell FindBestSuitedCell(Vector3 origin, bool testOrigin, int maxRadius, PredicatePriority<Cell> priorityMatch) {
        var cell = GetCellData(origin);

        return cell == null ? null : FindBestSuitedCell(cell, testOrigin, maxRadius, priorityMatch);
    }

    /// <summary>
    /// Vikings are blocked by any stone type and by cells where StructureCompareUniqueNameAll
    /// reports castleblock or gate.
    /// </summary>
    public static bool BlocksFootPathForVikings(Cell cell)
    {
        if (cell.Type == ResourceType.Stone || cell.Type == ResourceType.UnusableStone) {
            return true;
        } else if (cell.StructureCompareUniqueNameAll("castleblock") || cell.StructureCompareUniqueNameAll("gate")) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Caches the Viking test on the cell; GetBlocksFootPathForVikings reads only the cache, which
    /// Update refreshes round-robin, so on a 400-cell map a change can take up to two frames to
    /// appear.
    /// </summary>
    public static void ApplyBlocksFootPathForVikings(Cell c)
    {
        c.pathBlockedForVikings = BlocksFootPathForVikings(c);
    }

    public static bool GetBlocksFootPathForVikings(Cell c)
    {
        return c.pathBlockedForVikings;
    }

    /// <summary>
    /// Reads the cached flag written by ApplyBlocksFootPath during Update.
    /// </summary>
    public static bool GetBlocksFootPath(Cell cell) {
        return cell.pathBlockedForVillagers;
    }

    /// <summary>
    /// Only stone types block villagers; structures and water are handled by costs instead.
    /// </summary>
    public static void ApplyBlocksFootPath(Cell cell) {
        if (cell.Type == ResourceType.Stone || cell.Type == ResourceType.UnusableStone) {
            cell.pathBlockedForVillagers = true;
        } else {
            cell.pathBlockedForVillagers = false;
        }
    }

    /// <summary>
    /// Villager cost plus the ogre extra, which ApplyOgreFootPathCost sets to 0, so the result
    /// equals the villager cost.
    /// </summary>
    public static int GetOgreFootPathCost(Cell cell) {
        return cell.villagerFootPathCost + cell.ogreFootPathCost;
    }

    public static void ApplyOgreFootPathCost(Cell cell) {
        int cost = 0;

        cell.ogreFootPathCost = cost;
    }

    public static int GetFootPathCost(Cell cell) {
        return cell.villagerFootPathCost;
    }

    /// <summary>
    /// The first matching rule wins: path category 1, farm, orchard or townsquare 20, castleblock
    /// 500, water 250, any occupying structure 250, a pier on top of the substructures 1, otherwise
    /// 40. A road on a water cell therefore costs 1, because the path rule is checked before water.
    /// </summary>
    public static void ApplyFootPathCost(Cell cell) {

        // Really really low cost for paths
        if (cell.StructureGetCategoryHash() == pathHash) {
            cell.villagerFootPathCost = 1;
            return;
        }

        int uniqueHash = cell.StructureGetUniqueNameHash();

        if (uniqueHash == farmHash || uniqueHash == orchardHash || uniqueHash == townsquareHash) {
            cell.villagerFootPathCost = 20;
            return;
        }

        if (uniqueHash == castleblockHash) {
            cell.villagerFootPathCost = 500;
            return;
        }

        if (cell.Type == ResourceType.Water) {
            cell.villagerFootPathCost = 250;
            return;
        }

        if (cell.OccupyingStructure.Count > 0) {
            cell.villagerFootPathCost = 250;
            return;
        }

        if (cell.SubStructure.Count > 0 && cell.TopSubStructure.uniqueNameHash == pierHash) {
            cell.villagerFootPathCost = 1;
            return;
        }

        // Default cost
        cell.villagerFootPathCost = 40;
    }
	
    /// <summary>
    /// True for every non-water cell and for pier cells, so boats move only over open water.
    /// </summary>
    public static bool BlocksWaterPath(Cell cell) {
        return cell.Type != ResourceType.Water || cell.StructureGetUniqueNameHash() == pierHash;
    }

    /// <summary>
    /// Returns a cost rather than applying it: 20 when any in-grid cardinal neighbour is not water,
    /// otherwise 0, so boat routes favour open water. Off-grid neighbours do not count as land.
    /// </summary>
    public static int ApplyWaterPathCost(Cell cell) {
        Cell neighbor = inst.GetCellData(cell.x + 1, cell.z);
        if (neighbor != null && neighbor.Type != ResourceType.Water)  return 20;

        neighbor = inst.GetCellData(cell.x - 1, cell.z);
        if (neighbor != null && neighbor.Type != ResourceType.Water)  return 20;

        neighbor = inst.GetCellData(cell.x, cell.z + 1);
        if (neighbor != null && neighbor.Type != ResourceType.Water)  return 20;

        neighbor = inst.GetCellData(cell.x, cell.z - 1);
        if (neighbor != null && neighbor.Type != ResourceType.Water)  return 20;

        return 0;
    }

    /// <summary>
    /// Villager walking uses the cached villager flags and costs with diagonal moves allowed.
    /// </summary>
    public void FindFootPath (Vector3 start, Vector3 end, ref List<Vector3> path) {
        FindFootPath(start, end, ref path, GetBlocksFootPath, GetFootPathCost, true);
	}

    /// <summary>
    /// Vikings use their own blocking cache and no diagonal moves; FindOgrePathVikings differs only
    /// in using the ogre cost.
    /// </summary>
    public void FindFootPathVikings(Vector3 start, Vector3 end, ref List<Vector3> path) {
        FindFootPath(start, end, ref path, GetBlocksFootPathForVikings, GetFootPathCost, false);
    }
    
    public void FindOgrePathVikings(Vector3 start, Vector3 end, ref List<Vector3> path) {
        FindFootPath(start, end, ref path, GetBlocksFootPathForVikings, GetOgreFootPathCost, false);
    }

    /// <summary>
    /// Clears path. When both ends map to the same cell, including both off the grid where both
    /// lookups return null, path holds just end. Otherwise, after Pathfinder fills it, a first
    /// waypoint closer than 1 unit to start is dropped if more remain, and every waypoint except
    /// the last two gets a random xz offset scaled by a quarter, keeping the final approach exact;
    /// a two-point path is never offset.
    /// </summary>
    public void FindFootPath(Vector3 start, Vector3 end, ref List<Vector3> path, Pathfinder.blocksPathTest blockTest, Pathfinder.applyExtraCost costFunc, bool doDiagonal = true) {
        path.Clear();

        Cell endCell = GetCellData(end);
        Cell startCell = GetCellData(start);
        if (startCell == endCell || startCell == endCell) {
            path.Add(end);
            return;
        }

        Pathfinder.inst.FindPath(start, end, ref path, blockTest, costFunc, doDiagonal);
        
        if (path.Count == 0)  return;
        
        float distA = (start - path[0]).sqrMagnitude;
        if (distA < 1 && path.Count > 1)
            path.RemoveAt(0);

        for (int i = 0; i < path.Count - 2; ++i) {
            path[i] += UnityEngine.Random.insideUnitSphere.xz() / 4;
        }

        return;
    }

    /// <summary>
    /// Unlike the foot paths this returns a new list, or null when Pathfinder finds no route, so
    /// callers must check for null; the same-cell case returns the cell centre instead of end.
    /// </summary>
    public List<Vector3> FindBoatPath(Vector3 start, Vector3 end) {
        
        Cell endCell = GetCellData(end);
        Cell startCell = GetCellData(start);
        if (startCell == endCell) {
            return new List<Vector3>() {endCell.Center};
        }

        var route = new List<Vector3>();
        Pathfinder.inst.FindPath(start, end, ref route, BlocksWaterPath, ApplyWaterPathCost, false);

        return route.Count == 0 ? null : route;
    }

    /// <summary>
    /// Sets the singleton before other components' Start methods can use it and picks an initial
    /// random size, which Generate and Setup replace later.
    /// </summary>
    void Awake() {
        inst = this;

        gridWidth						= UnityEngine.Random.Range(GridMinWidth, GridMaxWidth);
        gridHeight						= UnityEngine.Random.Range(GridMinHeight, GridMaxHeight);
    }
    
    /// <summary>
    /// Saves the global random state, seeds it with a fixed value to capture randomStoneState, then
    /// restores it, so only the stone stream is reset. Then it clears the systems that hold per-map
    /// data, allocates fresh cells and neighbour lists, and only then generates land and resizes
    /// Weather and Pathfinder to the new dimensions.
    /// </summary>
    void Setup(int width, int height) {
        var oldState = UnityEngine.Random.state;
        
        UnityEngine.Random.InitState(12345678);
        
        randomStoneState = UnityEngine.Random.state;

        UnityEngine.Random.state = oldState;

        this.gridWidth				= width;
        this.gridWidth				= width;
        this.gridHeight				= height;

        // Removes every previously generated resource model with the old container; Unity destroys
        // it at the end of the frame.
        Destroy(resourceContainer);

        FreeResourceManager.inst.ClearOrphans();
        JobSystem.inst.RemoveCellJobs();

        GameUI.inst.AbortCursorObjPlacement(false);
        TownNameUI.inst.Reset();
        RaiderSystem.inst.Reset();
        MusicSystem.inst.Reset();
        Assets.Code.FireManager.inst.ClearFires();
        TreeSystem.inst.Reset();
        if (Player.inst)
           Player.inst.Buildings.Clear();

        if (KingdomLog.inst) {
            KingdomLog.inst.Reset();
        }

        resourceContainer 			= new GameObject();
        resourceContainer.name		= "Generated Resources";
        
        // Every cell is created anew, so nothing from the previous map survives in cell state.
        cellData					= new Cell[GridWidth * GridHeight];

        for(int x = 0; x < GridWidth; x++)
            for(int z = 0; z < GridHeight; z++) {
                int index = z * GridWidth + x;
                cellData[index]						= new Cell(x, z);
                cellData[index].Center		        = new Vector3(x + 0.5f, 0f, z + 0.5f);
                cellData[index].Position			= new Vector3(x, 0f, z);
            }

        // Second pass, because neighbours must already exist: each cell stores only its in-grid
        // cardinal neighbours in +x, +z, -x, -z order, giving corners 2, edges 3 and interior
        // cells 4.
        for(int x = 0; x < GridWidth; x++)
            for(int z = 0; z < GridHeight; z++) {
                int index = z * GridWidth + x;
                var cells = new List<Cell>();

                var cell = inst.GetCellData(x + 1, z);
                if (cell != null) {
                    cells.Add(cell);
                }

                cell = inst.GetCellData(x, z + 1);
                if (cell != null) {
                    cells.Add(cell);
                }

                cell = inst.GetCellData(x - 1, z);
                if (cell != null) {
                    cells.Add(cell);
                }

                cell = inst.GetCellData(x, z - 1);
                if (cell != null) {
                    cells.Add(cell);
                }

                cellData[index].Neighbors = cells.ToArray();
            }

        // Rim cells are rebuilt lazily on the next Update rather than here.
        regenRimCells = true;
        TerrainGen.inst.GenerateLand(GridWidth, GridHeight);
        
        Table.transform.localScale	        = new Vector3(GridWidth, 1, GridHeight);
        
        if (GameUI.inst)
           GameUI.inst.Reset();
           
        Weather.inst.Resize();
        Pathfinder.inst.InitGrid(GridWidth, GridHeight);

        if (DragonSpawn.inst)
            DragonSpawn.inst.Reset();

        BuildingCount = 0;
    }
    
    /// <summary>
    /// MaxTrees reads this component, so it only works after Start has run.
    /// </summary>
    void Start() {
        treeGrowth = this.GetComponent<TreeGrowth>();
    }
    
    internal int MaxTrees {
        get { return treeGrowth.MaxTreesOnMap; }
    }
    
    /// <summary>
    /// Order matters: the Player is reset and recreated around the new size, Setup builds the empty
    /// grid, GenLand fills it, each cell's generated type is stored, and CombineStone runs last
    /// because it consumes the models PlaceStone created.
    /// </summary>
    public void Generate() {
        if (Player.inst)
           Player.inst.Reset();

        gridWidth	= UnityEngine.Random.Range(GridMinWidth, GridMaxWidth);
        gridHeight	= UnityEngine.Random.Range(GridMinHeight, GridMaxHeight);
        
        if (Player.inst)
           Player.inst.Create();

        Setup(gridWidth, gridHeight);
        GenLand();

        foreach (var cell in cellData) {
            cell.StorePostGenerationType();
        }

        CombineStone();
    }

    /// <summary>
    /// Collects the mesh and world matrix of every model on stone, unusable stone and iron cells,
    /// sorts them by the name of their material into light, iron and dark lists, destroys the
    /// individual models, and writes each list into one shared object with the matching material.
    /// Because the matrices are local-to-world, the combined vertices are in world space, so the
    /// three objects must stay at the origin.
    /// </summary>
    void CombineStone() {
        var lightCis = new List<CombineInstance>();
        var darkCis = new List<CombineInstance>();
        var ironCis = new List<CombineInstance>();

        for(int x = 0; x < GridWidth; x ++) {
			for(int z = 0; z < GridHeight; z ++) {
                Cell cell = GetCellData(x, z);
                if (cell.Type == ResourceType.Stone || cell.Type == ResourceType.UnusableStone || cell.Type == ResourceType.IronDeposit) {
                    for (int i = 0; i < cell.Models.Count; ++i) {
                        var ci = new CombineInstance();

                        MeshFilter f = cell.Models[i].GetComponentInChildren<MeshFilter>();
                        ci.mesh = f.sharedMesh;
                        ci.transform = f.gameObject.transform.localToWorldMatrix;

                        MeshRenderer mr = cell.Models[i].GetComponentInChildren<MeshRenderer>();
                        // Matching with Contains still works when Unity renames an instanced
                        // material with an (Instance) suffix; names matching neither marker go to
                        // the dark list.
                        if (mr.material.name.Contains("Light"))
                            lightCis.Add(ci);
                        else if (mr.material.name.Contains("铁"))
                            ironCis.Add(ci);
                        else
                            darkCis.Add(ci);

                        // Destroys the model's parent object, so the rock is now visible only
                        // through the combined mesh.
                        Destroy(f.gameObject.transform.parent.gameObject);
                    }
                }
            }
        }

        if (!lightStone) {
            // Why do we not just use a precombined mesh as a prefab?
            lightStone = GameObject.CreatePrimitive(PrimitiveType.Cube);
        }

        // CombineMeshes replaces the primitive's cube geometry with the combined rocks.
        lightStone.GetComponent<MeshFilter>().mesh.CombineMeshes(lightCis.ToArray());
        lightStone.GetComponent<MeshRenderer>().material = lightStoneMaterial;

        if (!darkStone) {
            darkStone = GameObject.CreatePrimitive(PrimitiveType.Cube);
        }
        darkStone.GetComponent<MeshFilter>().mesh.CombineMeshes(darkCis.ToArray());
        darkStone.GetComponent<MeshRenderer>().material = darkStoneMaterial;

        if (!ironStone) {
            // Why do we not just use a precombined mesh as a prefab?
            ironStone = GameObject.CreatePrimitive(PrimitiveType.Cube);
        }

        ironStone.GetComponent<MeshFilter>().mesh.CombineMeshes(ironCis.ToArray());
        ironStone.GetComponent<MeshRenderer>().material = ironDepositMaterial;
    }


    /// <summary>
    /// Both delegate to LoadSave with an empty name.
    /// </summary>
    public void Save() {
		LoadSave.Save ("");
	}
	
	public void Load() {
		LoadSave.Load ("");
	}
	
    /// <summary>
    /// The centre always gets stone and each cardinal neighbour gets stone with a 70 in 100 chance;
    /// these chance rolls use the global stream, while PlaceStone draws the stone type from its own
    /// stream.
    /// </summary>
    void PlaceStoneClump(int x, int z) {
        PlaceStone(x, z);

        if (UnityEngine.Random.Range(0, 100) < 70)
            PlaceStone(x + 1, z);

        if (UnityEngine.Random.Range(0, 100) < 70)
            PlaceStone(x - 1, z);

        if (UnityEngine.Random.Range(0, 100) < 70)
            PlaceStone(x, z + 1);

        if (UnityEngine.Random.Range(0, 100) < 70)
            PlaceStone(x, z - 1);
    } 
    
    /// <summary>
    /// Water is created first and PlaceStone only converts cells whose Type is still None. Each
    /// cell then starts a clump with a 1 in 100 chance, about four on a 20 by 20 map; terrain
    /// shaping, noise and the water texture follow once stone and trees exist.
    /// </summary>
    void GenLand() {
        TerrainGen.inst.CreateWater();
        
        int counter = 0;
        for(int x = 0; x < GridWidth; x ++) {
            for(int z = 0; z < GridHeight; z ++) {
                if (UnityEngine.Random.Range(0, 100) < 1) {
                    PlaceStoneClump(x, z);
                    counter++;
                }
            }
        }

        // Fallback for maps with two clumps or fewer: three single stones, each at least six cells
        // from every edge because the upper bound is exclusive; on a 20-wide grid x falls in 6 to
        // 13.
        if (counter <= 2) {
            for (int i = 0; i < 3; ++i) {
                // Overcome issue of dull random function
                int offset = 6;
                int xx = UnityEngine.Random.Range(offset, GridWidth - offset);
                int zz = UnityEngine.Random.Range(offset, GridHeight - offset);
                PlaceStone(xx, zz);
            }
        }

        GetComponent<TreeGrowth>().GenerateTrees();
        TerrainGen.inst.GenerateFertileTiles();
        TerrainGen.inst.AddShape();
        TerrainGen.inst.AddNoise();
        TerrainGen.inst.FinalizeChanges();
        Assets.Code.Water.inst.UpdateWaterTexture();

        WavePlacer.inst.PlaceWaves();
    }
	
    /// <summary>
    /// Creates 6 to 11 rock models for the cell. Every fourth one (i = 0, 4, 8) is a big rock
    /// placed within the inner 0.2 to 0.8 of the cell; the rest are small rocks on a circle of
    /// radius 0.55 around the centre. With 7 rocks, two are big and five small.
    /// </summary>
    void SetupStoneForCell(Cell cell) {
        int x = cell.x; 
        int z = cell.z;

        int subRocks = UnityEngine.Random.Range(6, 12);
        for (int i = 0; i < subRocks; i++) {
            GameObject mesh = (GameObject)Instantiate(stoneModel);
            mesh.transform.parent = resourceContainer.transform;

            if (i % 4 == 0) {
                Vector3 scale = new Vector3(UnityEngine.Random.Range(bigRockSizeMin.x, bigRockSizeMax.x),
                    UnityEngine.Random.Range(bigRockSizeMin.y, bigRockSizeMax.y),
                    UnityEngine.Random.Range(bigRockSizeMin.z, bigRockSizeMax.z));
                // Stone cells replace the random scale with bigRockSizeMax enlarged by up to 20%
                // in x and z and 50% in y; iron deposits become wider and flatter.
                if (cell.Type == ResourceType.Stone) {
                    scale = bigRockSizeMax;
                    scale.x *= 1f + UnityEngine.Random.value * 0.2f;
                    scale.y *= 1f + UnityEngine.Random.value * 0.5f;
                    scale.z *= 1f + UnityEngine.Random.value * 0.2f;
                } else if (cell.Type == ResourceType.IronDeposit) {
                    scale.x *= 1.3f;
                    scale.y *= 0.7f;
                    scale.z *= 1.3f;
                }
                mesh.transform.localScale = scale;
                // Raised by a quarter of its height so the rock sits partly above ground.
                mesh.transform.position = new Vector3(x + 0.2f + UnityEngine.Random.value * 0.6f, scale.y * 0.25f, z + 0.2f + UnityEngine.Random.value * 0.6f);
            } else {
                float angle = UnityEngine.Random.value * Mathf.PI * 2;
                float rx = Mathf.Sin(angle) * 0.5f * 1.1f;
                float rz = Mathf.Cos(angle) * 0.5f * 1.1f;

                mesh.transform.position = new Vector3(x * 1f + 0.5f + rz, 0f, z * 1f + 0.5f + rx);
                float tt = UnityEngine.Random.Range(0.125f, 0.5f);
                Vector3 scale = new Vector3(tt, tt, tt);
                mesh.transform.localScale = scale;
            }
            // Half the rocks are flipped 180 degrees about z; iron rocks are tilted up to 180
            // degrees, other rocks up to 15.
            float rr = UnityEngine.Random.Range(0, 100) >= 50 ? 180 : 0;
            float ll = cell.Type == ResourceType.IronDeposit ? UnityEngine.Random.value * 180 : UnityEngine.Random.value * 15;
            mesh.transform.Rotate(new Vector3(ll, UnityEngine.Random.value * 180, rr));

            // Dark is the default, which unusable stone keeps; the material chosen here later
            // decides the combined mesh in CombineStone.
            mesh.GetComponentInChildren<MeshRenderer>().material = darkStoneMaterial;

            if (cell.Type == ResourceType.Stone) {
                mesh.GetComponentInChildren<MeshRenderer>().material = lightStoneMaterial;
            } else if (cell.Type == ResourceType.IronDeposit) {
                mesh.GetComponentInChildren<MeshRenderer>().material = ironDepositMaterial;
            }

            // Models are kept on the cell so CombineStone can find them.
            cell.Models.Add(mesh);
        }
    }

    /// <summary>
    /// Off-grid cells and cells with any existing Type are ignored. Otherwise the stone stream is
    /// swapped in for the type roll and the model setup, advanced, saved back, and the global state
    /// restored. Rolls 0 to 19 give Stone (20%), 20 to 26 IronDeposit (7%), 27 to 99 UnusableStone
    /// (73%).
    /// </summary>
    void PlaceStone(int x, int z) {
        var prevRandomState = UnityEngine.Random.state;

        Cell cell = GetCellData(x, z);
        if (cell == null)  return;

        if (cell.Type == ResourceType.None) {
            UnityEngine.Random.state = randomStoneState;
            
            // Test for stone / iron
            int rnd = UnityEngine.Random.Range(0, 100);
            
            cell.Type = ResourceType.UnusableStone;
            if (rnd >= 0 && rnd < 20) {
                cell.Type = ResourceType.Stone;
            } else if (rnd >= 20 && rnd < 27) {
                cell.Type = ResourceType.IronDeposit;
            }
            
            SetupStoneForCell(cell);

            randomStoneState = UnityEngine.Random.state;
            UnityEngine.Random.state = prevRandomState;
        }
    }
	
    /// <summary>
    /// Per-frame upkeep: lazy rim rebuild, the snow value for the shared materials, and a slice of
    /// the path cost refresh.
    /// </summary>
    void Update() {
        var deltaTime = Time.deltaTime;

        // Precalc regularly
        if (regenRimCells) {
            // Border cells of the grid; a 20 by 20 map gives 4 * 20 - 4 = 76 cells.
            rimCells = GetCellsData().Where(cell => cell.Position.x == 0 || cell.Position.x == GridWidth - 1 ||
                                                    cell.Position.z == 0 || cell.Position.z == GridHeight - 1
                                            ).ToArray();

            regenRimCells = false;
        }

        float snowFade = TerrainGen.inst.GetSnowFade();

        lightStoneMaterial.SetFloat("_Snow", snowFade);
        darkStoneMaterial.SetFloat("_Snow", snowFade);
        uniMaterial.SetFloat("_Snow", snowFade);

        // Refreshes cost and blocking caches for 300 cells per frame, continuing where the last
        // frame stopped. On a 400-cell map frame one covers 0 to 299 and frame two 300 to 399 then
        // 0 to 199; the wrap check before each access also handles grids smaller than 300.
        if (cellData != null) {
            for (int idx = 0; idx < 300; ++idx) {
                if (pathCostIdx >= cellData.Length)  pathCostIdx = 0;

                var c = cellData[pathCostIdx];
                ApplyFootPathCost(c);
                ApplyOgreFootPathCost(c);
                ApplyBlocksFootPath(c);
                ApplyBlocksFootPathForVikings(c);
                ++pathCostIdx;
            }
        }
    }
    
    /// <summary>
    /// Taking the pending screenshot here captures the frame after all Update work; the developer
    /// console is hidden every frame.
    /// </summary>
    void LateUpdate() {
        if (screenieSavePath != "")
            MakeScreenshot();
        UnityEngine.Debug.developerConsoleVisible = false;
    }
    
    /// <summary>
    /// Only records the path; the file is written in the next LateUpdate, and a second call before
    /// then replaces the path.
    /// </summary>
    public void TakeScreenshot(string name) {
        screenieSavePath = name;
    }

    /// <summary>
    /// Writes an 800 by 600 PNG of the whole map, then clears the request.
    /// </summary>
    void MakeScreenshot() {
        var width = ScreenshotWidth;
        var height = ScreenshotHeight;

        SaveTexture(screenieSavePath, CaptureWorldShot(width, height));

        Debug.Log(string.Format("Took screenshot to: {0}", screenieSavePath));

        screenieSavePath = "";
    }

    /// <summary>
    /// Writes the PNG bytes to path, overwriting any existing file.
    /// </summary>
    public void SaveTexture(string path, Texture2D texture) {
        var bytes = texture.EncodeToPNG();
        System.IO.File.WriteAllBytes(path, bytes);
    }

    /// <summary>
    /// Temporarily turns off scene fog and the GlobalFog effect and moves the main camera to (-s/2,
    /// s, -s/2), where s is the larger grid side, aimed at a third of the grid; a 20 by 20 map puts
    /// it at (-10, 20, -10) looking at (6.6, 0, 6.6). Fog state and camera pose are restored
    /// afterwards.
    /// </summary>
    public Texture2D CaptureWorldShot(int width, int height) {
        var fogPrev = RenderSettings.fog;

        var prevCamPosition = Camera.main.transform.position;
        var prevCamRotation = Camera.main.transform.rotation;

        RenderSettings.fog = false;
        
        float s = GridHeight < GridWidth ? GridWidth : GridHeight;
        Camera.main.transform.position = new Vector3(-s/2, s, -s/2);
        Camera.main.transform.LookAt(new Vector3(GridWidth*0.33f, 0, GridHeight*0.33f));

        Camera.main.GetComponent<UnityStandardAssets.ImageEffects.GlobalFog>().enabled = false;
        var tex = CaptureCameraShot(width, height);
        Camera.main.GetComponent<UnityStandardAssets.ImageEffects.GlobalFog>().enabled = true;

        RenderSettings.fog = fogPrev;
        Camera.main.transform.position = prevCamPosition;
        Camera.main.transform.rotation = prevCamRotation;
        
        return tex;
    }

    /// <summary>
    /// Renders the main camera once into a temporary 24-bit-depth render texture, reads it back
    /// into a readable RGB24 texture while that target is active, then unbinds and destroys the
    /// render texture. The returned Texture2D belongs to the caller.
    /// </summary>
    public Texture2D CaptureCameraShot(int width, int height) {
        RenderTexture rt = new RenderTexture(width, height, 24);

        Camera.main.targetTexture = rt;

        var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        Camera.main.Render();
        RenderTexture.active = rt;
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply(true, false);
        
		Camera.main.targetTexture = null;
        RenderTexture.active = null;

        Destroy(rt);

        return tex;
    }

    /// <summary>
    /// Does nothing unless a placement cursor object exists; otherwise it selects the cell and
    /// moves the cursor to the cell's corner Position.
    /// </summary>
    public void ClickCell(Cell cell)
	{	
		if (GameUI.inst.CursorObj != null) 
		{
			GameUI.inst.SelectCell(cell);
			GameUI.inst.CursorObj.transform.position = GameUI.inst.GetCellSelected().Position;
		} 
	}

    /// <summary>
    /// Starts true and ANDs every tile, so one uncovered tile fails the whole footprint. Paths need
    /// RoadConnectCoverage, which only cardinal neighbours of roads receive; other buildings need
    /// the wider RoadCoverage.
    /// </summary>
    public bool IsTouchingTerritory(Building PendingObj) {
        bool touchingTerritory = true;
        PendingObj.ForEachTileInBounds((x, z, cell) => {
            if (PendingObj.CategoryName == "path") {
                touchingTerritory &= cell.RoadConnectCoverage > 0;
            } else {
                touchingTerritory &= cell.RoadCoverage > 0;
            }
        });
        return touchingTerritory;
    }

	/// <summary>
	/// The territory test is skipped for the first building and for castleblock, throneroom,
	/// chamberofwar, greathall, pier and projectiletopper. Each per-tile check overwrites
	/// validationResult, so when several fail the reason reported is the one assigned last.
	/// </summary>
	public PlacementValidationResult CanPlace(Building PendingObj) 
	{
		if (BuildingCount > 0 && PendingObj.UniqueName != "castleblock" && PendingObj.UniqueName != "throneroom") {
            if (PendingObj.UniqueName != "chamberofwar" 
                && PendingObj.UniqueName != "greathall" 
                && PendingObj.UniqueName != "pier" 
                && PendingObj.CategoryName != "projectiletopper") {
                if (!IsTouchingTerritory(PendingObj))
                    return PlacementValidationResult.OutsideOfTerritory;
            }
        }

		var validationResult = PlacementValidationResult.Valid;

        PendingObj.ForEachTileInBounds((x, z, cell) => {
			// Structure check for multi-structure cell buildings
			if (cell.OccupyingStructure.Count > 0)
			{
                // Gates may be placed over roads and roads over gate doors; any other stacking
                // onto an occupied cell is rejected.
                if ((PendingObj.UniqueName == "gate" && cell.StructureCompareUniqueName("road"))
                    || (PendingObj.UniqueName == "road" && cell.BottomStructureIs<Gate>())) {
                    // Allow gate over roads and roads over gate doors
                } else {
			        validationResult = PlacementValidationResult.ExistingStructure;
                }
			}

            // Conflicts only when both the cell and the new building involve substructures; a pier
            // may go on top of a moat.
            if (cell.SubStructure.Count > 0 && PendingObj.SubStructure) {
                // Special case - pier over moats
                if (PendingObj.UniqueName == "pier" && cell.TopSubStructure.UniqueName == "moat") {
                    // Allow piers over moats
                } else {
                    validationResult = PlacementValidationResult.ExistingStructure;
                }
            }


			if (PendingObj.CategoryName == "path")
			{
				// Road/Bridge building test
				Road road = PendingObj.GetComponent<Road>();
				// Bridges need water and plain roads need tree-free empty land; once the player
				// owns any building, each road tile must also touch existing road coverage.
				if (road.IsBridge() && cell.Type != ResourceType.Water)
				{
					validationResult = PlacementValidationResult.BridgeNotInWater;
				}
				if (!road.IsBridge() && (cell.Type != ResourceType.None || cell.TreeAmount > 0))
				{
					validationResult = PlacementValidationResult.RoadNotOnLand;
				}
                if (cell.RoadConnectCoverage <= 0 && Player.inst.Buildings.Count > 0)
                {
                    validationResult = PlacementValidationResult.RoadCoverage;
                }
			} else if (PendingObj.UniqueName == "forester") {
				// The radius scan runs once per footprint tile around the same centre, so it gives
				// the same answer each time: some tree must be in reach and no other forester may
				// be, matched by the hash of its unique name. The tile under the forester must
				// itself be bare land.
				Forester fPendingObj = PendingObj.GetComponent<Forester>();
				int foresterHash = "forester".GetHashCode();
				bool touchingExisting = false;
				bool foundTrees = false;
				World.inst.ForEachTileTouchingRadius (PendingObj.Center(), fPendingObj.Radius, (int subx, int subz, Cell c) => {
					foundTrees |= c.TreeAmount > 0;
					if (c.BottomStructure && c.BottomStructure.uniqueNameHash == foresterHash) {
						touchingExisting = true;
					}
				});
				if (!foundTrees) {
					validationResult = PlacementValidationResult.ForesterNotNearTrees;
				}
				if (touchingExisting) {
					validationResult = PlacementValidationResult.ForesterTooCloseToForester;
				}
				if (cell.TreeAmount != 0 || cell.Type != ResourceType.None) {
					validationResult = PlacementValidationResult.MustBeOnFlatLand;
				}
			} else if (PendingObj.UniqueName == "quarry") {
				// Every footprint tile must be bare and have Stone directly beside it in a
				// cardinal direction; unusable stone and iron do not count.
				if (cell.Type != ResourceType.None || cell.TreeAmount > 0)
				{
					validationResult = PlacementValidationResult.MustBeOnFlatLand;
				}
				if (!World.inst.IsResourceAdjacentCardinal(x, z, ResourceType.Stone)) {
					validationResult = PlacementValidationResult.QuarryMustBeAdjacentToStone;
				}
			} else if (PendingObj.UniqueName == "ironmine") {
				// Same rule as the quarry, with IronDeposit as the required neighbour.
				if (cell.Type != ResourceType.None || cell.TreeAmount > 0)
				{
					validationResult = PlacementValidationResult.MustBeOnFlatLand;
				}
				if (!World.inst.IsResourceAdjacentCardinal(x, z, ResourceType.IronDeposit)) {
					validationResult = PlacementValidationResult.IronMineMustBeAdjacentToIron;
				}
			} else if (PendingObj.UniqueName == "farm" || PendingObj.UniqueName == "orchard") {
				// Needs fertile, bare land and cannot sit on a pier.
				if (cell.fertile == 0) {
					validationResult = PlacementValidationResult.MustBeOnFertileLand;
				}
				if (cell.Type != ResourceType.None || cell.TreeAmount > 0)
				{
					validationResult = PlacementValidationResult.MustBeOnFlatLand;
				}
                if (cell.TopSubStructure != null && cell.TopSubStructure.UniqueName == "pier") {
                    validationResult = PlacementValidationResult.MustBeOnFlatLand;
                }
            } else if (PendingObj.UniqueName == "keep") {
                // Trees are allowed under a keep because PlaceInternal deletes them when it is
                // placed.
                if (cell.Type != ResourceType.None) {
                    validationResult = PlacementValidationResult.MustBeOnFlatLand;
                }
            } else if (PendingObj.UniqueName == "castleblock") {
                // A castleblock may go on empty ground, another castleblock, a gate or a pier.
                validationResult = PlacementValidationResult.Valid;
                if (cell.TopStructure != null && !cell.TopStructureIs<CastleBlock>() && !cell.TopStructureIs<Gate>() && !cell.TopStructureIs<Assets.Pier>() ) {
                    validationResult = PlacementValidationResult.OnlyStackOnCastleBlocks;
                }
                if (cell.Type != ResourceType.None || cell.TreeAmount > 0) {
					validationResult = PlacementValidationResult.MustBeOnFlatLand;
				}
            } else if (PendingObj.CategoryName == "projectiletopper") {
                validationResult = PlacementValidationResult.Valid;
                // Projectile toppers need a castleblock directly beneath them.
                if (cell.TopStructure == null || !cell.TopStructureIs<CastleBlock>()) {
                    validationResult = PlacementValidationResult.OnlyStackOnCastleBlocks;
                }
            } else if (PendingObj.UniqueName == "pier") {
                // Any non-water tile rejects a pier.
                if (cell.Type != ResourceType.Water ) {
					validationResult = PlacementValidationResult.PierNotInWater;
				}
            } else if (cell.Type != ResourceType.None || cell.TreeAmount > 0) {
				validationResult = PlacementValidationResult.MustBeOnFlatLand;
			}
		});

		return validationResult;
	}

    // Just deconstruction
	public void DemolishBuilding(Building b) {
        // A built building drops half of what was collected for it; an unbuilt one drops
        // everything collected so far. For example, 10 stone collected on a finished building
        // yields a pile of 5. OnDemolished is sent before Unplace, so receivers still see the
        // building in place.
        if (b.IsBuilt()) {
            inst.ReclaimResources(b.GetCell(), b.CollectedForBuild * 0.5f, new ResourceAmount());
        } else {
            Assets.Code.ResourceAmount uncollected = b.Cost;
            uncollected.TrySubtract(b.CollectedForBuild);
            inst.ReclaimResources(b.GetCell(), b.CollectedForBuild, uncollected);
        }

		b.SendMessage("OnDemolished", SendMessageOptions.DontRequireReceiver);
		inst.Unplace(b);
	}

    /// <summary>
    /// Rubble cannot be wrecked again. The building is notified and unplaced, then one rubble piece
    /// is placed per footprint tile at the tile corner, lifted to the building's height when that
    /// is above 0. The footprint is still readable after Unplace because Unity defers Destroy to
    /// the end of the frame.
    /// </summary>
    public void WreckBuilding(Building b) {
        if (b.UniqueName == "rubble") {
            return;
        }
        
        b.SendMessage("OnWrecked", SendMessageOptions.DontRequireReceiver);
        inst.Unplace(b);

        b.ForEachTileInBounds((x, z, c) => {
            var rubble = Instantiate(GameState.inst.GetPlaceableByUniqueName("rubble"));
            rubble.transform.Find("Offset").localRotation = Quaternion.Euler(
                                                                            180 * UnityEngine.Random.Range(0,1), 
                                                                            90 * UnityEngine.Random.Range(0,3), 
                                                                            180 * UnityEngine.Random.Range(0,1)
                                                                            );
            rubble.Description = b.FriendlyName + " Rubble";
            var position = c.Position.xz() + new Vector3(0, Mathf.Max(0, b.transform.position.y), 0);
            rubble.transform.position = position;
            inst.Place(rubble);
        });
    }

	/// <summary>
	/// Removes the building from World, Cells, Depositing Points and Player.
	/// <returns>
	/// The top-most cell affected
	/// </returns>
	/// </summary>
	Cell Unplace(Building building)
	{
        // Uses the building's own cell and clears the overlay when that cell is selected.
        Cell res = building.GetCell();

        var selected = GameUI.inst.GetCellSelected();

        if (selected != null && res != null) {
            if (selected == res)
                TerrainGen.inst.ClearOverlay();
        }

        // Index in OccupyingStructure from which removal starts; it stays -1 until the building is
        // found.
        int startingIdx = -1;

		// Test for sub structures and remove those first
        if (res.SubStructure.Contains(building)) {
            // When the building is a substructure, it and every substructure above it are removed
            // top-down, and startingIdx 0 then clears all occupying structures of the cell too.
            startingIdx = 0;

            int idxx = res.SubStructure.IndexOf(building);
            for (int idx = res.SubStructure.Count - 1; idx >= idxx; --idx) {
                var builds = res.SubStructure[idx];
                PlaceInternal(res.SubStructure[idx], true);
                Destroy(builds.gameObject);
            }
        }
		
        // Could not find the occupying structure in the sub structure list
		if (startingIdx == -1) {
			// Remove the occupying structures from structure
            // ( we actually need the cell list to break in order to remove everything, but we might as well)
			if (res.OccupyingStructure.Contains(building))
				startingIdx = res.OccupyingStructure.IndexOf(building);
            else
                return null;
		}

        // Removes the found structure and everything stacked above it, highest index first, so
        // each undo shrinks the list from the end. With [road, gate, wall] and the gate unplaced,
        // the wall then the gate are removed and the road stays.
        if (res.OccupyingStructure.Count > 0) {
			// Remove the elements in reverse order
            for (int i = res.OccupyingStructure.Count - 1; i >= startingIdx; i--) {
                var builds = res.OccupyingStructure [i];
                PlaceInternal(res.OccupyingStructure [i], true);
                Destroy(builds.gameObject);
            }
        }

		return res;
		
	}
	
	/// <summary>
	/// Place the specified Building.
	/// </summary>
	public Cell Place(Building PendingObj)
	{
        // Regular placement: registers the building with Player and plays the feedback effects.
        return PlaceInternal(PendingObj, false);
    }

    /// <summary>
    /// Load placement: skips the Player list updates, broadcasts, camera shake and sounds.
    /// </summary>
    public Cell PlaceFromLoad(Building PendingObj) {
        return PlaceInternal(PendingObj, false, true);
    }

    /// <summary>
    /// Shared by placement and removal: with undo every counter is decremented and the building is
    /// taken out of lists instead of added, so both calls must see the same position and bounds.
    /// The origin tile is the building position rounded to the nearest corner.
    /// </summary>
    private Cell PlaceInternal(Building PendingObj, bool undo, bool fromLoad = false) {
        if (!undo)  timeLastPlaced = Time.time;

		Vector3 p			= SnapToGrid2DR(PendingObj.transform.position);
        int sx = (int)p.x, sz = (int)p.z;

        // Triggered by the first building of a map.
        if(inst.BuildingCount == 0)
            Player.inst.TeleportHomelessToCell(GetCellData(new Vector3(sx, 0, sz)));

        BuildingCount           += undo ? -1 : 1;

        // When loading, the Player lists are left untouched.
        if (!fromLoad) {
            var rs = PendingObj.GetComponent<IResourceStorage>();
            var wagePayer = PendingObj.GetComponent<WagePayer>();

            if (undo) {
                // Adjust number of buildings in player
                Player.inst.Buildings.Remove(PendingObj);
                if (rs != null)
                    Player.inst.ResourceStorage.Remove(rs);
                if (wagePayer != null)
                    Player.inst.WagePayers.Remove(wagePayer);
            } else {
                Player.inst.Buildings.Add(PendingObj);
                if (rs != null)
                    Player.inst.ResourceStorage.Add(rs);
                if (wagePayer != null)
                    Player.inst.WagePayers.Add(wagePayer);
            }
        }
		
		// Per footprint tile: a keep clears trees first; undo removes the building from both
		// stacks. Placement adds substructures to their own list, puts a road under an existing
		// gate at the front of the stack, and otherwise appends the building on top.
		PendingObj.ForEachTileInBounds(delegate(int x, int z, Cell cell) {
            // Store bottom building adjust structure tables accordingly

            var existingBuilding = cell.BottomStructure;

            if (PendingObj.UniqueName == "keep" && !undo) {
                TreeSystem.inst.DeleteTreesAt(cell);
            }
            if (undo) {
                cell.SubStructure.Remove(PendingObj);
                cell.OccupyingStructure.Remove(PendingObj); 
            } else {
                // add to one depending upon situation
                if (PendingObj.SubStructure) {
                    cell.SubStructure.Add(PendingObj);
                } else if (PendingObj.UniqueName == "road" && cell.BottomStructureIs<Gate>()) {
                    // Special case - doors under road
                    cell.OccupyingStructure.Insert(0, PendingObj);
                } else {
                    cell.OccupyingStructure.Add(PendingObj);
                }
            }
		});

        // Tiles within RoadBuildRadius (Euclidean) gain RoadCoverage when on land, or when within
        // distance squared 1 even in water; only the origin and its four cardinal tiles gain
        // RoadConnectCoverage. From (5,5), land at (7,5) gets RoadCoverage only, and water at
        // (6,5) gets both.
        if(PendingObj.GetComponent<Road>()) {
            ForEachTileInRadius(sx, sz, RoadBuildRadius, (x, z, cell) => {
                int r2 = 1;
                var dist = (x - sx)*(x - sx) + (z - sz)*(z - sz);
                if (dist <= r2 || cell.Type != ResourceType.Water) {
                    // Connected road to the main line, or a non-rotundish line, or is not in water
                    cell.RoadCoverage += undo ? -1 : 1;
                }
                if (dist <= 1) {
                    // Cardinals only
                    cell.RoadConnectCoverage += undo ? -1 : 1;
                }
            });
        }

        // With PierBuildRadius 1 this covers the pier tile and its four cardinal tiles with both
        // counters.
        if(PendingObj.UniqueName == "pier") {
            ForEachTileInRadius(sx, sz, PierBuildRadius, (x, z, cell) => {
                cell.RoadCoverage += undo ? -1 : 1;
                cell.RoadConnectCoverage += undo ? -1 : 1;
            });
        }

        // The eight tiles around the windmill's cell gain both counters; off-grid slots are null
        // and skipped.
        if(PendingObj.UniqueName == "windmill") {
            var tiles = GetNeighborCellsExtended(PendingObj.GetCell()).Select(s => s);
            foreach (var cell in tiles) {
                if (cell == null)
                    continue;
                cell.RoadCoverage += undo ? -1 : 1;
                cell.RoadConnectCoverage += undo ? -1 : 1;
            }
        }

        // Covers a ring one tile wide around the footprint with both counters, skipping its four
        // corners. The upper bounds are exclusive: with sx 5 and size.x 2, x runs over 4, 5, 6 and
        // 7.
        if(PendingObj.UniqueName == "townsquare") {
            int r = 1;
            var size = PendingObj.GetBounds();
            int cellXmin = Mathf.Max(sx - r, 0);
            int cellZmin = Mathf.Max(sz - r, 0);
            int cellXmax = Mathf.Min(sx + Mathf.RoundToInt(size.x) + r, GridWidth - 1);
            int cellZmax = Mathf.Min(sz + Mathf.RoundToInt(size.z) + r, GridHeight - 1);
            for (int x = cellXmin; x < cellXmax; ++x) {
                for (int z = cellZmin; z < cellZmax; ++z) {
                    if (x == cellXmin && (z == cellZmin || z == cellZmax - 1))  continue;
                    if (x == cellXmax - 1 && (z == cellZmin || z == cellZmax - 1))  continue;

                    Cell cell = GetCellData(x, z);

                    cell.RoadConnectCoverage += undo ? -1 : 1;
                    cell.RoadCoverage += undo ? -1 : 1;
                }
            }
        }

        // Same corner-less ring as the town square, but only RoadConnectCoverage changes.
        if(PendingObj.UniqueName == "keep") {
            int r = 1;
            int r2 = 3;
            var size = PendingObj.GetBounds();
            int cellXmin = Mathf.Max(sx - r, 0);
            int cellZmin = Mathf.Max(sz - r, 0);
            int cellXmax = Mathf.Min(sx + Mathf.RoundToInt(size.x) + r, GridWidth - 1);
            int cellZmax = Mathf.Min(sz + Mathf.RoundToInt(size.z) + r, GridHeight - 1);
            for (int x = cellXmin; x < cellXmax; ++x) {
                for (int z = cellZmin; z < cellZmax; ++z) {
                    if (x == cellXmin && (z == cellZmin || z == cellZmax - 1))  continue;
                    if (x == cellXmax - 1 && (z == cellZmin || z == cellZmax - 1))  continue;

                    Cell cell = GetCellData(x, z);

                    cell.RoadConnectCoverage += undo ? -1 : 1;
                }
            }
        }
		
		// Depth-first flood fill from the origin cell that marks every cardinally connected
		// non-water cell as having building access. The origin is marked even if it is water, and
		// a region already marked skips the fill because its origin is flagged.
		if (!GetCellData(sx, sz).buildingAccess) {
			List<Cell> cellsToFill = new List<Cell> ();
			cellsToFill.Add(GetCellData(sx, sz));
			while(cellsToFill.Count > 0) {
				var c = cellsToFill[cellsToFill.Count-1];
				cellsToFill.RemoveAt(cellsToFill.Count-1);
				c.buildingAccess = true;
				var newC = GetCellData(c.x, c.z + 1);
				if (newC != null && !newC.buildingAccess && newC.Type != ResourceType.Water) {
					cellsToFill.Add(newC);
				}
				newC = GetCellData(c.x, c.z - 1);
				if (newC != null && !newC.buildingAccess && newC.Type != ResourceType.Water) {
					cellsToFill.Add(newC);
				}
				newC = GetCellData(c.x + 1, c.z);
				if (newC != null && !newC.buildingAccess && newC.Type != ResourceType.Water) {
					cellsToFill.Add(newC);
				}
				newC = GetCellData(c.x - 1, c.z);
				if (newC != null && !newC.buildingAccess && newC.Type != ResourceType.Water) {
					cellsToFill.Add(newC);
				}
			}
		}
		
		// On placement the building is parented under the building container and told it was
		// placed. Unless loading, listeners are notified, the camera shakes by 0.75 times size.x
		// squared with a minimum of 2 (a size of 3 gives 6.75), and a random placement sound or
		// the default one plays.
		if (!undo) {
			PendingObj.transform.parent = Player.inst.buildingContainer.transform;
			PendingObj.OnPlacement();
            if (!fromLoad) {
                Player.inst.buildingContainer.BroadcastMessage("OnAnyBuildingAdded", PendingObj, SendMessageOptions.DontRequireReceiver);

                Cam.inst.Shake(new Vector3(0, -1 * Mathf.Max(2, PendingObj.size.x * PendingObj.size.x * 0.75f), 0));
                
                if (PendingObj.placementSounds.Length > 0) {
                    var rnd = UnityEngine.Random.Range(0, PendingObj.placementSounds.Length);
                    var placementSoundName = PendingObj.placementSounds[rnd];
                    SfxSystem.inst.PlayFromBank(placementSoundName, PendingObj.Center());
                } else {
                    SfxSystem.inst.PlayFromBank("defaultplacement", PendingObj.Center());
                }
            }
		} else if (!fromLoad) {
			Player.inst.buildingContainer.BroadcastMessage("OnAnyBuildingRemoved", PendingObj, SendMessageOptions.DontRequireReceiver);
		}
		// Returns the origin cell at the rounded position.
		return GetCellData(new Vector3(sx, 0, sz));
	}

    /// <summary>
    /// Only stone and wood amounts produce piles; the wood pile is shifted 0.25 in x so it does not
    /// sit on the stone pile.
    /// </summary>
    public void ReclaimResources(Cell cell, Assets.Code.ResourceAmount collected, Assets.Code.ResourceAmount uncollected) {
        if (collected.Get(FreeResourceType.Stone) > 0) {
            GameObject stonePile = FreeResourceManager.inst.GetAutoStackFor(FreeResourceType.Stone, collected.Get(FreeResourceType.Stone));
            stonePile.transform.position = cell.Position;
        }

        if (collected.Get(FreeResourceType.Tree) > 0) {
            GameObject woodPile = FreeResourceManager.inst.GetAutoStackFor(FreeResourceType.Tree, collected.Get(FreeResourceType.Tree));
            woodPile.transform.position = cell.Position + new Vector3(0.25f, 0f, 0f);
        }
    }

    public delegate void EvaluateCell(int x, int z, Cell cell);

    /// <summary>
    /// Calls Func for every in-grid cell whose squared distance from (sx, sz) is at most radius
    /// squared; radius 2 away from the edges visits 13 cells.
    /// </summary>
    public void ForEachTileInRadius(int sx, int sz, int radius, EvaluateCell Func) {
	    int r2		= radius * radius;
        int cellXmin = Mathf.Max(sx - radius, 0);
        int cellZmin = Mathf.Max(sz - radius, 0);
        int cellXmax = Mathf.Min(sx + radius, GridWidth - 1);
        int cellZmax = Mathf.Min(sz + radius, GridHeight - 1);

		for(int x = cellXmin; x <= cellXmax; x++)
			for(int z = cellZmin; z <= cellZmax; z++) {
                Cell cell = GetCellData(x, z);
                if (cell != null) {
                    int dist = (x - sx) * (x - sx) + (z - sz) * (z - sz);
                    if (dist <= r2) {
                        Func(x, z, cell);
                    }
                }
			}
	}

    /// <summary>
    /// The four corners of a unit tile relative to its Position.
    /// </summary>
    readonly List<Vector3> cellBoundOffsets = new List<Vector3>() { Vector3.zero, Vector3.forward, new Vector3(1, 0, 1), Vector3.right };

    /// <summary>
    /// Tests only the four tile corners against s in the xz plane: for s = (5, _, 5) and radius 1,
    /// tile (5,5) passes through its corner (5,5), while tile (6,6) fails because its nearest
    /// corner is at distance squared 2.
    /// </summary>
    public bool TileTouchingRadius(Cell cell, Vector3 s, float radius) {
        /**
         * If even one point of one cell is within radius, return true.
         */
        float r2 = radius * radius;
        for (int i = 0; i < cellBoundOffsets.Count; ++i) {
            var offset = cellBoundOffsets[i];
            var dp = cell.Position + offset;
            float dist = (dp.x - s.x) * (dp.x - s.x) + (dp.z - s.z) * (dp.z - s.z);
            if (dist <= r2)
                return true;
        }
        return false;
    }

    /// <summary>
    /// True when any tile of the footprint has a corner within the radius.
    /// </summary>
    public bool IsBuildingTouchingRadius(Building b, Vector3 s, float radius) {
        bool touching = false;
        b.ForEachTileInBounds((x, z, c) => {
            touching |= TileTouchingRadius(c, s, radius);
        });
        return touching;
    }

    /// <summary>
    /// Scans the floor/ceil bounding box of the circle, clamped to the grid, and applies the same
    /// corner test to each cell.
    /// </summary>
    public void ForEachTileTouchingRadius(Vector3 s, float radius, EvaluateCell Func) {
        /**
         * Evaluates func on cells if any point on that cells is within radius.
         */

        int cellXmin = (int)Mathf.Max(Mathf.Floor(s.x - radius), 0);
        int cellZmin = (int)Mathf.Max(Mathf.Floor(s.z - radius), 0);
        int cellXmax = (int)Mathf.Min(Mathf.Ceil(s.x + radius), GridWidth - 1);
        int cellZmax = (int)Mathf.Min(Mathf.Ceil(s.z + radius), GridHeight - 1);

        for(int x = cellXmin; x <= cellXmax; x++)
            for(int z = cellZmin; z <= cellZmax; z++) {
                Cell cell = inst.GetCellData(x, z);
                if (TileTouchingRadius(cell, s, radius)) {
                    Func(x, z, cell);
                }
            }
    }

    /// <summary>
    /// Visits every cell of the inclusive rectangle after clamping; no distance test is applied.
    /// </summary>
    public void ForEachTile(int sx, int sz, int ex, int ez, EvaluateCell Func) {
		int cellXmin = Mathf.Max(sx, 0);
        int cellZmin = Mathf.Max(sz, 0);
        int cellXmax = Mathf.Min(ex, GridWidth - 1);
        int cellZmax = Mathf.Min(ez, GridHeight - 1);
		for(int x = cellXmin; x <= cellXmax; x++)
			for(int z = cellZmin; z <= cellZmax; z++) {
                Cell cell = GetCellData(x, z);
                Func(x, z, cell);
			}
    }
	
    #endregion

    /// <summary>
    /// Starts a fire at the currently selected cell.
    /// </summary>
    public void DebugStartFire()
    {
        FireManager.inst.StartFireAt(GameUI.inst.GetCellSelected());
    }

    /// <summary>
    /// Hashes computed once at class load and compared in ApplyFootPathCost and BlocksWaterPath
    /// against the cells' structure hashes, which must come from the same string hashing to match.
    /// </summary>
    private static int farmHash = "farm".GetHashCode();

    private static int orchardHash = "orchard".GetHashCode();

    private static int castleblockHash = "castleblock".GetHashCode();
	
	private static int pathHash = "path".GetHashCode();

    private static int townsquareHash = "townsquare".GetHashCode();

    static int pierHash = "pier".GetHashCode();

    #region Save/Load

    /// <summary>
    /// Save form of the world: grid size plus one CellSaveData per cell in the same row-major
    /// order.
    /// </summary>
    [Serializable]
    public class WorldSaveData : SaveClass<World, WorldSaveData> {
        public int gridWidth;
        public int gridHeight;
        
        public Cell.CellSaveData[] cellSaveData;
        
        public WorldSaveData() {
        }
        
        /// <summary>
        /// Copies the current dimensions and builds one CellSaveData per cell, keeping the flat
        /// index.
        /// </summary>
        public override WorldSaveData Pack(World w) {
            gridWidth       = w.GridWidth;
            gridHeight      = w.GridHeight;
            
            cellSaveData    = new Cell.CellSaveData[gridWidth * gridHeight];
            
            for(int i = 0; i < w.cellData.Length; i++)
            {
                cellSaveData[i] = new Cell.CellSaveData(w.cellData[i]);
            }
            
            return this;
        }
        
        /// <summary>
        /// Rebuilds the grid through Setup with the saved size, then replays each cell instead of
        /// running GenLand: water tiles, stone types with new models, the saved tree count, and
        /// fertility. Terrain finishing, water texture, waves, CombineStone and the rim flag
        /// follow, as after generation.
        /// </summary>
        public override World Unpack(World w) {
            // Reset grid
            w.Setup(gridWidth, gridHeight);
            
            // cellSaveData must hold GridWidth * GridHeight entries, which holds because Setup
            // used the saved size. The flat index decodes as x = i % width and z = i / width, so i
            // = 43 on a 20-wide grid is (3, 2).
            for(int i = 0; i < w.cellData.Length; i++) {
                Cell cell   = w.cellData[i];
                int x       = (i % w.GridWidth);
                int z       = (i / w.GridWidth);
                if (cellSaveData[i].type == ResourceType.Water) {
                    TerrainGen.inst.SetWaterTile(x, z);
                }
                if (cellSaveData[i].type == ResourceType.Stone || cellSaveData[i].type == ResourceType.UnusableStone || cellSaveData[i].type == ResourceType.IronDeposit) {
                    cell.Type = cellSaveData[i].type;
                    w.SetupStoneForCell(cell);
                }
                for (int j = 0; j < cellSaveData[i].amount; ++j) {
                    TreeSystem.inst.PlaceTree(cell, false);
                }
                TerrainGen.inst.SetFertileTile(x, z, cellSaveData[i].fertile);
                cell.StorePostGenerationType();
            }

            TerrainGen.inst.AddNoise();
            TerrainGen.inst.FinalizeChanges();
            Assets.Code.Water.inst.UpdateWaterTexture();

            WavePlacer.inst.PlaceWaves();

            w.CombineStone();

            w.regenRimCells = true;
            
            return w;
        }
    }

    #endregion
}
