/*
 * Keeps one count per free resource type in stored and, in claims, a list per type with one entry
 * of the claiming villager for each unit it has reserved. Fetchers reserve units with MakeClaim,
 * take them one at a time through ProvideResource and finish with ReleaseClaim. HasResources and
 * Available count only unclaimed units. Every change to stored redraws the stack visuals through
 * ShowStock.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets;
using Assets.Code;
using Assets.Code.Jobs;
using Assets.Code.Interface;
using Assets.Interface;

/// <summary>
/// Warehouse: its carriers bring in loose goods of the types its filter allows, up to maxPerType
/// of each, and builders and workshops fetch from it. Keep workers and other carriers do not.
/// </summary>
[RequireComponent(typeof(Building))]
public class Stockpile : MonoBehaviour, IResourceStorage, IResourceProvider, IResourceFilterable
{
    public int maxPerType = 100;
    public ResourceStacks stacks;

    ResourceAmount stored;
    ResourceAmount filter = DefaultFilter();
    /// <summary>
    /// Each slot is null until Awake fills it, so the claim methods need Awake to have run.
    /// </summary>
    List<Villager>[] claims = new List<Villager>[(int)FreeResourceType.NumTypes];

    [System.Serializable]
    public class StockpileSaveData : SaveClass<Stockpile, StockpileSaveData>
    {
        ResourceAmount stored;
        ResourceAmount filter;

        public override StockpileSaveData Pack(Stockpile obj)
        {
            stored = obj.stored;
            filter = obj.filter;
            return this;
        }

        public override Stockpile Unpack(Stockpile obj)
        {
            obj.stored = stored;
            obj.filter = filter;
            // Claims are not part of the save, so a loaded stockpile starts with none; the stacks
            // are redrawn from the loaded counts.
            obj.ShowStock();
            return obj;
        }
    }

    // The five goods the filter panel offers.
    static ResourceAmount DefaultFilter()
    {
        // AcceptsType only checks that a type's value is above zero, so 1 just marks the type as
        // allowed.
        var f = new ResourceAmount();
        f.Set(FreeResourceType.Tree, 1);
        f.Set(FreeResourceType.Stone, 1);
        f.Set(FreeResourceType.Charcoal, 1);
        f.Set(FreeResourceType.IronOre, 1);
        f.Set(FreeResourceType.Tools, 1);
        return f;
    }

    void Awake()
    {
        for (int i = 0; i < claims.Length; i++)
            claims[i] = new List<Villager>();
    }

    public ResourceAmount ResourceFilter
    {
        get { return filter; }
        set { filter = value; }
    }

    void ShowStock()
    {
        if (stacks)
            stacks.UpdateAmounts(stored);
    }

    // The carriers keep their default filter, which skips stockpiles, the keep and markets.
    void OnAddJobs(Building b)
    {
        // Adds carrier jobs until there are WorkersForFullYield of them, registering each with
        // JobSystem and the building; for example, 3 wanted with 1 present adds 2.
        while (b.WorkersForFullYield > b.jobs.Count)
        {
            var j = new FreeResourceGathererJob(b);
            JobSystem.inst.AddNewJob(j);
            b.jobs.Add(j);
        }
    }

    // The stock is left on the ground as piles.
    void OnDemolished()
    {
        for (int i = 0; i < (int)FreeResourceType.NumTypes; i++)
        {
            int amount = stored.Get((FreeResourceType)i);
            // Empty types make no pile, and a null pile from the manager is skipped.
            var pile = amount > 0 ? FreeResourceManager.inst.GetAutoStackFor((FreeResourceType)i, amount) : null;
            if (pile)
                pile.transform.position = GetComponent<Building>().Center();
        }
    }

    public void Deposit(ref ResourceAmount resources)
    {
        stored += resources;
        resources.TrySubtract(resources);
        ShowStock();
    }

    public ResourceAmount SpaceAvailable()
    {
        var space = new ResourceAmount();
        for (int i = 0; i < (int)FreeResourceType.NumTypes; i++)
        {
            var t = (FreeResourceType)i;
            if (AcceptsType(t))
                space.Set(t, Mathf.Max(0, maxPerType - stored.Get(t)));
        }
        return space;
    }

    public ResourceAmount StoredPublicResources()
    {
        return stored;
    }

    public bool AcceptsType(FreeResourceType t)
    {
        return filter.Get(t) > 0;
    }

    public Vector3 DropOffLocation(FreeResourceType type)
    {
        return GetComponent<Building>().Center();
    }

    // Units claimed by villagers count as gone.
    public bool HasResources(ResourceAmount amount)
    {
        for (int i = 0; i < claims.Length; i++)
        {
            // For example, 5 stone stored with 3 claimed leaves 2, so asking for 3 fails.
            if (stored.Get((FreeResourceType)i) - claims[i].Count < amount.Get((FreeResourceType)i))
                return false;
        }
        return true;
    }

    public void Remove(ResourceAmount amount)
    {
        stored.TrySubtract(amount);
        ShowStock();
    }

    public Vector3 Position(FreeResourceType forType)
    {
        return DropOffLocation(forType);
    }

    public bool Available(FreeResourceType forType)
    {
        // The type check comes first, so an out-of-range type never indexes claims.
        return forType < FreeResourceType.NumTypes && stored.Get(forType) > claims[(int)forType].Count;
    }

    public bool ProvidesType(FreeResourceType type)
    {
        return Available(type);
    }

    // The unit leaves the stock when handed over; the claim stays until ReleaseClaim.
    public FreeResource ProvideResource(FreeResourceType type)
    {
        stored -= ResourceAmount.Make(type, 1);
        ShowStock();
        return FreeResourceManager.inst.GetPrefabFor(type).Create(Position(type));
    }

    public int MakeClaim(FreeResourceType forType, int count, Villager claimer)
    {
        // With 5 stored, 3 claimed and 4 asked, 2 entries are added and 2 returned. When claims
        // outnumber stored, the minimum is negative, the loop adds nothing and 0 is returned.
        int amount = Mathf.Min(stored.Get(forType) - claims[(int)forType].Count, count);
        for (int i = 0; i < amount; i++)
            claims[(int)forType].Add(claimer);
        return Mathf.Max(amount, 0);
    }

    public void ReleaseClaim(FreeResourceType forType, Villager claimer)
    {
        // Drops every entry of this villager for the type, however many units it claimed.
        claims[(int)forType].RemoveAll(x => x == claimer);
    }
}
