/*
 * Handles selecting cells and placing buildings in the game scene, and shows or hides the detail
 * panels that go with them. Clicks are ray-cast onto the y=0 ground plane and snapped to a Cell.
 * SelectCell stores that cell as lastCell and refreshes the panels. UpdateSelector only raises a
 * dirty flag, which UpdateCellSelector clears and applies at the end of each Update. OnBuild pays
 * the cost, spawns a copy of the chosen building as CursorObj and picks a select mode. Each frame,
 * Update checks that copy's validity and places it on left release or refunds it on right release.
 * After a placement, lastBuildInfo and waitToPlace_LastPlacedCell let the same building be staged
 * again while the player can still afford it.
 */
using DG.Tweening;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using Assets.Code.Interface;

public class GameUI : MonoBehaviour
{
    public Ads Ads;

    internal RectTransform rectT;

    public float dpi = 0;

    public GameObject FootprintPrefab;

    private BoundsChecker boundsChecker;

    public GameObject CellSelectorPrefab;
    public GameObject CellHighlighterPrefab;
    public GameObject ShareUI;
    public GameObject RecordUI;
    public Text LoadSaveTitle;

	public Canvas worldCanvas;
    public Camera WorldCamera;
    public Camera UICamera;

    /// <summary>
    /// Set by UpdateSelector and cleared by UpdateCellSelector, so any number of selection changes
    /// in one frame reshape the selector only once.
    /// </summary>
    private bool selectorDirty = false;
    private GameObject Footprint;
    private GameObject CellSelector;
    private GameObject CellHighlighter;
    public Building CursorObj;
    public ResourceText ResourceText;

	public GameObject tutorialSwipeHand;

    public AnimationCurve scaleInCurve;

    public WorkerUI workerUI;
    public KeepUI keepUI;
    public OutputUI outputUI;
    public ResourceFilterUI resourceFilterUI;
    public ConstructUI constructUI;
    public TileInfoUI tileInfoUI;
    public ResourceUI resourceUI;
    public PersonUI personUI;

    internal AudioSource cellSelectorSpeaker;
    internal AudioSource uiSpeaker;

	/// <summary>
	/// Holds RoadSelectMode while a path-category building is being placed and DefaultSelectMode
	/// otherwise. Awake, Reset and each successful OnBuild reassign it.
	/// </summary>
	internal SelectMode CurrSelectMode;
	internal RoadSelectMode RoadSelectMode = new RoadSelectMode();
	private DefaultSelectMode DefaultSelectMode = new DefaultSelectMode();

	/// <summary>
	/// Counts unscaled seconds since a non-silent OnBuild set it to zero. Update only accepts a
	/// placement once it passes 0.5. A silent restage leaves it running, so a restaged copy can be
	/// placed at once.
	/// </summary>
	private float BuildingPlacementFromMenuSafetyDelay;

	public static GameUI inst;

    private void Awake()
    {
        inst = this;

        // The footprint and its BoundsChecker are created in Awake because SetCursorObject and
        // Update use them as soon as any OnBuild runs.
        Footprint = Instantiate(FootprintPrefab) as GameObject;
        boundsChecker = Footprint.transform.GetChild(0).GetComponent<BoundsChecker>();
		CurrSelectMode = this.DefaultSelectMode;
    }

    void Start()
    {
        CellHighlighter = Instantiate(CellHighlighterPrefab) as GameObject;
        CellSelector = Instantiate(CellSelectorPrefab) as GameObject;
        cellSelectorSpeaker = CellSelector.transform.GetComponentInChildren<AudioSource>();
        uiSpeaker = GetComponent<AudioSource>();

        rectT = GetComponent<RectTransform>();

        // Screen.dpi reports 0 when the device cannot tell, so 72 is used instead.
        dpi = Screen.dpi != 0 ? Screen.dpi : 72;

        workerUI.Init();
        constructUI.Init();

        Ads = GetComponent<Ads>();

        // Runs after the selector objects exist, because Reset deactivates CellSelector when it is
        // set.
        Reset();
        Screen.orientation = ScreenOrientation.LandscapeLeft;
    }

    public void Reset()
    {
	    LeftMouseDownWithCursorObj = false;
	    lastBuildInfo = null;
        lastCell = null;
	    lastBuilding = null;
        if (CellSelector) CellSelector.SetActive(false);
        if (Footprint) Footprint.SetActive(false);
        if (workerUI) workerUI.SetVisible(false);
        if (keepUI) keepUI.gameObject.SetActive(false);
        if (outputUI) outputUI.gameObject.SetActive(false);
        if (constructUI) constructUI.gameObject.SetActive(false);
	    if (personUI) personUI.gameObject.SetActive(false);
        if (resourceFilterUI) resourceFilterUI.gameObject.SetActive(false);
        AdvisorUI.Hide();
	    BuildingIssueButton.inst.Reset();
        // Destroys a building still held on the cursor without giving back its gold.
        if (CursorObj) AbortCursorObjPlacement(false);
		CurrSelectMode.AbortPlacement();

		CurrSelectMode = this.DefaultSelectMode;
    }

    public bool PointerOverUI()
    {
        // The parameterless call checks only the mouse pointer, so each active touch is also
        // tested by its fingerId and any hit makes the result true.
        bool retVal = EventSystem.current.IsPointerOverGameObject();
        if (Input.touchSupported)
        {
            for (int i = 0; i < Input.touchCount; ++i)
                retVal |= EventSystem.current.IsPointerOverGameObject(Input.GetTouch(i).fingerId);
        }
        return retVal;
    }

    public bool WasEventConsumed()
    {
	    // && binds tighter than ||, so the event counts as consumed when the pointer is over UI,
	    // or when a cursor object exists and the press began on it.
	    return PointerOverUI() || CursorObj != null && CurrSelectMode.downOnCursorObj;
    }

    public void Click(Vector3 mousePosition)
    {
        Ray ray = Camera.main.ScreenPointToRay(mousePosition);
        Plane surfacePlane = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));

        float dist;
        // The distance to the ground plane also limits the physics ray below, so only colliders in
        // front of the ground hit are found.
        surfacePlane.Raycast(ray, out dist);

        Vector3 gridPoint = ray.GetPoint(dist);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, dist))
        {
			if (hit.collider.GetComponent<Dragon>() != null)
			{
				hit.collider.GetComponent<Dragon>().Roar();
				return;
			}
			// Using the hit collider's bounds centre means clicking the side of a tall object
			// selects its cell, not the ground cell behind it.
			gridPoint = hit.collider.bounds.center;
        }

        Vector3 gridSnappedPoint = World.inst.SnapToGrid2D(gridPoint);
        Cell cell = World.inst.GetCellData(gridSnappedPoint);
        if (cell != null)
        {
            World.inst.ClickCell(cell);
            SelectCell(cell);
        }
    }

    /// <summary>
    /// Expects CursorObj and lastBuildInfo to have been set by the OnBuild that created the cursor
    /// object. The select mode decides whether the placement counts. A Keep also starts year 1 and
    /// creates the first workers.
    /// </summary>
    public void AcceptCursorObjPlacement()
    {
        if (CurrSelectMode.AcceptPlacement(CursorObj))
        {
            if (CursorObj.GetComponent<Keep>())
            {
                Player.inst.CurrYear = 1;
				KingdomLog.TryLog("year", "- Year " + Player.inst.CurrYear + "  -", KingdomLog.LogStatus.Neutral);
                Player.inst.SetupInitialWorkers(CursorObj.GetComponent<Keep>());
            }

            workerUI.UpdateForNewSelection();
            outputUI.UpdateForNewSelection();
            resourceFilterUI.UpdateForNewSelection();

        }

        // The position is saved before the cursor is cleared, because a silent restage in OnBuild
        // moves the new copy here.
        lastBuildingsPlacementPosition = CursorObj.transform.position;
        SetCursorObject(null);

		bool canPlaceAgain = CanPlaceAgain();
        
		// Castle blocks restage straight away at the same spot. Other buildings wait until
		// UpdateCellSelector sees the pointer leave the cell they were placed on.
		if(lastBuildInfo.buildingObject.GetComponent<Building>().UniqueName == "castleblock")
		{
		    if (canPlaceAgain) StageLastBuiltBuilding();
		}
		else
		{ 
		    if (canPlaceAgain) waitToPlace_LastPlacedCell = GetCellSelected();
		}
		
		if (!canPlaceAgain) TerrainGen.inst.ShowTerritory(false);

	    LeftMouseDownWithCursorObj = false;

	    UpdateSelector();
    }

	private Cell waitToPlace_LastPlacedCell = null;
	private Vector3 lastBuildingsPlacementPosition = new Vector3();

	public bool WaitingToPlaceAgain() { return waitToPlace_LastPlacedCell != null; }
	public bool CanPlaceAgain()
	{
		// Allows another copy only when a building was chosen before, the player's resources meet
		// its Cost, and it is not the keep.
		return lastBuildInfo != null && Player.inst.Resources >= lastBuildInfo.buildingObject.GetComponent<Building>().Cost && lastBuildInfo.buildingObject.GetComponent<Building>().UniqueName != "keep";
	}

    public void StageLastBuiltBuilding()
    {
	    waitToPlace_LastPlacedCell = null;
		// Silent mode skips the pick sound and the safety-delay reset, and puts the copy at
		// lastBuildingsPlacementPosition.
		OnBuild(lastBuildInfo, true);
    }

    public void CancelWaitToPlace()
    {
        waitToPlace_LastPlacedCell = null;
        TerrainGen.inst.ShowTerritory(false);
    }

    public Cell GetCellSelected()
    {
        return lastCell;
    }

    private Cell lastCell = null;
    private Building lastBuilding = null;
    public void UpdateSelector()
    {
		selectorDirty = true;
	}

    public void SelectCell( Cell cell, bool silent = false)
    {
        UpdateSelector();

		if (cell != null)
		{
			//If the cell has a road on it, select the road instead
			if (cell.OccupyingStructure.Count > 0)
			{
				// When the bottom structure reports a different cell, the call repeats on that
				// cell. The recursion stops once both cells match, so every cell of one structure
				// resolves to the same lastCell.
				var cellC = cell.BottomStructure.GetCell(); //If this isn't the top structure, this can cause some weirdness.  Just be careful.
				if (cell != cellC) {
					SelectCell(cellC);
					return;
				}
			}

            if (CursorObj)
            {
                CursorObj.SendMessage("OnSelectionChanged", SendMessageOptions.DontRequireReceiver);
            }

            CellSelector.SetActive(true);

            // Selecting the current cell again only reactivates the selector and marks it dirty.
            // The panels, sounds and overlay refresh only when the cell changes.
            bool cellChanged = lastCell != cell;
            lastCell = cell;
            
			if (cellChanged)
			{
				//Update UI only if cell Changed

				workerUI.UpdateForNewSelection();
			    tileInfoUI.UpdateForNewCell(cell);
				outputUI.UpdateForNewSelection();
				resourceFilterUI.UpdateForNewSelection();

				bool showingOverlay = false;


				Building topStructure = cell.TopStructure != null ? cell.TopStructure : cell.TopSubStructure;
				
				// Both the previously selected building and the new one get OnSelectionChanged, so
				// each can update its own selected look. lastBuilding is replaced afterwards.
				if (lastBuilding) lastBuilding.SendMessage("OnSelectionChanged", SendMessageOptions.DontRequireReceiver);
				if (topStructure)
				{
					topStructure.SendMessage("OnSelectionChanged", SendMessageOptions.DontRequireReceiver);

					if (CursorObj == null && topStructure.SelectionSounds.Length > 0)
					{
						// The integer Random.Range excludes its upper bound, so index runs from 0
						// to Length-1.
						int index = UnityEngine.Random.Range(0, topStructure.SelectionSounds.Length);
						string audioToPlay = topStructure.SelectionSounds[index];
						SfxSystem.inst.PlayFromBank(audioToPlay, topStructure.Center());
					}
					
					if (cell.TopStructure)
					{
						IOverlayUser drawOverlay = cell.TopStructure.GetComponent<IOverlayUser>();
						if (drawOverlay != null)
						{
							if (drawOverlay.OverlayWhenSelected)
							{
								drawOverlay.DrawOverlay();
								showingOverlay = true;
							}
						}
					}
				}
				
				lastBuilding = topStructure;

				// While a building is being placed, the territory overlay is kept. Otherwise the
				// overlay is cleared unless the selected building drew its own.
				if (CursorObj == null && !showingOverlay)
				{
					TerrainGen.inst.ClearOverlay();
				}

				UpdateVisibilityForSelectedCellUI();

				//Update Shader Cursor
				var cpos = new Vector4(CellSelector.transform.position.x, CellSelector.transform.position.z, 0, 0);
				TerrainGen.inst.UpdateCursorPosition(cpos);
			}
		}
        else
        {
            CellSelector.SetActive(false);

            lastCell = null;
			TerrainGen.inst.ClearOverlay();
			UpdateVisibilityForSelectedCellUI();
        }

        BuildUI.inst.SetVisible(false);
    }

    public void AbortCursorObjPlacement(bool refund = true)
    {
        // Only the gold part of the cost is added back, even when the cost has other resources.
        if (refund) Player.inst.Resources.Add(FreeResourceType.Gold, CursorObj.Cost.Get(FreeResourceType.Gold));

		CurrSelectMode.AbortPlacement();

		TerrainGen.inst.ClearOverlay();
		if (CursorObj) Destroy(CursorObj.gameObject);
        SetCursorObject(null);
        UpdateSelector();
    }

	internal void RotateCursorObjPlacement()
	{
		if (CursorObj)
		{
			// Child 0 is the rotating pivot, and the root keeps its grid position. A square
			// building turns around the middle of its size, e.g. size 2x2 turns around
			// position+(1,0,1). Any other turns around the middle of its first cell.
			Transform pivot = CursorObj.transform.GetChild(0);
			if (pivot)
			{
				if (CursorObj.IsSquare())
				{
					pivot.RotateAround(CursorObj.transform.position + new Vector3(CursorObj.size.x / 2f, 0, CursorObj.size.z / 2f), new Vector3(0, 1, 0), 90f);
				}
				else
					pivot.RotateAround(CursorObj.transform.position + new Vector3(.5f, 0, .5f), new Vector3(0, 1, 0), 90f);
			}
		}

		UpdateSelector();
	}

    public Vector3 GridPointerIntersection()
    {
        // Same ground-plane projection as Click, but uses PointingSystem's ray and skips the
        // physics raycast.
        Ray ray = PointingSystem.inst.GetRay();
        Plane surfacePlane = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));

        float dist;
        surfacePlane.Raycast(ray, out dist);

        Vector3 gridPoint = ray.GetPoint(dist);
        gridPoint = World.inst.SnapToGrid2D(gridPoint);

        return gridPoint;
    }

	/// <summary>
	/// Returns true when the press was handled. Each worker is tested as a sphere of radius 0.2.
	/// The first hit opens the person panel, hides the other panels and stops. With no hit, the
	/// press goes to the current select mode.
	/// </summary>
	public bool TryHandleLeftMouseDown()
	{
		personUI.SetVisible(false);

		Ray ray = PointingSystem.inst.GetRay();

		//Check if we clicked on a Person
		for (int i = 0; i < Player.inst.Workers.Count; ++i)
		{
			DebugEx.DrawSphere(Player.inst.Workers[i].transform.position, .2f, Color.white, 16, 1);
			if (Mathff.RaySphereIntersect(ray, Player.inst.Workers[i].transform.position, .2f))
			{
				personUI.SetSelectedPerson(Player.inst.Workers[i]);
                personUI.SetVisible(true);
                workerUI.SetVisible(false);
                constructUI.SetVisible(false);
                outputUI.gameObject.SetActive(false);
                resourceFilterUI.gameObject.SetActive(false);
			    tileInfoUI.SetVisible(false);
		    	return true;
			}
		}

		personUI.SetSelectedPerson(null);

		//Pass it to the current Select Mode
		return CurrSelectMode.TryHandleLeftMouseDown();
	}

	private Tooltip toolTip;

	private void UpdateTooltips()
	{
		if (toolTip == null)
		{
			// Found by name the first time it is needed and cached after that.
			toolTip = GameObject.Find("Tooltip").GetComponent<Tooltip>();
		}

		Vector3 mousePos = Input.mousePosition;
		// A squared move under 1 means the mouse moved less than one pixel, so the still time
		// grows. Any larger move resets it.
		if ((mousePos - lastMousePos).sqrMagnitude < 1f)
		{
			timeStill += Time.unscaledDeltaTime;
		}
		else
		{
			timeStill = 0;
		}
		lastMousePos = mousePos;

		// Setting z to the canvas plane distance places the world point on the canvas, where the
		// tooltip is drawn.
		mousePos.z = GetComponent<Canvas>().planeDistance; //Your distance here.
		Vector3 worldCoordinates = GetComponent<Canvas>().worldCamera.ScreenToWorldPoint(mousePos);

		bool showTip = timeStill > .01f;

		//Find the closest tip that we are hovering over
		TooltipHook hoverTip = null;
		for (int i = 0; i < TooltipHook.hooks.Count; ++i)
		{
			// When several hooks report isOver, the last one in list order wins.
			if (TooltipHook.hooks[i].isOver)
			{
				hoverTip = TooltipHook.hooks[i];
			}
		}

		if (hoverTip)
		{
			//Show 
			toolTip.rt.position = worldCoordinates;
			toolTip.tipText.text = hoverTip.toolTipText;

			toolTip.gameObject.SetActive(true);
		}
		else
		{
			toolTip.gameObject.SetActive(false);
		}
	}

	private Vector3 lastMousePos;
	private float timeSinceDown = 0;
	private float timeStill = 0;

	[HideInInspector]
	public float FloatingBuildingSpeed = 3;
	
    /// <summary>
    /// Recorded by every OnBuild call, even those that fail for cost. CanPlaceAgain and the restage
    /// path read it.
    /// </summary>
    private BuildingCostUpdater lastBuildInfo = null;
    /// <summary>
    /// Runs in this order: tooltips, cursor placement, right-click deselect, then
    /// UpdateCellSelector. Dirty flags raised earlier in the frame are therefore applied in the
    /// same frame.
    /// </summary>
    void Update()
	{
		UpdateTooltips();

		if (!BuildUI.inst.Visible) BuildInfoFloating.inst.HideInstant();

        if (CursorObj)
        {
            Vector3 lastPos = CursorObj.transform.position;
			CurrSelectMode.Update();
		    		
            // Validity is checked after the select mode has moved the cursor object, so it
            // reflects this frame's position.
            boundsChecker.UpdateValidity();
            CursorObj.SetValid(boundsChecker.IsValid());

			if (Input.GetMouseButtonDown(0))
			{
				// The press must happen while the cursor object exists. OnBuild clears this flag,
				// so releasing the click that picked the building from the menu does not place it.
				LeftMouseDownWithCursorObj = true;
			}

			BuildingPlacementFromMenuSafetyDelay += Time.unscaledDeltaTime;
			// Placement waits while the select mode reports Moving and until 0.5 s after a menu
			// pick. An invalid spot pulses the territory instead of placing.
			if (Input.GetMouseButtonUp(0) && LeftMouseDownWithCursorObj && !CurrSelectMode.Moving() && BuildingPlacementFromMenuSafetyDelay > .5f)
			{
				if (boundsChecker.IsValid())
				{
					AcceptCursorObjPlacement();
				}
				else
				{
					TerrainGen.inst.PulseTerritory();
				}
			}
			if (Input.GetMouseButtonUp(1))
			{
				// The same right release also reaches the deselect block below in this frame.
				AbortCursorObjPlacement();
			}

			if (Input.GetKeyDown(KeyCode.R) || Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) > .01f)
			{
				RotateCursorObjPlacement();
			}
        }
        else if (WaitingToPlaceAgain() && !CanPlaceAgain())
        {
            CancelWaitToPlace();
        }

        if (Input.GetMouseButtonUp(1))
        {
            CancelWaitToPlace();
			SelectCell(null);

			selectorDirty = true;
        }

        UpdateCellSelector();
    }
	
    /// <summary>
    /// With a cursor object, or while personUI has a villager, nothing is shown. An unbuilt
    /// structure shows the construct panel. A built one shows the worker panel, plus output and
    /// filter panels when they ask for it. An empty cell shows tile info. With no selected cell,
    /// the panels are left as they are.
    /// </summary>
    public void UpdateVisibilityForSelectedCellUI()
	{
		Cell cell = GetCellSelected();
		if (cell != null)
		{
			Building selected = cell.TopStructure != null ? cell.TopStructure : cell.TopSubStructure;

			bool isMakingPerson = personUI.villager != null;
			bool shouldShowAnything = CursorObj == null && !isMakingPerson;
			bool shouldShowConstruct = selected != null && !selected.IsBuilt() && shouldShowAnything;
			bool shouldShowOtherUI = !shouldShowConstruct && selected != null && shouldShowAnything;
			bool shouldShowOutputUI = shouldShowOtherUI && outputUI.ShouldShow();
			bool shouldShowResourceFilterUI = shouldShowOtherUI && resourceFilterUI.ShouldShow();
			workerUI.SetVisible(shouldShowOtherUI);
			constructUI.SetVisible(shouldShowConstruct);
			outputUI.gameObject.SetActive(shouldShowOutputUI);
			resourceFilterUI.gameObject.SetActive(shouldShowResourceFilterUI);

			bool showTileInfoUI = selected == null && CursorObj == null && !isMakingPerson;
			tileInfoUI.SetVisible(showTileInfoUI);
		}
   }
    private void UpdateCellSelector()
    {
        if (selectorDirty)
        {
            selectorDirty = false;

            if (CursorObj != null)
            {
				// While placing, the selector is blue for a valid spot and red for an invalid one.
				// Otherwise it is white.
				CellSelector.GetComponent<CellSelector>().SetColor(boundsChecker.IsValid() ? new Color(.3f, .3f, 1.0f, 1) : new Color(1, 0, 0, 1));
				CellSelector.GetComponent<CellSelector>().SetOptions(.1f, 0, .25f, Ease.InQuart);
            }
            else
            {
                CellSelector.GetComponent<CellSelector>().SetColor(Color.white);
                CellSelector.GetComponent<CellSelector>().SetOptions(.1f, 0, .7f, Ease.InQuad); //we aren't going to shrink so.. 0 changes things who cares
            }

			if (GetCellSelected() != null)
			{
				// Shaped to the cursor object's bounds when one exists. Otherwise it uses the
				// cell's bottom structure, or a 1x1x1 box for a bare cell.
				var centerB = CursorObj != null ? CursorObj : GetCellSelected().BottomStructure;
				Vector3 center = centerB != null ? centerB.Center() : GetCellSelected().Center;
				CellSelector.GetComponent<CellSelector>().SetShape(center, centerB == null ? new Vector3(1, 1, 1) : centerB.GetBounds());
			}
		}

		// While a building is held, the highlighter is hidden but kept at the cursor plus half a
		// cell, so it lerps from there when shown again.
		if (CursorObj || EventSystem.current.IsPointerOverGameObject()) //hide the highlighter if we are hovering over the ui or holding a cursorobj
		{
            CellHighlighter.SetActive(false);
			if (CursorObj) CellHighlighter.transform.position = CursorObj.transform.position.xz() + new Vector3(.5f, 0, .5f);
        }
        else
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Plane surfacePlane = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));

			float dist;
			surfacePlane.Raycast(ray, out dist);
            Vector3 gridPoint = ray.GetPoint(dist);

            Cell cell = World.inst.GetCellData(gridPoint);

            // Hidden over the selected cell so it does not overlap the selector.
            if (cell == GetCellSelected())
                CellHighlighter.SetActive(false);
            else
                CellHighlighter.SetActive(true);

            if (cell != null)
            {
                var centerB = cell.BottomStructure;
			    Vector3 center = centerB != null ? centerB.Center() : cell.Center;
				// Lerp clamps its factor to 1. At 60 fps it covers about 0.67 of the remaining gap
				// each frame, and below 40 fps it snaps straight to the target.
				CellHighlighter.transform.position = Vector3.Lerp(CellHighlighter.transform.position, center, Time.unscaledDeltaTime * 40);
				CellHighlighter.GetComponent<CellHighlighter>().SetShape(CellHighlighter.transform.position, centerB == null ? new Vector3(1, 1, 1) : centerB.GetBounds());
			}

            // Runs only with no cursor object and the pointer off the UI. Moving to any other cell
            // stages the next copy, which chains placements.
            if (WaitingToPlaceAgain() && cell != waitToPlace_LastPlacedCell)
            {
                StageLastBuiltBuilding();
            }
        }
    }

    /// <summary>
    /// Turns only the pivot child to face a nearby feature, by building name. Quarries face
    /// adjacent stone with a -90° correction, and iron mines face iron deposits with -180°. Other
    /// names are left unchanged.
    /// </summary>
    public void RotateCursorObjAuto(Vector3 newPos)
    {
        if (CursorObj == null)
            return;

        if (CursorObj.UniqueName == "quarry")
        {
            int gx,gy;
            World.inst.ToGridCoord(newPos, out gx, out gy);
            Cell c = World.inst.GetCardinalAdjacentResource(gx, gy, ResourceType.Stone);
            if (c != null)
            {
                var offset = c.Position - newPos;
                CursorObj.transform.GetChild(0).transform.rotation = Quaternion.LookRotation(offset) * Quaternion.AngleAxis(-90, new Vector3(0, 1, 0));
            }
        }

        if (CursorObj.UniqueName == "ironmine")
        {
            int gx, gy;
            World.inst.ToGridCoord(newPos, out gx, out gy);
            Cell c = World.inst.GetCardinalAdjacentResource(gx, gy, ResourceType.IronDeposit);
            if (c != null)
            {
				var offset = c.Position - newPos;
                CursorObj.transform.GetChild(0).transform.rotation = Quaternion.LookRotation(offset) * Quaternion.AngleAxis(-180, new Vector3(0, 1, 0));
            }
        }

        if (CursorObj.UniqueName == "smallhouse")
        {
            int gx, gy;
			World.inst.ToGridCoord(newPos, out gx, out gy);

            //do any neighbors have a road?
            var neighbors = World.inst.GetNeighborCells(newPos);
            Cell found = null;
            for (int i = 0; i < neighbors.Length; ++i)
            {
                if (neighbors[i] != null && neighbors[i].StructureCompareCategory("path"))
                {
                    found = neighbors[i];
                    break;
                }
            }
            if (found != null)
            {
                //orient to point at the road, if not too far away
                var offset = found.Position - newPos;
                var mag = offset.xz().magnitude;
                // A neighbour one unit away passes, but a diagonal one at about 1.41 does not, so
                // houses face only straight-adjacent paths.
                if (mag < 1.3f)
                {
                    Quaternion rot = Quaternion.LookRotation(offset.xz());
                    CursorObj.transform.GetChild(0).rotation = rot;
                }
            }
        }
    }

    // UI

    public void ShowShare()
    {
        ShareUI.SetActive(true);
        ShareUI.GetComponent<AnimatedTimeline>().Open();
    }

    public void OnBuildClicked()
    {
        BuildUI.inst.SetVisible(true);
	    SfxSystem.inst.PlayFromBank("ui_openbuildmenu", Camera.main.transform.position);
    }

	public void OnShowBuildTabClicked(string tab)
	{
		BuildUI.inst.SetVisible(true);
		SfxSystem.inst.PlayFromBank("ui_openbuildmenu", Camera.main.transform.position);
		BuildUI.inst.SetTabActive(tab);
	}

    public void OnHideBuildClicked()
    {
        BuildUI.inst.SetVisible(false);
	    BuildInfoFloating.inst.Hide();
    }

	public void SetCursorObject(Building B)
	{
		CursorObj = B;
		if (B != null)
		{
			// Aggregate without a seed throws on an empty sequence, so the building needs at least
			// one MeshRenderer in its hierarchy.
			var boundsArray = CursorObj.GetComponentsInChildren<MeshRenderer>().Select(rend => rend.bounds);

			//Aggregate all the bounds in the hieararchy into one bounds corresponding to the cursor object
			Bounds bounds = boundsArray.Aggregate((C, D) =>
			{
				// Each step grows the next bounds to include the running result, giving the union
				// of all renderer bounds.
				D.Encapsulate(C);
				return D;
			});			
			
			// expand them a little bit to fit better
			bounds.Expand(0.2f);

			// Parented to the pivot so the footprint turns with the building. The world position
			// and scale are then set from the combined bounds. Expand(0.2) adds 0.2 to each size,
			// e.g. 2x3x2 becomes 2.2x3.2x2.2.
			Footprint.transform.SetParent(CursorObj.transform.GetChild(0).transform, false);
			Footprint.transform.position = new Vector3(bounds.center.x, 0, bounds.center.z);
			Footprint.transform.rotation = Quaternion.identity;
			var newScale = bounds.max - bounds.min;
			Footprint.transform.localScale = newScale;

			//Send Territory UV Data to the Shader
			TerrainGen.inst.UpdateTerritoryTexture(B.GetComponent<Road>() != null);

			// Territory is shown for every building except these names.
			if (B.UniqueName != "keep" && B.UniqueName != "castleblock" && B.UniqueName != "archer" && B.UniqueName != "ballista" && B.UniqueName != "gate" && B.UniqueName != "throneroom" )
				TerrainGen.inst.ShowTerritory(true);

			Footprint.SetActive(true);
		}
		else
		{
			Footprint.transform.SetParent(null);
			Footprint.SetActive(false);
		}

		// Resets validity on every call, so a new or cleared cursor starts as valid until the next
		// UpdateValidity.
		boundsChecker.SetValid(true);
	}

    public void OnCheckCost(BuildingCostUpdater buildInfo)
    {
        Building B = buildInfo.buildingObject.GetComponent<Building>();
        if (B != null && !buildInfo.Enabled)
        {
            // A disabled entry shows an on-screen shortage message and flashes the resources of
            // its cost in red.
            OnScreenLog.TryLog("noresources","缺少资源！", -1, 3);
            resourceUI.FlashResourcesUIRed(B.Cost);
            return;
        }
    }

    public void OnBuild(BuildingCostUpdater buildInfo, bool silent = false)
    {
        // Recorded before the early returns, so even a failed attempt becomes the building
        // CanPlaceAgain checks.
        lastBuildInfo = buildInfo;
	    LeftMouseDownWithCursorObj = false;

        if (CursorObj)
        {
            return;
        }
        Building B = buildInfo.buildingObject.GetComponent<Building>();
        if (B == null)
            return;

        if (!buildInfo.Enabled)
        {
            OnCheckCost(buildInfo);
            return;
        }
        else if (Player.inst.Resources.TrySubtract(B.Cost))
        {
            BuildInfoFloating.inst.HideInstant();
	        BuildUI.inst.SetVisible(false);

            Building Bprefab = Instantiate(B);
            Bprefab.Init();
            Bprefab.transform.parent = Player.inst.buildingContainer.transform;
            // The copy starts at the grid point under the pointer. A silent restage moves it again
            // below.
            Bprefab.transform.position = GridPointerIntersection();

            SetCursorObject(Bprefab);

			timeSinceDown = Time.unscaledTime;

	        if (B.CategoryName == "path")
	        {
				CurrSelectMode = this.RoadSelectMode;
	        }
	        else
	        {
				CurrSelectMode = this.DefaultSelectMode;
	        }
			// Marking the press as on the cursor object makes WasEventConsumed true from the first
			// frame.
			CurrSelectMode.downOnCursorObj = true;



		    if (!silent)
		    {
			    SfxSystem.inst.PlayFromBank("ui_pickbuilding", Camera.main.transform.position);

				//Delay the ability to place to allow the players finger/mouse to move a little 
			    BuildingPlacementFromMenuSafetyDelay = 0;
		    }
		    else
		    {
				Bprefab.transform.position = lastBuildingsPlacementPosition;
		    }
        }
    }

    private bool LeftMouseDownWithCursorObj = false;
}
