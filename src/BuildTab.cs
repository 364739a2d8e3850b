/*
 * Builds and controls one tab of the build menu: a tab button plus a panel of building buttons.
 * The owning BuildUI calls AddButton for each building, then CenterButtons once, and shows or
 * hides the panel through Visible. Pressing the tab button routes back to BuildUI.SetTabActive on
 * the parent object. AddButton lays buttons out left to right in rows using the running
 * currX/currY cursor, and copies each building's model into its button as a preview.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class BuildTab : MonoBehaviour {

	public BuildingCostUpdater buttonPrefab;

	int count = 0;
	int buttonPaddingX = 3;
	int buttonPaddingY = 3;
	Vector2 buttonSize;
	Vector2 tabSize;

	private Color activeColor = new Color(0f, 0f, 0f, 0.929f); // BlackAlpha90
	private Color inactiveColor = new Color(0f, 0f, 0f, 0.5f); // BlackAlpha50

	/// <summary>
	/// Layout cursor for the next button, starting 5 in from the panel's top-left corner; y grows
	/// more negative as rows move down.
	/// </summary>
	int currX = 5;
	int currY = -5;

	public Transform ButtonPanel;
	public Transform TabButton;

	void Start () {
		// hook up button events

		EventTrigger tabTrigger = TabButton.GetComponent<EventTrigger>();
		// TabButton must carry an EventTrigger; this entry is appended to its existing list rather
		// than replacing it.
		EventTrigger.Entry pointerDown = new EventTrigger.Entry();
		pointerDown.eventID = EventTriggerType.PointerDown;
		pointerDown.callback.AddListener((eventData) => {OnPointerDown();});
		tabTrigger.triggers.Add(pointerDown);
	}

	void OnPointerDown() {
		BuildInfoFloating.inst.HideInstant();
		// Relies on the tab having been parented directly under the BuildUI object, which
		// BuildUI.AddTab does.
		transform.parent.gameObject.GetComponent<BuildUI>().SetTabActive(this);
	}

	public bool Visible {
		set {
			ButtonPanel.gameObject.SetActive(value);
			TabButton.GetComponent<Image>().color = value ? activeColor : inactiveColor;

			// dont show existing unique buildings
			for (int i = 0; i < ButtonPanel.transform.childCount;i++) {
				RectTransform child = ButtonPanel.GetChild(i).GetComponent<RectTransform>();

				// This check runs on both show and hide, so the keep button stays hidden whenever
				// the player already owns a building with that unique name.
				if (child.name == "keep") {
					if (Player.inst.DoesAnyBuildingHaveUniqueName("keep")) {
						child.gameObject.SetActive(false);
					} else {
						child.gameObject.SetActive(true);
					}
				}
			}
		}
	}

	public void CenterButtons() {
		// center buttons
		float buttonwidth = ButtonPanel.GetChild(0).GetComponent<RectTransform>().sizeDelta.x * ButtonPanel.childCount;
		float panelWidth = 1200;
		float adjust = (panelWidth - buttonwidth) / 2;

		for (int i = 0; i < ButtonPanel.transform.childCount;i++) {
			RectTransform child = ButtonPanel.GetChild(i).GetComponent<RectTransform>();

			Vector3 pos = child.localPosition;
			pos.x += adjust;
			child.localPosition = pos;
		}
	}

	public void AddButton(Building prefab, Building preReq, Vector3 scaleMod) {

		// Both sizes are re-read on each call, so the wrap test below uses the current panel and
		// prefab sizes.
		tabSize = ButtonPanel.GetComponent<RectTransform>().rect.size;
		buttonSize = buttonPrefab.GetComponent<RectTransform>().rect.size;

		// instantiate button obj
		BuildingCostUpdater button = Instantiate(buttonPrefab);
		button.buildingObject = prefab.gameObject;
		button.transform.Find("title").GetComponent<TextMeshProUGUI>().text = prefab.FriendlyName;
		button.name = prefab.UniqueName; // give name
		button.PreReq = preReq; // give prereq

		// set children to ui layer
		Transform model;
		if (prefab.DisplayModel) {
			model = prefab.DisplayModel.transform;
		} else {
			// Without a DisplayModel, the preview copies the first child under the prefab's Offset
			// node.
			model = prefab.transform.Find("Offset").GetChild(0);
		}
		Transform displayModel = Instantiate(model);

		displayModel.transform.localScale = scaleMod * 1.25f;

		int uiLayer = LayerMask.NameToLayer("UI");
		foreach (Transform t in Util.ComponentsInNodeAndAllDescendants<Transform>(displayModel.gameObject)) {
			t.gameObject.layer = uiLayer;
		}
		displayModel.SetParent (button.transform.Find("modelDisplay"), false);


		MeshRenderer[] meshes = displayModel.GetComponentsInChildren<MeshRenderer>();
		foreach (var rend in meshes) {
			rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			rend.receiveShadows = false;

			// Only materials using the Custom/Building shader get their height limits set to the
			// float extremes and _WallProgress set to 1.
			if (rend.material.shader.name == "Custom/Building") {
				rend.material.SetFloat("_MinHeight", float.MinValue);
				rend.material.SetFloat("_MaxHeight", float.MaxValue);
				rend.material.SetFloat("_WallProgress", 1.0f);
			}

			
		}




		// Wrap example with a tab 300 wide and buttons 90 wide: x goes 5, 98, 191, then 284+90
		// exceeds 300, so the fourth button starts a new row at x 5 and y -5-93 = -98.
		if (currX + buttonSize.x > tabSize.x) {
			currX = 5;
			currY += -(int)(buttonSize.y + buttonPaddingY); // negate padding bc we move dwown
		}

		button.GetComponent<RectTransform> ().anchoredPosition = new Vector3 (currX, currY, 10);

		button.transform.SetParent(ButtonPanel, false);

		currX += (int) (buttonSize.x + buttonPaddingX);


		count++;
	}

	void Update () {
		
	}
}
