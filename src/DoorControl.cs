/*
 * Tracks whether a door is open and plays the matching animator state and label text when that
 * changes. It also hides a UI element by moving it far away after saving its local position, and
 * restores that position on Show.
 */
using UnityEngine;
using TMPro;

public class DoorControl : MonoBehaviour 
{
	public GameObject openCloseUI;
	Vector3 position;
	private bool showing = true;
	private bool open = false;
	public Animator anim;
	public TextMeshProUGUI OpenClosedText;
	public Color OpenColor;
	public Color ClosedColor;

	void Start ()
	{
	}

	public bool IsOpen()
	{
		return open;
	}

	public	void ToggleOpen()
	{
		SetOpen(!IsOpen());
	}

	public void Hide()
	{
		if(showing)
		{
			position = openCloseUI.GetComponent<RectTransform>().localPosition;
			openCloseUI.transform.position = new Vector3(100000, 100000, 100000);
			showing = false;
		}
	}

	public void Show()
	{
		if(!showing)
		{
			openCloseUI.GetComponent<RectTransform>().localPosition = position;
			showing = true;
		}
	}

	public void SetOpen(bool newOpen, bool snap = false)
	{
		if(open != newOpen)
		{
			if(newOpen)
			{
				// With snap true the clip starts at normalized time 1, so it jumps to its end
				// pose; the clip and the label only change when the state really flips.
				anim.Play("DoorOpen", 0, snap ? 1 : 0);
				OpenClosedText.text = "Open";
			}
			else
			{
				anim.Play("DoorClose", 0, snap ? 1 : 0);
				OpenClosedText.text = "Closed";
			}
		}

		open = newOpen;
	}

	// Update is called once per frame
	void Update () 
	{
	}
}
