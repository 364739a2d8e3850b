/*
 * Shows the next upgrade description for the building at the bottom of the selected cell and
 * handles its upgrade button. A failed upgrade flashes the cost text red, and the text then eases
 * back to white.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeepUI : MonoBehaviour
{
    public Text upgradeDesc;
    public Text upgradeCost;
    float textColorRestoreDelay = 0;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        Cell c = GameUI.inst.GetCellSelected();
        if (c != null)
        {
            Building b = c.BottomStructure;

            if (b)
            {
                Upgradeable upg = b.GetComponent<Upgradeable>();
                if (upg != null)
                {
                    // Index level+1 reads the entry for the level the building would reach next.
                    upgradeDesc.text = upg.upgrades[upg.level+1].description;
                }
                else
                {
                    upgradeDesc.text = "???";
                }
                // Unscaled time keeps the red flash fading even while game time is slowed or
                // paused.
                float dt = Time.unscaledDeltaTime;
                textColorRestoreDelay -= dt;
                // Once the delay runs out, lerping by dt*5 moves the color about a twelfth of the
                // way per frame at 60 fps, which gives a gradual fade.
                if (textColorRestoreDelay < 0)
                    upgradeCost.color = Color.Lerp(upgradeCost.color, Color.white, dt*5);
            }
        }
    }

    public void ClickedUpgrade()
    {
        Cell c = GameUI.inst.GetCellSelected();
        if (c != null)
        {
            Building b = c.BottomStructure;

            if (b)
            {
                Upgradeable up = GameUI.inst.GetCellSelected().BottomStructure.GetComponent<Upgradeable>();
                if (up.TryUpgrade() == false)
                {
                    // Holds the red for half a second before Update starts fading it.
                    textColorRestoreDelay = 0.5f;
                    upgradeCost.color = Color.red;
                }
            }
        }
    }
}
