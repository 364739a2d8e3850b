/*
 * Interactive test bed on a 30 by 30 grid of filled and empty cells. It finds reflex corners of
 * the filled region and joins pairs of them that share a row or column with chords running only
 * through filled cells. It then records which chords of one direction cross chords of the other.
 * The crossings form a bipartite graph that HopcroftKarp matches; FindVertexCover builds a cover
 * from that matching, and Solve logs the nodes outside it as the independent set. Every step
 * appends to the list fields, so Reset must run before each Solve.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class minrect : MonoBehaviour
{
	/// <summary>
	/// Both sizes are 30, so the / zSize used throughout yields the same row as / xSize.
	/// </summary>
	const int xSize = 30;
	const int zSize = 30;

	int seed = 9;


	/// <summary>
	/// Row-major cells at index x + z * xSize; any value above 0 counts as filled.
	/// </summary>
	int[] cells = new int[xSize * zSize];

	/// <summary>
	/// Grid vertex indices decoded with % xSize and / zSize; vertex (x, z) is the lower-left corner
	/// of cell (x, z).
	/// </summary>
	List<int> concaveCornerVerts = new List<int>();
	List<Line> vertLines = new List<Line>();
	List<Line> horzLines = new List<Line>();
	List<Line> verticalIntersections = new List<Line>();

	/// <summary>
	/// Adjacency lists of the crossing graph, indexed by a chord's position in
	/// verticalIntersections or horizontalIntersections and holding positions in the other list.
	/// </summary>
	List<List<int>> verticalIntersectionsEdges = new List<List<int>>();
	List<Line> horizontalIntersections = new List<Line>();
	List<List<int>> horizontalIntersectionsEdges = new List<List<int>>();
	/// <summary>
	/// Node and Line use reference equality, so these sets and the Contains and IndexOf lookups
	/// match the same objects, not equal coordinates.
	/// </summary>
	HashSet<Node> verticalNodes = new HashSet<Node>();
	HashSet<Node> horizontalNodes = new HashSet<Node>();

	/// <summary>
	/// verticalMatching[j] is the horizontal position matched to vertical chord j, negative when
	/// unmatched; horizontalMatching is its inverse, using -1.
	/// </summary>
	IList<int> verticalMatching = new List<int>();
	IList<int> horizontalMatching = new List<int>();

	/// <summary>
	/// An empty label logs only the joined values; otherwise the label gets a ': ' suffix.
	/// </summary>
	void PrintCollection<T>(IEnumerable<T> e, string label = "") {
		if (label != "")
			label += ": ";
		Debug.Log(label + string.Join(" ", e.Select(x => x.ToString()).ToArray()));
	}

	/// <summary>
	/// A fixed seed makes the layouts generated with the G key repeatable.
	/// </summary>
	void Start() {
		UnityEngine.Random.seed = seed;
		Reset();
		Solve();
	}

	private class Line {
		public Line(int v1, int v2) {
			vert1 = v1;
			vert2 = v2;
		}
		public int vert1;
		public int vert2;
	}

	/// <summary>
	/// index is the chord's position in vertLines or horzLines, remappedIndex its position in the
	/// intersection list and graph, and left is true for the vertical side.
	/// </summary>
	private class Node {
		public Node(int index, int remappedIndex, bool left) {
			this.index = index;
			this.remappedIndex = remappedIndex;
			this.left = left;
		}

		public int index;
		public int remappedIndex;
		public bool left;

		public override string ToString() {
			return (left ? "L" : "R") + index + ":" + remappedIndex;
		}
	}

	/// <summary>
	/// Clears the grid and stamps 40 squares at random cells with side 0 to 9, since int Range
	/// excludes 10; Set clips what passes the edge, and a side of 0 stamps nothing. It does not run
	/// Solve.
	/// </summary>
	void Generate()
	{
		cells = new int[xSize * zSize];
		for(int i = 0; i < cells.Length; i++)
		{
			cells[i] = 0;
		}

		for(int i = 0; i < 40; i++)
		{
			PlaceSquare(UnityEngine.Random.Range(0, xSize), UnityEngine.Random.Range(0, zSize), UnityEngine.Random.Range(0, 10));
		}
	}

	void Reset() {
		concaveCornerVerts = new List<int>();
		vertLines = new List<Line>();
		horzLines = new List<Line>();
		verticalIntersections = new List<Line>();
		verticalIntersectionsEdges = new List<List<int>>();
		horizontalIntersections = new List<Line>();
		horizontalIntersectionsEdges = new List<List<int>>();
		verticalNodes = new HashSet<Node>();
		horizontalNodes = new HashSet<Node>();
	}

	/// <summary>
	/// Order matters: corners feed the chords, chords feed the crossings, and crossings feed the
	/// matching and cover.
	/// </summary>
	void Solve() {
		//FIND CONCAVE VERTS
		for(int i = 0; i < (zSize+1)*(xSize+1); i++)
		{
			// A vertex with exactly three of its four surrounding cells filled is a reflex corner,
			// and cells outside the grid count as empty. Example: with (4,5), (5,4) and (5,5)
			// filled and (4,4) empty, vertex (5,5) qualifies.
			int neighbors = FindNeighbors(i % xSize, i / zSize);

			if(neighbors == 3)
			{
				concaveCornerVerts.Add(i);
			}
		}
		
		//FIND AXIS-ALIGNED DIAGONALS
		FindAxisAlignedDiagonals();

		//FIND INTERSECTIONS
		FindIntersections();

		//GET ARRAYS
		List<int[]> vertIntersections = new List<int[]>();
		List<int[]> horzIntersections = new List<int[]>();
		// Converts the adjacency lists to arrays in the same order for HopcroftKarp.
		verticalIntersectionsEdges.ForEach(elem => {
			vertIntersections.Add(elem.ToArray());
		});
		horizontalIntersectionsEdges.ForEach(elem => {
			horzIntersections.Add(elem.ToArray());
		});

		//CALCULATE HOPCROFT-KARP MATCHING
		int count = 0;
		foreach(var x in vertIntersections)
		{
			string s = "Vertical Intersection: ";
			foreach(var y in x)
			{
				s += y + " ";
			}
			count++;
		}
		count = 0;
		foreach (var x in horzIntersections) {
			string s = "Horizontal Intersection: ";
			foreach (var y in x) {
				s += y + " ";
			}
			count++;
		}

		// Vertical chords form the left side, passed with the count of horizontal ones; an empty
		// result skips the cover step.
		verticalMatching = HopcroftKarp.GetMatching(vertIntersections, horzIntersections.Count);
		if (verticalMatching.Count > 0) {
			PrintCollection(verticalMatching, "Vertical Matching");
			horizontalMatching = new List<int>();
			for (int i = 0; i < horizontalIntersections.Count; i++) {

				// Inverse lookup: finds the vertical chord matched to horizontal i, leaving -1
				// when there is none.
				int index = -1;
				for (int j = 0; j < verticalMatching.Count; j++) {
					if (verticalMatching[j] == i) {
						index = j;
					}
				}
				horizontalMatching.Add(index);
			}
			PrintCollection(horizontalMatching, "Horizontal Matching");

			PrintCollection(verticalNodes, "Vertical nodes");
			var vertexCover = FindVertexCover();
			PrintCollection(vertexCover, "Vertex Cover");
			// Chords that cross nothing never became nodes, so they are not in this set.
			var independantSet = new HashSet<Node>(verticalNodes.Union(horizontalNodes).Except(vertexCover));
			PrintCollection(independantSet, "Independant Set");
		}
	}

	/// <summary>
	/// Starts a search at each unmatched vertical position, then builds the cover from which nodes
	/// were reached.
	/// </summary>
	HashSet<Node> FindVertexCover() {
		HashSet<Node> TreeSet = new HashSet<Node>();
		PrintCollection(verticalMatching, "vm");
		PrintCollection(verticalNodes, "vn");
		for (int i = 0; i < verticalMatching.Count; i++) {
			if (verticalMatching[i] < 0) {
				DepthFirstSearch(TreeSet, verticalNodes.ElementAt(i));
			}
		}
		var vertexCoverSet = new HashSet<Node>(verticalNodes.Except(TreeSet).Union(horizontalNodes.Intersect(TreeSet)));//Left Vertices - Tree Vertices + Right Vertices ∩ Tree Vertices
		return vertexCoverSet;
	}

	/// <summary>
	/// TreeSet doubles as the visited set, so each node is expanded once and cycles end. Left nodes
	/// recurse over every edge except their matched one; other nodes recurse only to their matched
	/// partner and stop when unmatched.
	/// </summary>
	void DepthFirstSearch(HashSet<Node> TreeSet, Node v) {
		if (TreeSet.Contains(v))
			return;
		TreeSet.Add(v);

		if (v.left) {
			for (int i = 0; i < verticalIntersectionsEdges[v.remappedIndex].Count; i++) {
				int target = verticalIntersectionsEdges[v.remappedIndex][i];
				if (target != verticalMatching[v.remappedIndex]) {
					DepthFirstSearch(TreeSet, verticalNodes.ElementAt(target));
				}
			}
		}
		else if (horizontalMatching[v.remappedIndex] >= 0)
			DepthFirstSearch(TreeSet, horizontalNodes.ElementAt(horizontalMatching[v.remappedIndex]));
	}

	/// <summary>
	/// Each vertLines chord runs along x at one z, each horzLines chord along z at one x. They
	/// count as crossing only when x3 lies strictly between x1 and x2 and z1 strictly between z3
	/// and z4, so chords meeting at an end are not linked. Example: x 2→8 at z 5 and z 1→7 at x 4
	/// cross.
	/// </summary>
	void FindIntersections() {
		for(int i = 0; i < vertLines.Count; i++)
		{
			int x1, z1, x2, z2;
			GetVertPos(vertLines[i].vert1, out x1, out z1);
			GetVertPos(vertLines[i].vert2, out x2, out z2);

			for(int j = 0; j < horzLines.Count; j++)
			{
				int x3, z3, x4, z4;
				GetVertPos(horzLines[j].vert1, out x3, out z3);
				GetVertPos(horzLines[j].vert2, out x4, out z4);

				if (x2 > x3 && x3 > x1 && z4 > z1 && z1 > z3) 
				{
					bool repeatVert = false;
					// A chord gets its graph position and an empty edge list on its first
					// crossing, so positions follow first-crossing order.
					if (!verticalIntersections.Contains(vertLines[i])) {
						verticalIntersections.Add(vertLines[i]);
						verticalIntersectionsEdges.Add(new List<int>());
					} else
						repeatVert = true;

					bool repeatHorz = false;
					if (!horizontalIntersections.Contains(horzLines[j])) {
						horizontalIntersections.Add(horzLines[j]);
						horizontalIntersectionsEdges.Add(new List<int>());
					} else
						repeatHorz = true;

					int vertPointerIndex = verticalIntersections.IndexOf(vertLines[i]);
					int horzPointerIndex = horizontalIntersections.IndexOf(horzLines[j]);
				
					// Each (i, j) pair is visited once, so no edge is added twice.
					verticalIntersectionsEdges[vertPointerIndex].Add(horzPointerIndex);
					horizontalIntersectionsEdges[horzPointerIndex].Add(vertPointerIndex);

					// One node per chord, created with the position found above.
					if (!repeatVert)
						verticalNodes.Add(new Node(i, vertPointerIndex, true));
					if (!repeatHorz)
						horizontalNodes.Add(new Node(j, horzPointerIndex, false));
				}
			}
		}
	}

	/// <summary>
	/// Pairs each corner with every later one. Corners were collected in increasing index order, so
	/// the later corner lies to the right in a shared row or above in a shared column, and the
	/// clamped steps come out 1 on that axis and 0 on the other.
	/// </summary>
	void FindAxisAlignedDiagonals() {
		for (int i = 0; i < concaveCornerVerts.Count; i++)
		{
			for (int j = i; j < concaveCornerVerts.Count; j++)
			{
				if (i == j)
					continue;

				int x1 = concaveCornerVerts[i] % xSize;
				int z1 = concaveCornerVerts[i] / zSize;
				int x2 = concaveCornerVerts[j] % xSize;
				int z2 = concaveCornerVerts[j] / zSize;

				//if in line with eachother on x or z
				if (x1 == x2 || z1 == z2)
				{
					//this will let me step by 1 toward the other point on the desired axis only and check that all the points in bteween have neighbors
					int xInc = Mathf.Clamp(x2 - x1, 0, 1);
					int zInc = Mathf.Clamp(z2 - z1, 0, 1);

					bool interuptBreak = false;
					int line_index = 0;
					// Walks from the first corner one grid edge at a time until it reaches the
					// second; any edge without filled cells on both sides rejects the pair.
					while (true) {
						if (x1 + (xInc * line_index) == x2 && z1 + (zInc * line_index) == z2)
							break;

						if (FindLineNeighbors(xInc != 0, x1 + (xInc * line_index), z1 + (zInc * line_index)) < 2) {
							interuptBreak = true;
							break;
						}
						line_index++;
					}
					if (!interuptBreak) {

						// A shared x means the chord runs along z, and such chords go into
						// horzLines; shared-z chords go into vertLines.
						if (x1 == x2)
						{
							int v1y1, v1z1, v2y2, v1z2;
							GetVertPos(concaveCornerVerts[i], out v1y1, out v1z1);
							GetVertPos(concaveCornerVerts[j], out v1z2, out v2y2);
							horzLines.Add(new Line(concaveCornerVerts[i], concaveCornerVerts[j]));
						} else {
							int v1x1, v1y1, v1z1, v2x2, v2y2, v1z2;
							GetVertPos(concaveCornerVerts[i], out v1x1, out v1z1);
							GetVertPos(concaveCornerVerts[j], out v2x2, out v2y2);
							vertLines.Add(new Line(concaveCornerVerts[i], concaveCornerVerts[j]));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Counts the filled cells on both sides of the unit edge leaving vertex (x, z): along x these
	/// are (x, z) and (x, z-1), along z they are (x, z) and (x-1, z). A result of 2 means the edge
	/// runs inside the filled region.
	/// </summary>
	int FindLineNeighbors(bool xAxis, int x, int z) {
		int i = 0;
		int val;
		if (xAxis) {
			if (Get(x, z, out val) && val > 0)
				++i;
			if (Get(x, z-1, out val) && val > 0)
				++i;
		} else {
			if (Get(x, z, out val) && val > 0)
				++i;
			if (Get(x - 1, z, out val) && val > 0)
				++i;
		}
		return i;
	}

	int FindNeighbors(int x, int z) {
		int i = 0;
		int val;
		if (Get(x - 1, z, out val) && val > 0)
			++i;
		if (Get(x - 1, z - 1, out val) && val > 0)
			++i;
		if (Get(x, z-1, out val) && val > 0)
			++i;
		if (Get(x, z, out val) && val > 0)
			++i;
		return i;
	}

	/// <summary>
	/// Fills a size by size block whose low corner is (posx, posz); Set drops the part outside the
	/// grid.
	/// </summary>
	void PlaceSquare(int posx, int posz, int size)
	{
		for(int x = posx; x < posx + size; x++)
		{
			for(int z = posz; z < posz + size; z++)
			{
				Set(x, z, 1);
			}
		}
	}

	void GetVertPos(int vertIndex, out int x, out int z) {
		x = vertIndex % xSize;
		z = vertIndex / zSize;
	}

	/// <summary>
	/// Out-of-range reads return false with val 0, so callers treat outside cells as empty.
	/// </summary>
	bool Get(int x, int z, out int val)
	{
		val = 0;
		if (x < 0 || x >= xSize) return false;
		if (z < 0 || z >= zSize) return false;
		val = cells[x + z * xSize];
		return true;
	}

	void Set(int x, int z, int value)
	{
		if (x < 0 || x >= xSize) return;
		if (z < 0 || z >= zSize) return;
		cells[x + z * xSize] = value;
		return;
	}

	/// <summary>
	/// Cell last painted during the current drag; -1 means none, so the first cell of a new press
	/// always applies.
	/// </summary>
	int lastX = -1;
	int lastZ = -1;
	void Update()
	{
		// G advances the seed and regenerates the grid, but the corner and chord lists keep their
		// contents until a mouse edit reruns Solve.
		if(Input.GetKeyDown(KeyCode.G))
		{
			seed++;
			UnityEngine.Random.seed = seed;
			Generate();
			print("Gen seed: " + seed);
		}
		// Holding the left button paints the cell under the pointer by raycasting onto the y = 0
		// plane, and Space erases instead. The int cast truncates toward zero, so points just
		// below 0 land in cell 0, and Set ignores cells outside the grid.
		if(Input.GetMouseButton(0))
		{
			Plane mouseHitPlane = new Plane(Vector3.up, Vector3.zero);
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			float distance = 0;
			if(mouseHitPlane.Raycast(ray, out distance))
			{
				Vector3 hit = ray.GetPoint(distance);
				int x = (int)hit.x;
				int z = (int)hit.z;
				// Recomputes only when the pointer enters a new cell, since Solve rescans every
				// vertex and every pair of corners.
				if (x != lastX || z != lastZ)
				{
					Set(x, z, Input.GetKey(KeyCode.Space) ? 0 : 1);
					lastX = x;
					lastZ = z;
					Reset();
					Solve();
				}
			}
		}

		if(Input.GetMouseButtonUp(0))
		{
			lastX = -1;
			lastZ = -1;
		}
	}

	/// <summary>
	/// Cells are drawn centred at +0.5, while corners and chords use raw vertex coordinates, so
	/// they sit on cell corners.
	/// </summary>
	void OnDrawGizmos()
	{
		Gizmos.color = Color.white;
		for(int i = 0; i < cells.Length; i++)
		{
			Gizmos.DrawWireCube(new Vector3(i % xSize, 0, i / zSize) + new Vector3(0.5f, 0f, 0.5f), new Vector3(1,0.001f,1));
			if(cells[i] > 0)
				Gizmos.DrawCube(new Vector3(i % xSize, 0, i / zSize) + new Vector3(0.5f, 0f, 0.5f), new Vector3(1,0.001f,1));
		}

		Gizmos.color = Color.red;
		for(int i = 0; i < concaveCornerVerts.Count; i++)
		{
			Gizmos.DrawSphere(new Vector3(concaveCornerVerts[i] % xSize, 0, concaveCornerVerts[i] / zSize), 0.25f);
		}

		Gizmos.color = Color.green;
		for(int i = 0; i < horzLines.Count; i++)
		{
			Gizmos.DrawLine(new Vector3(horzLines[i].vert1 % xSize, 0, horzLines[i].vert1 / zSize), new Vector3(horzLines[i].vert2 % xSize, 0, horzLines[i].vert2 / zSize));
		}

		Gizmos.color = Color.blue;
		for (int i = 0; i < vertLines.Count; i++) {
			Gizmos.DrawLine(new Vector3(vertLines[i].vert1 % xSize, 0, vertLines[i].vert1 / zSize), new Vector3(vertLines[i].vert2 % xSize, 0, vertLines[i].vert2 / zSize));
		}
	}
}
