/*
 * Road tile that chooses a mesh (straight, elbow, three-way, four-way or bridge) and a rotation
 * from which of its four neighbours count as road. Both built path or gate buildings and roads
 * being laid out by RoadSelectMode count. When a road is built, enabled or disabled, it asks every
 * path tile in the 3x3 block around it, itself included, to recompute its shape. This keeps
 * neighbours' shapes in step when a piece appears or disappears. As a worker UI display, it offers
 * only the demolish button.
 */
using UnityEngine;

public class Road : MonoBehaviour, IWorkerUIDisplay
{
	public Transform Straight;
	public Transform Elbow;
	public Transform Intersection3;
	public Transform Intersection4;
	public Transform Bridge;
	Transform curr = null;
	bool doRandom180 = false;	//when the road isn't attached to anything in a given direction, it randomly flips around

	public bool ShowCustomButton()
	{
		return false;
	}

    public bool ShowOpenClose()
    {
        return false;
    }

    public bool ShowDemolish()
    {
        return true;
    }

    public string CustomButtonTitle()
	{
		return "";
	}

	public string CustomButtonText()
	{
		return "";
	}

	public Sprite CustomButtonImage()
	{
		return null;
	}

	public void CustomButtonClicked()
	{

	}

	void Start () 
	{
		curr = Straight;
		// Range(0,100) returns 0 to 99, so values 51 to 99 flip the road, which is 49 chances in
		// 100.
		doRandom180 = Random.Range(0,100) > 50;
	}

	public bool IsBridge()
	{
		// A road is a bridge exactly when a Bridge mesh is assigned, and UpdateRotation branches
		// on the same test.
		return Bridge != null;
	}

	void OnInit()
	{
		Util.SetMesh(transform, Straight);
		curr = Straight;
	}

	void RefreshSurroundingRotation()
	{
		var b = GetComponent<Building>();
		Cell c = b.GetCell();
		if(c == null) return;

		int gx, gz;
		World.inst.ToGridCoord(c.Center, out gx, out gz);

		// Covers gx-1..gx+1 by gz-1..gz+1, nine tiles including this road's own.
		World.inst.ForEachTile(gx - 1, gz - 1, gx + 1, gz + 1, (tx, tz, tile) =>
		{
			if(tile.StructureCompareCategory("path"))
			{
				tile.BottomStructure.GetComponent<Road>().UpdateRotation();
			}
		});
	}

	void OnBuilt()
	{
		RefreshSurroundingRotation();
	}

	void OnEnable()
	{
		RefreshSurroundingRotation();
	}

	void OnDisable()
	{
		RefreshSurroundingRotation();
	}

	bool IsRoad(Building b)
	{
		// Gates count as road links, so roads join up with them.
		return (b != null && (b.CategoryName == "path" || b.UniqueName == "gate"));
	}

	void TrySetMesh(Transform prefab)
	{
		// curr tracks the prefab in use, so the mesh is only reassigned when the shape actually
		// changes.
		if(curr != prefab)
		{
			curr = prefab;
            transform.GetComponentInChildren<MeshFilter>().mesh = prefab.GetComponent<MeshFilter>().sharedMesh;
		}
	}

	public void UpdateRotation()
	{
		if(Bridge != null)
		{
			UpdateRotationForBridge();
		}
		else
		{
			UpdateRotationForRoad();
		}
		GetComponent<Building>().UpdateShaderHeight();
	}

	void UpdateRotationForBridge()
	{
		int count;
		bool north, south, east, west;

		GetAdjacencyInfo(out north, out south, out east, out west, out count);

		if(count == 1)
		{
			// A lone link along the north or south axis turns the mesh 90 degrees; an east or west
			// link keeps 0.
			transform.GetChild(0).rotation = Quaternion.Euler(0,((north || south) ? 90 : 0),0);
		}
		else if(count == 2)
		{
			// Corner layouts with two links leave the bridge's rotation unchanged.
			if(north && south || east && west)
			{
				transform.GetChild(0).rotation = Quaternion.Euler(0,((north && south) ? 90 : 0),0);
			}
		}

		TrySetMesh(Bridge);

		// Bridges sit at -0.4, lower than roads at -0.075.
		transform.GetChild(0).localPosition = new Vector3(0.5f, -0.4f, 0.5f);
	}

	void GetAdjacencyInfo(out bool north, out bool south, out bool east, out bool west, out int count)
	{
		int gx, gz;
		World.inst.ToGridCoord(transform.position, out gx, out gz);

		// North and south are the +x and -x neighbours, east and west are +z and -z, and roads
		// still being dragged by RoadSelectMode also count.
		north = IsRoad(World.inst.GetBuildingAt(gx + 1, gz)) || GameUI.inst.RoadSelectMode.RoadAt(gx + 1, gz);
		south = IsRoad(World.inst.GetBuildingAt(gx - 1, gz)) || GameUI.inst.RoadSelectMode.RoadAt(gx - 1, gz);
		east = IsRoad(World.inst.GetBuildingAt(gx, gz + 1)) || GameUI.inst.RoadSelectMode.RoadAt(gx, gz + 1);
		west = IsRoad(World.inst.GetBuildingAt(gx, gz - 1)) || GameUI.inst.RoadSelectMode.RoadAt(gx, gz - 1);

		count = 0;
		if(north)
			count++;
		if(south)
			count++;
		if(east)
			count++;
		if(west)
			count++;
	}

	void UpdateRotationForRoad()
	{
		int count;
		bool north, south, east, west;

		GetAdjacencyInfo(out north, out south, out east, out west, out count);

		// The scale is reset first, so a mirror applied on an earlier update does not persist into
		// other shapes.
		transform.GetChild(0).localScale = Vector3.one;
		if(count == 0)
		{
			TrySetMesh(Straight);
		}
		else if(count == 1)
		{
			TrySetMesh(Straight);

			transform.GetChild(0).rotation = Quaternion.Euler(0,((north || south) ? 90 : 0),0);
			// Only dead ends are mirrored, by negating x scale, which varies how they look.
			if(doRandom180)
			{
				var scale = transform.GetChild(0).localScale;
				scale.x = -1;
				transform.GetChild(0).localScale = scale;
			}
		}
		else if(count == 2)
		{
			if(north && south || east && west)
			{
				TrySetMesh(Straight);
				transform.GetChild( 0 ).rotation = Quaternion.Euler( 0, ( ( north && south ) ? 90 : 0 ), 0 );
			}
			else
			{
				TrySetMesh(Elbow);
				// Each neighbour pair has its own elbow angle, e.g. east and south uses 0 and west
				// and north uses 180.
				if(north && east)
				{
					transform.GetChild(0).rotation = Quaternion.Euler( 0, 90, 0 );
				}
				else if(east && south)
				{
					transform.GetChild( 0 ).rotation = Quaternion.Euler( 0, 0, 0 );
				}
				else if(south && west)
				{
					transform.GetChild( 0 ).rotation = Quaternion.Euler( 0, 270, 0 );
				}
				else if(west && north)
				{
					transform.GetChild(0).rotation = Quaternion.Euler( 0, 180, 0 );
				}
			}
		}
		else if(count == 3)
		{
			TrySetMesh(Intersection3);
			// These are separate ifs, but with exactly three links only one set of three matches.
			if(north && east && south)
			{
				transform.GetChild( 0 ).rotation = Quaternion.Euler( 0, 90, 0 );
			}
			if(east && south && west)
			{
				transform.GetChild( 0 ).rotation = Quaternion.Euler( 0, 0, 0 );
			}
			if(south && west && north)
			{
				transform.GetChild( 0 ).rotation = Quaternion.Euler( 0, 270, 0 );
			}
			if(west && north && east)
			{
				transform.GetChild( 0 ).rotation = Quaternion.Euler( 0, 180, 0 );
			}
		}
		else // count == 4
		{
			// Four links need no rotation because the crossing is symmetric.
			TrySetMesh(Intersection4);
		}

		transform.GetChild(0).localPosition = new Vector3(0.5f, -0.075f, 0.5f);
	}
}
