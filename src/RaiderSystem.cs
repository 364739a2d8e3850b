using UnityEngine;
using Assets.Code;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Queues raider boats from population and years since the last raid, and tracks the raids in
/// progress. The camera follows the first raid that still has live raiders.
/// </summary>
public class RaiderSystem : MonoBehaviour, ICamTrackable {

	public GameObject smallBoatPrefab;
	public GameObject largeBoatPrefab;
	public RaiderSpawn spawnPrefab;
	public static RaiderSystem inst;
	internal bool spawnSiegeWeapons = false;
	List<GameObject> markedTargets = new List<GameObject>();

	private float spawnTimeInterval = 0;

	public List<RaiderSpawn> raiderSpawns = new List<RaiderSpawn>();
	

	Vector3 ICamTrackable.GetDesiredTrackingPos()
	{
		for (int i = 0; i < raiderSpawns.Count; i++) {
			if (raiderSpawns[i].aliveRaiders.Count>0) return ((ICamTrackable)raiderSpawns[i]).GetDesiredTrackingPos();
		}
		// Falls back to the keep when no raid has live raiders, so the keep must exist while
		// tracking.
		return Player.inst.keep.transform.position;
	}


	void Start() {
		inst = this;
	}

	public void Reset () {
		markedTargets.Clear();
		// -999 makes the years since the last raid large enough that the first eligible year raids
		// at once.
		lastSpawnYear = -999;
		spawnSiegeWeapons = false;
		for (int i = 0; i < raiderSpawns.Count; i++) {
			// The danger view is hidden only for raids that have not reached Leaving.
			if (raiderSpawns[i].state != RaiderSpawn.RaidState.Leaving) {
				DangerViewer.inst.SetVisible(false);
			}
			raiderSpawns[i].Delete();
			Destroy(raiderSpawns[i].gameObject);
		}
		raiderSpawns.Clear();
	}

	public void MarkTarget(GameObject v)
	{
		markedTargets.Add(v);
	}

	public bool IsTargetMarked(GameObject v)
	{
		return markedTargets.Contains(v);
	}

	public void RemoveMark(GameObject v)
	{
		markedTargets.Remove(v);
	}

	void Update() {

		// Drop marked targets that were destroyed or deactivated
		for (int i = 0; i < markedTargets.Count; i++)
		{
			if (markedTargets[i] == null || !markedTargets[i].gameObject.activeSelf)
			{
				markedTargets.RemoveAt(i);
				// Step back so the element shifted into slot i is not skipped.
				i--;
			}
		}

		// Remove any invalid raider spawns
		for (int i = 0; i < raiderSpawns.Count; i++) {

			if (raiderSpawns[i].state == RaiderSpawn.RaidState.None) {
				Destroy(raiderSpawns[i].gameObject);
				raiderSpawns.RemoveAt(i);
				i--;
			}
		}

		// Spawn queued boats, one at a time
		if (spawns.Count > 0) {
			// Scaled by the game time scale, so pausing also pauses the boat queue.
			spawnTimeInterval -= Time.deltaTime * Player.inst.timeScale;

			if (spawnTimeInterval < 0) {
				// Boats leave two game seconds apart. The first boat waits only until the interval
				// drops below zero.
				spawnTimeInterval = 2;

				SpawnInfo info = spawns[0];

				// We don't use a queue here because we might
				// want to remove the last queued boat.
				if (info.landing != null) {
					RaiderSpawn spawn = Instantiate(spawnPrefab);
					spawn.raiderShipSmallPrefab = smallBoatPrefab;
					spawn.raiderShipLargePrefab = largeBoatPrefab;
					spawn.Spawn(info.torchmen, info.swordsmen, info.ogres, info.startCell, info.landing);
					raiderSpawns.Add(spawn);
					spawns.RemoveAt(0);
				}
			}
		}
	}

	int lastSpawnYear = -999;

	struct SpawnInfo {
		public int torchmen;
		public int swordsmen;
		public int ogres;
		public Cell startCell;
		public RaiderBoatLanding landing;

		public SpawnInfo(Cell start, RaiderBoatLanding _landing) {
			startCell = start;
			landing = _landing;
			torchmen = swordsmen = ogres = 0;
		}
	}

	// All queued boats to spawn
	List<SpawnInfo> spawns = new List<SpawnInfo>();

	public void OnNewYear() {

		bool anyRaid = false;

		// Check if any raids are in progress
		for (int i = 0; i < raiderSpawns.Count; i++) {
			// Any raid not yet back to None, including one that is leaving, counts as in progress and
			// blocks a new decision this year.
			if (raiderSpawns[i].state != RaiderSpawn.RaidState.None) {
				anyRaid = true;
				break;
			}
		}
		
		if (!anyRaid && StreamerUI.inst.activeBonus != TwitchBonuses.SafeYear && Player.inst.difficulty != Player.Difficulty.Peaceful) {
			int years = SpawnDecider();
			// A result of one or less means a raid is due within a year or was just queued, so the
			// keep gives a warning.
			if (years <= 1) {
				Player.inst.keep.AdviseVikings();
			}
		}
	}
	
	// This function uses a lot of magic numbers and could be more elegantly
	// written in the future if we have the time.

	public int SpawnDecider(int overrideSwords = -1, int overrideTorch = -1, int overrideOgre = -1) {
		int numberTorches = 0;
		int numberSwords = 0;
		int yearsSinceLastSpawn = Player.inst.CurrYear - lastSpawnYear;

		int yearsTillSpawn = 99999;
		int population = Player.inst.TotalWorkers();

		// Only this band needs more than 5 stone. At 45 workers or fewer the wait stays 99999, so
		// no raid happens without overrides.
		if (population > 45 && population <= 60 && Player.inst.Resources.Get(FreeResourceType.Stone) > 5) {
			yearsTillSpawn = 12;
			numberSwords = 4;
			numberTorches = 2;
		}
		else if (population > 60 && population <= 100) {
			yearsTillSpawn = 14;
			numberSwords = 8;
			numberTorches = 4;
		}
		else if (population > 100) {
			yearsTillSpawn = 16;
			numberSwords = 32;
			numberTorches = 6;
		}

		if (overrideSwords > 0) numberSwords = overrideSwords;
		if (overrideTorch > 0) numberTorches = overrideTorch;

		if (yearsSinceLastSpawn >= yearsTillSpawn || overrideSwords > 0 || overrideTorch > 0 || overrideOgre>0)
		{

			// Spawn raiders
			Cell startCell = World.inst.rimCells[Random.Range(0, World.inst.rimCells.Length - 1)];

			// Clears any boats still queued from an earlier decision.
			spawns.Clear();

			List<RaiderBoatLanding> landings = GetLandings(startCell);

			if (landings.Count == 0) {
				// Boats with no landings are not worth spawning
				Debug.LogError("船只没有靠岸点");
				// lastSpawnYear is left unchanged, so the next year tries again.
				return 1000;
			}

			// Keep track of the landings we use
			List<RaiderBoatLanding> landingsInUse = new List<RaiderBoatLanding>();
			// Each boat carries at most 8 swords and 2 torches. For example, 32 swords and 6
			// torches make 4 boats: the first three take 2 torches each and the fourth takes none.
			// When landings run out, the remaining troops are dropped.
			while (numberSwords > 0 || numberTorches > 0) {

				// Max swords
				int swordsToSpawn = numberSwords > 8 ? 8 : numberSwords;
				numberSwords = Mathf.Max(numberSwords - 8, 0);

				// Max torch
				int torchToSpawn = numberTorches > 2 ? 2 : numberTorches;
				numberTorches = Mathf.Max(numberTorches - 2, 0);

				// Landings within 4 units of one already in use are skipped, so boats spread along
				// the coast.
				RaiderBoatLanding landingPoint = RemoveNearestLanding(landings, startCell.Center, landingsInUse);
				if (landingPoint != null) {
					SpawnInfo info = new SpawnInfo(startCell, landingPoint);
					info.swordsmen = swordsToSpawn;
					info.torchmen = torchToSpawn;
					spawns.Add(info);
				}
			}

			bool addOgres = false;
			if (population > 100)
				addOgres = Random.Range(0f, 1f) > 0.3f;

			// Add an Ogre or Trebuchet to larger raids
			// Only add an ogre if we have the siege messaging box, or are forcing ogres.
			if (spawnSiegeWeapons || overrideOgre>0 || addOgres) {
				// One ogre per extra 100 workers, clamped to 1..8. For example, 350 workers gives
				// 2, and 150 gives 1. Integer division below 200 gives 0, which is clamped up to
				// 1.
				int ogres = Mathf.Clamp((population-100)/100, 1, 8);
				if (overrideOgre > 0) ogres = overrideOgre;

				for (int i = 0; i < ogres; i++) {
					RaiderBoatLanding landingPoint = RemoveNearestLanding(landings, startCell.Center, landingsInUse);
					if (landingPoint != null) {
						SpawnInfo ogreSpawnInfo = new SpawnInfo(startCell, landingPoint);
						ogreSpawnInfo.swordsmen = 2;
						ogreSpawnInfo.ogres = 1;
						spawns.Add(ogreSpawnInfo);
					}
				}
			}



			lastSpawnYear = Player.inst.CurrYear;
		}

		// For example, with a wait of 14 and 10 years passed, this returns 4. Right after queuing
		// a raid it returns yearsTillSpawn minus the years that had passed.
		return yearsTillSpawn - yearsSinceLastSpawn;
	}
	
	// This function returns the closest raider to the given position,
	// optionally ignoring siege monsters
	public GameObject ClosestRaider(Vector3 pos, bool ignoreOgres = false) {
		GameObject closestRaider = null;
		float smallestDistance = float.PositiveInfinity;
		
		for (int i = 0; i < raiderSpawns.Count; i++) {
			GameObject raider = raiderSpawns[i].ClosestRaider(pos, ignoreOgres);
			if (raider == null)
				continue;
			
			float distance = Vector3.Distance(raider.transform.position, pos);
			if (distance < smallestDistance) {
				smallestDistance = distance;
				closestRaider = raider;
			}
		}
		
		return closestRaider;
	}

	/// <summary>
	/// A landing is a passable water cell with an open land neighbour that has building access. The
	/// two water cells beside it, and two more steps out on each side, must also be water, and a
	/// boat path from the start must exist. The result is empty when there is no keep.
	/// </summary>
	public static List<RaiderBoatLanding> GetLandings(Cell startCell) {
		List<RaiderBoatLanding> landings = new List<RaiderBoatLanding>();
		if (Player.inst.keep == null)
			return landings;

		Cell[] neighbors = new Cell[4];

		foreach (Cell c in World.inst.GetCellsData()) {

			// Boats only land from water cells
			if (c.Type != ResourceType.Water)
				continue;
			
			if (World.BlocksWaterPath(c))
				continue;

			// Check neighbors
			World.inst.GetNeighborCells(c, ref neighbors);
			
			for (int i = 0; i < neighbors.Length; i++) {
				Cell neighbor = neighbors[i];
				
				// Bounds check
				if (!(neighbor != null))
					continue;
				
				
				if (World.BlocksFootPathForVikings(neighbor))
					continue;

				// Check if neighbor is sideways to a cell
				// to make a landing larger than one tile
				int prevI = i - 1;
				// Neighbor order is treated as cyclic, so i-1 and i+1 are the two cells sideways
				// to the land cell.
				if (prevI < 0) prevI += 4;
				int nextI = ((i + 1) % 4);

				Cell prevSide = neighbors[prevI];
				Cell nextSide = neighbors[nextI];

				bool largeLandingSite = true;
				Cell originalPrevSide = prevSide;
				Cell originalNextSide = nextSide;

				// Walks two steps outward on both sides. A missing or non-water cell on either
				// side rejects the site.
				for (int iter = 0; iter < 2; iter++) {

					// Check if neighbor is valid
					if (prevSide != null && prevSide.Type == ResourceType.Water) {
						if (nextSide != null && nextSide.Type == ResourceType.Water) {
							prevSide = World.inst.GetNeighborCells(prevSide)[prevI];
							nextSide = World.inst.GetNeighborCells(nextSide)[nextI];
						}
						else {
							largeLandingSite = false;
						}
					}
					else {
						largeLandingSite = false;
					}
				}

				if (largeLandingSite && neighbor.buildingAccess) {
					// Boat needs to make it to this cell
					if (World.inst.FindBoatPath(startCell.Center, c.Center) != null) {
						landings.Add(new RaiderBoatLanding(c, neighbor, originalPrevSide, originalNextSide));
					}
				}
			}
		}

		return landings;
	}
	
	// This method returns the nearest landing from the given position,
	// removing the landing from the landings list in the process
	private RaiderBoatLanding RemoveNearestLanding(List<RaiderBoatLanding> landings, Vector3 pos, List<RaiderBoatLanding> landingsInUse) {
		
		RaiderBoatLanding closestLanding = null;
		float smallestDistance = float.MaxValue;

		for (int i = 0; i < landings.Count; i++) {
			// Check if landing has already been used
			bool skipLanding = false;
			for (int j = 0; j < landingsInUse.Count; j++) {
				// 16 is the squared distance, so this means within 4 units.
				if ((landingsInUse[j].BoatLanding - landings[i].BoatLanding).sqrMagnitude < 16) {
					// Find another landing far away
					skipLanding = true;
					break;
				}
			}

			if (skipLanding)
				continue;
			
			float dist = (landings[i].BoatLanding - pos).sqrMagnitude;
			if (dist < smallestDistance) {
				// Store closest landing
				smallestDistance = dist;
				closestLanding = landings[i];
			}

		}

		if (closestLanding != null) {
			landings.Remove(closestLanding);
			landingsInUse.Add(closestLanding);
		}
		
		return closestLanding;
	}
	
	[System.Serializable]
	public class RaiderSystemSaveData : SaveClass<RaiderSystem, RaiderSystemSaveData>
	{
		/// <summary>
		/// Nothing about raids is saved. Pack only changes the message that Unpack logs.
		/// </summary>
		string loadString = "Wrong message";
		
		public override RaiderSystemSaveData Pack(RaiderSystem d)
		{
			loadString = "We loaded the raiders!";
			return this;
		}
		
		public override RaiderSystem Unpack(RaiderSystem d)
		{
			Debug.Log(loadString);
			return d;
		}
	}
}
