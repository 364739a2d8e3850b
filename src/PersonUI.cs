/*
 * Shows a selected villager's name, thought and top skill titles in a window that follows the
 * villager on screen, with villagerCam framing the villager and uiTV active only while someone is
 * selected. SetSelectedPerson swaps the selection and its layer, and UpdateInternal moves the
 * camera and the window on every update.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PersonUI : UIWindowBase
{

    public TextMeshProUGUI[] skillName = new TextMeshProUGUI[3];
    public TextMeshProUGUI[] skillValue = new TextMeshProUGUI[3];
    public TextMeshProUGUI villagerName;
    public TextMeshProUGUI thought;
    public Villager villager;

    public Camera villagerCam;
    public GlueCameraToUI uiTV;

    public Vector3 villagerFramingOffset;
    public float villagerFramingDistance;
    public float villagerFramingHeight;

    public RawImage villagerThoughtIcon;

    public static PersonUI inst;

    private void Awake()
    {
        inst = this;
    }

    public static string SkillValueToTitle(float v)
    {
        // The ranges are [0, 0.15) Apprentice, [0.15, 0.5) Journeyman, [0.5, 0.75) Master, and
        // 0.75 or more Grand Master. For example 0.6 gives Master; negative values fall through to
        // "error".
        if (v >= 0 && v < 0.15)
        {
            return "Apprentice";
        }
        if (v >= 0.15 && v < 0.5)
        {
            return "Journeyman";
        }
        if (v >= 0.5 && v < 0.75)
        {
            return "Master";
        }
        if (v >= 0.75)
        {
            return "Grand Master";
        }
        return "error";
    }

    public void SetSelectedPerson(Villager v)
    {
        if (villager != null)
        {
            // The previously selected villager goes back to layer 0 before the new one is moved to
            // layer 9.
            Util.SetLayers(villager.gameObject, 0);
        }
        if (v == null)
        {
            villager = null;
            uiTV.gameObject.SetActive(false);
        }
        else
        {
            uiTV.gameObject.SetActive(true);
            villager = v;
            Util.SetLayers(villager.gameObject, 9);
            villagerName.text = v.name;
            thought.text = v.textThought;
            // sorts skills to show the highest skill first
            List<Skill> sortedSkills = v.skills.OrderBy(d => 1 - d.value).ToList();

            int i = 0;
            // Fills at most skillName.Length rows, and skillValue must be at least as long because
            // it uses the same index. A villager with two skills fills two rows, and the loop
            // below blanks the third.
            while (i < sortedSkills.Count && i < skillName.Length)
            {
                string value = SkillValueToTitle(sortedSkills[i].value);
                skillName[i].text = sortedSkills[i].name + ":";
                skillValue[i].text = value;
                i++;
            }

            // empty the rest of the tabs
            while (i < skillName.Length)
            {
                skillName[i].text = "";
                skillValue[i].text = "";
                i++;
            }
        }
    }

    public override void UpdateInternal(float dt)
    {
        base.UpdateInternal(dt);

        if (villager != null)
        {
            Vector3 bb = villager.transform.position + villagerFramingOffset;
            // The camera sits villagerFramingHeight above the framed point and
            // villagerFramingDistance out along the normalized xz() of the direction toward the
            // main camera; LookRotation then aims it back at that point.
            villagerCam.transform.position = bb
                + (Vector3.up * villagerFramingHeight)
                + ((Camera.main.transform.position - bb).xz()).normalized * villagerFramingDistance;

            Vector3 pointToLookAt = bb;
            Vector3 dir = pointToLookAt - villagerCam.transform.position;
            villagerCam.transform.rotation = Quaternion.LookRotation(dir);
            Vector3 pos = villager.transform.position;
            Vector2 screenPos = Mathff.WorldPosToScreen(pos, GameUI.inst.rectT);
            // The window is anchored at the villager's screen position, computed against GameUI's
            // rect.
            GetComponent<RectTransform>().anchoredPosition = screenPos;

            villagerThoughtIcon.texture = null;

            // Layer 9 is applied again on every update, not only at selection.
            Util.SetLayers(villager.gameObject, 9);
        }
    }
}
