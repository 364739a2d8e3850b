/*
 * A building that charges a fixed 10 gold tithe from its custom button and reports a happiness
 * value to the output panel. It also covers an 8-unit radius that it can test other buildings
 * against and draw as an overlay.
 */
using Assets.Code.Interface;
using TMPro;
using UnityEngine;

public class Church : MonoBehaviour, IOutputInfo, IWorkerUIDisplay, Assets.Code.Interface.IOverlayUser {
    string titheRate = "10g";
    float radius = 8;
    public bool ShowCustomButton() { return true; }
    public bool ShowOpenClose() { return true; }
    public bool ShowDemolish() { return true; }
    public string CustomButtonTitle() { return "Tithe"; }
    public string CustomButtonText() {return titheRate; }
    public Sprite CustomButtonImage() { return null; }
    public void CustomButtonClicked() {
        var R = Assets.Code.ResourceAmount.Make(FreeResourceType.Gold, 10);
        // The gold is taken only if TrySubtract succeeds; on failure the resource bar flashes red
        // instead of a message being logged.
        if(Player.inst.Resources.TrySubtract(R)) {
            // With interval -1, a repeat is blocked only while the last tithe message has more
            // than one second left; the message shows for 5 seconds at priority -1.
            OnScreenLog.TryLog("tithe", "教堂感谢你的捐赠！",-1,5,-1);
        } else {
            GameUI.inst.resourceUI.FlashResourcesUIRed(R);
        }
    }

    string IOutputInfo.GetError() {
        return null;
    }

    string IOutputInfo.GetUnit() {
        return "in radius";
    }

    string IOutputInfo.GetTitle() {
        return "满意度：";
    }
    string IOutputInfo.GetNum() {
        var h = GetHappiness();
        return h.ToString();
    }

    string IOutputInfo.GetExplanation() {
        Building b = GetComponent<Building>();
        string exp = "基础满意度：" + 3 + "\n";
        if (b.DoSkillBonus()) exp += "高级牧师：" + "+" + 2;
        return exp;
    }

    public bool ShowStaffDeficiencyMessage() { return true; }

    public int GetHappiness() {
        Building b = GetComponent<Building>();
        // Happiness is 8, or 13 when the building's skill bonus applies.
        return 8 + (b.DoSkillBonus() ? 5 : 0);
    }

    public bool InRadius(Building bIn) {
        var B = GetComponent<Building>();
        return World.inst.IsBuildingTouchingRadius(bIn, B.Center(), radius);
    }

    public bool OverlayWhenPlacing => true;

    public bool OverlayWhenSelected => true;

    public void DrawOverlay() {
        Building b = GetComponent<Building>();
        TerrainGen.inst.RedrawOverlayCircle(b.Center(), radius, new Color(0.3f, 0.3f, 1f, 0.2f));
    }
}
