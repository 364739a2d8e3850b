/*
 * Producer building whose output collects in a ResourceStack. It acts as a resource provider by
 * forwarding each IResourceProvider call to that stack. Each tick it compares the stack count with
 * its capacity. A full stack pauses the Building's yield, and after two full ticks in a row it
 * posts the blocked message to the keep. Yields are clipped to the remaining space, and on
 * demolition any remaining stock is moved into a free stack at the same spot.
 */
using Assets;
using UnityEngine;
using Assets.Code;
using DG.Tweening;
using System.Linq;
using Assets.Code.Interface;

public class ProducerBase : Tickable, IResourceProvider
{
    //Unity inspector values
    public ResourceStack resourceStack;

    //Internal values
    protected bool halted = false;

    // Cached components
    protected Building b = null;

    public string productionPipelineBlockedMsg = "";


    private void OnInit()
    {
        // The Building is cached here because CheckProductionPipeline writes PauseYield through it
        // on every tick.
        b = GetComponent<Building>();

        // Any units already in the stack are removed at initialisation.
        resourceStack.Clear();

        Init();
    }

    public virtual void Init() { }

    // IResourceProvider //------------------
    public Vector3 Position(FreeResourceType type)
    {
        return resourceStack.Position(type);
    }

    public bool Available(FreeResourceType type)
    {
        return resourceStack.Available(type);
    }

    public bool ProvidesType(FreeResourceType t)
    {
        // Compares against StackType directly rather than through the stack's own ProvidesType.
        return t == resourceStack.StackType;
    }

    public int MakeClaim(FreeResourceType forType, int count, Villager claimer)
    {
        return resourceStack.MakeClaim(forType, count, claimer);
    }
    public void ReleaseClaim(FreeResourceType forType, Villager claimer)
    {
        resourceStack.ReleaseClaim(forType, claimer);
    }

    public FreeResource ProvideResource(FreeResourceType type)
    {
        return resourceStack.ProvideResource(type);
    }
    // End IResourceProvider ------------------

    private void OnBuilt()
    {
        // No longer production halted upon building construction, for us on the farm.
        halted = false;
        Built();
    }

    public virtual void Built()
    {
    }


    public override void Tick(float dt)
    {
        base.Tick(dt);

        CheckProductionPipeline();
    }

    public void CheckProductionPipeline()
    {
        // This local shadows the field, so the field still holds the previous tick's state.
        bool halted = resourceStack.Count() >= resourceStack.MaxCapacity();

        // The message is posted only when the stack was full on this tick and the previous one, a
        // keep exists, and a message is set.
        if (halted && this.halted && Player.inst.keep && productionPipelineBlockedMsg.Length > 0)
        {
            Player.inst.keep.SetAdvisorMessage(productionPipelineBlockedMsg);
        }

        // Stores the new state and pauses or resumes the Building's yield in the same assignment.
        this.halted = b.PauseYield = halted;
    }

    private void OnShutdown()
    {
    }

    public virtual bool ConsumePrereqs()
    {
        return true;
    }

    private void OnYieldResources(ResourceAmount Yield)
    {
        // Subclasses can refuse a yield by returning false; the base version always accepts.
        if (!ConsumePrereqs()) { return; }

        // Walks FreeResourceType values 0 through 6, and every positive amount goes into the same
        // stack.
        for (int i = 0; i < 7; i++)
        {
            FreeResourceType type = (FreeResourceType)i;
            int yieldAmount = Yield.Get(type);

            if (yieldAmount > 0)
            {
                if (yieldAmount > 0 && resourceStack.Count() < resourceStack.MaxCapacity())
                {
                    // Example: capacity 10, count 8 and a yield of 5 adds only 2.
                    yieldAmount = System.Math.Min(yieldAmount, resourceStack.MaxCapacity() - resourceStack.Count());
                    
                    ResourceTextStackManager.inst.ShowResourceAmount(this, b.Center(), type, yieldAmount, -1f);

                    resourceStack.Add(yieldAmount);
                }
            }
        }
    }


    private void OnDemolished()
    {
        if (resourceStack.Count() > 0)
        {
            // The leftover count becomes a free stack of the same type, placed where this stack
            // stood.
            FreeResourceManager.inst.GetAutoStackFor(resourceStack.StackType, resourceStack.Count()).transform.position = resourceStack.transform.position;
        }
    }
}
