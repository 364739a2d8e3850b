/*
 * Game mode for active play. Init sets the cloud thresholds and frequency and shows the playing
 * UI, Shutdown hides that UI, and Update sends mouse clicks to the right handler.
 */
using UnityEngine;
using DG.Tweening;
public class PlayingMode : GameMode 
{

	public GameObject playingUI;

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}

	public override void Init()
	{

		CloudSystem.inst.threshold1 = 0.55f;
		CloudSystem.inst.threshold2 = 0.675f;
		CloudSystem.inst.BaseFreq = 5f;

		playingUI.SetActive(true);

		base.Init();
	}

	public override void Update(float dt)
	{

		// A left click that is not over the UI goes to GameUI first, and the camera gets it only
		// if GameUI does not handle it.
		if(Input.GetMouseButtonDown(0) && ! GameUI.inst.PointerOverUI())
		{
			if(GameUI.inst.TryHandleLeftMouseDown())
			{

			}
			else
			{
				Cam.inst.TryHandleLeftMouseDown();
			}
		}

		base.Update(dt);
	}

	public override void Shutdown()
	{
		playingUI.SetActive(false);
		base.Shutdown();
	}

	public void OnClickedMenu()
	{
		var gameState = GetComponent<GameState>();
		gameState.SetNewMode(gameState.mainMenuMode);
		gameState.mainMenuMode.TransitionTo(MainMenuMode.State.PauseMenu);
	}
}
