using UnityEngine;
using Assets.Code;
using Assets.Code.Jobs;
using Assets.Code.Interface;
using Assets.Interface;

/// <summary>
/// Woodcutters' lodge: its woodcutter jobs fell trees within Radius, replant the cells they cut
/// and pile the wood in woodStack, from which it is fetched. Cutting halts while the pile is full.
/// A tools job fetches one tool at a time, which saves chops for its next ten trees.
/// </summary>
public class Forester : ProducerBase, IResourceStorage
{
    public int Radius = 4;
    internal int toolUsage = 0;

    [System.Serializable]
    public class ForesterSaveData : SaveClass<Forester, ForesterSaveData>
    {
        int wood;
        int toolUsage;

        public override ForesterSaveData Pack(Forester obj)
        {
            wood = obj.woodStack.Count();
            toolUsage = obj.toolUsage;
            return this;
        }

        public override Forester Unpack(Forester obj)
        {
            obj.toolUsage = toolUsage;
            obj.woodStack.Clear();
            obj.woodStack.Add(wood);
            return obj;
        }
    }

    public ResourceStack woodStack
    {
        get { return resourceStack; }
    }

    public bool IsHalted()
    {
        return halted;
    }

    public void AddToWoodPile(int amount)
    {
        woodStack.Add(amount);
    }

    /// <summary>
    /// Only bare, free land is replanted: no trees, rock, water or structure.
    /// </summary>
    public bool ValidToReplant(Cell cell)
    {
        return cell.Type == ResourceType.None && cell.TreeAmount == 0 && !cell.Busy
            && cell.OccupyingStructure.Count == 0 && cell.SubStructure.Count == 0;
    }

    public void ReplantAt(Cell cell)
    {
        TreeSystem.inst.PlaceTree(cell);
    }

    void OnAddJobs(Building b)
    {
        while (b.WorkersForFullYield > b.jobs.Count)
        {
            var cutter = new WoodCutterJob(b);
            JobSystem.inst.AddNewJob(cutter);
            b.jobs.Add(cutter);
        }

        var tools = new FreeResourceGathererJob(b, true);
        tools.initialConstraintType = FreeResourceType.Tools;
        tools.filter = ToolsFilter;
        JobSystem.inst.AddNewJob(tools);
        b.jobs.Add(tools);
    }

    // The filter is a delegate and is not saved, so loaded tools jobs get it again.
    void OnFinishedLoad()
    {
        foreach (Job job in GetComponent<Building>().jobs)
        {
            if (job is FreeResourceGathererJob)
                ((FreeResourceGathererJob)job).filter = ToolsFilter;
        }
    }

    bool ToolsFilter(IResourceProvider x)
    {
        return true;
    }

    void IResourceStorage.Deposit(ref ResourceAmount resources)
    {
        if (resources.Get(FreeResourceType.Tools) > 0)
            toolUsage = 10;
    }

    // Room for one tool only once the last one is used up.
    ResourceAmount IResourceStorage.SpaceAvailable()
    {
        return ResourceAmount.Make(FreeResourceType.Tools, toolUsage > 0 ? 0 : 1);
    }

    ResourceAmount IResourceStorage.StoredPublicResources()
    {
        return ResourceAmount.Make(FreeResourceType.Tree, woodStack.Count());
    }

    // Tools come only through the lodge's own tools job, so no carrier drops anything here.
    bool IResourceStorage.AcceptsType(FreeResourceType t)
    {
        return false;
    }

    Vector3 IResourceStorage.DropOffLocation(FreeResourceType type)
    {
        return b.Center();
    }

    bool IResourceStorage.HasResources(ResourceAmount amount)
    {
        return ResourceAmount.Make(FreeResourceType.Tree, woodStack.AvailableAmount().Get(FreeResourceType.Tree)) >= amount;
    }

    void IResourceStorage.Remove(ResourceAmount amount)
    {
        woodStack.Remove(amount.Get(FreeResourceType.Tree));
    }
}
