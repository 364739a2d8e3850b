/*
 * Runs the town simulation for one player as a singleton MonoBehaviour: it holds the villagers,
 * buildings, residences, storages and happiness state that other code reaches through Player.inst.
 * Each frame Update advances all tickables, rebuilds the spendable resource totals from storages,
 * carriers, stacks and unfinished buildings, and, once a keep exists, runs food, happiness, fire,
 * arrival, random-event and plague steps in a fixed order. Workers, Homeless, Buildings and
 * Residentials are shared by those steps; DestroyPerson removes a villager from Workers and
 * Homeless together. The nested PlayerSaveData saves this state plus each tile's building stack,
 * and on load resets the player, rebuilds villagers, instantiates every building and then places
 * them in priority order.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Code.Jobs;
using Assets.Interface;
using System.Linq;
using Assets.Code;
using Assets;
using System;

public class Player:MonoBehaviour
{    
    /// <summary>
    /// Multiplies Time.deltaTime for the simulation, happiness, arrival and event timers; the
    /// periodic fire timer in UpdateSpontaneousCombustion advances on unscaled Time.deltaTime.
    /// </summary>
    public float timeScale=1f;

    public AnimationCurve showBounce;
    public AnimationCurve walkBounce;

    /// <summary>
    /// Copied into Resources by Reset.
    /// </summary>
    public Assets.Code.ResourceAmount StartingResources;
    /// <summary>
    /// Rebuilt every frame by CountResources, so any change to a non-gold amount here lasts only
    /// until the next frame; gold is the only amount carried over.
    /// </summary>
    public Assets.Code.ResourceAmount Resources;

    /// <summary>
    /// Serializable snapshot of the player; Pack fills it from a live Player and Unpack writes it
    /// back, recreating villagers and buildings.
    /// </summary>
    [Serializable]
    public class PlayerSaveData : SaveClass<Player, Player.PlayerSaveData>
    {
        public int bannerIdx;
        public int TownHappiness;
        public int HappinessFromReligion;
        public int HappinessFromFood;
        public int HappinessFromMods;
        ResourceAmount Resources;
        public List<Villager.VillagerSaveData> Workers;
        /// <summary>
        /// Villager guids only; Unpack resolves them through GetWorker against the freshly rebuilt
        /// Workers list, so villagers must be restored before this is read.
        /// </summary>
        public List<Guid> HomelessData;
        public bool bDidFirstFire;
        public int TaxRate;
        public Difficulty Difficulty;
        public int CurrYear;

        /// <summary>
        /// Each array is the whole stack of buildings on one cell, bottom first, and its index
        /// becomes the load priority in Unpack.
        /// </summary>
        public List<Building.BuildingSaveData[]> structures;
        public List<Building.BuildingSaveData[]> subStructures;
        public List<HappinessMod> happinessMods;
        
        /// <summary>
        /// Copies scalar state, packs each villager, records homeless by guid, and walks the whole
        /// grid to pack structure and substructure stacks.
        /// </summary>
        public override Player.PlayerSaveData Pack(Player p)
        {
            this.bannerIdx = p.bannerIdx;
            this.Workers = new List<Villager.VillagerSaveData>();
            for (int i = 0; i < p.Workers.Count; i++)
            {
                this.Workers.Add(new Villager.VillagerSaveData().Pack(p.Workers[i]));
            }
            this.HomelessData = new List<Guid>();
            for (int i = 0; i < p.Homeless.Count; i++)
            {
                this.HomelessData.Add(p.Homeless[i].guid);
            }

            this.structures = new List<Building.BuildingSaveData[]>();
            this.subStructures = new List<Building.BuildingSaveData[]>();

            // The distance test keeps only the cell on which the bottom structure's transform
            // sits, so a building covering several cells is saved once instead of once per covered
            // cell.
            World.inst.ForEachTile(0, 0, World.inst.GridWidth, World.inst.GridHeight, (x, z, cell) =>
            {
                //for building..
                if (cell.OccupyingStructure.Count > 0 && Vector3.Distance(cell.BottomStructure.transform.position, cell.Position) <= 0.00001f)
                {
                    // Array order follows OccupyingStructure order, which Unpack relies on for
                    // stacking order.
                    Building.BuildingSaveData[] newData = new Building.BuildingSaveData[cell.OccupyingStructure.Count];
                    for (int i = 0; i < cell.OccupyingStructure.Count; i++)
                    {
                        Building.BuildingSaveData data = new Building.BuildingSaveData().Pack(cell.OccupyingStructure[i]);
                        newData[i] = data;
                    }
                    structures.Add(newData);
                }

                //for substructures
                if (cell.SubStructure.Count > 0 && Vector3.Distance(cell.TopSubStructure.transform.position, cell.Position) <= 0.00001f)
                {
                    // Same scheme as above, keyed on the top substructure's position.
                    Building.BuildingSaveData[] newData = new Building.BuildingSaveData[cell.SubStructure.Count];
                    for (int i = 0; i < cell.SubStructure.Count; i++)
                    {
                        Building.BuildingSaveData data = new Building.BuildingSaveData().Pack(cell.SubStructure[i]);
                        newData[i] = data;
                    }

                    subStructures.Add(newData);
                }
            });
            
            this.TownHappiness = p.TownHappiness;
            this.HappinessFromReligion = p.HappinessFromReligion;
            this.HappinessFromMods = p.HappinessFromMods;
            this.HappinessFromFood = p.HappinessFromFood;
            this.Resources = p.Resources;
            this.bDidFirstFire = p.bDidFirstFire;
            this.TaxRate = p.taxRate;
            this.Difficulty = p.difficulty;
            this.CurrYear = p.CurrYear;
            // Stores the player's list reference itself, so the snapshot and the live player share
            // one list until Unpack or Reset replaces or clears it.
            this.happinessMods = p.happinessMods;
            
            
            return this;
        }


        /// <summary>
        /// Pairs a freshly instantiated building with the save data it came from and a sort key, so
        /// placement can run after every building exists.
        /// </summary>
        private class BuildingLoadHelper
        {
            public Building building;
            public Building.BuildingSaveData buildingSaveData;
            public int priority;

            public BuildingLoadHelper(Building b, Building.BuildingSaveData d, int loadPriority)
            {
                this.building = b;
                this.buildingSaveData = d;
                this.priority = loadPriority;
            }
        }

        /// <summary>
        /// Looks up the prefab by unique name, instantiates it, runs Init before Unpack, parents it
        /// under buildingContainer and registers it in Buildings, ResourceStorage, WagePayers and
        /// keep as its components require. It does not place the building on the grid; Unpack does
        /// that later. An unknown name is logged and returns null, which callers skip.
        /// </summary>
        public Building ProcessBuilding(Building.BuildingSaveData structureData)
        {
            Building newPrefab = GameState.inst.GetPlaceableByUniqueName(structureData.uniqueName);
            if (newPrefab)
            {
                Building newBuilding = GameObject.Instantiate(newPrefab);
                newBuilding.Init();
                newBuilding.transform.parent = Player.inst.buildingContainer.transform;
                structureData.Unpack(newBuilding);
                Player.inst.Buildings.Add(newBuilding);
                var storage = newBuilding.GetComponent<Assets.Interface.IResourceStorage>();
                if (storage != null) { Player.inst.ResourceStorage.Add(storage); }

                var payer = newBuilding.GetComponent<WagePayer>();
                if (payer != null) { Player.inst.WagePayers.Add(payer); }

                if (newBuilding.GetComponent<Keep>() != null)
                {
                    Player.inst.keep = newBuilding.GetComponent<Keep>();
                }

                return newBuilding;
            }
            else
            {
                Debug.LogError(structureData.uniqueName + " failed to load correctly");
            }
            return null;
        }


        /// <summary>
        /// Reset runs first so old buildings, villagers and static registries are gone before
        /// anything is recreated; then scalars, villagers, homeless and finally buildings are
        /// restored in that order.
        /// </summary>
        public override Player Unpack(Player p)
        {
            p.Reset();

            p.bannerIdx = bannerIdx;
            p.TownHappiness = TownHappiness;
            p.HappinessFromReligion = HappinessFromReligion;
            p.HappinessFromMods = HappinessFromMods;
            p.HappinessFromFood = HappinessFromFood;
            p.Resources = Resources;
            p.bDidFirstFire = bDidFirstFire;
            p.taxRate = TaxRate;
            p.difficulty = Difficulty;
            p.CurrYear = CurrYear;
            p.happinessMods = happinessMods;
            // Keeps the list non-null so UpdateHappinessFromMods and AddHappinessMod can iterate
            // it.
            if (p.happinessMods == null) { p.happinessMods = new List<Player.HappinessMod>(); }

            p.Workers.Clear();
            p.Homeless.Clear();
            for (int i = 0; i < Workers.Count; i++)
            {
                // The villager is created at its saved position and then receives the rest of its
                // saved state.
                Villager v = World.inst.personModel.Create(Workers[i].pos);
                Workers[i].Unpack(v);
                p.Workers.Add(v);
            }

            // Needs the loop above to have finished, since GetWorker searches the rebuilt Workers
            // list.
            p.Homeless.AddRange(HomelessData.Select(x => p.GetWorker(x)));


            //spawn the things..
            List<BuildingLoadHelper> buildingsToPlace = new List<BuildingLoadHelper>();
            // All structures and substructures are instantiated before any is placed, so Buildings
            // already holds every building when PlaceFromLoad and UnpackStage2 run.
            for (int j = 0; j < structures.Count; j++)
            {
                Building.BuildingSaveData[] d = structures[j];

                for (int i = 0; i < d.Length; i++)
                {
                    Building building = ProcessBuilding(d[i]);
                    if (building != null)
                    {
                        // Priority is the index within the cell stack: 0 for the bottom building,
                        // 1 for the one on top of it, and so on.
                        buildingsToPlace.Add(new BuildingLoadHelper(building, d[i], i));
                    }
                }
            }

            for (int j = 0; j < subStructures.Count; j++)
            {
                Building.BuildingSaveData[] d = subStructures[j];

                for (int i = 0; i < d.Length; i++)
                {
                    Building building = ProcessBuilding(d[i]);
                    if (building != null)
                    {
                        // Subtracting 1000 sorts every substructure ahead of every structure; a
                        // substructure at index 2 gets -998, which still precedes a structure at
                        // index 0.
                        buildingsToPlace.Add(new BuildingLoadHelper(building, d[i], i-1000));
                    }
                }
            }

            // OrderBy is stable, so all bottom buildings across the map are placed before any
            // second-level building, with ties kept in grid order; stage-two unpacking for each
            // building follows its placement.
            foreach (BuildingLoadHelper b in buildingsToPlace.OrderBy(x => x.priority))
            {
                World.inst.PlaceFromLoad(b.building);
                b.buildingSaveData.UnpackStage2(b.building);
            }
            
            
            // Runs after all placement so each road sees its final neighbours when recomputing
            // rotation; every "path" building is expected to carry a Road component.
            foreach (BuildingLoadHelper b in buildingsToPlace)
            {
                if (b.building.CategoryName == "path")
                {
                    var road = b.building.GetComponent<Road>();
                    road.UpdateRotation();
                }
            }

            
            // Tells every child of the building container that the keep was added;
            // DontRequireReceiver stops children without an OnAnyBuildingAdded handler from
            // raising errors.
            if (Player.inst.keep != null)
            {
                p.buildingContainer.BroadcastMessage("OnAnyBuildingAdded", Player.inst.keep.GetComponent<Building>(), 
                    SendMessageOptions.DontRequireReceiver);
            }

            return p;
        }
    }

    public Player.Difficulty difficulty = Difficulty.Easy;
    /// <summary>
    /// NumSettings is not a playable setting; it is the count of the ones before it and sizes
    /// difficultySettings.
    /// </summary>
    public enum Difficulty
    {
        Peaceful,
        Easy,
        Hard,
        NumSettings
    }
    /// <summary>
    /// One slot per difficulty, indexed by casting Difficulty to int (three slots).
    /// </summary>
    public DifficultySettings[] difficultySettings = new DifficultySettings[(int)(Difficulty.NumSettings)];

    /// <summary>
    /// Kept out of Unity's own serialization; PlayerSaveData carries it instead.
    /// </summary>
    [System.NonSerialized]
    public int CurrYear = 0;
    
    public ThoughtBubble thoughtPrefab;
    
    [HideInInspector]
    public GameObject buildingContainer;

    public int InitialWorkers = 5;
    /// <summary>
    /// Subset of Workers: every homeless villager is also in Workers, and DestroyPerson and
    /// AbductPerson remove from both.
    /// </summary>
    internal List<Villager> Homeless = new List<Villager>(3);    
    internal List<Villager> Workers = new List<Villager>(100);
    public List<IResidence> Residentials = new List<IResidence>();
    internal List<Building> Buildings = new List<Building>();
    internal List<IResourceStorage> ResourceStorage = new List<IResourceStorage>();
    /// <summary>
    /// Filled by ProcessBuilding with every loaded building that has a WagePayer component.
    /// </summary>
    internal ArrayExt<WagePayer> WagePayers = new ArrayExt<WagePayer>(50);

   
    /// <summary>
    /// Assigned by ProcessBuilding on load or found by name in Update; most simulation steps run
    /// only while it is set.
    /// </summary>
    internal Keep keep;
    public float SecondsPerEat = 5f;

    /// <summary>
    /// Recomputed every frame by ClampFood.
    /// </summary>
    internal int MaxFoodStorage;

    public int TownHappiness = 100;

    /// <summary>
    /// Controls the 3-second period of the main happiness recompute in UpdateHappiness.
    /// </summary>
    Timer HappinessTimer = new Timer(3f);
    

    internal float ChurchNeed = 0;
    
    /// <summary>
    /// Filled during the Workers loop in Update and drained after it, so Workers is not changed
    /// while being iterated.
    /// </summary>
    List<Villager> PlagueDeathQueue = new List<Villager>();
    int PlagueDeaths = 0;
    /// <summary>
    /// Seconds since the last plague death; the batch is reported once it passes 3.
    /// </summary>
    float PlagueDeathTime = 0f;

    /// <summary>
    /// Set in Start; the save helper and many callers reach the player only through this field.
    /// </summary>
    public static Player inst;
    

    bool bDidFirstFire = false;
    /// <summary>
    /// First fires after 30 seconds, then its duration is rerolled each time it fires.
    /// </summary>
    Timer combustionTimer = new Timer(30 * 1);

    internal int CurrTargetHappiness=0;
    internal int HappinessFromMods = 0;
    internal int houseHappiness = 0;
    /// <summary>
    /// Timed happiness modifiers, at most one per id, summed into HappinessFromMods every frame.
    /// </summary>
    internal List<HappinessMod> happinessMods = new List<HappinessMod>();
    
    /// <summary>
    /// A value type, so code that changes an entry must write the copy back into the list.
    /// </summary>
    [Serializable]
    public struct HappinessMod
    {
        /// <summary>
        /// Seconds left; the mod is removed once this drops below zero.
        /// </summary>
        public float time; 
        public int amount;
        public string id;
        public string description;
    }
    /// <summary>
    /// Set by SetDespairForVikings and logged in place of arrivals while the "vikingattack" mod is
    /// active.
    /// </summary>
    string despairString = "";
    Timer personArrivalTimer = new Timer(60f);

    Timer randomEventTimer = new Timer(60f);
    public int HappinessFromFood = 20;

    public string[] dragonThoughts;
    public string[] villagerThoughts;
    /// <summary>
    /// Starving villagers collected during EatFood so they can be removed after the Workers loop
    /// ends.
    /// </summary>
    List<Villager> deathQueue = new List<Villager>(5);
    int StarvationDeaths = 0;
    float StarvationTimer = 0;
    /// <summary>
    /// One wheat per meal, taken from the villager's home storage.
    /// </summary>
    ResourceAmount personMeal = ResourceAmount.Make(FreeResourceType.Wheat, 1);
    /// <summary>
    /// When true, PersonEatFood reports every villager as fed.
    /// </summary>
    private bool disableFood = false;
    internal int HappinessFromReligion = 0;
    internal int HappinessFromHomeless = 0;
    /// <summary>
    /// Number of villagers one church satisfies in UpdateReligion.
    /// </summary>
    int PeoplePerChurch = (100);
    int fixedRate = 0;
    /// <summary>
    /// Cycles 0 to 3 through CycleTaxRate and is forced to 0 each frame while no throneroom exists.
    /// </summary>
    public int taxRate = 0;

    /// <summary>
    /// Linear scan over Buildings, including unbuilt ones.
    /// </summary>
    internal bool DoesAnyBuildingHaveUniqueName(string uniqueName)
    {
        for (int i = 0; i < Buildings.Count; i++)
        {
            if (Buildings[i].UniqueName == uniqueName)
                return true;
        }

        return false;
    }

    public void AddResidential(IResidence res)
    {
        Residentials.Add(res);
    }

    public void RemoveResidential(IResidence res)
    {
        Residentials.Remove(res);
    }
    
    /// <summary>
    /// Spreads homeless villagers along a 2-unit line through the cell centre; the loop runs
    /// Count+2 steps but skips the first and last. With 2 homeless, t is 1/4 and 2/4, placing them
    /// 0.5 units left of centre and at the centre.
    /// </summary>
    public void TeleportHomelessToCell(Cell cell)
    {
        for (int i = 0; i < Homeless.Count + 2; i++)
        {
            if (i!=0 && i != Homeless.Count + 1)
            {
                Homeless[i-1].transform.position = Vector3.Lerp(cell.Center - new Vector3(1f, 0f, 0f),
                    cell.Center + new Vector3(1f, 0f, 0f), (float)(i) /
                    ((float)Homeless.Count + 2));
            }
        }
    }

    /// <summary>
    /// Considers only villagers with no job, compares squared distances to skip the square root,
    /// and returns null when nobody is idle.
    /// </summary>
    public Villager GetNearestAvailableWorker(Vector3 p)
    {
        Villager nearest = null;
        float dist = float.MaxValue;
        
        for (int i = 0; i < Workers.Count; i++)
        {
            if (Workers[i].job == null)
            {
                var currDist = (p - Workers[i].transform.position).sqrMagnitude;
                if (currDist < dist)
                {
                    dist = currDist;
                    nearest = Workers[i];
                }
            }
        }

        return nearest;       
    }

    /// <summary>
    /// Same search as above without the job filter; null only when Workers is empty.
    /// </summary>
    public Villager GetNearestWorker(Vector3 p)
    {
        Villager nearest = null;
        float dist = float.MaxValue;

        for (int i = 0; i < Workers.Count; i++)
        {
            var currDist = (p - Workers[i].transform.position).sqrMagnitude;
            if (currDist < dist)
            {
                dist = currDist;
                nearest = Workers[i];
            }
        }

        return nearest;
    }

    /// <summary>
    /// Includes unbuilt buildings; null when Buildings is empty.
    /// </summary>
    public Building GetNearestBuilding(Vector3 p)
    {
        Building nearest = null;

        float dist = float.MaxValue;

        for (int i = 0; i < Buildings.Count; i++)
        {
            var currDist = (p - Buildings[i].transform.position).sqrMagnitude;
            if(currDist < dist)
            {
                dist = currDist;
                nearest = Buildings[i];
            }
        }

        return nearest;
    }

    /// <summary>
    /// Counts villagers whose job is null.
    /// </summary>
    public int AvailableWorkers()
    {
        int numAvailable = 0;

        for (int i = 0; i < Workers.Count; i++)
        {
            if (Workers[i].job == null)
            {
                numAvailable++;
            }
        }

        return numAvailable;
    }

    public int TotalWorkers()
    {
        return Workers.Count;
    }

    /// <summary>
    /// Only residences whose Building reports IsBuilt add slots; each IResidence is cast to
    /// MonoBehaviour, so it must be a component on a GameObject with a Building.
    /// </summary>
    public int TotalResidentialSlots()
    {
        int slots = 0;
        for (int i = 0; i < Residentials.Count; i++)
        {
            var def = Residentials[i];
            if((def as MonoBehaviour).GetComponent<Building>().IsBuilt())
            {
                slots += def.GetTotalResidentialSlots();
            }
        }

        return slots;
    }
    
    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public IEnumerable<Villager> GetVillagers()
    {
        return Workers;
    }

    /// <summary>
    /// List.Find returns null when no villager has this guid.
    /// </summary>
    public Villager GetWorker(System.Guid id)
    {
        return Workers.Find((p) => { return p.guid == id; });
    }

    /// <summary>
    /// Returns null when no building has this guid.
    /// </summary>
    public Building GetBuilding(System.Guid id)
    {
        return Buildings.Find((p) => { return p.guid == id; });
    }

    
    /// <summary>
    /// Sets the singleton; code that reads Player.inst before Start has run gets null.
    /// </summary>
    void Start()
    {
        inst = this;
    }

    public void Create()
    {
        Reset();
    }

    /// <summary>
    /// Each starting villager goes into both Workers and Homeless and gets a random hunger between
    /// 0 and 1 so first meals are staggered. It is moved to the child named InitialWorker1 to
    /// InitialWorkerN under the keep's first child, so the keep model needs at least InitialWorkers
    /// such markers.
    /// </summary>
    public void SetupInitialWorkers(Keep keep)
    {
        for (int i = 0; i < InitialWorkers; i++)
        {
            Villager v = World.inst.personModel.Create(Vector3.zero);
            v.hunger = UnityEngine.Random.value;
            Workers.Add(v);
            Homeless.Add(v);

            v.TeleportTo(keep.transform.GetChild(0).FindChild("InitialWorker"+(i+1)).transform.position);
        }
    }

    /// <summary>
    /// Destroys every building, clears the static job and resource registries, recreates the
    /// building container, releases villagers and restores starting values; Unpack depends on this
    /// to start from an empty town.
    /// </summary>
    public void Reset()
    {
        if (buildingContainer)
        {
            // Unity's Destroy takes effect at the end of the frame, so these objects still exist
            // for the rest of this call.
            var children = buildingContainer.transform.GetComponentsInChildren<Building>();
            for (int i = 0; i < children.Length; i++)
            {
                Destroy(children[i].gameObject);
            }
        }
        FreeResourceGathererJob.Reset();
        BuilderJob.builders.Clear();
        FreeResource.freeResources.Clear();
        ResourceStackAutoManager.stacks.Clear();

        // The old container is replaced with a fresh empty one named "Buildings" that
        // ProcessBuilding parents new buildings under.
        Destroy(buildingContainer);
        buildingContainer = new GameObject();
        buildingContainer.name = "Buildings";

        foreach (var w in Workers)
        {
            w.Release();
        }

        Workers.Clear();

        foreach (var w in Homeless)
        {
            w.Release();
        }
        Homeless.Clear();
        Residentials.Clear();

        Buildings.Clear();
        ResourceStorage.Clear();
        WagePayers.Clear();
        JobSystem.inst.ClearAllJobs();
        MaxFoodStorage = 0;
        ChurchNeed = 0;
        Resources = StartingResources;

        bannerIdx = 0;

        TownHappiness = 100;
        HappinessFromReligion = 0;
        
        // The first UpdateFood call clamps this into -25..0, so it lasts at most one happiness
        // tick.
        HappinessFromFood = 50;
        HappinessFromHomeless = 0;
        
        despairString = "";
        happinessMods.Clear();
    }

    /// <summary>
    /// Rebuilds Resources as the amount the player can spend: public storage, carried and loose
    /// cargo and auto stacks, minus what unfinished buildings and the building on the cursor still
    /// need. Gold is read first and written back at the end, so gold is kept rather than recounted.
    /// </summary>
    void CountResources()
    {
        int gold = Resources.Get(FreeResourceType.Gold);
        Resources = new ResourceAmount();
        for (int i = 0; i < ResourceStorage.Count; i++)
        {
            var stor = ResourceStorage[i];
            Resources.Add(stor.StoredPublicResources());
        }

        //count villager cargo
        var trans = FreeResourceGathererJob.transporters;
        for (int i = 0; i < trans.Count; i++)
        {
            if (!trans[i].ConsumeOnPickup)
            {
                // Cargo of a transporter whose pickup is not consumed counts as owned.
                Resources.Add(trans[i].employee.GetCarriedResourceAmount());
            }
            else
            {
                // For consume-on-pickup transporters the claimed amount is subtracted, since it is
                // already promised and should not be spent again.
                Resources.Add(trans[i].ClaimedType, -trans[i].Claimed);
            }
        }

        var builders = BuilderJob.builders;
        for (int i = 0; i < builders.Count; i++)
        {
            Resources.Add(builders[i].GetCarriedResourceAmount());
        }

        var freeRes = FreeResource.freeResources;
        for (int i = 0; i < freeRes.Count; i++)
        {
            // Loose resources count only while nothing holds them, so carried ones are not counted
            // twice.
            if (freeRes[i].Holder == null)
            {
                Resources.Add(freeRes[i].currAmount);
            }
        }

        var stacks = ResourceStackAutoManager.stacks;
        for (int i = 0; i < stacks.Count; i++)
        {
            Resources.Add(stacks[i].StackType, stacks[i].Count());
        }

        //count buildings under construction..
        for (int i = 0; i < Buildings.Count; i++)
        {
            if (!Buildings[i].IsBuilt())
            {
                // Reserves the remaining cost: a building costing 10 wood with 4 already collected
                // lowers wood by 6.
                Resources -= Buildings[i].Cost;
                Resources += Buildings[i].CollectedForBuild;
            }
        }

        if (GameUI.inst.CursorObj != null)
        {
            // The building the player is placing also reserves its cost, so the shown totals
            // reflect what is left after placing it.
            Resources -= GameUI.inst.CursorObj.Cost;
        }


        Resources.Set(FreeResourceType.Gold, gold);
    }

	// Update is called once per frame
	void Update()
    {
        // Scaled by timeScale so the whole simulation can speed up, slow or pause.
        float deltaTime = Time.deltaTime * timeScale;

        Tickable.TickAll(deltaTime);
        ThoughtBubble.TickThoughts(deltaTime);

        // Editor-only debug hotkey: P tries to settle ten new villagers at once.
        if (Application.isEditor && GameState.inst.AlphaNumericHotkeysEnabled)
        {
            if (Input.GetKeyDown(KeyCode.P))
            {
                int numPassedHappiness = 0, numHoused = 0;
                bool housingShortage = false;
                TrySettlePeople(10, ref numPassedHappiness, ref numHoused, ref housingShortage);
            }
        }
        CountResources();

        // Finds the keep by unique name when it was not assigned during load.
        if (!keep)
        {
            for (int i = 0; i < Buildings.Count; i++)
            {
                if (Buildings[i].UniqueName == "keep")
                {
                    keep = Buildings[i].GetComponent<Keep>();
                }        
            }
        }

        // The whole town simulation waits until a keep exists.
        if (keep)
        {
            ClampFood();
            EatFood(deltaTime);
            UpdateHappiness();
            UpdateSpontaneousCombustion();
            UpdatePersonArrival();
            UpdateRandomEvents();
            UpdateTaxes();
            for (int i = 0; i < Workers.Count; i++)
            {
                var v = Workers[i];
                v.UpdateMind(deltaTime);

                if (v.sick)
                {
                    v.sickTime += deltaTime;
                    // Sickness is fatal after 40 seconds plus index/50, so villager 100 lasts 42
                    // seconds; deaths are queued so Workers is not changed inside this loop.
                    if (v.sickTime > 40f + (i / 50f))
                    {
                        PlagueDeathQueue.Add(v);
                    }
                }
            }

            // Each death resets PlagueDeathTime, so the combined report waits for 3 seconds
            // without new deaths.
            for (int i = 0; i < PlagueDeathQueue.Count; i++)
            {
                inst.DestroyPerson(PlagueDeathQueue[i]);
                PlagueDeaths++;
                PlagueDeathTime = 0f;
            }

            PlagueDeathQueue.Clear();

            if (PlagueDeaths > 0)
            {
                PlagueDeathTime += deltaTime;
                if (PlagueDeathTime > 3f)
                {
                    KingdomLog.TryLog("plaguedeath", PlagueDeaths+(" peasants have died of plague."),KingdomLog.LogStatus.Warning);
                    // The mod is -2 per death, capped at -50: 10 deaths give -20 for 60 seconds.
                    AddHappinessMod("plaguedeaths", 60f, Mathf.Clamp(-2*PlagueDeaths,-50,0), " saddness from recent plague deaths.");
                    PlagueDeaths = 0;
                    PlagueDeathTime = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Forces the tax rate to 0 every frame unless a building named "throneroom" exists.
    /// </summary>
    private void UpdateTaxes()
    {
        if (DoesAnyBuildingHaveUniqueName("throneroom"))
        {
        }
        else
        {
            taxRate = 0;
        }
    }

    /// <summary>
    /// Returns 0 regardless of state.
    /// </summary>
    internal float GetTaxesPerYear()
    {
        float baseValue = 0f;
        return baseValue;
    }

    /// <summary>
    /// Base food capacity 50 plus the Storage of each built granary, recomputed every frame.
    /// </summary>
    void ClampFood()
    {
        this.MaxFoodStorage = 50;
        for (int i = 0; i < Buildings.Count; i++)
        {
            if (!Buildings[i].IsBuilt()) continue;
            if (Buildings[i].CategoryName == "granary")
            {
                MaxFoodStorage += Buildings[i].GetComponent<Granary>().Storage;
            }
        }
    }

    /// <summary>
    /// Once more than 25 villagers live here, sets one fire on the building nearest to where the
    /// camera's forward ray meets the ground plane y=0, so the first fire appears where the player
    /// is looking. bDidFirstFire is saved, so this happens once per town.
    /// </summary>
    void UpdateSpontaneousCombustion()
    {
        if (TotalWorkers() > 25 && !bDidFirstFire)
        {
            Ray r = new UnityEngine.Ray(Camera.main.transform.position, Camera.main.transform.forward);
            Plane p = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));
            float distance;
            p.Raycast(r, out distance);

            Cell nearest = null;
            float dist = float.MaxValue;
            Vector3 pos = r.GetPoint(distance);
            for (int i = 0; i < Buildings.Count; i++)
            {
                float currDist = Vector3.Distance(Buildings[i].transform.position, pos);
                if (currDist < dist)
                {
                    dist = currDist;
                    nearest = Buildings[i].GetCell();
                }
            }

            if(nearest!=null)
            {
                FireManager.inst.StartFireAt(nearest, 0f, 0f, 0f, 0f);
                KingdomLog.TryLog("FireWarning", "起火了，陛下！一定要建造水井！", KingdomLog.LogStatus.Warning);
                bDidFirstFire = true;
            }
        }

        // Above 50 villagers, each expiry of combustionTimer rolls a fire on a random building and
        // resets the timer to 20 to 39 seconds.
        if (TotalWorkers() > 50)
        { 
            if (combustionTimer.Update(Time.deltaTime))
            {
                combustionTimer.Duration = UnityEngine.Random.Range(20, 40);
            
                float test = UnityEngine.Random.value;
            
                int idx = UnityEngine.Random.Range(0, Buildings.Count - 1);
                // Rerolls up to 30 times while the pick is a road or moat; if it still lands on
                // one, no fire is rolled this time.
                for (int i = 0; (Buildings[idx].UniqueName == "road" || Buildings[idx].UniqueName == "moat") && i < 30; idx = UnityEngine.Random.Range(0, Buildings.Count - 1), i++) { }
                if (Buildings[idx].UniqueName != "road" && Buildings[idx].UniqueName != "moat")
                {
                    
                    Cell cell = Buildings[idx].GetCell();

                    float chance = Buildings[idx].fireChance;

                    // Wells lower the odds: full protection gives an offset of 0.
                    float offset = 1f-Well.GetProtectionPercentageOfCell(cell);

                    // Mathf.Clamp caps the chance at chance*offset*0.5: fireChance 0.4 with 50%
                    // well protection gives a cap of 0.1, so chance becomes 0.1; with full
                    // protection the cap is 0 and chance becomes 0.
                    chance = Mathf.Clamp(chance, 0.05f, chance * offset * 0.5f);

                    // Any active weather lowers the fire chance by a quarter.
                    if (Weather.inst.currentWeather != Weather.WeatherType.None)
                    {
                        chance *= 0.75f;
                    }

                    // Castle blocks never catch fire this way.
                    if (Buildings[idx].GetComponent<CastleBlock>() != null)
                    {
                        chance = 0f;
                    }

                    if (test < chance)
                    {
                        FireManager.inst.StartFireAt(cell, -1f,-1f,-1f, -1f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts down each mod's remaining time, writes the copied struct back, drops expired mods
    /// (stepping i back so the next entry is not skipped) and sums the rest.
    /// </summary>
    void UpdateHappinessFromMods(float dt)
    {
        int totalHappiness = 0;
        for (int i = 0; i < happinessMods.Count; i++)
        {
            var mod = happinessMods[i];
            mod.time -= dt;
            happinessMods[i] = mod;

            if (happinessMods[i].time < 0) 
            {
                happinessMods.RemoveAt(i);
                i--;
                continue;
            }
            totalHappiness += happinessMods[i].amount;
        }

        HappinessFromMods = totalHappiness;
    }

    /// <summary>
    /// Mods decay every frame; every 3 scaled seconds the target is rebuilt and TownHappiness moves
    /// toward it by +1 or -2. From 50 toward a target of 40 it takes five ticks, 15 seconds.
    /// </summary>
    void UpdateHappiness()
    {
        float deltaTime = Time.deltaTime * timeScale;
        UpdateHappinessFromMods(deltaTime);

        if (HappinessTimer.Update(deltaTime))
        {
            UpdateHomelessHappiness();
            UpdateReligion();
            UpdateFood();
            houseHappiness = 0;
            if (Residentials.Count > 0)
            {
                for (int i = 0; i < Residentials.Count; i++)
                {
                    houseHappiness += Residentials[i].GetHappiness();
                }
                // Integer division, so the average house happiness is rounded toward zero.
                houseHappiness /= Residentials.Count;
            }
            else
            {
                houseHappiness = 50; //start at 50 if there are no houses..
            }

            // Food and homeless terms are clamped to 0 or below by their updaters, and religion by
            // UpdateReligion once it runs, so houses and mods are the only positive sources.
            CurrTargetHappiness = houseHappiness + HappinessFromFood + HappinessFromReligion + HappinessFromHomeless +
                HappinessFromMods;

            if (CurrTargetHappiness > TownHappiness)
            {
                TownHappiness++;
            }
            else if (CurrTargetHappiness < TownHappiness)
            {
                TownHappiness -= 2;
            }

            TownHappiness = Mathf.Clamp(TownHappiness, 0, 100);

            // While happiness is under 25 and the town is larger than the starting group, one
            // random villager is removed each tick.
            if (TownHappiness < 25 && TotalWorkers() > InitialWorkers)
            {
                var person = GetRandomPerson();
                if (person != null)
                {
                    DestroyPerson(person);
                }
            }
        }
    }
    
    /// <summary>
    /// Picks the open residence with free slots and the highest happiness; best starts at 0 and
    /// must be strictly exceeded, so residences with happiness 0 or less are never chosen and the
    /// result is null.
    /// </summary>
    private IResidence FindHappiestOpenResidential()
    {
        IResidence result = null;
        int best = 0;
        for (int i = 0; i < Residentials.Count; i++)
        {
            var def = Residentials[i];
            if(!def.Open()) continue;
            if(def.GetAvailableResidentialSlots() <= 0) continue;

            if(def.GetHappiness() > best)
            {
                best = def.GetHappiness();
                result = def;
            }
        }
        return result;
    }


    /// <summary>
    /// Each attempt finds the best residence, then rolls 0 to 99 against TownHappiness; below 5
    /// counts as 0 and above 90 as 100. At happiness 60, rolls 0 to 59 pass, a 60% chance. A
    /// missing residence sets housingShortage and stops further attempts.
    /// </summary>
    public void TrySettlePeople(int numToTry, ref int numPassedHappiness, ref int numHoused, ref bool housingShortage)
    {
        housingShortage = false;
        numHoused = 0;
        numPassedHappiness = 0;
        for (int i = 0; i < numToTry; i++)
        {
            IResidence availResidential = FindHappiestOpenResidential();

            if(availResidential == null)
            {
                housingShortage = true;
                break;
            }
            
            
            int rand = UnityEngine.Random.Range(0,100);
            int happiness = TownHappiness;
            if(happiness < 5)
            {
                happiness = 0;
            }
            if(happiness > 90)
            {
                happiness = 100;
            }
            if(rand < happiness)
            {
                numPassedHappiness++;
                // Created at the origin, then moved to the spot its new home gives it.
                var v = World.inst.personModel.Create(Vector3.zero);
                this.Workers.Add(v);
                v.SetHome(availResidential);
                v.TeleportTo(availResidential.GetPositionForPerson(v));
                numHoused++;
            }
        }
    }

    /// <summary>
    /// Removes num random villagers only when there are more than 10, returning how many left (num
    /// or 0).
    /// </summary>
    int UnhappyPeopleLeave(int num)
    {
        if(TotalWorkers() > 10)
            for (int i = 0; i < num; i++)
            {
                DestroyPerson(GetRandomPerson());
            }
        else
            return 0;

        return num;
    }

    /// <summary>
    /// Upserts by id: an existing mod gets its timer restarted, its amount replaced or added to
    /// when addition is true, and its description replaced; otherwise a new mod is appended.
    /// </summary>
    public void AddHappinessMod(string id, float time, int amount, string description, bool addition = false)
    {
        for (int i = 0; i < happinessMods.Count; i++)
        {
            if (happinessMods[i].id == id)
            {
                var val = happinessMods[i];
                val.time = time;

                if (addition)
                    val.amount += amount;
                else
                    val.amount = amount;

                val.description = description;
                happinessMods[i] = val;
                return;
            }
        }
        HappinessMod m = new HappinessMod();
        m.id = id;
        m.time = time;
        m.amount = amount;
        m.description = description;
        happinessMods.Add(m);
    }

    /// <summary>
    /// Linear search by id.
    /// </summary>
    bool HasHappinessMod(string id)
    {
        for (int i = 0; i < happinessMods.Count; i++)
        {
            if (happinessMods[i].id == id) return true;
        }

        return false;
    }

    /// <summary>
    /// Blocks arrivals for 90 seconds, the lifetime of the -35 "vikingattack" mod.
    /// </summary>
    public void SetDespairForVikings()
    {
        despairString = "陛下，今年没人来拜访，我们抵御维京人失利的消息吓跑了访客。";
        AddHappinessMod("vikingattack", 90f, -35, " trauma from recent viking attack");
    }

    /// <summary>
    /// First drops homeless villagers who now have a residence, then homes at most one homeless
    /// villager per frame in the first open residence with free slots. Every 60 scaled seconds it
    /// decides arrivals or departures from TownHappiness.
    /// </summary>
    void UpdatePersonArrival()
    {
        for (int i = 0; i < Homeless.Count; i++)
        {
            if(Homeless[i].Residence != null)
            {
                Homeless.RemoveAt(i);
            }
        }

        if (Homeless.Count > 0) //just wanna clean these guys up first...
        {
            var residential = Residentials.Find((res) => { return res.GetAvailableResidentialSlots() > 0 && res.Open(); });
            if (residential != null)
            {
                var p = Homeless.First();
                Homeless.RemoveAt(0);
                p.SetHome(residential);
                p.UpdatePlacement(false);
            }
        }

        if (personArrivalTimer.Update(Time.deltaTime * timeScale))
        {
            if (HasHappinessMod("vikingattack"))
            {
                KingdomLog.TryLog("personadd", despairString, KingdomLog.LogStatus.Neutral);
            }
            else
            { 
                bool housingShortage = false;
                // At least 2 visitors: 2 to 4 plus 10% of the population, so 30 villagers give 5
                // to 7.
                int numToTry = Mathf.Max(2, UnityEngine.Random.Range(2, 5) + (int)(TotalWorkers() * 0.1f));
                int numHoused = 0, numPassedHappiness = 0;
                // Happiness bands: above 0 and under 35 makes 3 or 4 villagers leave; 35 to 49
                // makes villagers leave on a 59% roll; 50 to 74 tries settling on a 69% roll; 75
                // and above always tries settling.
                if (TownHappiness>0 && TownHappiness < 35)
                {
                    int numToLeave = UnityEngine.Random.Range(3, 5);
                    if (UnhappyPeopleLeave(numToLeave) > 0)
                    {
                        KingdomLog.TryLog("personadd", "我们的平民们真的很惨，他们担心事情不会变好了。"+numToLeave+"已经离开这个王国.", KingdomLog.LogStatus.Neutral);
                    }
                }
                else if(TownHappiness >= 35 && TownHappiness < 50)
                {
                    int test = UnityEngine.Random.Range(0, 100);
                    if(test > 40)
                    {
                        int numToLeave = UnityEngine.Random.Range(1, 2);
                        if(UnhappyPeopleLeave(numToLeave) > 0)
                        {
                            KingdomLog.TryLog("personadd", "我们的民众情绪低落，" + numToLeave + "已经离开这个王国.", KingdomLog.LogStatus.Neutral);
                        }
                    }
                    else
                    {
                        KingdomLog.TryLog("personadd", "我们的王国今天无法吸引新的居民。平民们很不高兴。", KingdomLog.LogStatus.Neutral);
                    }
                }
                else if (TownHappiness >= 50 && TownHappiness < 75)
                {
                    int test = UnityEngine.Random.Range(0, 100);
                    if (test > 30)
                    {
                        // housingShortage is set only when the attempts stopped for lack of a
                        // residence.
                        TrySettlePeople(numToTry, ref numPassedHappiness, ref numHoused, ref housingShortage);
                        string str = "";
                        if(housingShortage)
                        {
                            str = "我的陛下，" + numPassedHappiness + "人们想留下来，但我们不得不离开" + (numPassedHappiness - numHoused) + ". 这里没有足够的房屋";
                        }
                        else
                        {
                            str = "我的陛下，" + numToTry + "人们拜访了，但" + numHoused + "只有找到一个满意的家，他们才会留下来为你服务。";
                        }

                        KingdomLog.TryLog("personadd", str, KingdomLog.LogStatus.Neutral);
                
                    }
                    else
                    {
                        KingdomLog.TryLog("personadd", "陛下，有人拜访了我们的王国，但是都觉得不适合定居。我们能改善下平民的生活条件吗？", KingdomLog.LogStatus.Neutral);
                    }

                }
                else
                {
                    TrySettlePeople(numToTry, ref numPassedHappiness, ref numHoused, ref housingShortage);

                    string str = "";
                    if (housingShortage)
                    {
                        str = "我的陛下，" + numPassedHappiness + " people wanted to stay, but only " + numHoused + " could find homes.";
                    }
                    else
                    {
                        str = "陛下，这里的生活非常好，我们的王国吸引了" + numHoused + " new residents.";
                    }

                    KingdomLog.TryLog("personadd", str, KingdomLog.LogStatus.Neutral);
                }
            }
        }
    }

    void UpdateRandomEvents()
    {
        // Random events start at 40 villagers; each 60 scaled seconds gives a 74% chance (26 to
        // 99) of a second roll 0 to 9.
        if (TotalWorkers() < 40) return;

        if(randomEventTimer.Update(Time.deltaTime * timeScale))
        {
            int test = UnityEngine.Random.Range(0, 100);
            if (test > 25)
            {
                test = UnityEngine.Random.Range(0, 10);

                // Rolls 4 or 5 (20%) kill a villager; the work-accident types 2 and 3 need a
                // forester or quarry, otherwise nobody dies.
                if (test >= 4 && test<6)
                {
                    bool hasForester = DoesAnyBuildingHaveUniqueName("forester");
                    bool hasQuarry = DoesAnyBuildingHaveUniqueName("quarry");

                    bool doPerson = true;
                    int tpe = UnityEngine.Random.Range(0, 4);
                    if (tpe == 0)
                    {
                        KingdomLog.TryLog("death", "一位平民不幸死亡，死因不明。", KingdomLog.LogStatus.Neutral);
                    }
                    else if (tpe == 1)
                    {
                        KingdomLog.TryLog("death", "陛下，我们其中一位平民不幸溺死了。", KingdomLog.LogStatus.Neutral);
                    }
                    else if (tpe == 2 && hasForester)
                    {
                        KingdomLog.TryLog("death", "陛下，我们其中一位平民不幸死于木材砍伐事故中。", KingdomLog.LogStatus.Neutral);
                    }
                    else if (tpe == 3 && hasQuarry)
                    {
                        KingdomLog.TryLog("death", "陛下，我们其中一位平民不幸死于木材砍伐事故中。", KingdomLog.LogStatus.Neutral);
                    }
                    else
                    {
                        doPerson = false;
                    }

                    if (doPerson)
                    {
                        Villager v = GetRandomPerson();
                        DestroyPerson(v);
                    }
                }
                else if (test >= 8)
                {
                    // Rolls 8 or 9 start a plague, but only with 75 or more villagers.
                    if (TotalWorkers() < 75) return;

                    // Float range truncated to an int: 90 villagers give 5 to 29 infections; picks
                    // can repeat, so fewer distinct villagers may fall sick.
                    int numGetPlague = (int)(UnityEngine.Random.Range(5f, TotalWorkers() * 0.33f));
                    for (int i = 0; i < numGetPlague; i++)
                    {
                        Villager p = GetRandomPerson();
                        p.BecomeSick();

                    }
                    KingdomLog.TryLog("plague", "可怕的瘟疫席卷了王国领地！" + numGetPlague + "民众得了瘟疫.", KingdomLog.LogStatus.Warning);
                    AddHappinessMod("plagueonset", 50f, -15, " unease from recent plague infections.");
                }
            }
        }
    }

    /// <summary>
    /// The dragon methods share the id "afraidofdragons", so each replaces the previous one's
    /// amount and restarts its 50 seconds; they need keep to be set.
    /// </summary>
    public void DragonWarning()
    {
        AddHappinessMod("afraidofdragons", 50f, -15, " worried about future dragon attacks.");
        inst.keep.SetAdvisorMessage("dragonwarn");
    }

    public void DragonKill()
    {
        AddHappinessMod("afraidofdragons", 50f, 20, " excited about the recent dragon kill!");
        inst.keep.SetAdvisorMessage("dragonkill");
    }
    public void DragonAlmostKill()
    {
        AddHappinessMod("afraidofdragons", 50f, 5, "赶走巨龙");
        inst.keep.SetAdvisorMessage("dragonnokillretreat");
    }

    public void DragonEscape()
    {
        AddHappinessMod("afraidofdragons", 50f, -25, " devastated about the recent dragon attack.");
        inst.keep.SetAdvisorMessage("dragonnokill");
    }

    /// <summary>
    /// Uniform pick from Workers; null when there are none.
    /// </summary>
    Villager GetRandomPerson()
    {
        if (Workers.Count == 0) return null;

        int toDel = UnityEngine.Random.Range(0, Workers.Count);
        return Workers[toDel];
    }

    /// <summary>
    /// Quits the job and leaves home before leaving both lists, then Release disposes of the
    /// villager.
    /// </summary>
    public void DestroyPerson(Villager p)
    {

        p.QuitJob();
        p.LeaveHome();
        Workers.Remove(p);
        Homeless.Remove(p);
        p.Release();
    }

    /// <summary>
    /// Like DestroyPerson but paralyzes instead of releasing, so the villager object remains for
    /// the caller.
    /// </summary>
    public void AbductPerson(Villager p)
    {
        p.Paralyze();
        p.QuitJob();
        p.LeaveHome();
        Workers.Remove(p);
        Homeless.Remove(p);
    }

    /// <summary>
    /// Runs each happiness tick: no wheat costs 2, any wheat recovers 1, within -25..0, so
    /// recovering from -25 takes 25 ticks, 75 seconds.
    /// </summary>
    void UpdateFood()
    {
        if (Resources.Get(FreeResourceType.Wheat) <= 0)
        {
            HappinessFromFood-=2;
        }
        else
        {
            HappinessFromFood++;
        }

        HappinessFromFood = Mathf.Clamp(HappinessFromFood, -25, 0);
    }

    void UpdateHomelessHappiness()
    {
        // More than 2.5% of the population homeless counts as too many: 200 villagers tolerate 5.
        if (Homeless.Count > Workers.Count * 0.025f)
        {
            HappinessFromHomeless -= 2;
        }
        else
        {
            HappinessFromHomeless++;
        }
        // Floor is -5 per homeless villager down to -70, so 3 homeless cap the penalty at -15 and
        // no homeless keeps it at 0.
        int minHappiness = Mathf.Clamp(-5 * this.Homeless.Count, -70, 0);
        HappinessFromHomeless = Mathf.Clamp(HappinessFromHomeless, minHappiness, 0);
    }

    /// <summary>
    /// Adds time to each villager's hunger, resolves its home storage, and queues those whose meal
    /// fails fatally. Queued villagers die only while more than 5 remain, and the queue is cleared
    /// either way; deaths are reported as one message after 5 seconds without more.
    /// </summary>
    void EatFood(float dt)
    {
        for (int i = 0; i < Workers.Count; i++)
        {
            var person = Workers[i];
            person.hunger += dt;
            IResourceStorage house = null;
            if (person.home != null)
            {
                house = (person.home as MonoBehaviour).GetComponent<IResourceStorage>();
            }
            if (!PersonEatFood(house, person))
            {
                deathQueue.Add(person);
            }
        }

        if (deathQueue.Count > 0)
        {
            if (Workers.Count > 5)
            {
                for (int i = 0; i < deathQueue.Count; i++)
                {
                    DestroyPerson(deathQueue[i]);
                    StarvationDeaths++;
                    StarvationTimer = 0f;
                }
            }
            deathQueue.Clear();
        }

        if (StarvationDeaths > 0)
        {
            StarvationTimer += dt;
            if (StarvationTimer > 5f)
            {
                KingdomLog.TryLog("starvedeath", "我的陛下，"+StarvationDeaths+"平民饿死了！", KingdomLog.LogStatus.Warning, 4.5f);
                StarvationDeaths = 0;
                StarvationTimer = 0f;
            }
        }
    }

    /// <summary>
    /// Takes the meal only when all of it is present; otherwise nothing is removed.
    /// </summary>
    public bool Eat(IResourceStorage storage, ResourceAmount meal)
    {
        if (storage.HasResources(meal))
        {
            storage.Remove(meal);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A villager eats each time hunger passes SecondsPerEat; with no home storage the meal counts
    /// as eaten. Missed meals count 0, 1, 2, and every further miss at 2 rolls a 40% chance of
    /// returning false, which queues starvation death.
    /// </summary>
    bool PersonEatFood(IResourceStorage house, Villager person)
    {
        if(disableFood)
        {
            return true;
        }
        if (person.hunger > SecondsPerEat)
        {
            person.hunger = 0f;
            if (house == null || Eat(house, personMeal))
            {
                person.missedMeal = 0;
            }
            else if(person.missedMeal <= 1)
            {
                person.missedMeal++;
            }
            else if(person.missedMeal == 2)
            {
                int test = UnityEngine.Random.Range(0, 100);
                if(test < 40)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Active above 50 villagers, or while religion is already negative so it can recover. Churches
    /// found by name each cover 100 villagers; the score moves by 1 per tick and is clamped between
    /// 0 and a floor set by the shortfall. With 130 villagers and one church, ChurchNeed is 0.3 and
    /// the floor is -8.
    /// </summary>
    void UpdateReligion()
    {
        ChurchNeed= 0;
        if (TotalWorkers() > 50 || HappinessFromReligion<0)
        {
            int num = 0;
            for (int i = 0; i < Buildings.Count; i++)
            {
                if (Buildings[i].UniqueName == "church")
                {
                    num++;
                }
            }
            int numPeopleChurchFeeds = num * PeoplePerChurch;
            float test = (float)TotalWorkers() - numPeopleChurchFeeds;

            if (test <= 0)
            {
                HappinessFromReligion++;
            }
            else
            {
                HappinessFromReligion--;
            }

            ChurchNeed = Mathf.Clamp01(test / PeoplePerChurch);

            float min = Mathf.Lerp(-5, -15, ChurchNeed);

            // The int cast truncates toward zero.
            HappinessFromReligion = (int)(Mathf.Clamp(HappinessFromReligion, min, 0));
        }
    }
 

    /// <summary>
    /// Increments the year and logs it.
    /// </summary>
    public void OnNewYear()
    {
        CurrYear++;
        KingdomLog.TryLog("year", "- Year " + inst.CurrYear + "  -", KingdomLog.LogStatus.Neutral);
    }

    /// <summary>
    /// Steps through 0, 1, 2, 3 and wraps back to 0.
    /// </summary>
    public void CycleTaxRate()
    {
        taxRate++;
        if (taxRate > 3)
            taxRate = 0;
    }

    /// <summary>
    /// Saved in PlayerSaveData and used as an index into bannerMaterials.
    /// </summary>
    internal int bannerIdx = 0;
    public Material[] bannerMaterials;
    public Material GetBannerMaterial()
    {
        var mat = bannerMaterials[bannerIdx];
        return mat;
    }
}
