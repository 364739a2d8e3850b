/*
 * Runs a stone-producing building whose speed depends on master workers and delivered tools, and
 * exposes it as a storage that takes tool deliveries. Tools delivered through Deposit give ten
 * charges. Each ConsumePrereqs call uses one, and SpaceAvailable asks for a tool only when none
 * are left. Tick shortens the yield interval by 20% for skilled workers and by 10% with tools. It
 * scrubs the mining animation to yield progress and shows hammers on employed villagers while
 * tools last.
 */
using UnityEngine;
using Assets;
using Assets.Code;
using Assets.Code.Jobs;
using System;
using Assets.Interface;
using Assets.Code.Interface;

public class Quarry : ProducerBase, IOutputInfo, IResourceStorage
{
    public MeshRenderer Stone;
    /// <summary>
    /// Remaining tool charges; it drops below zero if cycles run without tools, which still counts
    /// as having none.
    /// </summary>
    int toolUsage = 0;
    #region Saving Infrastructure
    [System.Serializable]
    public class QuarrySaveData : SaveClass<Quarry, QuarrySaveData>
    {
        int stone;
        int toolUsage;
        public override QuarrySaveData Pack(Quarry obj)
        {
            toolUsage = obj.toolUsage;
            stone = obj.resourceStack.Count();
            return this;
        }
        public override Quarry Unpack(Quarry obj)
        {
            obj.toolUsage = toolUsage;
            obj.resourceStack.Clear();
            obj.resourceStack.Add(stone);
            return obj;
        }
    }

    #endregion

    float BaseYearly()
    {
        var building = GetComponent<Building>();
        // Stone per cycle times cycles per year, e.g. 2 × 4 = 8.
        return building.Yield.Get(FreeResourceType.Stone) * building.CyclesPerYear();
    }

    #region IOutputInfo implementation

    string IOutputInfo.GetUnit()
    {
        return "per year";
    }

    public string GetTitle()
    {
        return "Stone Output:";
    }

    public string GetNum()
    {
        var building = GetComponent<Building>();
        var result = building.GetWorkerPercent() * BaseYearly();
        return result.ToString() + "/" + BaseYearly().ToString();
    }

    public string GetExplanation()
    {
        var result = "基础产出：" + ((int)BaseYearly()).ToString() + "\n";
        var building = GetComponent<Building>();
        if (building.DoSkillBonus())
        {
            result += "Master workers cut 20% faster.\n";
        }
        if (toolUsage > 0)
        {
            result += "良好的工具增加砍伐效率10%。\n";
        }
        return result;
    }


    string IOutputInfo.GetError()
    {
        return halted ? "产出中止：无法出场更多石头，需要仓库" : null;
    }

    public bool ShowStaffDeficiencyMessage()
    {
        return true;
    }

    #endregion

    void IResourceStorage.Deposit(ref ResourceAmount resources)
    {
        if (resources.Get(FreeResourceType.Tools) > 0)
            toolUsage = 10;
    }

    ResourceAmount IResourceStorage.SpaceAvailable()
    {
        // One tool slot opens only when the charges are used up.
        return ResourceAmount.Make(FreeResourceType.Tools, (toolUsage > 0 ? 0 : 1));
    }

    ResourceAmount IResourceStorage.StoredPublicResources()
    {
        return ResourceAmount.Make(FreeResourceType.Stone, resourceStack.Count());
    }

    bool IResourceStorage.AcceptsType(FreeResourceType t)
    {
        return t == FreeResourceType.None;
    }

    Vector3 IResourceStorage.DropOffLocation(FreeResourceType type)
    {
        return b.Center();
    }

    bool IResourceStorage.HasResources(ResourceAmount amount)
    {
        return false;
    }

    void IResourceStorage.Remove(ResourceAmount amount)
    {
        throw new System.Exception("not implemented");
    }

    public override bool ConsumePrereqs()
    {
        toolUsage--;
        return base.ConsumePrereqs();
    }

    public override void Init()
    {
        Stone.enabled = false;
        base.Init();
    }

    void SetupAnim()
    {
        Stone.enabled = true;
        var anim = GetComponent<Animation>();
        // The clip is started with speed 0 so it never moves by itself; Tick sets its time
        // directly.
        anim.Play("MineStone");
        // Reset to 0
        anim["MineStone"].speed = 0;

        anim.wrapMode = WrapMode.Once;
    }

    void OnAddJobs(Building b)
    {

        // A single gatherer job whose first constraint is fetching tools; its filter accepts every
        // provider.
        var job = new FreeResourceGathererJob(b, true);
        job.initialConstraintType = FreeResourceType.Tools;
        job.filter = this.JobFilter;
        JobSystem.inst.AddNewJob(job);
        b.jobs.Add(job);
    }

    void OnFinishedLoad()
    {
        // After a load, the animation is set up again and every gatherer job gets this quarry's
        // filter again.
        SetupAnim();
        var building = GetComponent<Building>();
        foreach (Job job in building.jobs)
        {
            if (job is FreeResourceGathererJob)
            {
                ((FreeResourceGathererJob)job).filter = this.JobFilter;
            }
        }
    }

    private bool JobFilter(IResourceProvider x) { return true; }

    public override void Built()
    {
        base.Built();
        SetupAnim();
    }

    public override void Tick(float dt)
    {
        base.Tick(dt);
        var anim = GetComponent<Animation>();

        float speedMod = 1;
        if (b.DoSkillBonus())
        {
            speedMod -= 0.2f;
        }
        if (toolUsage > 0)
        {
            speedMod -= 0.1f;
        }
        // Both bonuses together give 0.7.
        b.YieldIntervalMod = speedMod;
        // Animation time tracks yield progress and is held at 0 when no one works.
        if (b.GetWorkersAllocated() > 0)
            anim["MineStone"].time = b.GetYieldProgress();
        else
            anim["MineStone"].time = 0;

        for (int i = 0; i < b.jobs.Count; ++i)
        {
            if (b.jobs[i].employee == null)
                continue;
            b.jobs[i].employee.Hammer.SetActive(toolUsage > 0);
        }
    }

}
