/*
 * Shows a yearly gold estimate in a hover panel. While the panel is active and its 5-second timer
 * fires, it totals the residences' estimated tax and the gold wages of open, staffed wage payers,
 * then writes income, expense and their difference.
 */
using UnityEngine;
using TMPro;
using System.Text;

public class GoldInfo : MonoBehaviour
{
    public TextMeshProUGUI Text;
    public GameObject goldInfo;

    StringBuilder builder = new StringBuilder(500);
    Timer timer = new Timer(5);

    int archerTowerHash = "archer".GetHashCode();

    void Start () {
        goldInfo.SetActive(false);
	}
	
	void Update () {
        if (goldInfo.activeSelf)
        {
            if (timer.Update(Time.deltaTime))
            {
                float totalMoney = 0;
                for (int i = 0; i < Player.inst.WagePayers.Count; i++)
                {
                    WagePayer wp = Player.inst.WagePayers.data[i];
                    // Only open payers with some workers count; each adds its gold wage times
                    // paydays per year, so 2 gold at 4 paydays adds 8.
                    if (wp.bi.IsOpen() && wp.bi.GetWorkerPercent() > 0)
                    {
                        totalMoney += wp.wage.Get(FreeResourceType.Gold) * wp.PaydaysPerYear();
                    }
                }
                // totalWages collects the residences' estimated tax and is printed as the income
                // line; totalMoney above is the expense line.
                float totalWages = 0;
                for (int i = 0; i < Player.inst.Residentials.Count; i++)
                {
                    IResidence wp = Player.inst.Residentials[i];
                    totalWages += wp.GetEstimatedTaxYield();
                }

                builder.Clear();
                builder.Append("当前年度规划:\n");
                builder.Append("+ "); builder.Append((int)totalWages); builder.Append("税收收入\n");
                builder.Append("- "); builder.Append(Mathf.RoundToInt(totalMoney)); builder.Append("军饷\n");
                // Tax is truncated and wages are rounded, so 120.7 and 45.6 give 120 - 46 = 74,
                // printed "+ 74"; a negative total carries its own minus sign and zero gets no
                // sign.
                int total = (int)totalWages - Mathf.RoundToInt(totalMoney);
                builder.Append("---------------------\n");
                builder.Append(total > 0 ? "+ " : ""); builder.Append(total); builder.Append(" estimated total/year\n");
                this.Text.text = builder.ToString();
            }
        }
	}

    public void OnPointerEnter()
    {
        goldInfo.SetActive(true);
        // Expiring the timer on hover lets the next Update rebuild the text at once instead of
        // waiting out the interval.
        timer.ForceExpire();
    }

    public void OnPointerExit()
    {
        goldInfo.SetActive(false);
    }
}
