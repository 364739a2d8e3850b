/*
 * Drives one building button. Each frame it checks the player's resources against the building's
 * cost and against the prerequisite building, and greys the button out when either check fails.
 * Pointer down and drag both start placement through GameUI.OnBuild, and hovering fills
 * BuildInfoFloating with the building's description and cost. It also spins the preview model held
 * in child index 1.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class BuildingCostUpdater : MonoBehaviour {

	public TextMeshProUGUI titleText;
	public TextMeshProUGUI costText;
	public GameObject buildingObject;
	public Light highlight;
	public Building PreReq;

	private bool _enabled = true;
	/// <summary>
	/// Visuals change only on a transition. _enabled starts true, so the first false assignment
	/// dims the button and repeated assignments of the same value do nothing.
	/// </summary>
	internal bool Enabled{
		set {
			if (value == true  && _enabled == false) {
				highlight.enabled = true;
				GetComponent<Button>().interactable = true;
				titleText.color = Color.white; 
				costText.color = Color.white; 
			}

			if (value == false  && _enabled == true) {
				highlight.enabled = false;
				GetComponent<Button>().interactable = false;
				titleText.color = new Color (1, 1, 1, 0.7f); 
				costText.color = new Color (1, 1, 1, 0.7f); 
			}

			_enabled = value;
		}
		get { return _enabled; }
	}


	void Start () {
		// GetComponentInParent checks this object first, so the entries attach to the nearest
		// EventTrigger up the hierarchy.
		EventTrigger tabTrigger = GetComponentInParent<EventTrigger>();

		EventTrigger.Entry drag = new EventTrigger.Entry();
		drag.eventID = EventTriggerType.Drag;
		drag.callback.AddListener((eventData) => {OnDrag();});
		tabTrigger.triggers.Add(drag);

		EventTrigger.Entry pointerDown = new EventTrigger.Entry();
		pointerDown.eventID = EventTriggerType.PointerDown;
		pointerDown.callback.AddListener((eventData) => {OnPointerDown();});
		tabTrigger.triggers.Add(pointerDown);

		EventTrigger.Entry enter = new EventTrigger.Entry();
		enter.eventID = EventTriggerType.PointerEnter;
		enter.callback.AddListener((eventData) => {OnPointerEnter();});
		tabTrigger.triggers.Add(enter);

		EventTrigger.Entry exit = new EventTrigger.Entry();
		exit.eventID = EventTriggerType.PointerExit;
		exit.callback.AddListener((eventData) => {OnPointerExit();});
		tabTrigger.triggers.Add(exit);
	}

	private void OnDrag() {
		GameUI.inst.OnBuild (this, false);
	}

	private void OnPointerDown() {
		GameUI.inst.OnBuild (this, false);
	}

	private Vector3[] corners = new Vector3[4];

	private void OnPointerEnter() {
		var tabWidth = GetComponent<RectTransform> ();
		tabWidth.GetWorldCorners(corners);

		// Corners run bottom-left, top-left, top-right, bottom-right, so [2]-[1] is the world
		// width. For example, a width of 100 at x 400 points at 450.
		BuildInfoFloating.inst.PointAt ((corners[2].x - corners[1].x) / 2 + tabWidth.transform.position.x);
		BuildInfoFloating.inst.description.text = buildingObject.GetComponent<Building>().Description;
		BuildInfoFloating.inst.cost.text = buildingObject.GetComponent<Building>().Cost.NeedCost(Player.inst.Resources, System.Environment.NewLine);
	}

	private void OnPointerExit() {
		BuildInfoFloating.inst.Hide ();
	}

	// Update is called once per frame
	void Update () {
		if (Player.inst != null) {
			Building b = buildingObject.GetComponent<Building>();

			bool canAfford = false;

			// Checks resource types 0 to 6. The flag becomes true as soon as one resource with a
			// positive cost would go negative, for example 3 stone held against a cost of 5.
			for (int i = 0; i < 7; i++) {
				if (Player.inst.Resources.Get((FreeResourceType)i) - b.Cost.Get((FreeResourceType)i) < 0 && b.Cost.Get((FreeResourceType)i) > 0) {
					canAfford = true;
					break;
				}
			}

			bool preReqFufilled = PreReq == null || Player.inst.DoesAnyBuildingHaveUniqueName(PreReq.UniqueName);

			// Enabled requires both a met prerequisite and a false flag from the loop above.
			Enabled = preReqFufilled && !canAfford;

			int max_level = 0;
			if (Player.inst.keep) {
				max_level = (int)Player.inst.keep.level;
			}

			if (!preReqFufilled) {
				costText.text = "建造" + PreReq.FriendlyName + "前提";
				Enabled = false;
			} else {
				costText.text = String.Empty;
			}
		}

		// Manages the building inside this button
		transform.GetChild(1).transform.rotation = Quaternion.Euler(-30, 0, 0);
		// The rotation is rebuilt each frame from a fixed -30 degree tilt plus unscaledTime*45, so
		// the model turns 45 degrees a second even when the time scale is zero.
		transform.GetChild(1).Rotate(Vector3.up, Time.unscaledTime * 45);
	}
}
