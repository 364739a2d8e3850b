/*
 * Models a residential building that houses up to MaxResidents villagers, keeps a small pantry of
 * food and charcoal, scores its residents' happiness and pays periodic tax gold. Each home runs a
 * staggered pass every frameSpread ticks: it rescans its surroundings in RefreshBonuses, chooses
 * whether its gatherer jobs fetch wheat or charcoal, and tops up staffing through
 * UpdateHomemakerAssignment, which puts residents into the home's own jobs. GetHappiness sums the
 * cached bonus fields into one score used by the info text, the error message and the colored
 * overlay. The pantry in resourcesStored is filled by Deposit, drained by Remove and by charcoal
 * use in Tick, and saved with the resident guids by HomeSaveData. OnInit caches the Building in b,
 * which most other members read, so it has to run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Runtime.Serialization;
using Assets.Code;
using Assets.Code.Jobs;

public class Home : Tickable, IResidence, IOutputInfo, IWorkerUIDisplay, IEmployer, Assets.Interface.IResourceStorage
{
    public ParticleSystem ChimneySmoke;
    public Material lowHappiness;
    public Material mediumHappiness;
    public Material highHappiness;
	/// <summary>
	/// Cached by OnInit; Tick, RefreshBonuses, the overlay methods and UpdateHomemakerAssignment
	/// all read it without a null check.
	/// </summary>
	private Building b;

	/// <summary>
	/// Per-type capacity; SpaceAvailable returns this minus resourcesStored, and OnBuilt seeds 30%
	/// of it.
	/// </summary>
	public ResourceAmount resourceStorageMax;
	ResourceAmount resourcesStored;

	public ThoughtBubble thoughtPrefab;
	private ThoughtBubble thought;

    /// <summary>
    /// Cached neighborhood results, rewritten only by RefreshBonuses and read by GetHappiness and
    /// GetExplanation.
    /// </summary>
    bool roadAccess = false;
    bool inWellRadius = false;
    bool nearQuarry = false;
    bool hasNeighbors = false;
    bool nearTownSquare = false;
    bool nearWater = false;
    int tavernHappiness = 0;
    int churchHappiness = 0;

    public int baseHappiness = 65;
    bool charcoalAvailable = false;
    /// <summary>
    /// Counts charcoal intervals that found no charcoal; a Manor loses 8 per count, capped at -50,
    /// so 3 misses give -24 and 7 misses give -50 instead of -56.
    /// </summary>
    int ticksWithoutCharcoal = 0;

    public int MaxResidents = 3;
    internal List<Villager> Residents = new List<Villager>();
    private HouseType houseType = HouseType.Small;
    enum HouseType { Small, Large, Manor};
    /// <summary>
    /// Shared by all homes: each Start takes the next value modulo frameSpread, so the 1st and
    /// 101st homes both refresh on frame slot 0.
    /// </summary>
    private static int updateID = 0;

    float happinessBounce = 0;
    bool happinessOverlay = false;
    Timer overlayUpdateTimer = new Timer(5);

    internal Timer taxTimer = new Timer(60);
    public int taxYield = 1;

    /// <summary>
    /// frameCount counts this home's Ticks; the staggered pass runs when frameCount % frameSpread
    /// equals updateFrame.
    /// </summary>
    int frameCount = 0;
    int frameSpread = 100;
    int updateFrame = 0;

    /// <summary>
    /// The fixed one-unit charcoal amount taken per consumption interval and compared against the
    /// pantry in Deposit.
    /// </summary>
    ResourceAmount charcoal = ResourceAmount.Make(FreeResourceType.Charcoal, 1);

    public float CharcoalConsumptionInterval = 90;
    /// <summary>
    /// Its duration is reset from CharcoalConsumptionInterval on every Tick, so the constructor
    /// value here is overwritten.
    /// </summary>
    Timer charcoalTimer = new Timer(1);

    int charcoalMakersAdjacent = 0;
    int blacksmithsAdjacent = 0;

    bool requestUpdateHomemakers = false;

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

    /// <summary>
    /// Adds the cached bonuses and penalties to baseHappiness. Example: a small house with road,
    /// well, neighbors and charcoal at tax rate 1 scores 65 + 8 + 8 - 12 + 8 + 4 = 81.
    /// </summary>
    public int GetHappiness()
    {
        // Road access only adds its +8 to Small houses; Large and Manor get 0 for it either way.
        bool isBigHouse = houseType == HouseType.Manor || houseType == HouseType.Large;

        int result =
            baseHappiness
            + (isBigHouse || !roadAccess ? 0 : 8)    // access to road
            + (inWellRadius ?  8 : 0)   // access to well
            + Player.inst.taxRate * -12  // taxes
            + (nearQuarry ? -5 : 0) // noisy quarry
            + (hasNeighbors ? 8 : 0)
            + churchHappiness
            + (nearTownSquare ? 8 : 0)
            + (nearWater ? 8 : 0)
            + tavernHappiness
            + GetCharcoalHappiness()
            + charcoalMakersAdjacent * -10
            + blacksmithsAdjacent * -5
            ;

        return result;
    }

    /// <summary>
    /// Charcoal always gives +4 when available; without it a Small house loses nothing, a Large
    /// house loses 8, and a Manor loses 8 per missed interval down to -50.
    /// </summary>
    private int GetCharcoalHappiness()
    {
        switch (houseType)
        {
            case HouseType.Small:
                return charcoalAvailable ? 4 : 0;
            case HouseType.Large:
                return charcoalAvailable ? 4 : -8;
            case HouseType.Manor:
                return charcoalAvailable ? 4 : Mathf.Max(-8 * ticksWithoutCharcoal, -50);
        }

        return 0;
    }
    public string GetTitle()
    {
        return "满意度：";
    }

    /// <summary>
    /// Returns a message only for a Manor whose charcoal penalty is below -20, which means at least
    /// 3 missed intervals (-24).
    /// </summary>
    string IOutputInfo.GetError()
    {
        int happiness = GetCharcoalHappiness();
        if (houseType == HouseType.Manor && happiness < -20)
        {
            // very unhappy due to no charcoal
            return "No charcoal available to consume, residents very unhappy. Build more charcoal makers.";
        }
        else
        {
            return null;
        }
    }

    string IOutputInfo.GetUnit()
    {
        return "in home";
    }

    public string GetNum()
    {
        int happiness = GetHappiness();
        return happiness.ToString();
    }

    public bool ShowStaffDeficiencyMessage()
    {
        return false;
    }

    /// <summary>
    /// Builds the multi-line info panel text. The head-of-household count is the number of this
    /// building's jobs that have an employee, not the number of residents.
    /// </summary>
    public string GetExplanation()
    {
        int numAssignedJobs = 0;
        List<Job> jobs = GetComponent<Building>().jobs;
        for (int i = 0; i < jobs.Count; i++)
        {
            Job j = jobs[i];
            if (j.employee != null)
            {
                numAssignedJobs++;
            }
        }

        string r = "Heads of household: " + numAssignedJobs + "\n";

        r += "基础满意度：" + baseHappiness + "\n";

        // taxes
        if (Player.inst.taxRate > 0)
        {
            // Shows the same tax penalty that GetHappiness applies, rate times 12.
            r += "Being taxed: -" + Player.inst.taxRate * 12 + "\n";
        }

        // access to road
        if (!roadAccess)
        {
            r += "Wants access to road\n";
        }
        else
        {
            r += "Road access: +8\n";
        }

        // Computed once and used by both the available and the Manor shortage lines.
        int charcoalHappiness = GetCharcoalHappiness();
        if (charcoalAvailable)
        {
            r += "Charcoal heating and cooking: +" + charcoalHappiness + "\n";
        }
        if (houseType == HouseType.Large && !charcoalAvailable)
        {
            r += "Wants charcoal for heating and cooking.\n";
        }
        if (houseType == HouseType.Manor && !charcoalAvailable)
        {
            r += "Charcoal shortage: " + charcoalHappiness + "\n";
        }

        // access to well
        if (inWellRadius)
        {
            r += "Well access: +8\n";
        }
        else
        {
            r += "Wants access to well\n";
        }

        // neighbors
        if (hasNeighbors)
        {
            r += "Has neighbors: +8\n";
        }
        else
        {
            r += "Wants neighbors\n";
        }

        // noisy quarry
        if (nearQuarry)
        {
            r += "Near noisy quarry: -5\n";
        }

        // Penalties scale with the number of adjacent cells, so two touching charcoal maker cells
        // show -20.
        if (charcoalMakersAdjacent > 0)
        {
            r += "Dislikes smoke from charcoal maker: -" + 10 * charcoalMakersAdjacent + "\n";
        }

        if (blacksmithsAdjacent > 0)
        {
            r += "Dislikes noise from blacksmith: -" + 5 * blacksmithsAdjacent + "\n";
        }

        // town square
        if (nearTownSquare)
        {
            r += "Enjoys town square: +8\n";
        }

        // church
        if (churchHappiness > 0)
        {
            r += "Enjoys nearby church: +" + churchHappiness + "\n";
        }

        // water
        if (nearWater)
        {
            r += "Enjoys the beach: +8\n";
        }

        // tavern
        if (tavernHappiness > 0)
        {
            r += "Enjoys the nearby tavern: +" + tavernHappiness + "\n";
        }

        // resources
        if (Residents.Count > 0)
        {
            for (int f = 0; f < 7; f++)
            {
                FreeResourceType ft = (FreeResourceType)f;
                int stored = resourcesStored.Get(ft);
                int max = resourceStorageMax.Get(ft);

                // Types with zero capacity are skipped entirely.
                if (max > 0)
                {
                    if (stored > 0)
                    {
                        // A share of 20% or less counts as low and is wrapped in yellow rich-text
                        // color tags; for example 2/10 is 0.2, so it is low.
                        bool low = (float)stored / (float)max <= 0.2f;
                        if (low)
                        {
                            r += "<color=yellow>";
                        }

                        // Only type 0 and charcoal print a stored/max line; type 0 is labelled as
                        // pantry.
                        if (f == 0)
                        {
                            r += ResourceAmount.FriendlyName(ft) + " in pantry: " + stored + "/" + max + Environment.NewLine;
                        }
                        if (ft == FreeResourceType.Charcoal)
                        {
                            r += ResourceAmount.FriendlyName(ft) + ": " + stored + "/" + max + Environment.NewLine;
                        }

                        if (low)
                        {
                            r += "</color>";
                        }
                    }
                    else
                    {
                        // Any type with capacity but nothing stored gets a yellow warning line.
                        r += "<color=yellow>Has no " + ResourceAmount.FriendlyName(ft) + ". Too far away or none available.</color>\n";
                    }
                }
            }
        }

        return r;
    }

    /// <summary>
    /// Creates the thought bubble once and hides it, caches the Building, and sets houseType from
    /// the building's unique name; any name other than the two checked stays Small.
    /// </summary>
    private void OnInit()
    {
        if (!thought)
        {
            thought = UnityEngine.Object.Instantiate(Player.inst.thoughtPrefab);
            thought.anchorObj = transform;
        }
        thought.SetVisible(false, true);

        b = GetComponent<Building>();
        if(b.UniqueName == "largehouse")
        {
            houseType = HouseType.Large;
        }
        if(b.UniqueName == "manorhouse")
        {
            houseType = HouseType.Manor;
        }

        // Centers the bubble over the footprint by offsetting it half the building size.
        thought.offset = b.size * 0.5f;
        thought.scaleMod = 1.1f;
    }

    private void OnShutdown()
    {
        if (thought)
        {
            thought.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Gives each home a different frame slot within frameSpread so their refresh passes do not all
    /// land on one tick.
    /// </summary>
    void Start () {
        updateFrame = updateID % frameSpread;
        ++updateID;
    }

    /// <summary>
    /// Adds gatherer jobs until there are as many as WorkersForFullYield. Each job is manually
    /// assigned, so only UpdateHomemakerAssignment staffs it, and it uses JobFilter to skip other
    /// homes as providers.
    /// </summary>
    void OnAddJobs(Building b)
    {
        while (b.WorkersForFullYield > b.jobs.Count)
        {
            FreeResourceGathererJob j = new FreeResourceGathererJob(b, true);
            j.ManualAssignment = true;
            j.filter = JobFilter;
            JobSystem.inst.AddNewJob(j);
            b.jobs.Add(j);
        }
    }

    /// <summary>
    /// The filter is a delegate, so it is reattached to every gatherer job after loading, then
    /// staffing is recomputed.
    /// </summary>
    private void OnFinishedLoad()
    {
        foreach(var job in GetComponent<Building>().jobs)
        {
            if (job is FreeResourceGathererJob)
            {
                (job as FreeResourceGathererJob).filter = JobFilter;
            }
        }

        UpdateHomemakerAssignment();
    }

    /// <summary>
    /// Compares exact runtime types, so only providers whose type is exactly Home are rejected.
    /// </summary>
    private bool JobFilter(Assets.Code.Interface.IResourceProvider x)
    {
        return x.GetType() != typeof(Home);
    }

    public override void OnEnableInternal()
    {
        base.OnEnableInternal();
        // Smoke starts stopped; AddResident turns it on once someone moves in.
        ChimneySmoke.Stop();

        // randomize timers to stop all homes from sharing the same update moments
        charcoalTimer.CurrTime = UnityEngine.Random.Range(0, CharcoalConsumptionInterval);
        // Each timer starts at a random point within its period so homes enabled together spread
        // their charcoal and tax events.
        taxTimer.CurrTime = UnityEngine.Random.Range(0, taxTimer.Duration);

        Player.inst.AddResidential(this);
    }

    /// <summary>
    /// Unregisters the home and moves each resident to the player's homeless list with Residence
    /// cleared, then hides the overlay before the resident list is emptied.
    /// </summary>
    public override void OnDisableInternal()
    {
        base.OnDisableInternal();
        Player.inst.RemoveResidential(this);

        for (int i = Residents.Count, j = 0; j < i; ++j)
        {
            Residents[j].Residence = null;
            Player.inst.Homeless.Add(Residents[j]);
        }

        HideHappinessOverlay();
        Residents.Clear();
    }

    /// <summary>
    /// Any building change reschedules RefreshBonuses after a random delay of 0 to 1 seconds.
    /// Invoke looks the method up by its name string, so renaming RefreshBonuses breaks these four
    /// handlers without a compile error.
    /// </summary>
    void OnAnyBuildingOpenClose(Building b)
    {
        Invoke("RefreshBonuses", UnityEngine.Random.value);
    }

    void OnAnyBuildingFinishedBuilt(Building b)
    {
        Invoke("RefreshBonuses", UnityEngine.Random.value);
    }

    void OnAnyBuildingAdded(Building b)
    {
        Invoke("RefreshBonuses", UnityEngine.Random.value);
    }

    void OnAnyBuildingRemoved(Building b)
    {
        Invoke("RefreshBonuses", UnityEngine.Random.value);
    }

    public void ShowHappinessOverlay()
    {
        if (!happinessOverlay)
        {
            happinessOverlay = true;
            // Only the first show sets the material; after that Tick refreshes it on
            // overlayUpdateTimer.
            UpdateHappinessOverlayMaterial();
        }
    }

    /// <summary>
    /// Chooses the overlay material from current happiness: above 75 is high, 41 to 75 is medium,
    /// 40 or less is low. A score of 81 shows high and 75 shows medium.
    /// </summary>
    public void UpdateHappinessOverlayMaterial()
    {
        int happiness = GetHappiness();

        Material m = lowHappiness;
        if(happiness > 75)
        {
            m = highHappiness;
        }
        else if(happiness > 40)
        {
            m = mediumHappiness;
        }

        for (int i = 0; i < b.renderersWithBuildingShader.Count; ++i)
        {
            b.renderersWithBuildingShader[i].material = m;
        }
        
    }

    public void HideHappinessOverlay()
    {
        if (happinessOverlay)
        {
            happinessOverlay = false;
            // Lets the Building reselect its normal materials in place of the overlay.
            b.UpdateMaterialSelection();
        }
    }

    /// <summary>
    /// Scales one tax payment by the fraction of the year one tax period covers. Occupancy is
    /// rounded to a whole number, so with 3 slots 1 resident gives 0 and 2 or 3 give 1.
    /// </summary>
    float IResidence.GetEstimatedTaxYield()
    {
        float proportionOfYear = Weather.inst.TimeInYear() / taxTimer.Duration;
        float estimatedYield = proportionOfYear * (Player.inst.taxRate * taxYield) * Mathf.RoundToInt((float)Residents.Count / (float)MaxResidents);
        return estimatedYield;
    }

    /// <summary>
    /// Runs the staggered pass once every frameSpread ticks, then handles the overlay bounce, taxes
    /// and charcoal use on every tick.
    /// </summary>
    public override void Tick(float dt)
    {
        base.Tick(dt);

        ++frameCount;
        // With updateFrame 7 and frameSpread 100, the pass runs on ticks 7, 107, 207 and so on.
        if(updateFrame == frameCount % frameSpread)
        {
            RefreshBonuses();

  

            if(b.IsBuilt())
            {
                // prioritize food or charcoal
                float food = (float)resourcesStored.Get(FreeResourceType.Wheat);
                // Charcoal is a fill fraction; food stays a raw count for the empty check below,
                // and food01 is its fraction.
                float charcoal = (float)resourcesStored.Get(FreeResourceType.Charcoal) / resourceStorageMax.Get(FreeResourceType.Charcoal);
                float food01 = food / resourceStorageMax.Get(FreeResourceType.Wheat);

                for(int i = 0; i < b.jobs.Count; ++i)
                {
                    // Fetch charcoal only when it is proportionally lower than food, food is over
                    // half full, and the player holds some charcoal; e.g. food 6/10 and charcoal
                    // 2/10 picks charcoal. Each job is cast to FreeResourceGathererJob, the type
                    // OnAddJobs creates.
                    if(charcoal < food01 && food01 > 0.5f && Player.inst.Resources.Get(FreeResourceType.Charcoal) > 0)
                    {
                        // fetch charcoal
                        ((FreeResourceGathererJob)b.jobs[i]).initialConstraintType = FreeResourceType.Charcoal;
                    }
                    else
                    {
                        // fetch food
                        ((FreeResourceGathererJob)b.jobs[i]).initialConstraintType = FreeResourceType.Wheat;
                    }
                }

                if (Residents.Count > 0)
                {
                    // Integer division: 3 slots over 3 jobs gives capacity 1. This pass only calls
                    // reassignment when too few jobs are filled; UpdateHomemakerAssignment also
                    // handles too many.
                    int capacity = MaxResidents / b.jobs.Count;
                    int assignedJobs = 0;
                    for (int i = 0; i < b.jobs.Count; ++i)
                    {
                        if (b.jobs[i].employee != null)
                        {
                            assignedJobs++;
                        }
                    }
                    int desiredJobs = Mathf.Min(Mathf.CeilToInt((float)Residents.Count / (float)capacity), b.jobs.Count);
                    int diff = desiredJobs - assignedJobs;
                    if (diff > 0)
                    {
                        UpdateHomemakerAssignment();
                    }
                }


                // Shows the food thought bubble while an occupied home has no wheat.
                if(food <= 0 && Residents.Count > 0)
                {
                    thought.SetImage(ThoughtBubble.ThoughtImage.Food);
                    thought.SetVisible(true, false);
                }
                else
                {
                    thought.SetVisible(false, false);
                }
            }
        }

        // happiness bounce anim
        if (happinessOverlay)
        {
            // The bounce curve is read at progress 0 to 1 and offset by 1 for the scale; progress
            // moves 8 units per unit of dt and is clamped at both ends.
            float v = Player.inst.showBounce.Evaluate(happinessBounce) + 1;
            transform.localScale = new Vector3(v, v, v);
            happinessBounce += dt * 8.0f;
            if (happinessBounce > 1)
            {
                happinessBounce = 1;
            }

            // update happiness material
            if (overlayUpdateTimer.Update(dt, true))
            {
                UpdateHappinessOverlayMaterial();
            }
        }
        else
        {
            // Scale snaps back to 1 at once when the overlay is off, while progress winds down
            // toward 0.
            transform.localScale = new Vector3(1, 1, 1);
            happinessBounce -= dt * 8.0f;
            if (happinessBounce < 0)
            {
                happinessBounce = 0;
            }
        }

        // taxes
        if (taxTimer.Update(dt, true))
        {
            // Gold per tax period equals rate times taxYield times rounded occupancy, so a home
            // with 1 of 3 residents pays nothing.
            int rate = Player.inst.taxRate;
            Player.inst.Resources.Add(FreeResourceType.Gold, rate * taxYield * Mathf.RoundToInt((float)Residents.Count / (float)MaxResidents));
        }

        // consume charcoal
        charcoalTimer.Duration = CharcoalConsumptionInterval;
        if (charcoalTimer.Update(dt, true))
        {
            // One charcoal unit is used per interval only while the home is built and occupied.
            // Otherwise the miss count falls by one per interval, floored at 0, and
            // charcoalAvailable keeps its last value.
            if (b.IsBuilt() && Residents.Count > 0)
            {
                // try and use
                charcoalAvailable = resourcesStored.TrySubtract(charcoal);
                if (charcoalAvailable)
                {
                    ticksWithoutCharcoal = 0;
                }
                else
                {
                    ticksWithoutCharcoal++;
                }
            }
            else
            {
                // recover
                ticksWithoutCharcoal--;
                if (ticksWithoutCharcoal < 0)
                {
                    ticksWithoutCharcoal = 0;
                }
            }
        }
    }

    /// <summary>
    /// Resets the neighborhood flags, then scans the one-cell ring around the footprint, including
    /// corners, clamped to the grid edges.
    /// </summary>
    private void RefreshBonuses()
    {
        roadAccess = false;
        hasNeighbors = false;
        nearQuarry = false;
        nearTownSquare = false;
        nearWater = false;
        charcoalMakersAdjacent = 0;
        blacksmithsAdjacent = 0;

        int left, bottom, right, top;
        b.GetBoundingFootprint(out left, out bottom, out right, out top);

        int minx = Mathf.Clamp(left - 1, 0, World.inst.GridWidth - 1);
        int maxx = Mathf.Clamp(right + 1, 0, World.inst.GridWidth - 1);

        int miny = Mathf.Clamp(bottom - 1, 0, World.inst.GridHeight - 1);
        int maxy = Mathf.Clamp(top + 1, 0, World.inst.GridHeight - 1);

        for (int x = minx; x <= maxx; ++x)
        {
            for (int y = miny; y <= maxy; ++y)
            {
                Cell cell = World.inst.GetCellData(x, y);

                // Cells of this building are skipped for structure checks but still count for
                // water, so water under the footprint also sets nearWater.
                if (cell.BottomStructure != b)
                {
                    if (cell.StructureCompareUniqueName("road"))
                    {
                        roadAccess = true;
                    }
                    if (cell.StructureCompareUniqueName("smallhouse") ||
                        cell.StructureCompareUniqueName("largehouse") ||
                        cell.StructureCompareUniqueName("manorhouse"))
                    {
                        hasNeighbors = true;
                    }
                    if (cell.StructureCompareUniqueName("quarry"))
                    {
                        nearQuarry = true;
                    }
                    // These counters go up once per matching cell, so a larger building touching
                    // several ring cells is counted several times.
                    if (cell.StructureCompareUniqueName("charcoalmaker"))
                    {
                        charcoalMakersAdjacent++;
                    }
                    if(cell.StructureCompareUniqueName("blacksmith"))
                    {
                        blacksmithsAdjacent++;
                    }
                }

                if (cell.Type == ResourceType.Water)
                {
                    nearWater = true;
                }
            }
        }

        // Second pass over all player buildings. Wells count by straight-line distance with no
        // open or built check. Taverns and churches must be open and built, and only the best
        // single bonus counts. Town squares only need one in range.
        tavernHappiness = 0;
        churchHappiness = 0;

        inWellRadius = false;
        for (int i = 0; i < Player.inst.Buildings.Count; i++)
        {
            Building b1 = Player.inst.Buildings[i];
            if (b1.UniqueName == "well")
            {
                Well w = b1.GetComponent<Well>();
                float packingDistance = Vector3.Distance(transform.position, w.transform.position);
                if (packingDistance <= w.maxProtectionRadius)
                {
                    inWellRadius = true;
                }
            }
            else if (b1.UniqueName == "tavern" && b1.IsOpen() && b1.IsBuilt())
            {
                if (b1.GetComponent<Tavern>().InRadius(GetComponent<Building>()))
                {
                    tavernHappiness = Mathf.Max(tavernHappiness, b1.GetComponent<Tavern>().GetHappiness());
                }
            }
            else if (b1.UniqueName == "church" && b1.IsOpen() && b1.IsBuilt())
            {
                if (b1.GetComponent<Church>().InRadius(GetComponent<Building>()))
                {
                    churchHappiness = Mathf.Max(churchHappiness, b1.GetComponent<Church>().GetHappiness());
                }
            }
            else if (b1.UniqueName == "townsquare" && b1.IsOpen() && b1.IsBuilt())
            {
                nearTownSquare |= b1.GetComponent<TownSquare>().InRadius(GetComponent<Building>());
            }
        }
    }

    /// <summary>
    /// A resident's index in Residents picks its personPositions slot. Unknown residents or indexes
    /// beyond the slots fall back to the home's own position.
    /// </summary>
    public Vector3 GetPositionForPerson(Villager person)
    {
        int index = Residents.FindIndex((Villager p) => p.guid == person.guid);
        if(index >= 0 && index < GetComponent<Building>().personPositions.Length) // sanity check
        {
            return GetComponent<Building>().personPositions[index].position;
        }
        return transform.position;
    }

    int IResidence.GetAvailableResidentialSlots()
    {
        int num = MaxResidents - Residents.Count;
        return num;
    }

    int IResidence.GetTotalResidentialSlots()
    {
        int num = MaxResidents;
        return num;
    }

    /// <summary>
    /// A resident beyond MaxResidents is not added, but smoke and staffing are still updated.
    /// </summary>
    public void AddResident(Villager person)
    {
        if (Residents.Count < MaxResidents)
        {
            Residents.Add(person);
            person.Residence = this;
        }

        if(Residents.Count > 0)
        {
            ChimneySmoke.Play();
        }
        UpdateHomemakerAssignment();
    }

    public void RemoveResident(Villager person)
    {
        Residents.Remove(person);

        if(Residents.Count <= 0)
        {
            ChimneySmoke.Stop();
        }

        // Frees any job this person held at this home before reassignment, so another resident can
        // take it.
        for(int i = 0; i < b.jobs.Count; ++i)
        {
            if(b.jobs[i].employee == person)
            {
                person.QuitJob();
            }
        }

        UpdateHomemakerAssignment();
    }

    /// <summary>
    /// Reused across calls to UpdateHomemakerAssignment and cleared at the start of each run.
    /// </summary>
    List<Job> openHomemakerJobs = new List<Job>();

    /// <summary>
    /// Fills jobs until ceil(residents / capacity) are staffed, capped at the job count, and fires
    /// the surplus. Example: 3 slots and 1 job give capacity 3, so 2 residents want 1 job.
    /// </summary>
    public void UpdateHomemakerAssignment()
    {
        if (b.IsBuilt())
        {

            List<Job> jobs = b.jobs;
            if (jobs.Count > 0)
            {
                openHomemakerJobs.Clear();

                int capacity = MaxResidents / jobs.Count;
                int assignedJobs = 0;
                for (int i = 0; i < jobs.Count; ++i)
                {
                    if (jobs[i].employee != null)
                    {
                        assignedJobs++;
                    }
                    else
                    {
                        openHomemakerJobs.Add(jobs[i]);
                    }
                }
                if(Residents.Count == 0)
                {
                    if (assignedJobs > 0)
                    {
                        Debug.LogError("Resident count is 0, but jobs are still assigned to someone?");
                    }
                }
                else
                {
                    int desiredJobs = Mathf.Min(Mathf.CeilToInt((float)Residents.Count / (float)capacity), jobs.Count);
                    int diff = desiredJobs - assignedJobs;
                    // Residents already working here are skipped without using up diff. Residents
                    // employed elsewhere quit that job and take the next open job here.
                    for (int i = 0; i < Residents.Count && diff > 0; ++i)
                    {
                        Villager r = Residents[i];
                        if (r.job != null)
                        {
                            bool valid = false;
                            for (int j = 0; j < jobs.Count; ++j)
                            {
                                if (jobs[j].employee == r)
                                {
                                    valid = true;
                                    break;
                                }
                            }

                            if (valid)
                            {
                                continue;
                            }

                            r.QuitJob();
                        }

                        // There is always an open job here: diff is at most jobs minus assigned
                        // jobs, which is the size of openHomemakerJobs.
                        Job nj = openHomemakerJobs[0];
                        openHomemakerJobs.RemoveAt(0);
                        nj.AssignEmployee(r);
                        --diff;
                    }

                    if (diff < 0)
                    {
                        // Runs once per surplus job, each time firing the employee of the first
                        // staffed job.
                        for (int i = diff; i < 0; ++i)
                        {
                            for (int j = 0; j < jobs.Count; ++j)
                            {
                                if (jobs[j].employee != null)
                                {
                                    jobs[j].employee.QuitJob();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public bool Open()
    {
        return GetComponent<Building>().IsBuilt();
    }

    /// <summary>
    /// Seeds the pantry with 30% of capacity for wheat and charcoal, at least 1 each: a capacity of
    /// 10 gives 3, and a capacity of 2 gives 1.
    /// </summary>
    private void OnBuilt()
    {
        resourcesStored.Set(FreeResourceType.Wheat, (int)Mathf.Max(1, resourceStorageMax.Get(FreeResourceType.Wheat) * 0.3f));
        resourcesStored.Set(FreeResourceType.Charcoal, (int)Mathf.Max(1, resourceStorageMax.Get(FreeResourceType.Charcoal) * 0.3f));
    }

    public void Deposit(ref ResourceAmount resources)
    {
        resourcesStored.Add(resources);

        // If the home has been missing charcoal and now holds a unit, the consumption timer is
        // forced to expire so the next Tick uses it at once.
        if(ticksWithoutCharcoal > 0 && resourcesStored >= charcoal)
        {
            charcoalTimer.ForceExpire();
        }
    }

    public ResourceAmount SpaceAvailable()
    {
        return resourceStorageMax - resourcesStored;
    }

    /// <summary>
    /// Reports no public stock, and AcceptsType returns false for every type.
    /// </summary>
    public ResourceAmount StoredPublicResources()
    {
        return new ResourceAmount();
    }

    public bool AcceptsType(FreeResourceType t)
    {
        return false;
    }

    /// <summary>
    /// Every resource type is dropped at the first person position.
    /// </summary>
    public Vector3 DropOffLocation(FreeResourceType type)
    {
        return GetComponent<Building>().personPositions[0].position;
    }

    public bool HasResources(ResourceAmount amount)
    {
        return resourcesStored >= amount;
    }

    /// <summary>
    /// Subtracts without checking; HasResources is the matching test.
    /// </summary>
    public void Remove(ResourceAmount amount)
    {
        resourcesStored -= amount;
    }

    public bool IsOpen()
    {
        return true;
    }

    public void OnAssigned(Villager p)
    {

    }

    public string GetUsedSkill()
    {
        return "";
    }

    /// <summary>
    /// Returns the live list, so changes by callers change this home's residents.
    /// </summary>
    public List<Villager> GetResidents()
    {
        return Residents;
    }

    /// <summary>
    /// Saves resident guids, the charcoal flag and the pantry; ids is appended to in Pack, not
    /// cleared.
    /// </summary>
    [Serializable]
    public class HomeSaveData : SaveClass<Home, HomeSaveData>
    {
        public List<Guid> ids = new List<Guid>();

        bool charcoalAvailable = false;

        /// <summary>
        /// Marked optional so data without this field still deserializes, leaving it at its
        /// default.
        /// </summary>
        [OptionalField(VersionAdded = 2)]
        ResourceAmount storedResourceAmount;

        public override HomeSaveData Pack(Home obj)
        {
            charcoalAvailable = obj.charcoalAvailable;

			for (int i = 0; i < obj.Residents.Count; ++i) {
				ids.Add (obj.Residents [i].guid);
			}

            storedResourceAmount = obj.resourcesStored;

            return this;
        }

        /// <summary>
        /// Residents are relinked through AddResident, which also reruns staffing; guids with no
        /// matching villager are logged and skipped. The pantry is restored afterwards.
        /// </summary>
        public override Home Unpack(Home obj)
        {
            obj.charcoalAvailable = charcoalAvailable;

			for (int i = 0; i < ids.Count; ++i) {
				Villager v = Player.inst.GetWorker (ids [i]);

				if (v != null)
					obj.AddResident (v);
				else
					Debug.Log ("Invalid reference to villager.");
			}

            obj.resourcesStored = storedResourceAmount;

            return obj;
        }
    }
}
