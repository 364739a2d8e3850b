/*
 * A placeable structure that moves through instantiation, placement, resource-driven construction
 * and timed resource yields, and that can also take damage and be saved and restored. Init resets
 * all runtime state and caches a per-renderer copy of each building-shader material. OnPlacement
 * starts construction, and each Tick advances construction until it completes, then builds up
 * worker-scaled yield until DoYield sends it out. Jobs are registered with the job system and
 * tracked in the jobs list until completion or Shutdown removes them. Shader values on the cached
 * materials show progress, damage, validity and open state, and other components learn of each
 * stage through SendMessage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Assets.Code;
using Assets.Code.Interface;
using Assets.Code.Jobs;

public class Building : Tickable, IEmployer {

    /// <summary>
    /// New in each Init and overwritten from save data in Unpack.
    /// </summary>
    public Guid guid;

    [HideInInspector]
    public bool StartedNewYieldThisFrame = true;

    public string[] placementSounds;
    public string[] SelectionSounds;
    /// <summary>
    /// Hashes of UniqueName and CategoryName taken in Init; later changes to the names are not
    /// reflected until Init runs again.
    /// </summary>
    internal int uniqueNameHash, categoryHash;

    public string UniqueName = "<INSERT UNIQUE NAME>";
    public string CategoryName = "<INSERT CATEGORY, IF ANY>";
    public string FriendlyName = "<INSERT FRIENDLY NAME>";
    public string Description = "<INSERT DESCRIPTION HERE>";

    public bool SubStructure = false;     //structure that doesn't require building on something (tree, wheat)
 	public string skillUsed = "";
	public string thoughtOnBuilt = "";
	
	public GameObject DisplayModel;
	/// <summary>
	/// Footprint in tiles along x and z, rounded when tiles are walked; GetBounds also uses y.
	/// </summary>
	public Vector3 size = new Vector3(1f, 1f, 1f);
	
	/// <summary>
	/// Full construction cost; Gold is left out of resourceProgress and out of
	/// ResourcesNeededToFinishConstruction.
	/// </summary>
	public ResourceAmount Cost;
    /// <summary>
    /// Resources delivered so far; AddBuildResource adds to it and recomputes resourceProgress each
    /// time.
    /// </summary>
    public ResourceAmount CollectedForBuild;
    /// <summary>
    /// Running sum of every entry in PromisedBuildResources, kept in step by PromiseResources and
    /// EndPromise, so it counts resources on their way but not yet delivered.
    /// </summary>
    public ResourceAmount TotalPromisedBuildResources;
    /// <summary>
    /// One entry per promise, tagged with the villager who made it, so EndPromise can drop
    /// everything that one villager promised.
    /// </summary>
    private List<PromisedBuildResource> PromisedBuildResources = new List<PromisedBuildResource>();

    /// <summary>
    /// Copied into the shader's _MinYAdjustment and _MaxYAdjustment when Init caches the materials.
    /// </summary>
    public float BuildShaderMinYAdjustment;
    public float BuildShaderMaxYAdjustment;

	/// <summary>
	/// Work spots indexed by job slot: the villager holding jobs[i] stands at personPositions[i],
	/// and slots beyond this array fall back to the cell center.
	/// </summary>
	public Transform[] personPositions;

	private float maxDamageRadius = 1.5f;

    public bool Stackable = false;
    public int StackHeight = 0;

    /// <summary>
    /// Holds Time.time from OnPlacement; it stays negative infinity until the building is placed.
    /// </summary>
    public float builtTime = float.NegativeInfinity;

    private bool built = false;
    private bool placed = false;

    /// <summary>
    /// Renderers using the Custom/Building shader; fullMaterial holds each renderer's own material
    /// at the same index, so both lists must keep the same length and order.
    /// </summary>
    internal List<Renderer> renderersWithBuildingShader = new List<Renderer>();
    internal List<Material> fullMaterial = new List<Material>();

    private bool open = true;
    public bool useSharedMaterialIfPossible = false;
    public bool showHappinessOverlay = false;

    public bool doBuildAnimation = true;
    /// <summary>
    /// Effects spawned on each footprint tile at placement; their height follows construction
    /// progress, and KillEffects stops and clears them.
    /// </summary>
    private List<OneOffEffect> buildEffects = new List<OneOffEffect>(10);

    /// <summary>
    /// When set, UpdateConstruction still runs but leaves constructionProgress where it is.
    /// </summary>
    internal bool constructionPaused = false;
	
	public float fireChance = 0.5f;
	
	// ---------------------- WORKING ----------------------
	
	public float BuildTimeAtMax = 5f;
	/// <summary>
	/// With this many workers counted, a whole build takes BuildTimeAtMax seconds; fewer workers
	/// scale the speed down, and a negative BuildTimeAtMax finishes the build on the first
	/// construction tick.
	/// </summary>
	public int BuildAllowedWorkers = 5;
	public bool BuildersRequiredOnLocation = false;
    /// <summary>
    /// Seconds per yield cycle before YieldIntervalMod is applied; see GetTotalYieldInterval.
    /// </summary>
    public float YieldInterval = 5f;
	/// <summary>
	/// Denominator of GetWorkerPercent and the number of jobs TryAddJobs keeps open; zero stops
	/// Tick from running the yield update at all.
	/// </summary>
	public int WorkersForFullYield = 1;

	public float YieldIntervalMod = 1f;

    public ResourceAmount Yield;
	
	// Current employees
	internal float actualYieldPercentage = 0f;
	/// <summary>
	/// Builder jobs during construction and work jobs afterwards; each one is also registered with
	/// JobSystem and is removed there before this list is cleared.
	/// </summary>
	internal List<Job> jobs = new List<Job>();
	
    //---------------------------------------------------
    internal void OnClickedIssue()
    {
        // Lets any component on the object react to an issue click; a receiver is not required.
        SendMessage("OnBuildingIssueClicked", SendMessageOptions.DontRequireReceiver);
    }

    SfxHandle buildSound = new SfxHandle(null);

	private float YieldTimer = 0f;

    /// <summary>
    /// Mean fraction of the Cost delivered so far; constructionProgress is never moved past it.
    /// </summary>
    private float resourceProgress = 0f;
    [HideInInspector]
	public float constructionProgress = 0f;

    public bool PauseYield = false;

	/// <summary>
    /// when instantiated  
    /// </summary>
    public void Init()
    {
        // Every runtime field is reset here, so a repeated Init starts the building over; Life and
        // ModifiedMaxLife both start at MaxLife.
        uniqueNameHash = UniqueName.GetHashCode();
        categoryHash = CategoryName.GetHashCode();
        guid = Guid.NewGuid();
        Life = ModifiedMaxLife = MaxLife;
        showHappinessOverlay = false;
        built = false;
		placed = false;
        open = true;
        constructionPaused = false;
        constructionProgress = 0f;
        resourceProgress = 0;
        firstHit = Vector4.zero;
        jobs.Clear();
        CollectedForBuild = new ResourceAmount();
        TotalPromisedBuildResources = new ResourceAmount();
        PromisedBuildResources.Clear();

        if(renderersWithBuildingShader.Count == 0)
        {
            // The cache is filled only while it is empty; on later Init calls the already cached
            // renderers and materials are kept as they are.
            foreach (Renderer rend in transform.GetComponentsInChildren<Renderer>(true))
            {
                if (rend.material.shader.name == "Custom/Building")
                {
                    // Reading Renderer.material gives this renderer its own material instance, so
                    // the shader values set here affect only this building.
                    var material = rend.material;
                    material.SetFloat("_Disabled", 0);
                    material.SetFloat("_Invalid", 0);
                    // These values show a finished, undamaged, valid, open wall with no height
                    // limit; OnPlacement replaces the wall progress and heights later.
                    material.SetFloat("_WallProgress", 1);
                    material.SetFloat("_MinHeight", float.MinValue);
                    material.SetFloat("_MaxHeight", float.MaxValue);
                    material.SetVector("_BreakPoint", Vector4.zero);
                    material.SetVector("_BreakOffset", Vector4.zero);
                    material.SetFloat("_MinYAdjustment", BuildShaderMinYAdjustment);
                    material.SetFloat("_MaxYAdjustment", BuildShaderMaxYAdjustment);
                    renderersWithBuildingShader.Add(rend);
                    fullMaterial.Add(material);
                }
            }
        }
        // Built is false at this point, so every renderer gets its per-instance material.
        UpdateMaterialSelection();
        SendMessage("OnInit", SendMessageOptions.DontRequireReceiver);
    }

    public override void OnDisableInternal()
    {
        // Releases jobs, the resource provider registration and effects whenever the object is
        // disabled.
        Shutdown();
        base.OnDisableInternal();
    }

	public void Shutdown()
    {
        SendMessage("OnShutdown", SendMessageOptions.DontRequireReceiver);
        // A resource provider on this object is unregistered here; CompleteBuild and UnpackStage2
        // are where it is registered.
        var resourceProvider = GetComponent<IResourceProvider>();
        if (resourceProvider != null)
        {
            FreeResourceManager.inst.RemoveResourceProvider(resourceProvider);
        }

        // Each job is withdrawn from the job system before the list is cleared, so the job system
        // stops offering jobs this building no longer tracks.
        for (int i = 0; i < jobs.Count; i++)
        {
            JobSystem.inst.RemoveJob(jobs[i]);
        }
        jobs.Clear();
        
        KillEffects();
    }
	
    void OnDestroy()
    {
        // KillEffects clears both lists, so calling it again after Shutdown already ran does
        // nothing more.
        KillEffects();
    }

	public int CyclesPerYear()
    {
        // Counts whole yield cycles in summer plus easy-winter time. For example, a combined time
        // of 100 with a total yield interval of 5 gives 20, and any remainder is dropped by the
        // int cast.
        return (int)((Weather.inst.SummerTime + Weather.inst.WinterTimeEasy) / GetTotalYieldInterval());
	}

    public Vector3 GetPositionForPerson(Villager person)
    {
        // The villager's index in jobs picks the matching personPositions slot; a villager with no
        // job here leaves the index at -1.
        int jobIndex = -1;
        for(int i=0;i< jobs.Count;i++)
        {
            if(jobs[i].employee != null && jobs[i].employee.guid == person.guid)
            {
                jobIndex = i;
                break;
            }
        }

        // Villagers without a job here, or whose job index lies past the end of personPositions,
        // get the center of the building's cell instead.
        if(jobIndex >=0 && jobIndex < personPositions.Length)
        {
            if (personPositions[jobIndex] == null)
            {
                Debug.LogError(gameObject.name + " has person positions that are null");
            }
            return personPositions[jobIndex].position;
        }
        return GetCell().Center;
    }
	string IEmployer.GetUsedSkill()
    {
		return skillUsed;
	}
    public bool IsBuilt()
    {
        return built;
    }
    public bool IsPlaced()
    {
        return placed;
    }

    public bool Open {
        get {
            return open;
        }
        set {
            // Only a real change does anything, so setting the same value twice sends no second
            // message.
            if (value != open) {
                // BroadcastMessage is synchronous and runs before open changes, so receivers that
                // read IsOpen during it still see the previous state.
                Player.inst.buildingContainer.BroadcastMessage("OnAnyBuildingOpenClose", this, SendMessageOptions.DontRequireReceiver);

                open = value;
                for (var i = 0; i < fullMaterial.Count; i++) {
                    // Closing sets _Disabled to 1 on every cached material;
                    // UpdateMaterialSelection then moves the renderers off the shared material so
                    // the change is visible.
                    fullMaterial[i].SetFloat("_Disabled", open ? 0 : 1);
                }
                UpdateMaterialSelection();
            }
        }
    }
	
    public void UpdateMaterialSelection()
    {
        // This must be called after any change to open, built, Life, ModifiedMaxLife,
        // showHappinessOverlay or useSharedMaterialIfPossible, because renderers otherwise keep
        // whichever material was assigned last.
        for (var i = 0; i < renderersWithBuildingShader.Count; i++)
        {
            if (CanUseUniMaterial() )
            {
                renderersWithBuildingShader[i].material = World.inst.uniMaterial;
            }
            else
            {
                renderersWithBuildingShader[i].material = fullMaterial[i];
            }
        }
    }

    bool CanUseUniMaterial()
    {
        // The shared world material is used only when there is nothing building-specific to show:
        // the building is open, built and at full health, has no happiness overlay, and allows
        // sharing.
        return open && built && Life>= ModifiedMaxLife && !showHappinessOverlay && useSharedMaterialIfPossible;
    }

    public bool IsOpen()
    {
        return open;
    }
	

	public void OnAssigned(Villager p)
    {
		// A newly assigned villager is sent to its job slot's position, or to the cell center when
		// it has none.
		p.SetWorkPosition (GetPositionForPerson(p));
	}
    public void UpdateShaderHeight()
    {
        for (var i = 0; i < renderersWithBuildingShader.Count; i++)
        {
            // Copies each renderer's current world-space bottom and top into its material, the
            // same values OnPlacement sets.
            fullMaterial[i].SetFloat("_MinHeight", renderersWithBuildingShader[i].bounds.min.y);
            fullMaterial[i].SetFloat("_MaxHeight", renderersWithBuildingShader[i].bounds.max.y);
        }
    }
    public void SetScaffoldOverride(bool on)
    {
        for (var i = 0; i < fullMaterial.Count; i++)
        {
            // Only the per-instance materials change, so the override does not show while a
            // renderer uses the shared material.
            fullMaterial[i].SetFloat("_ScaffoldMaxOverride", on ? 1 : 0);
        }
    }
    public void SetValid(bool valid)
    {
		for(var i = 0; i < fullMaterial.Count; i++) {
			fullMaterial[i].SetFloat("_Invalid", valid ? 0 : 1);
		}
    }
	
	public void GetBoundingFootprint(out int minX, out int minZ, out int maxX, out int maxZ)
	{
        // Offsets to the far corner are size minus one, because the base cell itself is tile zero.
        Vector3 maxSize = new Vector3(size.x - 1f, 0f, size.z - 1f);

        if (!IsSquare())
        {
            // Only non-square footprints need rotating. Example: a size of 2 by 3 turned 90
            // degrees about y maps (1, 0, 2) to (2, 0, -1), so from base cell (10, 10) the far
            // corner is (12, 9).
            maxSize = transform.GetChild(0).transform.rotation * maxSize;
        }

        int bX, bZ;
        World.inst.ToGridCoord(transform.position, out bX, out bZ); //base pos
		int tX = bX + Mathf.RoundToInt(maxSize.x);
		int tZ = bZ + Mathf.RoundToInt(maxSize.z);
		
		//make sure these are correctly ordered
		int lowX = (bX > tX) ? tX : bX;
		// Rotation can put the far corner below the base, so each pair is sorted; in the example,
		// x runs from 10 to 12 and z from 9 to 10.
		int lowZ = (bZ > tZ) ? tZ : bZ;
		int highX = (bX < tX) ? tX : bX;
		int highZ = (bZ < tZ) ? tZ : bZ;
		
		//clamp so that building foot print falls inside grid
		minX = Mathf.Max(lowX, 0);
		// Any part of the footprint past the grid edge is cut away, so a building at the border
		// reports only its on-grid cells.
		minZ = Mathf.Max(lowZ, 0);
		maxX = Mathf.Min(highX , World.inst.GridWidth-1);
		maxZ = Mathf.Min(highZ , World.inst.GridHeight-1);
	}

    public bool IsSquare()
    {
        // Uses a small tolerance because size holds floats.
        return Mathf.Abs(size.x - size.z) < 0.001f;
    }

    public delegate void EvaluateCell(int x, int z, Cell cell);

    public void ForEachTileInBounds(EvaluateCell Func)
    {
        // Tiles are walked from the snapped base position, and each (i, j) offset is rotated by
        // the first child's rotation for non-square buildings, the same rule GetBoundingFootprint
        // uses.
        Vector3 p = World.inst.SnapToGrid2DR(transform.position);

        Transform offset = transform.GetChild(0);

        int x = Mathf.RoundToInt(size.x);
        int z = Mathf.RoundToInt(size.z);
        for (int i = 0; i < x; i++)
        {
            for (int j = 0; j < z; j++)
            {
                Vector3 pos = new Vector3(i, 0, j);

                if (!IsSquare())
                {
                    pos = offset.transform.rotation * pos;
                }

                int posX = Mathf.RoundToInt(p.x + pos.x);
                int posZ = Mathf.RoundToInt(p.z + pos.z);

                Cell cell = World.inst.GetCellData(posX, posZ);
                // Tiles outside the world return no cell and are skipped, so Func only ever
                // receives real cells.
                if (cell != null)
                {
                    Func(posX, posZ, cell);
                }
            }
        }
    }

    public Vector3 GetBounds()
    {
        Vector3 r;
        // Objects need a non square bounds component so that they can be no-rotation stacked.
        // Square bounds works on 0 rotation, but breaks on non-square objects when rotated.
        r = transform.GetChild(0).transform.rotation * size;
        // Rotation can turn an axis negative. For example, a size of (2, 1, 3) turned 90 degrees
        // gives (3, 1, -2), so each component is made positive.
        return new Vector3(Mathf.Abs(r.x), Mathf.Abs(r.y), Mathf.Abs(r.z));
    }
    /// <summary>
    /// called by construction managers when building was placed
    /// </summary>
    public void OnPlacement()
    {
		// Setting placed lets Tick run construction, which continues until built becomes true.
		placed = true;
        builtTime = Time.time; 
        SendMessage("OnBuildingPlacement", SendMessageOptions.DontRequireReceiver);
        // The wall starts at the current constructionProgress rather than at zero, and the height
        // range comes from the renderers' bounds at placement.
        for (var i = 0; i < renderersWithBuildingShader.Count; i++)
        {
            fullMaterial[i].SetFloat("_WallProgress", constructionProgress);
            fullMaterial[i].SetFloat("_MinHeight", renderersWithBuildingShader[i].bounds.min.y);
            fullMaterial[i].SetFloat("_MaxHeight", renderersWithBuildingShader[i].bounds.max.y);
        }
        // Ground effects are spawned on each footprint tile only when no construction progress
        // exists yet.
        if (constructionProgress <= 0)
        {
            ForEachTileInBounds((x, z, cell) => {
                OneOffEffect effect = EffectsMan.inst.BuildEffect.CreateAndPlay(new Vector3(x, transform.position.y, z));
                effect.AllowRelease = true;
                this.buildEffects.Add(effect);
            });
        }
        
        //resources
        if (Cost.Get(FreeResourceType.Stone) == 0 && Cost.Get(FreeResourceType.Tree) == 0)
        {
            // With no stone and no tree cost, delivery counts as complete so that construction can
            // reach full; AddBuildResource recomputes this value whenever resources arrive.
            resourceProgress = 1;
        }

        // In the editor, holding either Shift key while placing delivers the full cost at once.
        if (UnityEngine.Application.isEditor && (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift)))
        {
            AddBuildResource(Cost);
        }

        // for those that don't allow build animation
        if (!doBuildAnimation)
        {
            // Without a build animation, the wall is shown as finished and the building completes
            // on placement.
            for (var i = 0; i < fullMaterial.Count; i++)
            {
                fullMaterial[i].SetFloat("_WallProgress", 1);
            }
            CompleteBuild();
            KillEffects();
        }
        else
        {
            // Refreshes the selected-cell UI so it reflects the newly placed building.
            GameUI.inst.UpdateVisibilityForSelectedCellUI();
        }

    }

    public Cell GetCell()
    {
        return World.inst.GetCellData(transform.position);
    }
	//---------------------------------------- WORK ------------------------
    
	public float GetTotalYieldInterval()
    {
        // Example: a 5 s interval with a YieldIntervalMod of 0.8 gives 4 s per cycle.
        return YieldInterval * YieldIntervalMod;
    }

    public float GetWorkerPercent()
    {
        // Ratio of staffed job slots to WorkersForFullYield: one of two gives 0.5, and it exceeds
        // 1 when more jobs are filled than that number. Tick runs the yield update only when
        // WorkersForFullYield is above zero.
        return (float)GetWorkersAllocated() / (float)WorkersForFullYield;
    }
    public int GetWorkersAllocated()
    {
		var count = 0;
        // Counts only jobs that currently have an employee; empty slots don't count.
        for (int i = 0; i < jobs.Count; i++)
        {
            if (jobs[i].employee != null)
                count++;
		}
		return count;
	}

    public float GetAvgSkill()
    {
        var totalSkill = 0f;
        var numWorkersWithSkill = 0;
        for (int i = 0; i < jobs.Count; i++)
        {
            if (jobs[i].employee != null)
            {
                // Sums each employee's FindSkill value for skillUsed; the average stays 0 when
                // nobody is employed.
                totalSkill += jobs[i].employee.FindSkill(skillUsed);
                numWorkersWithSkill++;
            }
        }
		float avg = 0.0f;
        if (numWorkersWithSkill > 0)
        {
            avg = totalSkill / (float)numWorkersWithSkill;
        }
        return avg;
		
	}
	
    public bool DoSkillBonus()
    {
        // True when the employees' average skill is above 0.5, so a building with no employees
        // never qualifies.
        return GetAvgSkill() > 0.5f;
	}
	//------------------------------------------ BUILDING -------------------------------------
	#region building

    public void AddBuildResource(ResourceAmount amount)
    {
        // The amount is added first. resourceProgress is then rebuilt from scratch as the mean of
        // collected divided by cost over every resource type with a nonzero cost.
        CollectedForBuild.Add(amount);
        ResourceAmount cost = Cost;
        ResourceAmount collected = CollectedForBuild;

        int count = 0;
        resourceProgress = 0;
        // Walks the first seven FreeResourceType values and leaves Gold out even when it has a
        // cost.
        for (int i = 0; i < 7; i++)
        {
            FreeResourceType type = (FreeResourceType) i;
            if (cost.Get(type) > 0 && type != FreeResourceType.Gold)
            {
                // Example: a cost of 10 Tree and 4 Stone with 5 Tree and 4 Stone collected gives
                // (0.5 + 1.0) / 2 = 0.75. Per-type ratios are not capped, so delivering more than
                // the cost of one type raises the mean.
                resourceProgress += (float)collected.Get(type) / (float)cost.Get(type);
                count++;
            }
        }
        // A cost that is empty or made only of Gold counts as fully supplied.
        if (count > 0)
            resourceProgress /= count;
        else
            resourceProgress = 1;
    }

    public bool HasEnoughToBuild()
    {
        // Relies on ResourceAmount's comparison operator between collected resources and the cost.
        return CollectedForBuild >= Cost;
    }

    public void PromiseResources(FreeResourceType type, int num, Villager villager)
    {
        // Records the promise both in the per-villager list and in the running total, so the two
        // stay equal.
        var promise = ResourceAmount.Make(type, num);

        PromisedBuildResources.Add(new PromisedBuildResource() { amount = promise, promiser = villager});
        TotalPromisedBuildResources.Add(promise);
    }

    public void EndPromise(Villager villager)
    {
        // Gathers every promise this villager made, subtracts their sum from the total, then drops
        // them from the list; a villager with no promises changes nothing.
        List<PromisedBuildResource> removed = PromisedBuildResources.Where(x => x.promiser == villager).ToList();

        TotalPromisedBuildResources.TrySubtract(removed.Aggregate(new ResourceAmount(), (sum, next) =>
        {
            sum.Add(next.amount);
            return sum;
        }));

        foreach (var promise in removed)
        {
            PromisedBuildResources.Remove(promise);
        }
    }

    public ResourceAmount ResourcesNeededToFinishConstruction()
    {
        ResourceAmount neeed = new ResourceAmount();

        // Resources still to arrange are the cost minus what is promised and what is delivered.
        // Example: a cost of 10 Tree with 3 promised and 4 delivered leaves 3. Gold is forced to
        // zero so it is never requested.
        neeed.Add(TotalPromisedBuildResources);
        neeed.Add(CollectedForBuild);

        ResourceAmount leftToCollect = this.Cost - neeed;
        leftToCollect.Set(FreeResourceType.Gold, 0);
        return leftToCollect;
    }

    public ResourceAmount ResourcesNotCollected()
    {
        // Unlike ResourcesNeededToFinishConstruction, this ignores promises and keeps Gold.
        return Cost - CollectedForBuild;
    }

    public float GetYieldProgress()
    {
        // Fraction of the current yield cycle that has elapsed; for example, 2 s into a 5 s cycle
        // gives 0.4.
        return YieldTimer / GetTotalYieldInterval();
    }
    public override void Tick(float dt)
    {
        base.Tick(dt);

        // Construction runs only while placed and not yet built, and the yield update runs only
        // once built, so the two never run on the same building in one tick.
        if (placed && !built)
            UpdateConstruction(dt);

        if (built && WorkersForFullYield > 0)
            UpdateYieldAndWorkers(dt);

        // update snow if we don't have the uni shader
        if (!CanUseUniMaterial())
        {
            // Snow fade is pushed every tick to the per-instance materials only; while the shared
            // material is in use, this step is skipped.
            for(int i = 0; i < renderersWithBuildingShader.Count; i++)
            {
                fullMaterial[i].SetFloat("_Snow", TerrainGen.inst.GetSnowFade());
            }
        }
    }

    private void UpdateConstruction(float dt)
    {
        // A negative build time means no construction is needed, so the building finishes on its
        // first tick after placement.
        if (BuildTimeAtMax < 0)
        {
            CompleteBuild();
            KillEffects();
        }
        else
        {
            if (jobs.Count < BuildAllowedWorkers)
            {
                // Builder jobs are offered only once the building below is built, and they are
                // added as one batch of BuildAllowedWorkers jobs; starting from an empty list,
                // this block is skipped on later ticks.
                if (World.inst.BuildingBelowIsBuilt(this))
                {
                    for (int i = 0; i < BuildAllowedWorkers; i++)
                    {
                        var job = new BuilderJob(this);
                        JobSystem.inst.AddNewJob(job);
                        jobs.Add(job);
                    }
                }
            }

            float workersOnJob = 0;
            // When builders must be on location, only employees within 0.25 units of their work
            // spot are counted.
            if (BuildersRequiredOnLocation)
            {
                foreach (Job job in jobs)
                {
                    if (job.employee != null &&
                        Vector3.Distance(job.employee.transform.position, GetPositionForPerson(job.employee)) < 0.25f)
                        workersOnJob++;
                }
            }
            else
            {
                // Otherwise every allocated worker counts, with a minimum of one, so construction
                // advances even with nobody employed.
                workersOnJob = Mathf.Max(GetWorkersAllocated(), 1);
            }
            
            // Progress per tick is dt / BuildTimeAtMax, scaled by the share of allowed workers
            // counted. Example: dt 0.1, BuildTimeAtMax 5 and 2 of 5 workers give 0.1 / 5 × 0.4 =
            // 0.008, so a full build takes 62.5 s at that rate.
            float delta = dt / BuildTimeAtMax * (workersOnJob / BuildAllowedWorkers);

            if (!constructionPaused)
            {
                // Progress moves toward resourceProgress and never past it, so walls cannot rise
                // beyond the share of resources delivered; with 0.75 delivered, it stops at 0.75
                // until more arrives.
                constructionProgress = Mathf.MoveTowards(constructionProgress, resourceProgress, delta);
            }
            if (doBuildAnimation)
            {
                for (var i = 0; i < renderersWithBuildingShader.Count; i++)
                {
                    // The wall is always drawn at least 20% up, so a new site is visible even at
                    // zero progress.
                    fullMaterial[i].SetFloat("_WallProgress", Mathf.Clamp(constructionProgress, 0.2f, 1f));
                }

                // meter effects
                var renderer = transform.GetComponentInChildren<MeshRenderer>();
                // Each build effect's height follows progress from the bottom to the top of the
                // first MeshRenderer found under the building.
                for (var i = 0; i < buildEffects.Count; i++)
                {
                    var position = buildEffects[i].transform.position;
                    position.y = Mathf.Lerp(renderer.bounds.min.y, renderer.bounds.max.y, constructionProgress);
                    buildEffects[i].transform.position = position;
                }
            }
            // On completion, effects are stopped and builder jobs are withdrawn before
            // CompleteBuild, so the first yield update's TryAddJobs starts from an empty job list.
            if (constructionProgress >= 1)
            {
                for (var i = 0; i < renderersWithBuildingShader.Count; i++)
                {
                    fullMaterial[i].SetFloat("_WallProgress", 1);
                }
                KillEffects();

                for (int i = 0; i < jobs.Count; i++)
                {
                    JobSystem.inst.RemoveJob(jobs[i]);
                }
                jobs.Clear();

                CompleteBuild();
                // if we're in town sims mode, this broadcast is for villagers to go find a new home
                Player.inst.buildingContainer
                    .BroadcastMessage("OnAnyBuildingFinishedBuilt", this, SendMessageOptions.DontRequireReceiver);

                // The selection UI is refreshed only if this building's cell is the selected one.
                if (GetCell() == GameUI.inst.GetCellSelected())
                {
                    GameUI.inst.UpdateVisibilityForSelectedCellUI();
                }
            }
        }
    }

    public void CompleteBuild()
    {
        // Marks the building built, notifies components, switches to the shared material if that
        // is now allowed, and registers a resource provider unless it is already tracked.
        built = true;
        SendMessage("OnBuilt", SendMessageOptions.DontRequireReceiver);

        UpdateMaterialSelection();
        var resourceProvider = GetComponent<IResourceProvider>();
        if (resourceProvider != null && !FreeResourceManager.inst.trackedResources.Contains(resourceProvider))
        {
            FreeResourceManager.inst.AddResourceProvider(resourceProvider);
        }
    }

    public IEnumerator AnimateUpgrade(float time, GameObject ObjToDisable)
    {
        // Coroutine that waits about a sixtieth of a second per step and raises t by that step
        // divided by time. With time 2, t goes from 0.1 to 1 in 108 steps, about 1.8 s; it then
        // hides ObjToDisable and stops the effects in upgradeFX.
        var fps = 1.0f / 60.0f;
        var t = 0.1f;

        while(t < 1.0f)
        {
            Debug.Log(t);
            t += 1.0f / time * fps;
            yield return new WaitForSeconds(fps);
        }
        ObjToDisable.SetActive(false);

        for (var i = 0; i < upgradeFX.Count; i++)
        {
            upgradeFX[i].Stop();
        }
        upgradeFX.Clear();
    }

    public int GetDesiredWorkerCount()
    {
        // Same number TryAddJobs keeps open as job slots.
        return WorkersForFullYield;
    }

    private void TryAddJobs()
    {
        // OnAddJobs is sent once before the top-up, and only when some jobs are missing.
        if (WorkersForFullYield > jobs.Count)
        {
            SendMessage("OnAddJobs", this, SendMessageOptions.DontRequireReceiver);
        }
        // Adds JobSystem-created jobs until the count reaches WorkersForFullYield; jobs above that
        // number are left in place.
        while (WorkersForFullYield > jobs.Count)
        {
            jobs.Add(JobSystem.inst.AddNewJob(this));
        }
    }

    // if workers == 0, the yield should be disabled.
    private void UpdateYieldAndWorkers(float dt)
    {
        // Cleared on every yield update, so only DoYield sets it back to true for this tick.
        StartedNewYieldThisFrame = false;
        TryAddJobs();

        // A paused or closed building neither builds up yield nor advances its timer.
        if (!PauseYield && Open)
        {
            // actualYieldPercentage sums interval fractions weighted by staffing: over a full 5 s
            // cycle at half staff, it reaches about 0.5, so DoYield sends half of Yield.
            actualYieldPercentage += dt / GetTotalYieldInterval() * GetWorkerPercent();
            YieldTimer += dt;

            // The timer must exceed the interval, so the yield fires on the first tick after the
            // interval has passed.
            if (YieldTimer > GetTotalYieldInterval())
            {
                DoYield();
            }
        }
    }

    /// <summary>
    /// Effects spawned by UpgradeTo and stopped by AnimateUpgrade or KillEffects.
    /// </summary>
    private List<OneOffEffect> upgradeFX = new List<OneOffEffect>();
    private void UpgradeTo()
    {
        // Plays a build effect at the position of every footprint cell and keeps each effect so it
        // can be stopped later.
        ForEachTileInBounds((int x, int z, Cell c) =>
        {
            OneOffEffect upgradeFX = EffectsMan.inst.BuildEffect.CreateAndPlay(c.Position);
            upgradeFX.AllowRelease = true;
            this.upgradeFX.Add(upgradeFX);
        });
    }

    // similar to ResetYield, except it isn't used when a building is being closed.
    public void DoYield()
    {
        // Sends Yield scaled by the accumulated percentage to receivers of OnYieldResources, then
        // starts a new cycle.
        StartedNewYieldThisFrame = true;
        SendMessage("OnYieldResources", Yield * actualYieldPercentage, SendMessageOptions.DontRequireReceiver);
        YieldTimer = 0.0f;
        actualYieldPercentage = 0.0f;
    }

    // used if the building closes
    public void ResetYield()
    {
        // Drops any partial progress without sending a yield.
        YieldTimer = 0.0f;
        actualYieldPercentage = 0.0f;
    }

    private void KillEffects()
    {
        for (int i = 0; i < buildEffects.Count; i++)
        {
            // Unity's bool conversion skips effects whose objects have already been destroyed.
            if (buildEffects[i])
            {
                buildEffects[i].Stop();
            }
        }
        buildEffects.Clear();

        for (int i = 0; i < upgradeFX.Count; i++)
        {
            upgradeFX[i].Stop();
        }
        upgradeFX.Clear();
    }

    public Vector3 Center()
    {
        // Uses the first child, which also carries the rotation and model offset used elsewhere
        // here, rather than the root transform.
        return transform.GetChild(0).position;
    }

    #endregion
    
    #region yield
    #endregion

    #region damage
	#region health/damage

    /// <summary>
    /// Health: the building counts as destroyed at or below zero, and the shared material requires
    /// Life to be at least ModifiedMaxLife.
    /// </summary>
    public float Life = 1f;
    public float ModifiedMaxLife = 1f;
    public float MaxLife = 1f;
    /// <summary>
    /// The first hit's world position is held in xyz, and w grows with hits and shrinks with
    /// repairs; it feeds _BreakPoint and returns to zero once the building is fully repaired.
    /// </summary>
    private Vector4 firstHit = Vector4.zero;

    public bool IsDestroyed()
    {
        return Life <= 0;
    }

    public float GetDamage()
    {
        // Missing health; for example, 0.3 when Life is 0.7 of a ModifiedMaxLife of 1.
        return ModifiedMaxLife - Life;
    }

    private void RepairInternal(float amount)
    {
        Life += amount;
        // Clamping to 0..ModifiedMaxLife keeps over-repair from passing the maximum.
        Life = Mathf.Clamp(Life, 0f, ModifiedMaxLife);
        firstHit.w -= 0.25f;
        for (int i = 0; i < fullMaterial.Count; i++) {
            // DOVector tweens the break point over 0.2 s rather than setting it at once.
            fullMaterial[i].DOVector(firstHit, "_BreakPoint", 0.2f);
        }
        // Only an exact full repair clears the hit point; the clamp above is what makes that
        // reachable.
        if (Life == ModifiedMaxLife) {
            firstHit = Vector4.zero;
        }
        UpdateMaterialSelection();
    }

    public void Repair(float amount)
    {
        RepairInternal(amount);
        // A puff plays at the building, and castle blocks sharing its cell are repaired by the
        // same amount without a puff of their own.
        EffectsMan.inst.BuildPuff.CreateAndPlay(transform.position);

		List<Building> buildings = GetCell().OccupyingStructure;
		for (int i = 0; i < buildings.Count; i++) {
			var building = buildings[i];
			if (building != this) {
				if (building.UniqueName == "castleblock") {
					building.RepairInternal(amount);
				}
			}
		}
	}

    public void TakeDamage(float dmg, Vector3 pos)
    {
        // Applies the damage and spreads it to castle blocks in the same cell, then plays a strike
        // sound chosen by UniqueName.
        TakeDamageInternal(dmg, pos, true);
		
		// These names get the stone strike sound; every other name, well included, gets the wood
		// sound.
		if (UniqueName == "castleblock" || UniqueName == "church" || UniqueName == "throneroom" || UniqueName == "chamberofwar" || UniqueName == "greathall" || UniqueName == "hospital") {
			SfxSystem.inst.PlayFromBank("OgreStrikeStone", transform.position);	
		} else if (UniqueName == "well") {
			SfxSystem.inst.PlayFromBank("OgreStrikeWood", transform.position);	
		} else {
			SfxSystem.inst.PlayFromBank("OgreStrikeWood", transform.position);	
		}
		
    }

    private void TakeDamageInternal(float dmg, Vector3 damagePos, bool updateBrothers)
    {
        // A building that is already destroyed ignores further damage.
        if (Life > 0)
        {
            Life -= dmg;
            // Damage breaks the full-health condition, so the renderers switch back to their
            // per-instance materials.
            UpdateMaterialSelection();
            for (var i = 0; i < fullMaterial.Count; i++)
            {
                // The first damage position is kept, and later hits only grow w.
                if(firstHit == Vector4.zero)
                {
                    firstHit = damagePos;
                }
                firstHit.w += 0.25f;
                fullMaterial[i].DOVector(firstHit, "_BreakPoint", 0.2f);

                // Flashes _DamageFlash on and off three times at 0.05 s per step, 0.3 s in all.
                Sequence damageEffect = DOTween.Sequence();
                for(int z = 0; z < 3; z++)
                {
                    damageEffect.Append(fullMaterial[i].DOFloat(1, "_DamageFlash", 0.05f));
                    damageEffect.Append(fullMaterial[i].DOFloat(0, "_DamageFlash", 0.05f));
                }

                Transform offset = transform.GetChild(0);
                var oldPostionOffset = offset.position;
                // The model is pushed 0.3 units horizontally away from the hit and back again over
                // 0.15 s, and _BreakOffset receives the gap while the tween runs.
                var dmgDir = (oldPostionOffset - damagePos).normalized * 0.3f;
                dmgDir.y = 0;
                // The shake is skipped on the hit that destroys the building.
                if(Life > 0)
                {
                    var material = fullMaterial[i];
                    Sequence sea = DOTween.Sequence();
                    sea.Append(offset.DOMove(oldPostionOffset + dmgDir, 0.075f));
                    sea.Append(offset.DOMove(oldPostionOffset, 0.075f));
                    sea.OnUpdate(() => { material.SetVector("_BreakOffset", oldPostionOffset - offset.position); });
                }
            }

            // Only the outer call spreads damage: castle blocks are hit with updateBrothers false,
            // so they neither pass it back nor start a collapse.
            if (updateBrothers)
            {
                //woodcastle stacking mechanism
                List<Building> buildings = GetCell().OccupyingStructure;
                for (int i = 0; i < buildings.Count; i++)
                {
                    var building = buildings[i];
                    if (building != this)
                    {
                        if (building.UniqueName == "castleblock")
                        {
                            building.TakeDamageInternal(dmg, damagePos, false);
                        }
                    }
                }
                //log stack collapsing
                if (Life <= 0)
                {
                    // When the building that received the outer call is destroyed, it adds a
                    // collapse component for its cell.
                    BuildingStackCollapse impulse = gameObject.AddComponent<BuildingStackCollapse>();
                    impulse.Collapse(GetCell());
                }
            }

        }

    }
	
	// kill anyone near my corpse
	public void GruesomeVillagerDeath()
    {
        // Employees within 1.5 units of the building, measured horizontally with height ignored,
        // are passed to Player.DestroyPerson.
        for (int i = 0; i < jobs.Count; i++) {
			if (jobs[i].employee != null) {
				var dist = Vector3.Distance(transform.position.xz(), jobs[i].employee.transform.position.xz());
				if (dist < 1.5) {
					Player.inst.DestroyPerson(jobs[i].employee);
				}
			}
		}
	}
    #endregion
    #endregion

    #region save
    /// <summary>
    /// Serializable snapshot of a building. Pack reads the core fields plus the save data of known
    /// components and jobs; Unpack restores the core fields, and UnpackStage2 then restores
    /// components and jobs. Component and job data are stored as plain objects and matched back by
    /// save type.
    /// </summary>
    [System.Serializable]
    public class BuildingSaveData : SaveClass<Building, BuildingSaveData> 
    {
        public Guid guid;

        public string uniqueName;
        public SerializableVector3 globalPosition;
        public SerializableVector3 localPosition;
        public SerializableQuaternion rotation;
        public ResourceAmount CollectForBuild;

        public float actualYieldPercentage;
        public float yieldTimer;
        public float life;
        public float ModifiedMaxLife;

        public bool built = false;
        public bool placed = false;
        public bool open = false;

        public bool doBuildAnimation = true;
        public bool constructionPaused = false;
        public float constructionProgress = 0f;

        /// <summary>
        /// Save data for each known component found on the building, in the order Pack checks for
        /// them.
        /// </summary>
        public List<object> components = new List<object>();

        /// <summary>
        /// One entry per job; jobs of unlisted types fall back to the generic job save data.
        /// </summary>
        public List<object> jobs = new List<object>();

        public override BuildingSaveData Pack(Building b)
        {
            // Only components present on the building are packed, and UnpackStage2 dispatches on
            // this same list.
            if (b.GetComponent<Home>())
                components.Add(new Home.HomeSaveData().Pack(b.GetComponent<Home>()));
            if (b.GetComponent<Field>())
                components.Add(new Field.FieldSaveData().Pack(b.GetComponent<Field>()));
            if (b.GetComponent<Upgradeable>())
                components.Add(new Upgradeable.UpgradeableSaveData().Pack(b.GetComponent<Upgradeable>()));
            if (b.GetComponent<Orchard>())
                components.Add(new Orchard.OrchardSaveData().Pack(b.GetComponent<Orchard>()));
            if (b.GetComponent<Quarry>())
                components.Add(new Quarry.QuarrySaveData().Pack(b.GetComponent<Quarry>()));
            if (b.GetComponent<IronMine>())
                components.Add(new IronMine.IronMineSaveData().Pack(b.GetComponent<IronMine>()));
            if (b.GetComponent<Forester>())
                components.Add(new Forester.ForesterSaveData().Pack(b.GetComponent<Forester>()));
            if (b.GetComponent<Stockpile>())
                components.Add(new Stockpile.StockpileSaveData().Pack(b.GetComponent<Stockpile>()));
            if (b.GetComponent<Keep>())
                components.Add(new Keep.KeepSaveData().Pack(b.GetComponent<Keep>()));
            if (b.GetComponent<Assets.Pier>())
                components.Add(new Assets.Pier.PierSaveData().Pack(b.GetComponent<Assets.Pier>()));
            if (b.GetComponent<Granary>())
                components.Add(new Granary.GranarySaveData().Pack(b.GetComponent<Granary>()));
            if (b.GetComponent<CharcoalMaker>())
                components.Add(new CharcoalMaker.CharcoalMakerSaveData().Pack(b.GetComponent<CharcoalMaker>()));
            if (b.GetComponent<Moat>())
                components.Add(new Moat.MoatSaveData().Pack(b.GetComponent<Moat>()));
            if (b.GetComponent<Baker>())
                components.Add(new Baker.BakerSaveData().Pack(b.GetComponent<Baker>()));
            if (b.GetComponent<Blacksmith>())
                components.Add(new Blacksmith.BlacksmithSaveData().Pack(b.GetComponent<Blacksmith>()));
            if (b.GetComponent<Market>())
                components.Add(new Market.MarketSaveData().Pack(b.GetComponent<Market>()));
            // The checks run in this order and the first match wins, so a job whose type derives
            // from an earlier listed type is saved as that type.
            foreach(var job in b.jobs)
            {
                if(job is HarvesterJob)
                    jobs.Add(new HarvesterJob.HarvesterJobSaveData().Pack(job as HarvesterJob));
                else if(job is BuilderJob)
                    jobs.Add(new BuilderJob.BuilderJobSaveData().Pack(job as BuilderJob));
                else if(job is FreeResourceGathererJob)
                    jobs.Add(new FreeResourceGathererJob.FreeResourceGathererJobSaveData().Pack(job as FreeResourceGathererJob));
                else if(job is WoodCutterJob)
                    jobs.Add(new WoodCutterJob.WoodCutterJobSaveData().Pack(job as WoodCutterJob));
                else if(job is HealerJob)
                    jobs.Add(new HealerJob.HealerJobSaveData().Pack(job as HealerJob));
                else
                    jobs.Add(new Job.GenericJobSaveData().Pack(job));
            }

            guid = b.guid;
            uniqueName = b.UniqueName;
            // Rotation and local position come from the first child and the position from the
            // root, matching how the rest of the class reads them.
            rotation = b.transform.GetChild(0).rotation;
            globalPosition = b.transform.position;
            localPosition = b.transform.GetChild(0).localPosition;
            built = b.built;
            placed = b.placed;
            open = b.open;
            doBuildAnimation = b.doBuildAnimation;
            constructionPaused = b.constructionPaused;
            constructionProgress = b.constructionProgress;

            actualYieldPercentage = b.actualYieldPercentage;
            yieldTimer = b.YieldTimer;

            life = b.Life;
            ModifiedMaxLife = b.ModifiedMaxLife;

            // Only delivered resources are saved; promises are not.
            CollectForBuild = b.CollectedForBuild;

            return this;
        }

        public override Building Unpack(Building b)
        {
            b.guid = guid;
            b.transform.position = globalPosition;
            b.transform.GetChild(0).rotation = rotation;
            b.transform.GetChild(0).localPosition = localPosition;
            b.built = built;
            b.placed = placed;
            // Going through the Open property sends the open/close broadcast and updates the
            // materials when the loaded value differs.
            b.Open = open;
            b.doBuildAnimation = doBuildAnimation;
            b.constructionPaused = constructionPaused;
            b.constructionProgress = constructionProgress;

            b.actualYieldPercentage = actualYieldPercentage;
            b.YieldTimer = yieldTimer;

            b.Life = life;
            b.ModifiedMaxLife = ModifiedMaxLife;

            // Adds the saved amount onto CollectedForBuild and recomputes resourceProgress; it
            // does not replace what is already there.
            b.AddBuildResource(CollectForBuild);

            return b;
        }

		void AddJob( Building b, Job j) {
			// Registers the job with the job system and with this building before its save data is
			// applied.
			JobSystem.inst.AddNewJob(j);
			b.jobs.Add(j);

		}

        public Building UnpackStage2(Building b)
        {
            // Each saved entry is matched by type and unpacked into the building's component of
            // the same kind; entries that match no listed type are ignored.
            for(int i = 0; i < components.Count; i++)
            {
                if (components[i] is Home.HomeSaveData)
                    (components[i] as Home.HomeSaveData).Unpack(b.GetComponent<Home>());
                else if (components[i] is Field.FieldSaveData)
                    (components[i] as Field.FieldSaveData).Unpack(b.GetComponent<Field>());
                else if (components[i] is Upgradeable.UpgradeableSaveData)
                    (components[i] as Upgradeable.UpgradeableSaveData).Unpack(b.GetComponent<Upgradeable>());
                else if (components[i] is Orchard.OrchardSaveData)
                    (components[i] as Orchard.OrchardSaveData).Unpack(b.GetComponent<Orchard>());
                else if (components[i] is Quarry.QuarrySaveData)
                    (components[i] as Quarry.QuarrySaveData).Unpack(b.GetComponent<Quarry>());
                else if (components[i] is IronMine.IronMineSaveData)
                    (components[i] as IronMine.IronMineSaveData).Unpack(b.GetComponent<IronMine>());
                else if (components[i] is Forester.ForesterSaveData)
                    (components[i] as Forester.ForesterSaveData).Unpack(b.GetComponent<Forester>());
                else if (components[i] is Stockpile.StockpileSaveData)
                    (components[i] as Stockpile.StockpileSaveData).Unpack(b.GetComponent<Stockpile>());
                else if (components[i] is Keep.KeepSaveData)
                    (components[i] as Keep.KeepSaveData).Unpack(b.GetComponent<Keep>());
                else if(components[i] is Assets.Pier.PierSaveData)
                    (components[i] as Assets.Pier.PierSaveData).Unpack(b.GetComponent<Assets.Pier>());
                else if(components[i] is Granary.GranarySaveData)
                    (components[i] as Granary.GranarySaveData).Unpack(b.GetComponent<Granary>());
                else if(components[i] is CharcoalMaker.CharcoalMakerSaveData)
                    (components[i] as CharcoalMaker.CharcoalMakerSaveData).Unpack(b.GetComponent<CharcoalMaker>());
                else if(components[i] is Moat.MoatSaveData)
                    (components[i] as Moat.MoatSaveData).Unpack(b.GetComponent<Moat>());
                else if(components[i] is Baker.BakerSaveData)
                    (components[i] as Baker.BakerSaveData).Unpack(b.GetComponent<Baker>());
                else if(components[i] is Blacksmith.BlacksmithSaveData)
                    (components[i] as Blacksmith.BlacksmithSaveData).Unpack(b.GetComponent<Blacksmith>());
                else if(components[i] is Market.MarketSaveData)
                    (components[i] as Market.MarketSaveData).Unpack(b.GetComponent<Market>());
            }

			// Jobs are rebuilt for this building in saved order; each is registered, then filled
			// from its save data.
			foreach(var json in jobs) {
				Job job = null;
				if (json is HarvesterJob.HarvesterJobSaveData) {
					job = new HarvesterJob(b);
					AddJob(b, job);
					(json as HarvesterJob.HarvesterJobSaveData).Unpack(job as HarvesterJob);
				} else if (json is BuilderJob.BuilderJobSaveData) {
					job = new BuilderJob(b);
					AddJob(b, job);
					(json as BuilderJob.BuilderJobSaveData).Unpack(job as BuilderJob);
				} else if (json is FreeResourceGathererJob.FreeResourceGathererJobSaveData) {
					job = new FreeResourceGathererJob(b, false);
					AddJob(b, job);
					(json as FreeResourceGathererJob.FreeResourceGathererJobSaveData).Unpack(job as FreeResourceGathererJob);
				} else if (json is WoodCutterJob.WoodCutterJobSaveData) {
					job = new WoodCutterJob(b);
					AddJob(b, job);
					(json as WoodCutterJob.WoodCutterJobSaveData).Unpack(job as WoodCutterJob);
				} else if (json is HealerJob.HealerJobSaveData) {
					job = new HealerJob(b);
					AddJob(b, job);
					job = (json as HealerJob.HealerJobSaveData).Unpack(job as HealerJob);
				} else if (json is Job.GenericJobSaveData) {
					job = new Job(b);
					AddJob(b, job);
					(json as Job.GenericJobSaveData).Unpack(job);
				}
			} 

            // A loaded built building never runs CompleteBuild, so its effects are stopped and its
            // resource provider registered here instead, without sending OnBuilt.
            if (built)
            {
                b.KillEffects();
                var resourceProvider = b.GetComponent<IResourceProvider>();
                if (resourceProvider != null && !FreeResourceManager.inst.trackedResources.Contains(resourceProvider))
                {
                    FreeResourceManager.inst.AddResourceProvider(resourceProvider);
                }
            }

            // Components receive OnFinishedLoad only after jobs and components are restored, and
            // the material choice is then refreshed for the loaded state.
            b.SendMessage("OnFinishedLoad", SendMessageOptions.DontRequireReceiver);
            b.UpdateMaterialSelection();

            return b;
        }
    }
    #endregion
}
