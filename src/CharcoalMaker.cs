/*
 * Turns delivered wood into charcoal and offers the charcoal to villagers. Wood arrives through
 * IResourceStorage.Deposit into an internal counter, each building yield event spends one unit of
 * wood and adds charcoal to charcoalStack, and hauling requests are passed on to that stack. Tick
 * keeps the fire effects in step with whether the building is working, times how long it has gone
 * without wood, and pauses yield once the stack is full. That paused flag and the wood timer feed
 * the error text. The save class stores the wood counter and the stack count.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Assets.Code.Interface;
using Assets.Code.Jobs;
using Assets.Interface;
using Assets.Code;
using Assets;

[RequireComponent(typeof(Building))]
public class CharcoalMaker : Tickable, 
                             IResourceProvider,
                             IOutputInfo,
                             IResourceStorage
{
#pragma warning disable 649
    public ResourceStack charcoalStack;
#pragma warning restore 649


    /// <summary>
    /// Units of wood waiting to be burned; Deposit raises it and OnYieldResources lowers it by one
    /// per yield.
    /// </summary>
    private int internalWood = 0;

    public ParticleSystem fire;
    public Light fireLight;

    private bool halted = false;
    /// <summary>
    /// Reads are hidden from the game's error text until this passes 120; it only grows while the
    /// building is built and has no wood.
    /// </summary>
    float skillBonus = 0;

    private float timeWithoutPrereqs = 0;

    string IOutputInfo.GetError()
    {
        // The wood error needs more than 120 accumulated Tick seconds with no wood, and it is
        // checked before the halted message, so it wins when both apply.
        if(timeWithoutPrereqs > 120)
        {
            if(internalWood <= 0)
                return "没有可用的木头来制造木炭";
        }

        if (halted)
            return "产出中止：无法储藏更多木炭，需要仓库";

        return null;
    }

    #region IResourceProvider implementation
    public Vector3 Position(FreeResourceType type)
    {
        return charcoalStack.Position(type);
    }

    public bool Available(FreeResourceType type)
    {
        return charcoalStack.Available(type);
    }

    public bool ProvidesType(FreeResourceType t)
    {
        return t == FreeResourceType.Charcoal;
    }

    public int MakeClaim(FreeResourceType forType, int count, Villager claimer)
    {
        return charcoalStack.MakeClaim(forType, count, claimer);
    }

    public void ReleaseClaim(FreeResourceType forType, Villager claimer)
    {
        charcoalStack.ReleaseClaim(forType, claimer);
    }

    public FreeResource ProvideResource(FreeResourceType type)
    {
        FreeResource r = charcoalStack.ProvideResource(type);
        return r;
    }
    #endregion

    #region IResourceStorage implementation
    void IResourceStorage.Deposit(ref ResourceAmount resources)
    {
        // Only the Tree portion of the delivery is counted; other types in the amount are not
        // stored.
        internalWood += resources.Get(FreeResourceType.Tree);
    }

    ResourceAmount IResourceStorage.StoredPublicResources()
    {
        return ResourceAmount.Make(charcoalStack.StackType, charcoalStack.Count());
    }

    ResourceAmount IResourceStorage.SpaceAvailable()
    {
        // Space is measured against a buffer of three wood, so with 1 wood held this reports 2
        // Tree.
        return ResourceAmount.Make(FreeResourceType.Tree, 3 - internalWood);
    }

    bool IResourceStorage.AcceptsType(FreeResourceType t)
    {
        return t == FreeResourceType.None;
    }

    Vector3 IResourceStorage.DropOffLocation(FreeResourceType type)
    {
        return transform.position;
    }

    bool IResourceStorage.HasResources(ResourceAmount amount)
    {
        // Only charcoal can be handed out: charcoal must be covered by the stack's available
        // amount, and any positive request for another type fails the whole check.
        for (int i = 0; i < (int)FreeResourceType.NumTypes;i++ )
        {
            var t = (FreeResourceType)i;

            if (t == FreeResourceType.Charcoal)
            {
                if (charcoalStack.AvailableAmount() < amount.Get(t))
                    return false;
            }
            else
            {
                if (amount.Get(t) > 0)
                    return false;
            }
        }

        return true;
    }

    void IResourceStorage.Remove(ResourceAmount amount)
    {
        charcoalStack.Remove(amount.Get(FreeResourceType.Charcoal));
    }

    #endregion


    string IOutputInfo.GetUnit()
    {
        return "";
    }

    public string GetTitle()
    {
        return "制造木炭";
    }

    public string GetNum()
    {
        Building b = GetComponent<Building>();
        return "";
    }

    public string GetExplanation()
    {
        return "用木头制造木炭";
    }



    public bool ShowStaffDeficiencyMessage()
    {
        return true;
    }


    #region Jobs
    void OnAddJobs(Building b)
    {
        // Create new job for charcoal
        var j = new FreeResourceGathererJob(b, true);
        // The single job created here has a Tree constraint, and its filter accepts every
        // provider.
        j.initialConstraintType = FreeResourceType.Tree;
        j.filter = JobFilter;
        JobSystem.inst.AddNewJob(j);

        b.jobs.Add(j);
    }

    /// <summary>
    /// Jobs loaded from a save get the same filter that OnAddJobs gives to new jobs.
    /// </summary>
    void OnFinishedLoad()
    {
        foreach(var v in GetComponent<Building>().jobs)
        {
            if(v is FreeResourceGathererJob)
            {
                ((FreeResourceGathererJob)v).filter = JobFilter;
            }
        }
    }

    bool JobFilter(IResourceProvider x)
    {
        return true;
    }
    #endregion

    void OnInit()
    {
        charcoalStack.Clear();
        timeWithoutPrereqs = 0;
    }

    void OnDemolished()
    {
        // Leftover charcoal is dropped as a loose stack where the charcoal stack stood; an empty
        // stack drops nothing.
        if (charcoalStack.Count() > 0)
        {
            FreeResourceManager.inst.GetAutoStackFor(FreeResourceType.Charcoal, charcoalStack.Count()).transform.position =
                charcoalStack.transform.position;
        }
    }

    public override void Tick(float dt)
    {
        base.Tick(dt);

        var b = GetComponent<Building>();

        // This checks whether the fire is running, and will shut it down accordingly
        if (!b.IsBuilt() || !b.IsOpen() || b.GetWorkerPercent() <= 0.999f)
        {
            fire.Stop();
            fireLight.enabled = false;
        }
        else
        {
            if(!fire.isPlaying)
                fire.Play();
            fireLight.enabled = true;
        }

        // Any tick with wood, or before the building is built, resets the timer, so the error
        // needs an unbroken stretch without wood.
        if (b.IsBuilt() && internalWood <= 0)
        {
            timeWithoutPrereqs += dt;
        }
        else
        {
            timeWithoutPrereqs = 0;
        }

        CheckProductionPipeline();
    }

    void OnYieldResources(ResourceAmount Yield)
    {
        // A yield with no wood does nothing, and the wood is spent even when the stack has no room
        // for the output.
        if (internalWood > 0)
        {
            internalWood --;

            Building b = GetComponent<Building>();

            // Process wood into charcoal
            int charcoalOutput = Yield.Get(FreeResourceType.Charcoal);
            if (charcoalOutput > 0
             && charcoalStack.Count() < charcoalStack.MaxCapacity())
            {
                // Output is clamped to the room left, e.g. capacity 10, count 8 and a yield of 5
                // adds 2.
                charcoalOutput = Mathf.Min(charcoalOutput, charcoalStack.MaxCapacity() - charcoalStack.Count());
                ResourceTextStackManager.inst.ShowResourceAmount(
                    this, b.Center(), FreeResourceType.Charcoal, charcoalOutput);
                charcoalStack.Add(charcoalOutput);
            }
        }
    }

    public void CheckProductionPipeline()
    {
        Building b = GetComponent<Building>();
        // A full stack sets both halted and the building's PauseYield, so yields stop until
        // villagers take charcoal out; the next Tick after that clears both.
        b.PauseYield = halted = charcoalStack.Count() >= charcoalStack.MaxCapacity();
    }

    [System.Serializable]
    public class CharcoalMakerSaveData : SaveClass<CharcoalMaker, CharcoalMakerSaveData>
    {
        int internalWood;
        int stackCount;

        public override CharcoalMakerSaveData Pack(CharcoalMaker obj)
        {
            internalWood = obj.internalWood;
            stackCount = obj.charcoalStack.Count();
            return this;
        }

        public override CharcoalMaker Unpack(CharcoalMaker obj)
        {
            obj.internalWood = internalWood;
            obj.charcoalStack.Add(stackCount);
            return obj;
        }
    }
}
