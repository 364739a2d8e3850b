/*
 * Runs the menu screens as a small state machine while the game is in menu mode. TransitionTo
 * records the previous state, adjusts camera, clouds, weather or time for the new state, then
 * shows only the panel that belongs to it. Init freezes player animations and, only on first
 * entry, centres the camera on the map and enters Menu. Shutdown restores play speed and
 * animations. The button handlers either call TransitionTo or switch GameState to playing mode to
 * leave the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.UI;

public class MainMenuMode : GameMode
{
    //---------------------------
    // Game Variables
    
    // Valid main menu states
    internal enum State
    {
        /// <summary>
        /// Init treats this value as "menu never shown". No panel matches it, so every menu panel
        /// is hidden while in this state.
        /// </summary>
        Uninitialized = 0,
        Menu,
        ChooseDifficulty,
        NewMap,
        NameAndBanner,
        PauseMenu,
        SettingsMenu,
        Save,
        Load
    }
    
    // What is the current state
    State state = State.Uninitialized;
    // Used to jump back to a sub state when pressing back
    State prevState = State.Uninitialized;
    
    //---------------------------
    // UI References
    public GameObject mainMenuUI;
    public GameObject topLevelUI;
    public GameObject newMapUI;
    public GameObject nameBannerUI;
    public GameObject pauseMenuUI;
    public GameObject chooseDifficultyUI;
    public GameObject settingsUI;
    public SaveLoadUI saveLoadUI;
    public Text RegionTitle;

    //---------------------------
    // Unity Interface
    internal State GetState()
    {
        return state;
    }
    
    private void Start()
    {
    }

    private void Update()
    {
    }

    //---------------------------
    // Game Mode

    public override void Init()
    {
        mainMenuUI.SetActive(true);     // always show all the TopLevel UI stuff.
        Player.inst.timeScale = 0;     // Freeze animations.
        // On later entries, such as returning from play, the state from the previous visit is
        // kept.
        if (state == State.Uninitialized)
        {
            // We haven't gone through the main menu yet, so let's do that

            // point camera at center of map
            Vector3 pos = World.inst.GetCellData(World.inst.GridWidth / 2, World.inst.GridHeight / 2).Center;

            Cam.inst.SetTrackingPos(pos);       // NOTE: intentionally does not interpolate
            Cam.inst.dist = 30f;
            TransitionTo(State.Menu);
        }

        base.Init();
    }

    public override void Update( float dt)
    {
        // S calls the same handler as the accept button, whatever the current menu state.
        if( Input.GetKeyDown( KeyCode.S))
        {
            OnClickedAcceptNameBanner();
        }
        if(Input.GetKeyDown( KeyCode.C))
        {
            // C regenerates the world and pans the camera smoothly to the new centre, unlike
            // OnClickedRegenMap, which snaps.
            World.inst.Generate();
            Vector3 pos = World.inst.GetCellData(World.inst.GridWidth / 2, World.inst.GridHeight / 2).Center;
            Cam.inst.SetDesiredTrackingPos(pos);
        }

        // The spin is dt times 4 while choosing a map or a name, and dt times 0.5 otherwise; at dt
        // = 0.1 that is 0.4 against 0.05 per call.
        if (state == State.NewMap || state == State.NameAndBanner)
        {
            // Turning cam is consistent in both realtime and custom speed
            Cam.inst.Rotate( dt*4f, 0);
        }
        else
        {
            // Turn slowly in background
            Cam.inst.Rotate( dt*0.5f, 0);
        }

        base.Update(dt);
    }

    public override void Shutdown()
    {
        // Undoes the zero timeScale that the pause menu sets directly.
        Assets.TimeManager.inst.ReturnToPlaySpeed();    
        Player.inst.timeScale = 1;      // Unfreeze animations
        mainMenuUI.SetActive(false);
        base.Shutdown();
    }

    //---------------------------
    // Misc

    internal void TransitionTo(State newState)
    {
        // Turn off whatever state we're in
        Assets.TimeManager.inst.ReturnToPlaySpeed();
        // Only one step of history is kept, and the ReturnToPlaySpeed call above it clears the
        // pause menu's zero timeScale. For example, PauseMenu, then Save, then Close goes back to
        // PauseMenu.
        prevState = state;
        state = newState;

        // Do whatever we want right here if we're transitioning to a new state
        if (state == State.Menu)
        {
            Vector3 pos = World.inst.GetCellData(World.inst.GridWidth / 2, World.inst.GridHeight / 2).Center;
            Cam.inst.SetDesiredTrackingPos(pos);
            Cam.inst.desiredDist = 30;
            Cam.inst.desiredPhi = 35;
        }
        else if (state == State.ChooseDifficulty)
        {
        }
        else if (state == State.NewMap)
        {
            Cam.inst.desiredDist = 40;
            Cam.inst.desiredPhi = 45;
            CloudSystem.inst.threshold1 = .6f;
            CloudSystem.inst.threshold2 = .8f;
            CloudSystem.inst.BaseFreq = 4.5f;

            Weather.inst.SetSeason(Weather.Season.Summer);
        }
        else if (state == State.PauseMenu)
        {
            // This is set directly rather than through TimeManager, so TimeManager's remembered
            // speed stays untouched. The ReturnToPlaySpeed at the next transition, or in Shutdown,
            // then restores it.
            Time.timeScale = 0;

            // and don't animate, the timescale is at 0
        }
        else if (state == State.Save)
        {
            // Each entry into Save or Load rebuilds the list, so it shows saves made or deleted
            // since the last visit.
            saveLoadUI.SetupSaveUI();
        }
        else if (state == State.Load)
        {
            saveLoadUI.SetupLoadUI();
        }

        // Set UI elements on/off per state
        topLevelUI.SetActive(state == State.Menu);
        // Each panel is active only in its own state. Save and Load share the saveLoadUI panel,
        // and Uninitialized shows none.
        newMapUI.SetActive(state == State.NewMap);
        nameBannerUI.SetActive(state == State.NameAndBanner);
        pauseMenuUI.SetActive(state == State.PauseMenu);
        chooseDifficultyUI.SetActive(state == State.ChooseDifficulty);
        settingsUI.SetActive(state == State.SettingsMenu);
        saveLoadUI.gameObject.SetActive(state == State.Save || state == State.Load);
        
    }

    //-----------------------------
    // Button Events from the UI
    public void OnClickedNew() { TransitionTo(State.ChooseDifficulty); }
    public void OnClickedPeacefulMode()
    {
        TransitionTo(State.NewMap);
        // Difficulty is set after the transition; nothing in the NewMap branch reads it.
        Player.inst.difficulty = Player.Difficulty.Peaceful;
    }
    public void OnClickedEasyMode()
    {
        TransitionTo(State.NewMap);
        Player.inst.difficulty = Player.Difficulty.Easy;
    }
    public void OnClickedHardMode()
    {
        TransitionTo(State.NewMap);
        Player.inst.difficulty = Player.Difficulty.Hard;
    }
    public void OnClickedAcceptNameBanner()
    {
        // we only do this once, so don't use transition to
        nameBannerUI.SetActive(false);
        // Leaves the state at NameAndBanner and hides that panel by hand. GameState must sit on
        // this same GameObject.
        GameState gameState = GetComponent<GameState>();
        gameState.SetNewMode(gameState.playingMode);
        Cam.inst.desiredDist = 18;
        Cam.inst.desiredTheta = 25;
    }
    public void OnClickedStartMap() { TransitionTo(State.NameAndBanner); }
    public void OnClickedReturnToGame()
    {
        GameState gameState = GetComponent<GameState>();
        gameState.SetNewMode(gameState.playingMode);
    }
    public void OnClickedReturnToMainMenu()
    {
        // Going back to the main menu discards the current game by generating a new world and
        // creating a new player.
        TransitionTo(State.Menu);

        // create new game
        World.inst.Generate();
        Player.inst.Create();
    }
    
    public void OnClickedBackToTopLevel() { TransitionTo(State.Menu); }
    public void OnClickedBackToDifficultySelect() { TransitionTo(State.ChooseDifficulty); }
    public void OnClickedBackToMapSelect() { TransitionTo(State.NewMap); }

    public void OnClickedShowSettings() { TransitionTo(State.SettingsMenu); }
    /// <summary>
    /// Returns to the state recorded at the last transition, so Save or Load goes back to PauseMenu
    /// or Menu depending on where it was opened.
    /// </summary>
    public void OnClickedClose() { TransitionTo(prevState); }

    public void OnClickedLoad() { TransitionTo(State.Load); }
    public void OnClickedSave() { TransitionTo(State.Save); }

    /// <summary>
    /// Each of these four methods opens a fixed web address through Process.Start.
    /// </summary>
    public void OnClickedPeter() { System.Diagnostics.Process.Start("http://twitter.com/credit_one"); }
    public void OnClickedMichael() { System.Diagnostics.Process.Start("https://twitter.com/credit_two"); }
    public void OnClickedSteve() { System.Diagnostics.Process.Start("https://twitter.com/credit_three"); }
    public void OnClickedJason() { System.Diagnostics.Process.Start("https://twitter.com/credit_four"); }

    public void OnClickedRegenMap()
    {
        World.inst.Generate();
        Vector3 pos = World.inst.GetCellData(World.inst.GridWidth / 2, World.inst.GridHeight / 2).Center;
        // Snaps the camera straight to the new map centre.
        Cam.inst.SetTrackingPos(pos);       // NOTE: intentionally does not interpolate
    }
    public void OnClickedQuit()
    {
        Application.Quit();
    }
}
