/*
 * Holds the singleton that owns the active game mode, the list of placeable building prefabs and
 * the hotkey flag that other UI toggles. Start shuts both modes down, and the first Update
 * generates the world and enters the main menu. Every later Update ticks the current mode with
 * unscaled time, so the time scale does not slow it.
 */
using Assets;
using System.Collections.Generic;
using UnityEngine;

public class GameState : MonoBehaviour
{
	public PlayingMode playingMode;

	public MainMenuMode mainMenuMode;

	public VRMenuMode VRMenuMode;

	public World world;

	public List<Building> internalPrefabs = new List<Building>();

	public static GameState inst;

	internal GameMode CurrMode = null;

	public bool AlphaNumericHotkeysEnabled = true;

	private bool firstUpdate = true;

	/// <summary>
	/// A linear scan that returns the first prefab with a matching name, or logs a warning and
	/// returns null when none matches.
	/// </summary>
	public Building GetPlaceableByUniqueName(string uniqueName)
	{
		for (int i = 0; i < this.internalPrefabs.Count; i++)
		{
			if (this.internalPrefabs[i].UniqueName == uniqueName)
			{
				return this.internalPrefabs[i];
			}
		}
		Debug.LogWarning("GetPlaceableByTag() couldn't find unique name: " + uniqueName + ", this is probably an error");
		return null;
	}

	private void Start()
	{
		GameState.inst = this;
		this.playingMode.Shutdown();
		this.mainMenuMode.Shutdown();
	}

	public void SetNewMode(GameMode NewMode)
	{
		// Choosing the current mode again does nothing, so its Init is not rerun.
		if (NewMode != this.CurrMode)
		{
			if (this.CurrMode != null)
			{
				// The old mode is shut down before the new one is initialised.
				this.CurrMode.Shutdown();
			}
			this.CurrMode = NewMode;
			this.CurrMode.Init();
		}
	}

	private void Update()
	{
		if (this.firstUpdate)
		{
			this.world.Generate();
			this.SetNewMode(this.mainMenuMode);
			this.firstUpdate = false;
		}
		if (this.CurrMode)
		{
			this.CurrMode.Update(Time.unscaledDeltaTime);
		}
		// Backspace recentres the camera on the player's keep at a fixed distance and fixed
		// angles.
		if (this.AlphaNumericHotkeysEnabled && Input.GetKeyDown(KeyCode.Backspace) && Player.inst.keep)
		{
			Cam.inst.SetDesiredTrackingPos(Player.inst.keep.transform.position);
			Cam.inst.desiredDist = 20f;
			Cam.inst.desiredPhi = 25f;
			Cam.inst.desiredTheta = 45f;
		}
		DebugActions();
	}
	
	void DebugActions()
	{
		// These shortcuts work only in the editor and obey the same hotkey flag.
		if (!Application.isEditor || !AlphaNumericHotkeysEnabled) 
			return;
		
		// toggle the game UI with U
		if (Input.GetKeyDown(KeyCode.U))
		{ 
			GameUI.inst.gameObject.SetActive(!GameUI.inst.gameObject.activeSelf);
		}

		// quick changing between freecam and game camera with Ctrl+C
		if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.C))
		{ 
			if (Cam.inst.enabled)
			{
				Cam.inst.enabled = false;
				DebugCam.inst.enabled = true;
				GameUI.inst.gameObject.SetActive(false);
			}
			else
			{
				Cam.inst.enabled = true;
				DebugCam.inst.enabled = false;
				GameUI.inst.gameObject.SetActive(true);
			}
		}

		// Spawn Raiders!
		if (Input.GetKeyDown(KeyCode.K))
		{ 
			RaiderSystem.inst.SpawnDecider(2, 4, 1);
		}

		if (Input.GetKeyDown(KeyCode.Alpha4))
		{ 
			TimeManager.inst.SetPlay4();
		}
	}
}
