/*
 * Stores wheat in a single ResourceStack and serves it both as storage for deliveries and as a
 * provider for villagers who come to collect it. Deposits, removals and claims all go to
 * wheatStack. Tick drives two visual effects: a fill container that grows while the granary is
 * full and shrinks otherwise, and a blend shape that opens while the building's cell is selected.
 * When the building is demolished, its grain is dropped on the ground, and the save class keeps
 * only the stack count.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Interface;
using Assets.Interface;
using System.Linq;
using Assets.Code;
using Assets;

[RequireComponent(typeof(Building))]
public class Granary : Tickable, IOutputInfo, IResourceStorage, IResourceProvider
{

    Building b;

#pragma warning disable 649
    public ResourceStack wheatStack;
#pragma warning restore 649

    SkinnedMeshRenderer meshRenderer;
    public Transform fullContainer;

    [System.Serializable]
    public class GranarySaveData : SaveClass<Granary, GranarySaveData>
    {
        int food;

        public override GranarySaveData Pack(Granary obj)
        {
            food = obj.wheatStack.Count();
            return this;
        }
        public override Granary Unpack(Granary obj)
        {
            // The stack is cleared before the saved count is added, so loading replaces its
            // contents.
            obj.wheatStack.Clear();
            obj.wheatStack.Add(food);
            return obj;
        }
    }

    string IOutputInfo.GetError()
    {
        return null;
    }

    public bool ShowStaffDeficiencyMessage()
    {
        return true;
    }

    Vector3 IResourceProvider.Position(FreeResourceType type)
    {
        return wheatStack.Position(type);
    }

    bool IResourceProvider.Available(FreeResourceType type)
    {
        return wheatStack.Available(type);
    }

    bool IResourceProvider.ProvidesType(FreeResourceType t)
    {
        return t == FreeResourceType.Wheat;
    }

    int IResourceProvider.MakeClaim(FreeResourceType forType, int count, Villager claimer)
    {
        return wheatStack.MakeClaim(forType, count, claimer);
    }

    void IResourceProvider.ReleaseClaim(FreeResourceType forType, Villager claimer)
    {
        wheatStack.ReleaseClaim(forType, claimer);
    }

    FreeResource IResourceProvider.ProvideResource(FreeResourceType type)
    {
        FreeResource r = wheatStack.ProvideResource(type);
        return r;
    }

    private float BaseYearly()
    {
        var output = GetComponent<Building>().Yield;
        return output.Get(FreeResourceType.Wheat);
    }

    public string GetTitle()
    {
        return "Food Storage:";
    }

    string IOutputInfo.GetUnit()
    {
        return "";
    }

    public string GetNum()
    {
        // The numerator counts the stack's graphical items, while Storage is its capacity.
        return wheatStack.GraphicalStack.Count() + "/" + Storage;
    }

    public string GetExplanation()
    {
        if (IsFull())
        {
            return "Storage here is full. Build more granaries to store more food";
        }
        return "Grain is kept nice and dry, and mostly safe from rats.";
    }

    void Awake()
    {
        meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        b = GetComponent<Building>();
    }

    /// <summary>
    /// Each child of the fill container is given the world's shared material.
    /// </summary>
    void OnInit()
    {
        wheatStack.Clear();

        for (int i = 0; i < fullContainer.childCount; i++)
            fullContainer.GetChild(i).GetComponent<MeshRenderer>().material = World.inst.uniMaterial;
    }

    void OnWrecked()
    {
    }

    void OnDemolished()
    {
        // Dump the stored grain on the ground
        FreeResourceManager.inst.GetAutoStackFor(
            FreeResourceType.Wheat, 
            wheatStack.Count()).transform.position = wheatStack.transform.position.xz() 
                                                   + Vector3.up * 0.0246f;
    }

    bool IsFull()
    {
        // Full means less than one slot is left, i.e. the count has reached capacity.
        return wheatStack.MaxCapacity() - wheatStack.Count() < 1;
    }

    /// <summary>
    /// Selection blend from 0 to 1, moved at five units per second, so a full open or close takes a
    /// fifth of a second.
    /// </summary>
    float selectedTime = 0;

    public override void Tick(float dt)
    {
        base.Tick(dt);

        var scale = fullContainer.localScale;

        if (IsFull())
        {
            // The fill scale moves at two units per second toward 1 when full or 0 otherwise,
            // clamped, so a full swing takes half a second.
            scale.y += dt * 2;

            if (scale.y > 1)
                scale.y = 1;
        }
        else
        {
            scale.y -= dt * 2;

            if (scale.y < 0)
                scale.y = 0;
        }

        var cell = GameUI.inst.GetCellSelected();
        // The granary counts as selected only once it is built and its cell is the one selected in
        // the UI.
        if (cell != null
            && b != null
            && cell == b.GetCell()
            && b.IsBuilt())
        {
            selectedTime += dt * 5;
        }
        else
        {
            selectedTime -= dt * 5;
        }

        if (selectedTime > 1)
            selectedTime = 1;
        if (selectedTime < 0)
            selectedTime = 0;

        fullContainer.localScale = scale;
        // SmoothStep maps the blend onto the 0–100 weight range with eased ends; a blend of 0.5
        // gives 50.
        meshRenderer.SetBlendShapeWeight(0, Mathf.SmoothStep(0, 100, selectedTime));
    }

    public int Storage
    {
        get 
        { 
            return wheatStack.MaxCapacity();
        }
    }

    void OnBuilt()
    {
        var b = GetComponent<Building>();
        var pos = b.Center();
        ResourceTextStackManager.inst.ShowText(
            this,
            pos,
            "+" + Storage + " Food Storage", 
            4);
    }

    public void Deposit(ref ResourceAmount resources)
    {
        var b = GetComponent<Building>();
        // Only the wheat in the delivery is added; other types are ignored.
        int added = wheatStack.Add(resources.Get(FreeResourceType.Wheat));
    }

    public ResourceAmount SpaceAvailable()
    {
        return ResourceAmount.Make(
            FreeResourceType.Wheat, 
            wheatStack.MaxCapacity() - wheatStack.Count());
    }

    ResourceAmount IResourceStorage.StoredPublicResources()
    {
        return ResourceAmount.Make(
            FreeResourceType.Wheat, wheatStack.Count());
    }

    public Vector3 DropOffLocation(FreeResourceType type)
    {
        // The drop-off point is the child named "resourceDropoff" under the building's first child
        // transform.
        return transform.GetChild(0).Find("resourceDropoff").position;
    }

    public bool AcceptsType(FreeResourceType t)
    {
        return t == FreeResourceType.Wheat;
    }

    void IResourceStorage.Remove(ResourceAmount amount)
    {
        wheatStack.Remove(amount.Get(FreeResourceType.Wheat));
    }

    bool IResourceStorage.HasResources(ResourceAmount amount)
    {
        // The stack's available amount is compared directly with the requested ResourceAmount.
        if (wheatStack.AvailableAmount() >= amount)
            return true;
        return false;
    }
}
