/*
 * Building UI hooks that offer only the demolish button; once the building is placed, it asks the
 * player's keep to try to level up.
 */
using UnityEngine;

public class ChamberOfWar : MonoBehaviour, IWorkerUIDisplay
{
    public bool ShowCustomButton() { return false; }
    public bool ShowOpenClose() { return false; }
    public bool ShowDemolish() { return true; }
    public string CustomButtonTitle() { return ""; }
    public string CustomButtonText() { return ""; }
    public Sprite CustomButtonImage() { return null; }
    public void CustomButtonClicked() { }

    void OnBuildingPlacement() {
        Player.inst.keep.TryLevelUp();
    }
}
