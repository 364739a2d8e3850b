/*
 * Schedules dragon attacks on each season change, spawns small or large dragons from prefabs, and
 * keeps the live ones in currentDragons. The instance registers itself as inst in Awake and
 * subscribes to the weather's season event in Start. OnSeasonChange decides when an attack happens
 * and how many buildings it burns. DragonVisit picks the size, Spawn initialises the dragon and
 * adds it to the list, and Update destroys dragons that report completion. The camera follows a
 * dragon that is in a move action, and the nested save class stores and rebuilds this state.
 */
using UnityEngine;
using System.Collections.Generic;


public class DragonSpawn : MonoBehaviour, ICamTrackable
{
	/// <summary>
	/// Fallback for camera tracking once no dragon is moving. Unity's null check treats a destroyed
	/// dragon as null, so the keep is used after that.
	/// </summary>
	DragonController lastTracked;
	public	GameObject dragonLevel1Prefab;
	public GameObject dragonLevel2Prefab;
	public List<DragonController> currentDragons;
	public static DragonSpawn inst;

	[Header("Dragon Attack Settings")]
	public int yearsUntilNextAttack = 0;

	public int totalDragonAttacks = 0;

	public float smallDragonSpawnChance = 0.75f;
	public float largeDragonSpawnChance = 0.25f;

	public int previewPopulationThreshold = 20;
	public int startSpawningPopulationThreshold = 100;
	public int additionalPopulationThreshold = 50;
	public int additionalBurnPerThreshold = 1;

	public int MinAttackYearSpan = 2;
	public int MaxAttackYearSpan = 5;
	public int NumHarmlessFirstAttacks = 1;

	UnityEngine.Vector3 ICamTrackable.GetDesiredTrackingPos()
	{
		// The first dragon in list order that is in either move action is followed and remembered.
		foreach(DragonController dragon in currentDragons)
		{
			if(dragon.GetState() == DragonController.DragonState.HarmlessMoveAction ||
				dragon.GetState() == DragonController.DragonState.BurnMoveAction)
			{
				lastTracked = dragon;
				
				return dragon.transform.position;
			}
		}
		if(lastTracked != null)
		{
			return lastTracked.transform.position;
		}
		else
		{
			return Player.inst.keep.transform.position;
		}
	}

	void Awake()
	{
		inst = this;
	}

	void Start ()
	{
		Weather.inst.OnSeasonChange += OnSeasonChange;
	}

	void OnSeasonChange(object sender, Weather.SeasonChangeArgs e)
	{
		// Easy gets no dragons.
		if (Player.inst.difficulty == Player.Difficulty.Easy)	// No dragons on easy mode
			return;

		// Should the preview dragon attack
		if(Player.inst.Workers.Count >= previewPopulationThreshold && totalDragonAttacks == 0)
		{
			DragonVisit(0);
			totalDragonAttacks++;
		}

		// The comparison is strict, so at exactly startSpawningPopulationThreshold workers no
		// summer attack happens. The countdown also only advances in summers above that threshold.
		if (e.season == Weather.Season.Summer && (Player.inst.Workers.Count > startSpawningPopulationThreshold)) 
		{
			if(yearsUntilNextAttack <= 0)
			{
				// Spawn alone to start and increase every 50 population
				int buildingsToBurn = 1;
				// Integer division counts whole steps above the threshold. With 230 workers and
				// the defaults, (230 - 100) / 50 = 2 steps, and 1 + 2 * 1 = 3 buildings.
				buildingsToBurn += ((Player.inst.Workers.Count - startSpawningPopulationThreshold) / additionalPopulationThreshold) * additionalBurnPerThreshold;
				totalDragonAttacks++;

				DragonVisit(buildingsToBurn);

				// Random.Range with ints excludes the maximum, so the defaults give 2 to 4 summers
				// until the next attack.
				yearsUntilNextAttack = Random.Range(MinAttackYearSpan, MaxAttackYearSpan);
			}
			else
				yearsUntilNextAttack--;
		}
	}

	public void Reset()
	{
		yearsUntilNextAttack = 0;

		for(int i = 0; i < currentDragons.Count; i++)
		{
			Destroy(currentDragons[i].gameObject);
		}
		
		currentDragons.Clear();
	}

	// Update is called once per frame
	void Update () 
	{
	// Take all the dragons that are complete and hide them
	for(int i = 0; i < currentDragons.Count; i++)
	{
		// Hide removes the dragon from currentDragons, so i is stepped back to revisit the item
		// that moved into this slot.
		if(currentDragons[i].IsCompleted())
		{
			Hide(currentDragons[i]);
			i--;
		}
	}
	}

	public void Hide(DragonController dragon)
	{
		// Dragon has already hidden itself, just remove it from the active list
		currentDragons.Remove(dragon);

		Destroy(dragon.gameObject);
	}

	private void SpawnMamaDragon(int buildingsToBurn)
	{
		GameObject dragonObj = GameObject.Instantiate(dragonLevel2Prefab as GameObject);
		DragonController dragon = dragonObj.GetComponent<DragonController >();

		Spawn(dragon, buildingsToBurn, 600, 200, 3.0f, 3.0f, 4.0f, 1.0f);
	}
	private void SpawnBabyDragon(int buildingsToBurn)
	{
		GameObject dragonObj = GameObject.Instantiate(dragonLevel1Prefab as GameObject);
		DragonController dragon = dragonObj.GetComponent<DragonController >();

		Spawn(dragon, buildingsToBurn, 600, 150, 0.0f, 2.0f, 3.0f, 1.0f);
	}

	public void DragonVisit(int numBuildingsToBurn)
	{
		// During the SafeYear bonus no dragon appears, but callers have already counted the
		// attack, and OnSeasonChange still resets the countdown.
		if(StreamerUI.inst.activeBonus == TwitchBonuses.SafeYear)
			return;

		// The two chances act as weights over their sum. With the defaults a roll below 0.75 out
		// of 1.0 gives the small dragon, so 3 and 1 would give the same 75/25 split.
		float roll = Random.Range(0f, smallDragonSpawnChance + largeDragonSpawnChance);

		// Smaller dragon
		if(roll < smallDragonSpawnChance)
			SpawnBabyDragon(numBuildingsToBurn);
		else	// Big one
			SpawnMamaDragon(numBuildingsToBurn);

	}

	public void Spawn(DragonController dragon, 
	                  int burnItems, int maxStay, int hp, 
	                  float waggle,
	                  float normalFly,
	                  float retreatFly,float strengthScaler)
	{
		// The instance is activated before Init runs and is then owned by currentDragons, which
		// Reset and Hide destroy from.
		dragon.gameObject.SetActive(true);
		dragon.Init(burnItems, hp, maxStay, waggle,normalFly,retreatFly,strengthScaler);
		currentDragons.Add(dragon);
	}

	public DragonController ClosestDragon(Vector3 pos)
	{
		DragonController closest = null;
		float dist = float.PositiveInfinity;

		foreach(DragonController dragon in currentDragons)
		{
			// Dead dragons are skipped. The result is null when the list is empty or every dragon
			// is dead.
			if(dragon.GetState() == DragonController.DragonState.Dead)
				continue;

			var d = Vector3.Distance(dragon.transform.position, pos);
			if(d < dist)
			{
				dist = d;
				closest = dragon;
			}
		}

		return closest;
	}

    /// <summary>
    /// Pack copies the attack counters and packs each current dragon in list order. Unpack
    /// instantiates a prefab for each saved dragon according to its type and restores it through
    /// the dragon's own Unpack instead of Spawn.
    /// </summary>
    [System.Serializable]
    public class DragonSpawnSaveData : SaveClass<DragonSpawn, DragonSpawnSaveData>
	{
		public int yearsUntilNextAttack;
		public int totalDragonAttacks;
		public DragonController.DragonControllerSaveData[] dragonSaves;
		public override DragonSpawnSaveData Pack(DragonSpawn d)
		{
			yearsUntilNextAttack = d.yearsUntilNextAttack;
			totalDragonAttacks = d.totalDragonAttacks;
			dragonSaves = new DragonController.DragonControllerSaveData[d.currentDragons.Count];
			for(int i = 0; i < d.currentDragons.Count; ++i)
			{
				dragonSaves[i] = new DragonController.DragonControllerSaveData().Pack(d.currentDragons[i]);
			}
			return this;
		}

		public override DragonSpawn Unpack(DragonSpawn d)
		{
			d.yearsUntilNextAttack = yearsUntilNextAttack;
			d.totalDragonAttacks = totalDragonAttacks;
			d.currentDragons.Clear();
			for(int i = 0; i < dragonSaves.Length; ++i)
			{
				var ds = dragonSaves[i];
				DragonController dController;
				switch(ds.type)
				{
					case DragonController.DragonType.Dragon:
						dController = Instantiate(d.dragonLevel1Prefab).GetComponent<DragonController>();
						break;
					case DragonController.DragonType.BigDragon:
						dController = Instantiate(d.dragonLevel2Prefab).GetComponent<DragonController>();
						break;
					// An unknown type is logged and falls back to the small dragon prefab, so the
					// saved dragon still loads.
					default:
						Debug.LogError("Default case hit for dragon type");
						dController = Instantiate(d.dragonLevel1Prefab).GetComponent<DragonController>();
						break;
				}	
				ds.Unpack(dController);
				d.currentDragons.Add(dController);
			}
			return d;
		}
	}
}
