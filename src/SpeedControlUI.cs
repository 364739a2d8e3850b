/*
 * Lets code select pause or one of three play speeds by switching on the matching UI toggle.
 */
using UnityEngine;
using Assets;
using Assets.Code;
using UI = UnityEngine.UI;

public class SpeedControlUI : MonoBehaviour
{
	public UI.Toggle pauseButton;
	public UI.Toggle playButton1;
	public UI.Toggle playButton2;
	public UI.Toggle playButton3;
	
	public static SpeedControlUI inst;

	void Awake()
	{
		// The static refers to whichever instance ran Awake most recently.
		inst = this;
	}
	
	// -------------------------------------

	public void SetSpeedPause()
	{
		pauseButton.isOn = true;
	}

	public void SetSpeedPlay1()
	{
		playButton1.isOn = true;
	}

	public void SetSpeedPlay2()
	{
		playButton2.isOn = true;
	}

	public void SetSpeedPlay3()
	{
		playButton3.isOn = true;
	}
}
