/*
 * Fills an info panel each frame from the IOutputInfo component on the selected cell's top
 * structure: title, number, unit, explanation, an optional error box and a staffing warning.
 * ShouldShow returns true under exactly the conditions in which Update writes these fields.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OutputUI : MonoBehaviour
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI num;
    public TextMeshProUGUI explanation;
    public TextMeshProUGUI warning;
    public TextMeshProUGUI unit;

    public TextMeshProUGUI errorText;
    public RectTransform errorUI;

    // Use this for initialization
    void Start()
    {
    }

    public bool ShouldShow()
    {
        Cell c = GameUI.inst.GetCellSelected();
        if (c == null)
            return false;
        Building b = c.TopStructure;
        if (b != null)
        {
            IOutputInfo io = b.GetComponent<IOutputInfo>();
            if (io != null)
                return true;
        }
        return false;
    }

    // Update is called once per frame
    void Update()
    {
        Cell c = GameUI.inst.GetCellSelected();
        // With no selection, or no IOutputInfo, the texts keep whatever they showed last.
        if (c == null)
            return;
        Building b = c.TopStructure;
        if (b != null)
        {
            IOutputInfo io = b.GetComponent<IOutputInfo>();
            if (io != null)
            {
                title.text = io.GetTitle();
                num.text = io.GetNum();
                unit.text = io.GetUnit();

                string err = io.GetError();
                // A null error hides the error box; any string, even an empty one, shows it.
                if (err != null)
                {
                    errorUI.gameObject.SetActive(true);
                    errorText.text = err;
                }
                else
                {
                    errorUI.gameObject.SetActive(false);
                }

                float workPercent = b.GetWorkerPercent();
                // Staffing is checked first, so at 100% workers the warning is cleared even if the
                // building is closed. Below that, a closed building shows "Closed!" and an open
                // one shows the shortage text only if the component asks for it; a building that
                // is open at 50% with the flag false shows nothing.
                if (workPercent < 1)
                {
                    if (b.IsOpen())
                    {
                        warning.text = io.ShowStaffDeficiencyMessage() ? ("Not fully staffed!") : "";
                    }
                    else
                    {
                        warning.text = ("Closed!");
                    }
                }
                else
                {
                    warning.text = "";
                }

                explanation.text = io.GetExplanation();
            }
        }
    }

    public void UpdateForNewSelection()
    {
    }
}
