/*
 * Runs every frame while a building is attached to the cursor. It shows the building's description
 * above the building on screen, along with a rule message that explains why CanPlace rejects the
 * current spot. When nothing is held, both panels are hidden. Most messages map directly from the
 * PlacementValidationResult. For the flat-land case, the footprint tiles are scanned for water,
 * trees and models to pick a more specific message. The rule panel appears only when some message
 * was set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildInfoUI : MonoBehaviour 
{
	public Transform buildRuleParent;
	public TextMeshProUGUI ruleTextUI;
	public Transform buildDescParent;

	void Start()
	{
	}
	
	void Update() 
	{

		Building b = GameUI.inst.CursorObj;
		if(b)
		{
			buildDescParent.gameObject.SetActive(true);
			Building bb = b.GetComponent<Building>();

			buildDescParent.GetComponentInChildren<TextMeshProUGUI>().text = bb.Description;
			// Anchors above the footprint's centre; size (2,1,3) at (10,0,5) gives (11, 2.5, 6.5).
			Vector3 buildingPos = bb.transform.position + new Vector3(bb.size.x * 0.5f, 1f + bb.size.y * 0.5f, bb.size.z * 0.5f);
			Vector2 screenPos = Mathff.WorldPosToScreen(buildingPos, GameUI.inst.rectT);

			GetComponent<RectTransform>().anchoredPosition = screenPos;

			bool doesAnyCellTouchWater = false;
			bool doesAnyCellTouchStone = false;
			bool doesAnyCellTouchTrees = false;

			// The three flags are gathered over every tile in the building's bounds before the
			// switch reads them.
			bb.ForEachTileInBounds(delegate (int x, int z, Cell c)
			{
				if(c.Type == ResourceType.Water) 
				{
					doesAnyCellTouchWater = true;
				}
				if(c.TreeAmount > 0) 
				{
					doesAnyCellTouchTrees = true;
				}
				// Any model on a cell is treated as stone for the message choice.
				if(c.Models.Count > 0)
				{
					doesAnyCellTouchStone = true;
				}
			});


			Cell targetCell = b.GetCell();
			ruleTextUI.text = "";
            // A null cell means the cursor is off the grid, so an out-of-bounds message is shown
            // instead of checking placement.
            if(targetCell == null)
            {
                ruleTextUI.text = "那里是界外了，陛下。";
            }
            else
			{
                switch (GameUI.inst.CurrSelectMode.CanPlace()) {
					case (PlacementValidationResult.OutsideOfTerritory):
						ruleTextUI.text = "那里离我们的道路太原了，陛下。";
						// When no road exists yet and a road is being placed, the message changes
						// to require the first road to border the keep.
						if (!Player.inst.DoesAnyBuildingHaveUniqueName("road") && b.GetComponent<Road>() != null)
						{
							ruleTextUI.text = "第一条路必须毗邻要塞。";
						}
						break;
					case (PlacementValidationResult.BridgeNotInWater):
						ruleTextUI.text = "桥梁只能建造在水上，陛下。";
						break;
					case (PlacementValidationResult.PierNotInWater):
						ruleTextUI.text = "码头只能建造在水里，陛下。";
						break;
					case (PlacementValidationResult.RoadNotOnLand):
						ruleTextUI.text = "道路只能建造在地上，陛下。";
						break;
					case (PlacementValidationResult.RoadCoverage):
						ruleTextUI.text = "道路必须接壤其他的道路，陛下。";
						break;
					case (PlacementValidationResult.MustBeOnFertileLand):
						ruleTextUI.text = "这里的土壤不够肥沃。";
						break;
					case (PlacementValidationResult.MustBeOnFlatLand):
						ruleTextUI.text = "必须在平地上，陛下。";
						// Later checks overwrite earlier ones, so water wins over stone, stone
						// over trees, and trees over the generic flat-land message.
						if(doesAnyCellTouchTrees) 
						{
							ruleTextUI.text = "先清理这里的树木，陛下。";
						}
						if(doesAnyCellTouchStone)
						{
							ruleTextUI.text = "被石头挡住了，陛下。";
						}
						if(doesAnyCellTouchWater)
						{
							ruleTextUI.text = "无法建造在水上，陛下。";
						}
						break;
					case (PlacementValidationResult.ExistingStructure):
						ruleTextUI.text = "被已有的建筑挡住了，陛下。";
						break;
					case (PlacementValidationResult.ForesterNotNearTrees):
						ruleTextUI.text = "林务员必须在可用的树木附近，陛下。";
						break;
					case (PlacementValidationResult.QuarryMustBeAdjacentToStone):
						ruleTextUI.text = "必须在可用的石头附近，陛下。";
						break;
					case (PlacementValidationResult.IronMineMustBeAdjacentToIron):
						ruleTextUI.text = "必须在铁附近，陛下。";
						break;
					case (PlacementValidationResult.OnlyStackOnCastleBlocks):
						ruleTextUI.text = "必须建造在城墙顶上，陛下。";
						break;
					case (PlacementValidationResult.ForesterTooCloseToForester):
						ruleTextUI.text = "林务员太过靠近已有的林务员，陛下。";
						break;
					// Valid leaves the text empty, so the rule panel is hidden below.
					case (PlacementValidationResult.Valid):
						break;
				}
			}

			buildRuleParent.gameObject.SetActive(ruleTextUI.text != "");
		}
		else
		{   
			buildRuleParent.gameObject.SetActive(false);
			buildDescParent.gameObject.SetActive(false);
		}
	}
}
