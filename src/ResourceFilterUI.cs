/*
 * Edits the resource filter of the building on top of the selected cell through five toggles. Any
 * toggle change rebuilds the whole filter from all five states. UpdateForNewSelection copies the
 * building's filter back into the toggles, and ShouldShow reports whether the selected building
 * has a filter at all.
 */
using Assets.Code;
using Assets.Code.Interface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResourceFilterUI : MonoBehaviour
{
    public ResourceToggleButton WoodToggleButton;
    public ResourceToggleButton StoneToggleButton;
    public ResourceToggleButton CharcoalToggleButton;
    public ResourceToggleButton IronToggleButton;
    public ResourceToggleButton ToolsToggleButton;

    // Use this for initialization
    void Start()
    {
        // Every toggle calls the same handler, which reads all five states rather than only the
        // one that changed.
        WoodToggleButton.OnToggle.AddListener(UpdateFilter);
        StoneToggleButton.OnToggle.AddListener(UpdateFilter);
        CharcoalToggleButton.OnToggle.AddListener(UpdateFilter);
        IronToggleButton.OnToggle.AddListener(UpdateFilter);
        ToolsToggleButton.OnToggle.AddListener(UpdateFilter);
    }

    void UpdateFilter()
    {
        Cell c = GameUI.inst.GetCellSelected();
        if (c == null)
            return;
        Building b = c.TopMostStructure;
        if (b != null)
        {
            IResourceFilterable io = b.GetComponent<IResourceFilterable>();
            if (io != null)
            {
                // A new ResourceAmount replaces the old filter whole, and each enabled toggle adds
                // amount 1: wood and tools on gives Tree 1 and Tools 1 and nothing else. The wood
                // button maps to FreeResourceType.Tree.
                ResourceAmount filters = new ResourceAmount();
                if (WoodToggleButton.State)
                    filters.Add(FreeResourceType.Tree, 1);
                if (StoneToggleButton.State)
                    filters.Add(FreeResourceType.Stone, 1);
                if (CharcoalToggleButton.State)
                    filters.Add(FreeResourceType.Charcoal, 1);
                if (IronToggleButton.State)
                    filters.Add(FreeResourceType.IronOre, 1);
                if (ToolsToggleButton.State)
                    filters.Add(FreeResourceType.Tools, 1);
                io.ResourceFilter = filters;
            }
        }
    }

    /// <summary>
    /// This has to run when the selection changes. Otherwise the toggles still hold the previous
    /// building's states, and the next toggle would write those states, plus its own change, onto
    /// the new building.
    /// </summary>
    public void UpdateForNewSelection()
    {
        Cell c = GameUI.inst.GetCellSelected();
        if (c == null)
            return;
        Building b = c.TopMostStructure;
        if (b != null)
        {
            IResourceFilterable io = b.GetComponent<IResourceFilterable>();
            if (io != null)
            {
                ResourceAmount filters = io.ResourceFilter;
                // Any amount above zero counts as enabled, so a filter holding 3 stone still
                // lights the stone toggle.
                WoodToggleButton.State = filters.Get(FreeResourceType.Tree) > 0;
                StoneToggleButton.State = filters.Get(FreeResourceType.Stone) > 0;
                CharcoalToggleButton.State = filters.Get(FreeResourceType.Charcoal) > 0;
                IronToggleButton.State = filters.Get(FreeResourceType.IronOre) > 0;
                ToolsToggleButton.State = filters.Get(FreeResourceType.Tools) > 0;
            }
        }
    }

    /// <summary>
    /// Uses the same lookup as UpdateFilter, so it returns true exactly when toggling would change
    /// a building's filter.
    /// </summary>
    public bool ShouldShow()
    {
        Cell c = GameUI.inst.GetCellSelected();
        if (c == null)
            return false;
        Building b = c.TopMostStructure;
        if (b != null)
        {
            IResourceFilterable io = b.GetComponent<IResourceFilterable>();
            if (io != null)
                return true;
        }
        return false;
    }


}
