/*
 * Walks the game from the main menu into play, places a keep on a free cell and, after twenty
 * seconds, checks that the keep is built and the player has the initial worker count.
 */
using System.Linq;
using Xunit;

public class GameFlowTests
{
    [Fact]
    public void MenuLeadsToPlayAndAPlacedKeepBringsItsVillagers()
    {
        var game = new TestGame();
        Assert.Contains("New [button]", game.Run("screen"));

        game.Play();
        string screen = game.Run("screen");
        Assert.Contains("Playing", screen);
        Assert.DoesNotContain("New [button]", screen);

        var keep = game.Place("keep", game.FreeCell());
        Assert.NotNull(keep);
        Assert.Equal("keep", keep.UniqueName);
        Assert.Same(keep.GetComponent<Keep>(), Player.inst.keep);

        game.Run("wait 20");
        Assert.True(keep.IsBuilt());
        Assert.Equal(Player.inst.InitialWorkers, Player.inst.TotalWorkers());
    }
}
