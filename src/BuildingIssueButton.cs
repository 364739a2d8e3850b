/*
 * Shows one on-screen button that bobs above a building with an issue. RaiseIssue sets the target
 * and activates the button, and every Update places it at the target's screen position plus a
 * bounce curve offset. Clicking selects and focuses the player's keep, not the target, then hides
 * the button.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;


public class BuildingIssueButton : MonoBehaviour 
{
	public static BuildingIssueButton inst;
	Building target;

	public AnimationCurve bounceCurve;
	float curveTime = 0;

	void Awake()
	{
		inst = this;
		gameObject.SetActive(false);
	}

    public void Reset()
    {
        target = null;
        gameObject.SetActive(false);

    }

	public void RaiseIssue(Building b)
	{
		// The bounce timer restarts only when no target is set, so raising another issue while one
		// is showing keeps the bob going without a jump.
		if(target == null)
			curveTime = 0;
			
		gameObject.SetActive(true);
		target  = b;

		UpdatePos();
	}

	void UpdatePos()
	{
		if(target)
		{
			Vector3 pos = target.transform.position + target.size.xz() * 0.5f + new Vector3(0, target.size.y - 1, 0);
		
			Vector2 pos2d = Mathff.WorldPosToScreen(pos, GameUI.inst.rectT);
			pos2d.y += bounceCurve.Evaluate(curveTime);
			// Unscaled time keeps the bob moving even when the game's time scale is 0, and the
			// timer wraps back to 0 after 2 seconds.
			curveTime += Time.unscaledDeltaTime;
			if(curveTime > 2)
				curveTime = 0;
			GetComponent<RectTransform>().anchoredPosition = pos2d;
		}
	}

	void Update()
	{
		UpdatePos();
	}

	public void OnClick()
	{
		if(Player.inst.keep)
		{
			var keep = Player.inst.keep.GetComponent<Building>();
			if(keep)
			{
				GameUI.inst.SelectCell(keep.GetCell(), silent:false);
				keep.OnClickedIssue();
				Cam.inst.SetDesiredTrackingPos(keep.transform.position + keep.size.xz() * 0.5f);

				keep = null;
				this.gameObject.SetActive(false);
			}
			
		}		
	}
	
}
