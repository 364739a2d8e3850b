/*
 * Holds wheat and charcoal brought in by its own gatherer jobs and hands them back to villagers
 * one unit at a time. Stock lives in a ResourceAmount, and resourceStorageMax limits it. Claims
 * are counted per resource type as one list entry per reserved unit. Every path that changes stock
 * through Deposit, ProvideResource or loading also refreshes stacks, so the on-screen piles follow
 * the stored amounts. The gatherer jobs skip homes, bakers and other markets as sources.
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
public class Market : Tickable, IOutputInfo, IWorkerUIDisplay, IEmployer, IResourceStorage, IResourceProvider
{
    public ResourceAmount resourceStorageMax;
    /// <summary>
    /// Current stock per type; SpaceAvailable is the difference from resourceStorageMax.
    /// </summary>
    ResourceAmount resourcesStored;

    public Transform dropOff;

    Building b;

    [System.Serializable]
    public class MarketSaveData : SaveClass<Market, MarketSaveData>
    {
        ResourceAmount stored;
        public override MarketSaveData Pack(Market obj)
        {
            stored = obj.resourcesStored;
            return this;
        }
        public override Market Unpack(Market obj)
        {
            obj.resourcesStored = stored;
            // After the loaded amounts are restored, the visible stacks are rebuilt from them.
            obj.stacks.UpdateAmounts(obj.resourcesStored);
            return obj;
        }
    }

    public ResourceStacks stacks;
    /// <summary>
    /// Indexed by resource type; a villager appears once for every unit they have reserved, so the
    /// list length is the number of claimed units.
    /// </summary>
    List<Villager>[] peopleClaiming = new List<Villager>[(int)FreeResourceType.NumTypes];

    void Awake()
    {
        b = GetComponent<Building>();
        for (int i = 0; i < peopleClaiming.Length; i++)
        {
            peopleClaiming[i] = new List<Villager>();
        }
    }

    void OnAddJobs(Building b)
    {
        // Jobs are added until the job count matches WorkersForFullYield; each carries two extra
        // units.
        while (b.WorkersForFullYield > b.jobs.Count)
        {
            var j = new FreeResourceGathererJob(b);
            j.filter = JobFilter;
            j.bonusCarryCapacity = 2;
            JobSystem.inst.AddNewJob(j);
            b.jobs.Add(j);
        }
    }

    /// <summary>
    /// Loaded jobs get the filter and carry bonus again, matching what OnAddJobs sets on new jobs.
    /// </summary>
    void OnFinishedLoad()
    {
        foreach (var v in GetComponent<Building>().jobs)
        {
            if (v is FreeResourceGathererJob)
            {
                ((FreeResourceGathererJob)v).filter = JobFilter;
                ((FreeResourceGathererJob)v).bonusCarryCapacity = 2;
            }
        }
    }

    bool JobFilter(IResourceProvider x)
    {
        // The check uses exact runtime types, so a market never gathers from homes, bakers or
        // markets, including itself, but subclasses of those types are not excluded.
        return x.GetType() != typeof(Home)
            && x.GetType() != typeof(Market)
            && x.GetType() != typeof(Baker);
    }

    #region Events

    void OnWrecked()
    {
    }

    void OnDemolished()
    {
        // Dump loot in B
        for (int i = 0; i < (int)FreeResourceType.NumTypes; i++)
        {
            var t = (FreeResourceType)i;
            int amount = resourcesStored.Get(t);
            if (amount > 0)
            {
                FreeResourceManager.inst.GetAutoStackFor(
                    t, amount).transform.position =
                    b.Center();
            }
        }
    }
    #endregion

    string Explaination()
    {
        string s = string.Empty;
        for (int i = 0; i < (int)FreeResourceType.NumTypes; i++)
        {
            var t = (FreeResourceType)i;

            int count = StoredPublicResources().Get(t);
            int max = resourceStorageMax.Get(t);

            // Only types with a nonzero limit are listed, one "Name: count/max" line each.
            if (max > 0)
            {
                s += ResourceAmount.FriendlyName(t) + ": " +
                    count + "/" + max + System.Environment.NewLine;
            }
        }

        return s;
    }


    #region IOutputInfo implementation

    public string GetTitle()
    {
        return "Market";
    }

    public string GetNum()
    {
        return "";
    }

    public string GetExplanation()
    {
        return Explaination();
    }

    public string GetUnit()
    {
        return "";
    }

    public string GetError()
    {
        return null;
    }

    public bool ShowStaffDeficiencyMessage()
    {
        return true;
    }
    #endregion

    #region IWorkerUIDisplay implementation

    public bool ShowCustomButton()
    {
        return false;
    }
    public bool ShowOpenClose()
    {
        return true;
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
    #endregion

    #region IEmployer implementation
    public Vector3 GetPositionForPerson(Villager p)
    {
        return b.GetPositionForPerson(p);
    }

    public bool IsOpen()
    {
        return b.IsOpen();
    }

    public void OnAssigned(Villager p)
    {
    }

    public string GetUsedSkill()
    {
        return b.skillUsed;
    }
    #endregion

    #region IResourceStorage impelmentation
    public void Deposit(ref ResourceAmount resources)
    {
        // The whole delivery is taken: it is added to storage and subtracted from the caller's
        // ref, without checking it against resourceStorageMax.
        resourcesStored += resources;
        resources.TrySubtract(resources);

        stacks.UpdateAmounts(resourcesStored);
    }

    public ResourceAmount SpaceAvailable()
    {
        return resourceStorageMax - resourcesStored;
    }

    public ResourceAmount StoredPublicResources()
    {
        return resourcesStored;
    }

    public bool AcceptsType(FreeResourceType t)
    {
        return t == FreeResourceType.Wheat || t == FreeResourceType.Charcoal;
    }

    public Vector3 DropOffLocation(FreeResourceType type)
    {
        return dropOff.position;
    }

    public bool HasResources(ResourceAmount amount)
    {
        for (int i = 0; i < (int)FreeResourceType.NumTypes; i++)
        {
            var t = (FreeResourceType)i;
            // Claimed units are subtracted from stock, so e.g. 5 wheat with 2 claimed covers a
            // request for at most 3.
            if (resourcesStored.Get(t) - peopleClaiming[i].Count < amount.Get(t))
                return false;
        }
        
        return true;
    }

    public void Remove(ResourceAmount amount)
    {
        resourcesStored.TrySubtract(amount);
    }
    #endregion

    #region IResourceProvider implementation

    public Vector3 Position(FreeResourceType forType)
    {
        return dropOff.position;
    }

    public bool Available(FreeResourceType forType)
    {
        // A type is available only while stock exceeds the number of claimed units.
        return resourcesStored.Get(forType) > peopleClaiming[(int)forType].Count;
    }

    public FreeResource ProvideResource(FreeResourceType type)
    {
        // One unit leaves storage and is spawned as a free resource at the drop-off point.
        resourcesStored -= ResourceAmount.Make(type, 1);
        stacks.UpdateAmounts(resourcesStored);
        return FreeResourceManager.inst.GetPrefabFor(type).Create(Position(type));
    }

    public bool ProvidesType(FreeResourceType type)
    {
        // The market only advertises types that still have unclaimed stock.
        return Available(type);
    }

    public int MakeClaim(FreeResourceType forType, int count, Villager claimer)
    {
        Debug.Assert(!peopleClaiming[(int)forType].Contains(claimer), "Market claimer already exists");

        // A claim gets at most the unclaimed stock: with 5 stored, 2 claimed and 4 requested, 3
        // entries are added and 3 is returned.
        int max = resourcesStored.Get(forType) - peopleClaiming[(int)forType].Count;
        int amount = Mathf.Min(max, count);

        for (int i = 0; i < amount; i++)
        {
            peopleClaiming[(int)forType].Add(claimer);
        }

        return amount;
    }

    public void ReleaseClaim(FreeResourceType forType, Villager claimer)
    {
        // Every entry for this villager and type is removed, releasing all the units they reserved
        // at once.
        peopleClaiming[(int)forType].RemoveAll((Villager x) => { return x == claimer; });
    }
    #endregion

}
