/*
 * Drives the menus through TestGame text commands and checks what they leave behind. It covers a
 * save that loads back its keep, workers, gold and town name; the load-list row chosen; a broken
 * save shown on screen and logged; settings kept across a new GameHost and reverted in play; time
 * scale under the speed buttons and pause menu; fresh worlds; quit; build-tab buttons; and
 * seasons. Saves, settings and errorlog.txt are files under Application.persistentDataPath, and
 * state is read from singletons such as Player.inst and GameState.inst.
 */
using System;
using System.IO;
using System.Linq;
using Assets;
using Assets.Code.UI;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void SavedGameLoadsBackItsBuildingsResourcesAndVillagers()
    {
        var game = new TestGame().Play();
        var at = game.FreeCell();
        game.Place("keep", at);
        // Names the town, and the wait gives villagers time to arrive so that workers is above
        // zero.
        game.Run("type TownName Camelot", "wait 20");
        int workers = Player.inst.TotalWorkers();
        int gold = Player.inst.Resources.Get(FreeResourceType.Gold);
        Assert.True(workers > 0);

        // Returning to the main menu clears the player, so the checks after loading show restored
        // state, not leftovers.
        game.Run("click Menu", "click Save", "click Slot", "click Menu", "click Return to main menu");
        Assert.False(Player.inst.keep);
        Assert.Equal(0, Player.inst.TotalWorkers());

        game.Run("click Load");
        // Each load-list row is titled with the saved town's name.
        Assert.Equal("Camelot", Row(0).title.text);
        // Error output during the load is captured, so an exception that is only logged still
        // fails the test.
        string errors = Errors(() => game.Run("click Slot", "click Yes", "wait 2"));

        Assert.DoesNotContain("Exception", errors);
        Assert.Contains("Playing", game.Run("screen"));
        // The keep is looked up again through fresh cell data at the saved coordinates.
        var keep = World.inst.GetCellData(at.x, at.z).OccupyingStructure.LastOrDefault();
        Assert.Equal("keep", keep?.UniqueName);
        Assert.Same(keep.GetComponent<Keep>(), Player.inst.keep);
        Assert.Equal(workers, Player.inst.TotalWorkers());
        Assert.Equal(gold, Player.inst.Resources.Get(FreeResourceType.Gold));
        Assert.Equal("Camelot", TownNameUI.inst.townName);
    }

    /// <summary>Of two saves, the clicked row loads, not the newest.</summary>
    [Fact]
    public void LoadTakesTheClickedSave()
    {
        var game = new TestGame().Play();
        game.Run("type TownName First", "click Menu", "click Save", "click Slot");
        game.Run("type TownName Second", "click Menu", "click Save", "click Slot");

        game.Run("click Menu", "click Load");
        // Rows list the newest save first.
        Assert.Equal(new[] { "Second", "First" }, new[] { Row(0).title.text, Row(1).title.text });
        // Invoking row 1's onClick directly picks the older save.
        Row(1).GetComponent<Button>().onClick.Invoke();
        game.Run("click Yes");
        Assert.Equal("First", TownNameUI.inst.townName);
    }

    [Fact]
    public void BrokenSaveShowsAndLogsTheProblem()
    {
        var game = new TestGame();
        // Creates a save folder whose world and summary files hold text that is not in save
        // format.
        string save = Path.Combine(Application.persistentDataPath, "Saves", "broken");
        Directory.CreateDirectory(save);
        File.WriteAllText(Path.Combine(save, "world"), "not a save");
        File.WriteAllText(Path.Combine(save, "summary"), "not a summary");

        game.Run("click Load");
        // The row shows this title in place of a town name when its summary cannot be read.
        Assert.Equal("Problem loading city stats", Row(0).title.text);
        game.Run("click Slot", "click Yes");

        string log = File.ReadAllText(Path.Combine(Application.persistentDataPath, "errorlog.txt"));
        Assert.Contains("Problem during level load", log);
        Assert.Contains("There was a problem loading the level", game.Run("screen"));
    }

    [Fact]
    public void SavedSettingsSurviveANewStart()
    {
        var game = new TestGame();
        game.Run("click Settings", "click Clouds", "click Invert zoom", "click Save settings");
        Assert.Contains("New [button]", game.Run("screen"));

        // A second GameHost over the same data path, with its output discarded, plays the part of
        // a new start. The checks that follow read the settings saved above.
        var again = new GameHost(Application.persistentDataPath, new StringWriter());
        Assert.False(Settings.inst.ShowClouds);
        Assert.True(Settings.inst.InvertZoom);
        again.Run("click Settings");
        // The settings menu's Clouds toggle also shows the saved value.
        Assert.False(GameState.inst.mainMenuMode.settingsUI.GetComponent<SettingsMenuUI>().ShowClouds.isOn);
    }

    [Fact]
    public void RevertedSettingsGoBackAndCloseReturnsToThePauseMenu()
    {
        var game = new TestGame().Play();
        // The settings here are reached through the in-game pause menu, so Revert returns there,
        // with time still stopped at 0.
        game.Run("click Menu", "click Settings", "click Clouds", "click Birds");
        Assert.False(Settings.inst.ShowClouds);

        game.Run("click Revert");
        Assert.True(Settings.inst.ShowClouds);
        Assert.True(Settings.inst.Birds);
        Assert.Contains("Return to game [button]", game.Run("screen"));
        Assert.Equal(0, Time.timeScale);

        // Close on the load screen likewise leads back to the pause menu.
        game.Run("click Load", "click Close");
        Assert.Contains("Return to game [button]", game.Run("screen"));
    }

    [Fact]
    public void RenamedTownTellsTheKingdom()
    {
        var game = new TestGame().Play();
        game.Run("type TownName Camelot");
        Assert.Equal("Camelot", TownNameUI.inst.townName);
        Assert.Contains("Newtown shall henceforth me known as Camelot", game.Run("screen"));
        // After typing into the name field, alphanumeric hotkeys are enabled.
        Assert.True(GameState.inst.AlphaNumericHotkeysEnabled);
    }

    [Fact]
    public void SpeedButtonsSetTheTimeScaleAndThePauseMenuHoldsIt()
    {
        var game = new TestGame().Play();
        // Play starts at a time scale of 0.75.
        Assert.Equal(0.75f, Time.timeScale);
        game.Run("click Speed 3");
        Assert.Equal(3f, Time.timeScale);
        Assert.Contains("Speed 1 [toggle] off", game.Run("screen"));

        // The pause menu sets the time scale to 0, and Return to game restores the 3 that was set
        // before.
        game.Run("click Menu");
        Assert.Equal(0f, Time.timeScale);
        game.Run("click Return to game");
        Assert.Equal(3f, Time.timeScale);

        // Pause leaves the time scale near zero, not necessarily 0, and passing through the menu
        // keeps it there.
        game.Run("click Pause");
        Assert.True(Time.timeScale < 0.001f);
        game.Run("click Menu", "click Return to game");
        Assert.True(Time.timeScale < 0.001f);
    }

    [Fact]
    public void RegenerateAndReturnToMainMenuGiveAFreshWorldAndPlayer()
    {
        var game = new TestGame();
        game.Run("click New", "click Easy");
        // The map command's text is used only to tell two worlds apart.
        string map = game.Run("map");
        game.Run("click Regenerate");
        Assert.NotEqual(map, game.Run("map"));

        game.Run("click Start map", "click Accept", "wait 0.5");
        game.Place("keep", game.FreeCell());
        map = game.Run("map");
        game.Run("click Menu", "click Return to main menu");
        Assert.Contains("New [button]", game.Run("screen"));
        // Going back to the main menu also replaces the world, as well as the player's keep,
        // buildings and workers.
        Assert.NotEqual(map, game.Run("map"));
        Assert.False(Player.inst.keep);
        Assert.Empty(Player.inst.Buildings);
        Assert.Equal(0, Player.inst.TotalWorkers());
    }

    [Fact]
    public void QuitEndsTheHost()
    {
        var game = new TestGame().Play();
        game.Run("click Menu", "click Quit");
        Assert.True(game.Host.Quit);
    }

    [Fact]
    public void BuildTabsShowTheirButtonsGreyedWithoutPrerequisiteOrMeans()
    {
        var game = new TestGame().Play();
        game.Run("click Build");
        // Before any keep stands, only the keep button is enabled and the gate button is greyed.
        Assert.True(Button(game, "keep").interactable);
        Assert.False(Button(game, "gate").interactable);
        Assert.Contains("建造Keep前提", game.Run("screen"));

        game.Run("click Town");
        string screen = game.Run("screen");
        Assert.Contains("smallhouse [button]", screen);
        // The gate is not listed under Town at all.
        Assert.DoesNotContain("gate [button]", screen);

        game.Run("click Castle");
        game.Place("keep", game.FreeCell());
        game.Run("click Town");
        Assert.True(Button(game, "smallhouse").interactable);
        // Once a keep stands, smallhouse is enabled while manorhouse stays greyed.
        Assert.False(Button(game, "manorhouse").interactable);
        Assert.DoesNotContain("前提", game.Run("screen"));
        game.Run("click Castle");
        Assert.DoesNotContain("keep [button]", game.Run("screen"));
    }

    [Fact]
    public void SeasonsTurnAndANewYearBegins()
    {
        var game = new TestGame().Play();
        // At speed 3, 21 seconds of waiting reach winter, and 9 more reach summer of year 1.
        game.Run("click Speed 3", "wait 21");
        Assert.Equal(Weather.Season.Winter, Weather.inst.season);
        game.Run("wait 9");
        Assert.Equal(Weather.Season.Summer, Weather.inst.season);
        Assert.Equal(1, Player.inst.CurrYear);
    }

    static SaveLoadOption Row(int i)
    {
        // Row i is the i-th child of the load list's content, in the order shown on screen.
        return GameState.inst.mainMenuMode.saveLoadUI.LoadSaveContent.transform.GetChild(i).GetComponent<SaveLoadOption>();
    }

    static Button Button(TestGame game, string name)
    {
        // Finds the UI object by name through the host and returns its Button component.
        return game.Host.FindUI(name).GetComponent<Button>();
    }

    /// <summary>What the game logs as errors while the action runs.</summary>
    static string Errors(Action action)
    {
        // Console.Error is swapped for a StringWriter only while the action runs. The finally
        // block restores the old writer even if the action throws, so later output is not lost.
        var old = Console.Error;
        var errors = new StringWriter();
        Console.SetError(errors);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(old);
        }
        return errors.ToString();
    }
}
