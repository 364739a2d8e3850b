/*
 * Runs a tool-making building. Two gatherer jobs bring iron ore and charcoal into private
 * counters, and ConsumePrereqs takes one charcoal and three ore per production cycle driven by
 * ProducerBase. Tick tracks how long the inputs have been short, which lets GetError name a
 * missing input only after 90 seconds. Tick also switches the forge particles and light with the
 * built, open and fully staffed state. Through IResourceStorage only the finished stack is
 * reported; inputs come in via Deposit and are never offered back.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Interface;
using Assets.Code;
using Assets.Code.Jobs;
using Assets.Code.Interface;

public class Blacksmith : ProducerBase, IOutputInfo, IResourceStorage
{
    /// <summary>
    /// Saves the two input counters and only the count of resourceStack. Unpack clears the stack
    /// and re-adds that count, relying on the stack's existing type. It is declared with new to
    /// hide the base class's save type.
    /// </summary>
    [System.Serializable]
    new public class BlacksmithSaveData : SaveClass<Blacksmith, BlacksmithSaveData>
    {
        private int stackCount;
        private int internalCharcoal;
        private int internalIron;

        public override BlacksmithSaveData Pack(Blacksmith obj)
        {
            stackCount = obj.resourceStack.Count();
            internalCharcoal = obj.internalCharcoal;
            internalIron = obj.internalOre;
            return this;
        }
        public override Blacksmith Unpack(Blacksmith obj)
        {
            obj.internalCharcoal = internalCharcoal;
            obj.internalOre = internalIron;
            obj.resourceStack.Clear();
            obj.resourceStack.Add(stackCount);
            return obj;
        }
    }

    public ParticleSystem fire;
    public ParticleSystem fire2;
    public Light fireLight;

    int internalOre = 0;
    int internalCharcoal = 0;

    float skillBonus = 0f;

    float timeWithNoPrereqs = 0f;

    /// <summary>
    /// Only ore and charcoal are counted. Any other type in the amount is ignored, and no cap is
    /// checked here.
    /// </summary>
    void IResourceStorage.Deposit(ref ResourceAmount resources)
    {
        internalOre += resources.Get(FreeResourceType.IronOre);
        internalCharcoal += resources.Get(FreeResourceType.Charcoal);
    }

    ResourceAmount IResourceStorage.SpaceAvailable()
    {
        ResourceAmount a = new ResourceAmount();
        // Caps are 15 ore and 5 charcoal, so with 12 ore stored the space reported is 3.
        a.Set(FreeResourceType.IronOre, 15 - internalOre);
        a.Set(FreeResourceType.Charcoal, 5 - internalCharcoal);
        return a;
    }

    ResourceAmount IResourceStorage.StoredPublicResources()
    {
        return ResourceAmount.Make(resourceStack.StackType, resourceStack.Count());
    }

    bool IResourceStorage.AcceptsType(FreeResourceType t)
    {
        return t == FreeResourceType.None;
    }

    Vector3 IResourceStorage.DropOffLocation(FreeResourceType type)
    {
        return base.b.Center();
    }

    bool IResourceStorage.HasResources(ResourceAmount amount)
    {
        return false;
    }

    void IResourceStorage.Remove(ResourceAmount amount)
    {
        throw new System.Exception("not implemented");
    }

    string IOutputInfo.GetError()
    {
        // Staffing is checked first. Input errors appear only once the inputs have been short for
        // over 90 s, and ore is named before charcoal.
        if (b.GetWorkerPercent() < 0.99f)
            return "需要满员工，当前员工不足";
        else if((timeWithNoPrereqs > 90f))
        {
            if(internalOre <= 0)
                return "需要铁，当前不可用";

            if (internalCharcoal <= 0)
                return "需要木炭，当前不可用";
        }

        return null;
    }

    string IOutputInfo.GetUnit()
    {
        return "";
    }

    public string GetTitle()
    {
        return "制作工具";
    }

    public string GetNum()
    {
        return "";
    }

    public string GetExplanation()
    {
        return "制作工具，消耗1木炭，3铁，制成2箱工具。";
    }

    public bool ShowStaffDeficiencyMessage()
    {
        return true;
    }

    public override void Init()
    {
        timeWithNoPrereqs = 0f;
        base.Init();
    }

    private void OnAddJobs(Building b)
    {
        // Creates two gatherer jobs, one constrained to iron ore and one to charcoal. Each is
        // registered both with JobSystem and on the building's own job list.
        FreeResourceGathererJob job = new FreeResourceGathererJob(b, true);
        job.initialConstraintType = FreeResourceType.IronOre;
        job.filter = JobFilter;
        JobSystem.inst.AddNewJob(job);
        b.jobs.Add(job);

        job = new FreeResourceGathererJob(b, true);
        job.initialConstraintType = FreeResourceType.Charcoal;
        job.filter = JobFilter;
        JobSystem.inst.AddNewJob(job);
        b.jobs.Add(job);
    }

    private void OnFinishedLoad()
    {
        // Reattaches JobFilter to every gatherer job on the building after a load. Outside this
        // method, the filter is assigned only in OnAddJobs.
        foreach (Job job in GetComponent<Building>().jobs)
        {
            if (job is FreeResourceGathererJob)
            {
                (job as FreeResourceGathererJob).filter = JobFilter;
            }
        }
    }

    private bool JobFilter(IResourceProvider x)
    {
        return true;
    }

    public override void Tick(float dt)
    {
        base.Tick(dt);

        // The timer resets to zero whenever both inputs are present or the building is not yet
        // built.
        if (b.IsBuilt() && !(internalCharcoal > 0 && internalOre > 0))
            timeWithNoPrereqs += dt;
        else
            timeWithNoPrereqs = 0f;

        // The fire needs more than 99.9% staffing, which is stricter than the 0.99 threshold used
        // for the error text.
        if (!b.IsBuilt() || !b.IsOpen() || b.GetWorkerPercent() <= 0.999f)
        {
            if (fire.isPlaying)
            {
                fire.Stop(true);
                fire2.Stop(true);
            }
            fireLight.enabled = false;
        }
        else
        {
            if (!fire.isPlaying)
            {
                fire.Play(true);
                fire2.Play(true);
            }
            fireLight.enabled = true;
        }
    }

    public override bool ConsumePrereqs()
    {
        // Both inputs are checked together, so nothing is taken unless both are sufficient. With 1
        // charcoal and 2 ore it returns false and both counts stay unchanged.
        if (internalCharcoal - 1 >= 0 && internalOre - 3 >= 0)
        {
            internalCharcoal -=1;
            internalOre -=3;
            return true;
        }
        return false;
    }
}
