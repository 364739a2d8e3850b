/*
 * Grows a field of crop meshes through the seasons and turns the building's yield into wheat on a
 * haystack that villagers claim from. Tick advances growth per column in times while it is not
 * winter and the field is not flooded. It pauses the building yield in winter or under flood, and
 * moves every crop mesh and the flood plane each tick. OnYieldResources stores the yield and
 * schedules DeferredYield, which adds fertility, skill and windmill bonuses, fills the haystack,
 * makes harvester jobs harvest and resets growth. Building events schedule RefreshBonuses to
 * recompute windmill coverage.
 */
using UnityEngine;
using Assets;
using Assets.Code;
using Assets.Code.Jobs;

public class Field : Tickable, IOutputInfo, Assets.Code.Interface.IResourceProvider
{
    public GameObject CropPrefab;
    public Transform transformRoot;
    public Assets.Code.ResourceStack HayStack;
    /// <summary>
    /// Growth per column, where 1 means fully grown; its length is columns, so all rows in a column
    /// share one value.
    /// </summary>
    private float[] times;
    /// <summary>
    /// One crop mesh per column and row, indexed column * rows + row.
    /// </summary>
    Transform[] crop;
    public Transform flood;
    public Material floodMaterial;
    /// <summary>
    /// Set only by RefreshBonuses; adds 2 to output in the panel and in DeferredYield.
    /// </summary>
    bool inWindmillRadius = false;
    bool flooded = false;
    /// <summary>
    /// 2 after a yield where DoSkillBonus succeeded, otherwise 0; set in DeferredYield.
    /// </summary>
    float skillBonus = 0;

    public int fertilityBonus = 2;

    public int rows = 5;
    public int columns = 2;
    /// <summary>
    /// Season at the end of the previous Tick, used to spot the first tick after winter ends.
    /// </summary>
    Weather.Season seasonLastUpdate = Weather.Season.Winter;
    /// <summary>
    /// Flood plane level from 0 (lowered) to 1 (raised), moved at half a unit per second.
    /// </summary>
    private float floodTime = 0;
    public float zStartOffset = 0f;
    public float xStartOffset = 0f;
    /// <summary>
    /// Yield held between OnYieldResources and the delayed DeferredYield call; a second yield
    /// inside that delay replaces it.
    /// </summary>
    ResourceAmount deferredYield;
    /// <summary>
    /// Fertility of the building's cell, copied in UpdateYieldBonus.
    /// </summary>
    float bonus = 0;

    #region IResourceProvider implementation
    public Vector3 Position(FreeResourceType type)
    {
        return HayStack.Position(type);
    }
    public bool Available(FreeResourceType type)
    {
        return HayStack.Available(type);
    }
    /// <summary>
    /// Only wheat is reported as provided, while the haystack does the claiming and handing out.
    /// </summary>
    public bool ProvidesType(FreeResourceType t)
    {
        return t == FreeResourceType.Wheat;
    }
    public int MakeClaim(FreeResourceType forType, int count, Villager claimer)
    {
        return HayStack.MakeClaim(forType, count, claimer);
    }
    public void ReleaseClaim(FreeResourceType forType, Villager claimer)
    {
        HayStack.ReleaseClaim(forType, claimer);
    }
    public FreeResource ProvideResource(FreeResourceType type)
    {
        return HayStack.ProvideResource(type);
    }

    #endregion

    float BaseYearly()
    {
        var building = GetComponent<Building>();
        return building.Yield.Get(FreeResourceType.Wheat);
    }

    #region IOutputInfo implementation

    string IOutputInfo.GetUnit()
    {
        return "Per Year";
    }

    public string GetTitle()
    {
        return "食物产出：";
    }

    /// <summary>
    /// Shows current over maximum output. Take BaseYearly 10, half staffed, windmill in range,
    /// bonus 1, fertilityBonus 2 and skillBonus 0. The current value is 0.5 * (10 + 2) = 6, plus 2
    /// gives 8. The maximum is 10 + 2 + 0 + 2 = 14, so the text reads 8/14. Staffing scales only
    /// the base and windmill parts.
    /// </summary>
    public string GetNum()
    {
        var building = GetComponent<Building>();
        float baseYield = building.GetWorkerPercent() * (BaseYearly() + (inWindmillRadius ? 2 : 0));
        float fieldYield = baseYield + bonus * fertilityBonus + skillBonus;
        return fieldYield.ToString() + "/" + (BaseYearly() + bonus * fertilityBonus + skillBonus + (inWindmillRadius ? 2 : 0)).ToString();
    }

    public string GetExplanation()
    {
        var result = "基础产出：" + ((int)BaseYearly()).ToString() + "\n";
        // bonus is a float compared with whole numbers, so a fertility label appears only for
        // negative values or exactly 0, 1 or 2.
        if (bonus < 0)
            result += "废土";
        if (bonus == 0)
            result += "低肥沃度";
        if (bonus == 1)
            result += "中肥沃度";
        if (bonus == 2)
            result += "高肥沃度";

        // A plus sign is written only for non-negative bonuses; a negative product already carries
        // its minus sign.
        if (bonus >= 0)
            result += " +" + ((int)(fertilityBonus * bonus)).ToString();
        else
            result += " " + ((int)(fertilityBonus * bonus)).ToString();

        if (skillBonus > 0)
        {
            result += "\nMaster workers: +2 ";
        }
        if (inWindmillRadius)
        {
            result += "\nWindmill nearby: +2";
        }

        return result;
    }

    string IOutputInfo.GetError()
    {
        return flooded ? "由于暴雨造成水淹。丰收损失。" : null;
    }

    public bool ShowStaffDeficiencyMessage()
    {
        return true;
    }

    #endregion

    /// <summary>
    /// Each change to heavy rain floods the field when a roll in 0..99 exceeds 75, a 24 in 100
    /// chance. A failed roll also clears an existing flood. Other weather leaves the flag alone.
    /// </summary>
    public void OnWeatherChanged(Weather.WeatherType type)
    {
        if (type == Weather.WeatherType.HeavyRain)
        {
            flooded = Random.Range(0, 100) > 75;
        }
    }

    void Awake()
    {

        // The mesh count is fixed here from rows and columns; changing either later does not
        // resize crop.
        crop = new Transform[rows * columns];
        for (int i = 0; i < crop.Length; i++)
        {
            crop[i] = Instantiate(CropPrefab).transform;
            crop[i].SetParent(transformRoot, false);
        }
        // times may already hold loaded save data, so it is allocated only when still null.
        if (times == null)
            times = new float[columns];
    }

    void OnAddJobs(Building b)
    {
        // Adds harvester jobs until there is one per worker needed for full yield; existing jobs
        // are kept.
        while (b.WorkersForFullYield > b.jobs.Count)
        {
            var j = new HarvesterJob(b);
            JobSystem.inst.AddNewJob(j);
            b.jobs.Add(j);
        }
    }

    /// <summary>
    /// Restores a fresh field: zero growth, crops sunk below ground with the prefab material, no
    /// flood and an empty haystack.
    /// </summary>
    void OnInit()
    {
        timeReset();

        if (crop != null)
        {
            for (int i = 0; i < crop.Length; i++)
            {
                crop[i].localPosition = new Vector3(0, -2f, 0);
                crop[i].GetComponent<MeshRenderer>().material = CropPrefab.GetComponent<MeshRenderer>().sharedMaterial;
            }
        }

        flooded = false;
        flood.GetComponent<MeshRenderer>().material = floodMaterial;

        HayStack.Clear();
    }

    private void OnBuilt()
    {
        UpdateYieldBonus();

    }
    void OnFinishedLoad()
    {
        UpdateYieldBonus();
    }

    public override void Tick(float dt)
    {
        base.Tick(dt);

        var building = GetComponent<Building>();
        if (!building.IsBuilt())
            return;

        // The number of growing columns scales with staffing. With 2 columns, full staff gives 2
        // and no staff gives 0. Columns beyond this count keep their current growth.
        var activeColumns = Mathf.RoundToInt(columns * building.GetWorkersAllocated() / building.WorkersForFullYield);

        // In winter, any yield past 5% is paid out before the yield timer is paused and the active
        // columns are reset to bare ground.
        if (Weather.inst.season == Weather.Season.Winter)
        {
            flooded = false;
            if (building.GetYieldProgress() > 0.05f)
                building.DoYield();
            building.PauseYield = true;
            for (int i = 0; i < activeColumns; i++)
                times[i] = 0;
        }
        else
        {
            // While flooded, active columns shrink back by dt, the yield timer is reset so no
            // harvest builds up, and the flood plane rises.
            if (flooded)
            {
                building.PauseYield = true;
                for (int i = 0; i < activeColumns; i++)
                {
                    times[i] -= dt;
                    if (times[i] < 0)
                        times[i] = 0;
                }
                building.ResetYield();
                floodTime += dt * 0.5f;

                if (floodTime > 1)
                    floodTime = 1;
            }
            else
            {
                floodTime -= dt * 0.5f;
                if (floodTime < 0)
                    floodTime = 0;
                building.PauseYield = false;
                for (int i = 0; i < activeColumns; i++)
                    times[i] += (dt / building.GetTotalYieldInterval()) * Mathf.Clamp01(0.6f + bonus * 0.2f);
            }

            // On the first tick after winter, wheat left on the haystack rots. The shown loss adds
            // what the first job's worker carries, so jobs must hold at least one entry here.
            if (seasonLastUpdate == Weather.Season.Winter)
            {
                if (HayStack.AvailableAmount().Get(FreeResourceType.Wheat) > 0)
                {
                    Player.inst.keep.SetAdvisorMessage("croprot");
                    var removed = HayStack.AvailableAmount().Get(FreeResourceType.Wheat);
                    removed = removed + (building.jobs[0].employee != null ? building.jobs[0].employee.CarryingCount() : 0);
                    Assets.ResourceTextStackManager.inst.ShowResourceAmount(this, building.Center(), FreeResourceType.Wheat, -removed, -1);
                }
                HayStack.Clear();
            }
        }


        Vector3 p = flood.localPosition;
        // floodTime 0 puts the plane at -0.1 and 1 puts it at 0.005; a full rise takes two seconds
        // at 0.5 per second.
        p.y = Mathf.Lerp(-0.1f, 0.005f, floodTime);
        flood.localPosition = p;

        float cropHeight = 0.04f;
        float cropStart = building.size.x * 0.5f;
        // Spreads the rows evenly along the building's depth; rows must be above 1, or this
        // divides by zero.
        float cropCellInterval = (building.size.z - 0.3f - cropHeight) / (rows - 1);
        for (int i = 0; i < columns; i++)
        {
            for (int j = 0; j < rows; j++)
            {
                int index = i * rows + j;
                float targetHeight = 0.33f;
                // Height rises from -0.2 to a cap of 0.13 as growth reaches 1. The index * 0.01
                // term lifts later crops slightly, so they do not all sit level.
                float t = -0.2f + Mathf.Clamp(times[i] * targetHeight + index * 0.01f, 0, targetHeight);
                crop[index].localPosition = new Vector3(xStartOffset + i * cropStart, t, zStartOffset + j * cropCellInterval);
                Vector3 s = crop[index].localScale;
                // Depth scale follows growth along a smooth curve, up to 0.1.
                s.z = Mathf.SmoothStep(0, 1, times[i]) * 0.1f;
                crop[index].localScale = s;
            }
        }

        seasonLastUpdate = Weather.inst.season;
    }

    public void OnAnyBuildingAdded(Building b)
    {
        // Recomputation waits a random fraction of a second; each event schedules its own call.
        Invoke("RefreshBonuses", Random.value);
    }
    public void OnAnyBuildingRemoved(Building b)
    {
        Invoke("RefreshBonuses", Random.value);
    }
    void OnAnyBuildingOpenClose(Building b)
    {
        Invoke("RefreshBonuses", Random.value);
    }
    void OnAnyBuildingFinishedBuilt(Building b)
    {
        Invoke("RefreshBonuses", Random.value);
    }

    /// <summary>
    /// Recomputes windmill coverage from scratch: true if any built, open building named windmill
    /// covers this field's cell.
    /// </summary>
    void RefreshBonuses()
    {
        Building b = GetComponent<Building>();
        inWindmillRadius = false;
        for (int i = 0; i < Player.inst.Buildings.Count; i++)
        {
            Building w = Player.inst.Buildings[i];
            if (w.UniqueName == "windmill")
            {
                if (w.IsBuilt() && w.IsOpen())
                    inWindmillRadius |= w.GetComponent<Windmill>().InZone(b.GetCell());
            }
        }
    }


    /// <summary>
    /// Saves growth per column, flood level and haystack count. Unpack adds the count to what the
    /// haystack already holds and takes the saved times array as it is.
    /// </summary>
    [System.Serializable]
    public class FieldSaveData : SaveClass<Field, FieldSaveData>
    {
        public float[] times;
        int stackCount;
        float floodTime;
        public override FieldSaveData Pack(Field obj)
        {
            floodTime = obj.floodTime;
            times = obj.times;
            stackCount = obj.HayStack.Count();

            return this;
        }
        public override Field Unpack(Field obj)
        {
            obj.floodTime = floodTime;
            obj.times = times;
            obj.HayStack.Add(stackCount);
            return obj;
        }
    }

    private void timeReset()
    {
        if (times != null)
        {
            for (int i = 0; i < times.Length; i++)
                times[i] = 0;
        }
    }

    void UpdateYieldBonus()
    {
        Cell c = GetComponent<Building>().GetCell();
        bonus = c.fertile;
    }

    /// <summary>
    /// Adds the bonuses to the wheat; only the bonus part is doubled when the streamer Crops bonus
    /// is active. Example: yield 10, bonus 1, fertilityBonus 2, skill 2, windmill: 10 + (2 + 2 + 2)
    /// = 16, or 22 when doubled. Growth resets even when no wheat came.
    /// </summary>
    void DeferredYield()
    {
        ResourceAmount Yield = deferredYield;

        float wheat = Yield.Get(FreeResourceType.Wheat);
        if (wheat > 0)
        {
            // Skill is rolled once per yield and kept so the output panel shows it.
            skillBonus = GetComponent<Building>().DoSkillBonus() ? 2 : 0;

            UpdateYieldBonus();
            wheat += (fertilityBonus * bonus + skillBonus + (inWindmillRadius ? 2 : 0)) * (StreamerUI.inst.activeBonus == TwitchBonuses.Crops ? 2 : 1);
            HayStack.Add((int)wheat);

            var b = GetComponent<Building>();
            Assets.ResourceTextStackManager.inst.ShowResourceAmount(this, b.Center(), FreeResourceType.Wheat, (int)wheat, -1);

            foreach (HarvesterJob harvest in b.jobs)
            {
                if (harvest != null)
                    harvest.Harvest();
            }
        }

        timeReset();
    }

    void OnYieldResources(ResourceAmount Yield)
    {
        deferredYield = Yield;
        // Invoke by method name delays the payout by 0 to 1 seconds.
        Invoke("DeferredYield", Random.Range(0f, 1f));
    }
}
