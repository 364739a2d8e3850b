/*
 * Floating panel for the building on the selected cell. Init caches the text fields and wires the
 * door, custom and trash buttons, so it must run before any frame update. Every frame,
 * UpdateInternal reads the selection again, pins the panel above the building and lets any
 * IWorkerUIDisplay on it choose which controls show. With no cell selected, the panel hides
 * itself.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using Steamworks;

public class WorkerUI : UIWindowBase
{
    public GameObject workerUI;
    public GameObject doorUI;
    public GameObject customButton;
    public TextMeshProUGUI customButtonTitle;
    public TextMeshProUGUI customButtonText;
    public Image customButtonImage;

    TextMeshProUGUI infoTextUI;
    TextMeshProUGUI desc;
    TextMeshProUGUI personDesc;
    
    Building building = null;

    public void Init()
    {
        // Takes the DoorControl state after the click, copies it to the building and floats "Open"
        // or "Closed" at the building's center. Nothing happens before a building has been found.
        doorUI.GetComponent<Button>().onClick.AddListener(() => {
            if (building)
            {
                building.Open = GetComponent<DoorControl>().IsOpen();
                Assets.ResourceTextStackManager.inst.ShowText(this, building.Center(), building.Open ? "Open" : "Closed");
            }
        });

        // Each child is found by name under workerUI, so renaming one breaks Init.
        infoTextUI = workerUI.transform.Find("Count").gameObject.GetComponent<TextMeshProUGUI>();
        desc = workerUI.transform.Find("Desc").GetComponent<TextMeshProUGUI>();
        personDesc = workerUI.transform.Find("PersonDesc").GetComponent<TextMeshProUGUI>();
        

        customButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            CustomButtonClicked();
        });

        GetTrashButton().onClick.AddListener(() =>
        {
            Trash();
        });

     
        ResetAll();
    }

    /// <summary>
    /// Passes the click on to the building's IWorkerUIDisplay, or does nothing if the building has
    /// none.
    /// </summary>
    void CustomButtonClicked()
    {
        var script = building.GetComponent<IWorkerUIDisplay>();

        if (script != null)
        {
            script.CustomButtonClicked();
        }
    }


    public Button GetTrashButton()
    {
        // The child is searched by name on every call, including twice per frame in
        // UpdateInternal.
        Button btn = workerUI.transform.FindChild("垃圾").GetComponent<Button>();
        return btn;
    }

    public void Shutdown()
    {
        Destroy(workerUI);
    }

    public void SetWorkerCounts(int workers, int maxWorkers) {

        // For example, 3 workers of 5 shows "3/5".
        infoTextUI.text = workers + "/" + maxWorkers; 
    }

    /// <summary>
    /// Hides the door control together with the window, so it does not linger after
    /// SetVisible(false).
    /// </summary>
    private void OnDisable()
    {
        GetComponent<DoorControl>().Hide();
    }

    void ResetAll() {
        infoTextUI.text = "";
        GetComponent<DoorControl>().Hide();
    }
     
    /// <summary>
    /// Only the description is refreshed here. A cell without a building keeps the previous text.
    /// </summary>
    public void UpdateForNewSelection()
    {
        Cell c = GameUI.inst.GetCellSelected();
        if (c == null)
        {
            return;
        }

        string text = "";

        building = c.TopStructure;
        if (building == null)
        {
            building = c.TopSubStructure;
        }

        if (building)
        {
            text = (building as Building).Description;
            desc.text = text;
        }
    }

    public override void UpdateInternal(float dt)
    {
        base.UpdateInternal(dt);

        Cell c = GameUI.inst.GetCellSelected();
        if (c == null)
        {
            // Deactivating the object stops Update, so this check runs no more until the window is
            // shown again.
            SetVisible(false);
            return;
        }

        building = c.TopStructure;
        if (building == null)
        {
            building = c.TopSubStructure;
        }

        // While the cursor holds an object, the panel keeps its last position and contents.
        if (building != null && GameUI.inst.CursorObj == null)
        {
            // The lift grows with camera distance. At distance 10 with building height 2: amt =
            // (10-3)/15 ≈ 0.47, and the lerp toward 1.5+1 = 2.5 gives about 1.17. At distance 3 or
            // less the lift is zero; from 18 up it is full.
            float dist = Cam.inst.dist - 3f;
            float amt = dist / 15f;
            amt = Mathf.Clamp01(amt);
     
            float adjustY = Mathf.Lerp(0, 1.5f+(building.size.y*0.5f), amt);
            Vector3 pos = building.transform.position + new Vector3(building.size.x * 0.5f, adjustY, building.size.z * 0.5f);
            Vector2 screenpos = Mathff.WorldPosToScreen(pos, GameUI.inst.rectT);
            GetComponent<RectTransform>().anchoredPosition = screenpos;
          
            // Without an IWorkerUIDisplay, the trash and door controls show and the custom button
            // stays hidden.
            bool showTrash = true;

            bool showDoor = true;

            bool showButton = false;

            IWorkerUIDisplay script = building.GetComponent<IWorkerUIDisplay>(); 
            
            if (script != null)
            {
                showTrash = script.ShowDemolish();
                showDoor = script.ShowOpenClose();

                customButtonTitle.text = script.CustomButtonTitle();
                customButtonText.text = script.CustomButtonText();
                customButtonImage.sprite = script.CustomButtonImage();
                customButtonImage.gameObject.SetActive(customButtonImage.sprite != null);

                showButton = script.ShowCustomButton();
            }

            if (!showDoor)
            {
                // When the door is hidden, the count stays blank unless a home sets residents
                // below. When the door shows, its branch overwrites any resident count with worker
                // counts.
                infoTextUI.text = "";
            }
            
            Home home = building.GetComponent<Home>();
            Road road = building.GetComponent<Road>();

            bool isKeep = building.UniqueName == "keep";
            bool isBomb = building.UniqueName == "rubble";

            // Label is reset every frame, then special-cased by UniqueName or component.
            personDesc.text = "工人:";
            if (isKeep) {
                personDesc.text = "";
            }
            else if (home)
            {
                SetWorkerCounts(home.Residents.Count, home.MaxResidents);
                personDesc.text = "居民：";
            }
            else if (isBomb) { 
                personDesc.text = "必须摧毁";
            }
            else if (road) {
                personDesc.text = "能够快速穿行";
            }

            if (showDoor)
            {
                GetComponent<DoorControl>().SetOpen(building.Open, true);
                SetWorkerCounts(building.GetWorkersAllocated(), building.WorkersForFullYield);
                GetComponent<DoorControl>().Show();
            }
            else
            {
                GetComponent<DoorControl>().Hide();
            }

            // SetActive is called only when the state changes.
            if (customButton.activeSelf != showButton) {
                customButton.SetActive(showButton);
            }
            
            if (GetTrashButton().gameObject.activeSelf != showTrash) {
                GetTrashButton().gameObject.SetActive(showTrash);
            }
        }
    }

    void Trash()
    {
        // Uses the current selection rather than the cached building.
        Cell c = GameUI.inst.GetCellSelected();
        if (c == null)
        {
            return;
        } 
        
        Building b = c.TopStructure;
        if (b == null)
        {
            b = c.TopSubStructure;
        }

        if (c!=null && b!=null)
        {
            var size = b.size;
            World.inst.DemolishBuilding(b);

            // Size 4 gives 4*4*0.75 = 12. Size 1 gives 0.75, which the floor raises to 2.
            var shakeSize = Mathf.Max(2, size.x * size.x * 0.75f);
            Cam.inst.Shake(new UnityEngine.Vector3(0, -1f * shakeSize, 0));
            SfxSystem.inst.PlayFromBank("buildingcollapse", b.Center());

            // Refreshes the selected-cell UI now that the structure is gone.
            GameUI.inst.UpdateVisibilityForSelectedCellUI();
        }
    }
}
