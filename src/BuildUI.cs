/*
 * Singleton that owns the build menu. Start creates four tabs, fills each with buttons for the
 * assigned building prefabs, centres them, hides every panel and then activates the Castle tab.
 * That order matters: CenterButtons must follow the last AddButton of its tab. Each button gets a
 * prerequisite prefab. The keep has none, so it depends only on cost; the ballista tower and moat
 * need the chamber of war, and the rest need the keep. SetVisible slides the whole menu in or out
 * through the SlideAnim, while SetTabActive switches which tab's panel shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BuildUI : MonoBehaviour {

	public static BuildUI inst;

	public Building townSquarePrefab;
	public Building housePrefab;
	public Building roadPrefab;
	public Building bridgePrefab;
	public Building farmPrefab;
	public Building quarryPrefab;
	public Building foresterPrefab;
	public Building smallGranaryPrefab;
	public Building granaryPrefab;
	public Building wellPrefab;
	public Building windmillPrefab;
	public Building largeHousePrefab;
	public Building churchPrefab;
	public Building tavernPrefab;
	public Building herbalistPrefab;
	public Building smallStockpilePrefab;
	public Building pierPrefab;
	public Building charcoalMakerPrefab;
	public Building manorPrefab;
	public Building buildersGuildPrefab;
	public Building bakerPrefab;
	public Building ironMinePrefab;
	public Building blacksmithPrefab;
	public Building moatPrefab;
	public Building masonPrefab;
	public Building marketPrefab;
	public Building keepPrefab;
	public Building gatePrefab;
	public Building castleBlock;
	public Building archeryTower;
	public Building ballistaTower;
	public Building throneRoom;
	public Building chamberOfWarRoom;
	public Building greatHall;
	public Building orchardPrefab;
	public Building stockpilePrefab;

	public BuildTab tabPrefab;
	public SlideAnim anim;

	private BuildTab currActiveTab;
	private bool visible = false;

	/// <summary>
	/// Reports the last SetVisible request, not the slide animation's progress.
	/// </summary>
	public bool Visible{ get { return visible; }}

	public void SetVisible(bool b) {
		visible = b;
		anim.Play(visible ? SlideAnim.PlayMode.Forward : SlideAnim.PlayMode.Reverse);
	}

	List<BuildTab> tabs = new List<BuildTab>();
	float currX = 0;

	void Awake() {
		// Set in Awake so other objects' Start methods can already reach BuildUI.inst.
		inst = this;
	}

	// Use this for initialization
	void Start () {
		inst = this;

		BuildTab castle = AddTab("Castle");
		BuildTab town = AddTab("Town");
		BuildTab food = AddTab("Food");
		BuildTab industry = AddTab("Industry");



		// The Vector3 scales each preview model, and BuildTab multiplies it by a further 1.25.
		castle.AddButton(keepPrefab, null, new Vector3(.4f, .4f, .4f));
		castle.AddButton(gatePrefab, keepPrefab, new Vector3(0.4f, 0.4f, 0.4f));
		castle.AddButton(castleBlock, keepPrefab, new Vector3(0.8f, 0.8f, 0.8f));
		castle.AddButton(archeryTower, keepPrefab, new Vector3(1f, 1f, 1f));
		castle.AddButton(ballistaTower, chamberOfWarRoom, new Vector3(1f, 1f, 1f));
		castle.AddButton(throneRoom, keepPrefab, new Vector3(0.4f, 0.4f, 0.4f));
		castle.AddButton(chamberOfWarRoom, keepPrefab, new Vector3(0.4f, 0.4f, 0.4f));
		castle.AddButton(greatHall, keepPrefab, new Vector3(0.4f, 0.4f, 0.4f));

		castle.AddButton(moatPrefab, chamberOfWarRoom, new Vector3(1f, 1f, 1f));
		
		town.AddButton(roadPrefab, keepPrefab, Vector3.one);
		town.AddButton(bridgePrefab, keepPrefab, Vector3.one);
		town.AddButton(housePrefab, keepPrefab, Vector3.one);
		town.AddButton(wellPrefab, keepPrefab, Vector3.one);
		town.AddButton(largeHousePrefab, keepPrefab, new Vector3(.5f, .5f, .5f));
		town.AddButton(manorPrefab, keepPrefab, new Vector3(.5f, .5f, .5f));
		town.AddButton(churchPrefab, keepPrefab, new Vector3(.5f, .5f, .5f));
		town.AddButton(townSquarePrefab, keepPrefab, new Vector3(.5f, .5f, .5f));
		town.AddButton(tavernPrefab, keepPrefab, new Vector3(.5f, .5f, .5f));
		town.AddButton (herbalistPrefab, keepPrefab, new Vector3(.5f, .5f, .5f));
		town.AddButton (pierPrefab, keepPrefab, new Vector3(.5f, .5f, .5f));
		
		food.AddButton(farmPrefab, keepPrefab, new Vector3(0.8f, 0.8f, 0.8f));
		food.AddButton(orchardPrefab, keepPrefab, new Vector3(0.5f, 0.5f, 0.5f));
		food.AddButton(smallGranaryPrefab, keepPrefab, new Vector3(.5f, .5f, .5f));
		food.AddButton(granaryPrefab, keepPrefab, new Vector3(.5f, .5f, .5f));
		food.AddButton(windmillPrefab, keepPrefab, new Vector3(.5f, .5f, .5f));
		food.AddButton (bakerPrefab, keepPrefab, new Vector3(.5f, .5f, .5f));
		food.AddButton(marketPrefab, keepPrefab, new Vector3(.5f, .5f, .5f));
		
		industry.AddButton(quarryPrefab, keepPrefab, Vector3.one);
		industry.AddButton(foresterPrefab, keepPrefab, Vector3.one);
		industry.AddButton (smallStockpilePrefab, keepPrefab, new Vector3(.7f, .7f, .7f));
		industry.AddButton (stockpilePrefab, keepPrefab, new Vector3(.5f, .5f, .5f));
		industry.AddButton(charcoalMakerPrefab, keepPrefab, new Vector3(.75f, .75f, .75f));
		industry.AddButton (ironMinePrefab, keepPrefab, new Vector3(.85f, .85f, .85f));
		industry.AddButton (blacksmithPrefab, keepPrefab, new Vector3(.6f, .6f, .6f));
		industry.AddButton (masonPrefab, keepPrefab, new Vector3(.6f, .6f, .6f));



		castle.CenterButtons ();
		town.CenterButtons();
		food.CenterButtons();
		industry.CenterButtons();

		// All panels are hidden first because SetTabActive only hides the previously active tab,
		// and none exists yet on the first call below.
		industry.Visible = false;
		food.Visible = false;
		castle.Visible = false;
		town.Visible = false;

		SetTabActive(castle);
	}

	void Update () {
		
	}

	public void SetTabActive(BuildTab tab) {
		// Unity object test: false when no tab has been active yet or the previous one was
		// destroyed.
		if (currActiveTab) {
			currActiveTab.Visible = false;
		}

		currActiveTab = tab;
		currActiveTab.Visible = true;

		// The tab-change sound plays on every call, including the initial activation from Start.
		SfxSystem.inst.PlayFromBank("ui_changetab",Camera.main.transform.position);
	}

	public void SetTabActive(string t) {
		// Matches on the Title text written in AddTab; a name that matches no tab changes nothing.
		for (int i = 0; i < tabs.Count; i++) {
			var btn = tabs[i].transform.Find("TabButton");
			var txt = btn.Find("Title");
			if (txt.GetComponent<Text>().text == t) {
				SetTabActive(tabs[i]);
				break;
			}
		}
	}

	BuildTab AddTab(string titleText) {
		BuildTab obj = Instantiate(tabPrefab);
		var mytray = obj.transform.Find("TabButton");
		mytray.Find("Title").GetComponent<Text>().text = titleText;

		// Passing false keeps the tab's local layout values instead of preserving its world
		// position when it is parented under this object.
		obj.transform.SetParent(this.transform, false);

		Vector2 size = mytray.GetComponent<RectTransform>().rect.size;
		// Tab buttons sit side by side with a 2 unit gap. For 120-wide buttons the offsets are 0,
		// 122, 244 and 366, each added to the prefab's own position.
		mytray.GetComponent<RectTransform>().anchoredPosition += new Vector2(currX, 0);
		currX += size.x + 2;

		tabs.Add(obj);

		return obj;
	}
}
