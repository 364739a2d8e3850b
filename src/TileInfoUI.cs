/*
 * Tile info popup. UpdateForNewCell writes a description and a fertility tint for a newly selected
 * cell, restarts the window at zero scale and may play a selection sound. UpdateInternal keeps the
 * popup above the selected cell and sets up a chop or cancel button from the job list, and
 * ClickedChop acts on the job found there.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TileInfoUI : UIWindowBase
{
    public TextMeshProUGUI infoTextUI;
    public GameObject ChopButton;
    public Image tile;
    public Color VeryFertileColor;
    public Color FertileColor;
    public Color BarrenColor;

    public Assets.Code.Jobs.ClearCutterJob clearCutter = null;
    // Use this for initialization
    public override void StartInternal()
    {
        base.StartInternal();
    }

    public void UpdateForNewCell(Cell cell)
    {
        // These checks run in order and a later match overwrites the text: trees override the
        // resource text, and a None-type cell gets its fertility text below even when it has
        // trees. A type that none of them match leaves the previous cell's text in place.
        if (cell.Type == ResourceType.Stone)
        {
            infoTextUI.text = ("石矿可用于采集");
        }
        if (cell.Type == ResourceType.IronDeposit)
        {
            infoTextUI.text = ("铁矿可用于采集");
        }
        if (cell.Type == ResourceType.UnusableStone)
        {
            infoTextUI.text = ("无用的石头");
        }
        if (cell.Type == ResourceType.Water)
        {
            infoTextUI.text = ("水源");
        }
        if (cell.TreeAmount > 0)
        {
            infoTextUI.text = ("森林");
        }

        // fertile values 2 and 1 get their own tints; 0 or any other value counts as barren.
        if (cell.fertile == 2)
        {
            tile.color = VeryFertileColor;
        }
        else if (cell.fertile == 1)
        {
            tile.color = FertileColor;
        }
        else
        {
            tile.color = BarrenColor;
        }

        if (cell.Type == ResourceType.None)
        {
            if (cell.fertile == 2)
            {
                infoTextUI.text = ("非常肥沃的土地");
            }
            else if (cell.fertile == 1)
            {
                infoTextUI.text = ("沃土");
            }
            else
            {
                infoTextUI.text = ("荒原");
            }
        }

        // Resets the inherited time and collapses the window to zero scale for each newly selected
        // cell.
        time = 0;
        rectT.localScale = Vector3.zero;

        //play a select sound
        if (cell.TopMostStructure == null && GameUI.inst.CursorObj == null)
        {
            // Sounds play only for an empty tile while nothing is held on the cursor. The checks
            // are independent, so a None-type cell with trees plays both the tree and the grass
            // sound.
            if (cell.Type == ResourceType.Stone || cell.Type == ResourceType.UnusableStone || cell.Type == ResourceType.IronDeposit)
            {
                SfxSystem.inst.PlayFromBank("TileSelectStone", cell.Position);
            }
            if (cell.Type == ResourceType.Water)
            {
                SfxSystem.inst.PlayFromBank("TileSelectWater", cell.Position);
            }
            if (cell.TreeAmount > 0)
            {
                SfxSystem.inst.PlayFromBank("TileSelectTree", cell.Position);
            }
            if (cell.Type == ResourceType.None)
            {
                SfxSystem.inst.PlayFromBank("TileSelectGrass", cell.Position);
            }
        }
    }

    public override void UpdateInternal(float dt)
    {
        Cell cell = GameUI.inst.GetCellSelected();
        if (cell != null)
        {
            // A point one unit above the cell center is projected to screen space to anchor the
            // popup.
            Vector3 pos = cell.Center + new Vector3(0, 1.0f, 0);
            Vector2 screenPos = Mathff.WorldPosToScreen(pos, GameUI.inst.rectT);
            GetComponent<RectTransform>().anchoredPosition = screenPos;
        }
        else
        {
            // Returning here skips base.UpdateInternal while no cell is selected.
            SetVisible(false);
            return;
        }

        // make lumberjack button visible if there is a tree
        if (ChopButton)
        {
            // determine if a job exists already
            clearCutter = null;
            // The job list is scanned on every update, leaving clearCutter with the job for this
            // cell or null; ClickedChop then reads it.
            for (int i = 0; i < JobSystem.inst.jobs.Count; i++)
                if (JobSystem.inst.jobs[i] is Assets.Code.Jobs.ClearCutterJob)
                {
                    Assets.Code.Jobs.ClearCutterJob j = JobSystem.inst.jobs[i] as Assets.Code.Jobs.ClearCutterJob;
                    if (j.cellToChop == cell)
                    {
                        clearCutter = j;
                        break;
                    }
                }

            // A job already on this cell shows Cancel. Otherwise a new chop is offered only for a
            // tree cell that is not busy, while nothing is on the cursor and the player owns a
            // building with the unique name "keep".
            if (clearCutter != null)  
            {
                ChopButton.SetActive(true);
                // The label is read from child 1 of the button, which must carry a
                // TextMeshProUGUI.
                ChopButton.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "Cancel";
            }           
            else if (cell.TreeAmount > 0 && !cell.Busy && GameUI.inst.CursorObj == null && Player.inst.DoesAnyBuildingHaveUniqueName("keep"))
            {
                ChopButton.SetActive(true);
                ChopButton.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "砍";
            }
            else
            {
                ChopButton.SetActive(false);
            }
        }

        base.UpdateInternal(dt);
    }

    public void ClickedChop()
    {
        Cell cell = GameUI.inst.GetCellSelected();
        if (cell == null)
            return;

        // If the last update found no job, a new one is started for this cell; otherwise the
        // existing job is removed.
        if (clearCutter == null)
        {
            Assets.Code.Jobs.ClearCutterJob job = new Assets.Code.Jobs.ClearCutterJob(cell);
            JobSystem.inst.AddNewJob(job);
            job.StartChoppingAt(cell);
        }
        else
        {
            JobSystem.inst.RemoveJob(clearCutter);
        }


        SfxSystem.inst.PlayFromBank("ui_buttonclick", cell.Position);
        SetVisible(false);
    }
}
