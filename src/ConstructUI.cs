/*
 * Floating panel that follows the selected cell's building while it is under construction, showing
 * construction progress, worker counts, remaining stone and wood, and a trash button. Init must
 * run before the panel is used, because it wires up the trash button and caches the positions used
 * to lay out the remaining-resource groups. Each UpdateInternal reads the selected cell from
 * GameUI, prefers its top structure over its sub-structure, refreshes the fields while the
 * building is unbuilt, and moves the panel over the building on screen. Trash uses the same cell
 * lookup to demolish that building, shakes the camera according to the building's size, and hides
 * the panel.
 */
using Assets.Code;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
public class ConstructUI : UIWindowBase {
    public GameObject progressBar;
    public TextMeshProUGUI infoTextUI;
    public TextMeshProUGUI buildingTitle;
    public GameObject trashUI;
    private Building building = null;

    public GameObject stoneRemainingGroup, woodRemainingGroup;
    public TMPro.TextMeshProUGUI stoneRemaining, woodRemaining;
    public TMPro.TextMeshProUGUI remainingTitle;

    /// <summary>
    /// Init caches these from the editor layout: left is the stone group's starting spot, right is
    /// the wood group's starting spot, and center is the midpoint between them.
    /// </summary>
    private Vector3 remainingDisplayLeft, remainingDisplayRight, remainingDisplayCenter;
    public override void StartInternal()
    {
        base.StartInternal();
    }

    public void Init() {
        GetTrashButton().onClick.AddListener(() => Trash());

        remainingDisplayLeft = stoneRemainingGroup.GetComponent<RectTransform>().localPosition;
        remainingDisplayRight = woodRemainingGroup.GetComponent<RectTransform>().localPosition;
        // A lone remaining group is placed at the midpoint, so left (-50,0,0) and right (50,0,0)
        // give a center of (0,0,0).
        remainingDisplayCenter = Vector3.Lerp(remainingDisplayLeft, remainingDisplayRight, 0.5f);
    }

    public void Shutdown()
    {
        Destroy(gameObject);
    }

    public void SetWorkerCounts(int workers, int maxWorkers) {
        infoTextUI.SetText("{0} / {1}", workers, maxWorkers);
    }

    /// <summary>
    /// Reads and writes the progress bar Slider value directly, so its range is whatever range the
    /// Slider is set to.
    /// </summary>
    public float percent
    {
        get
        {
            float value = progressBar.GetComponent<Slider>().value;
            return value;
        }
        set
        {
            progressBar.GetComponent<Slider>().value = value;
        }
    }

    public Button GetTrashButton() {
        Button val = trashUI.GetComponent<Button>();
        return val;
    }

    public override void UpdateInternal(float dt) {
        base.UpdateInternal(dt);
        // With no selected cell the panel is hidden; a selected cell with no building leaves
        // visibility as it is and skips the update.
        Cell cell = GameUI.inst.GetCellSelected();
        if (cell == null)
        {
            SetVisible(false);
        }
        else {
            building = cell.TopStructure;
            if (building == null)
            {
                building = cell.TopSubStructure;
            }

            // Nothing is refreshed or moved while GameUI.inst.CursorObj is set.
            if (building != null && GameUI.inst.CursorObj == null) {

                if (!building.IsBuilt())
                {
                    percent = building.constructionProgress;
                    SetWorkerCounts(building.GetWorkersAllocated(), building.BuildAllowedWorkers);
                    buildingTitle.text = building.FriendlyName;

                    // The uncollected stone and wood amounts drive both the displayed counts and
                    // the layout chosen below.
                    ResourceAmount remain = building.ResourcesNotCollected();
                    int stoneLeft = remain.Get(FreeResourceType.Stone);
                    int woodLeft = remain.Get(FreeResourceType.Tree);
                    stoneRemaining.text = "" + stoneLeft;
                    woodRemaining.text = "" + woodLeft;

                    string title = "Waiting for...";

                    // When both resources are still needed, the groups take the cached side
                    // positions; when only one is needed, that group moves to the center; when
                    // neither is needed, the title becomes Finishing up....
                    if (stoneLeft > 0 && woodLeft > 0)
                    {
                        woodRemainingGroup.GetComponent<RectTransform>().localPosition = remainingDisplayLeft;
                        stoneRemainingGroup.GetComponent<RectTransform>().localPosition = remainingDisplayRight;
                    }
                    else if (stoneLeft > 0) {
                        stoneRemainingGroup.GetComponent<RectTransform>().localPosition = remainingDisplayCenter;
                            
                    }
                    else if (woodLeft > 0) {
                        woodRemainingGroup.GetComponent<RectTransform>().localPosition = remainingDisplayCenter;
                    } else
                    {
                        title = "Finishing up...";
                    }

                    // A group with nothing left is hidden, so a centered group appears on its own.
                    stoneRemainingGroup.SetActive(stoneLeft > 0);
                    woodRemainingGroup.SetActive(woodLeft > 0);

                    remainingTitle.text = title;
                }

                // A building whose UniqueName is keep never shows the deconstruct button.
                bool showDeconstruct = building.UniqueName != "keep";

                // SetActive is called only when the desired state differs from the current one,
                // not on every frame.
                if (GetTrashButton().gameObject.activeSelf != showDeconstruct)
                {
                    GetTrashButton().gameObject.SetActive(showDeconstruct);
                }

                //now move the visible ui around
                Vector3 pos = building.transform.position + new Vector3(building.size.x * 0.5f, 1 + building.size.y * 0.5f, building.size.z * 0.5f);
                // The anchor is the centre of the building's footprint, one unit above half its
                // height, converted into GameUI.inst.rectT's space.
                Vector2 anchoredPos = Mathff.WorldPosToScreen(pos, GameUI.inst.rectT);
                GetComponent<RectTransform>().anchoredPosition = anchoredPos;
            }
        }
    }

    void Trash() {
        Cell cell = GameUI.inst.GetCellSelected();
        if (cell == null)
        {
            return;
        }
        Building b = cell.TopStructure;
        if (b == null)
        {
            b = cell.TopSubStructure;
        }

        if (cell != null && b != null)
        {
            // The size is read before DemolishBuilding and used after it for the shake.
            Vector3 size = b.size;
            World.inst.DemolishBuilding(b);
            // Shake strength grows with the square of the width and has a floor of 2, so size.x 1
            // gives max(2, 0.75) = 2 and size.x 3 gives 6.75, applied downward.
            Cam.inst.Shake(new Vector3(0, -1 * Mathf.Max(2, (size.x * size.x * 0.75f)), 0));
            SfxSystem.inst.PlayFromBank("buildingcollapse", b.Center());
            SetVisible(false);

            // Lets GameUI refresh the visibility of the selected-cell UI once the building is
            // gone.
            GameUI.inst.UpdateVisibilityForSelectedCellUI();
        }
    }
}
