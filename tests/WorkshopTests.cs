/*
 * Tests of taxes and workshop supply chains: each test starts an easy game, builds a keep with a
 * road at triple speed, places buildings through the build menu with their whole cost already on
 * site, then plays until goods appear. Paying the cost up front leaves the tests waiting only on
 * villagers to build and work, not on deliveries. Stock reads the player's resource totals, which
 * tests compare before and after.
 */
using System;
using System.Linq;
using Assets.Code;
using Assets.Interface;
using Xunit;

public class WorkshopTests
{
    /// <summary>A keep amid open land with a road beside it, at triple speed.</summary>
    static Building Town(TestGame game)
    {
        var c = game.FreeCell();
        var keep = game.Place("keep", World.inst.GetCellData(c.x - 1, c.z - 1));
        game.Run("click Speed 3");
        Build(game, "Town", "road", keep.GetCell());
        return keep;
    }

    /// <summary>Places a building on the nearest open cells the town covers (a market takes 2x2), its stone put in the keep and its whole cost on site.</summary>
    static Building Build(TestGame game, string tab, string name, Cell near)
    {
        // Every call adds five stone to the keep, whatever the building costs.
        Player.inst.keep.stoneStack.Add(5);
        game.Run("wait 0.1");
        // r is the side of the square footprint.
        int r = name == "market" ? 2 : 1;
        Func<Cell, bool> open = c => c != null && c.Type == ResourceType.None && c.TreeAmount == 0 && c.OccupyingStructure.Count == 0
            && (name == "road" ? c.RoadConnectCoverage : c.RoadCoverage) > 0;
        // Cell c is the footprint's lowest corner; for a market, r = 2 and i = 0..3 gives offsets
        // (0,0), (1,0), (0,1), (1,1) via i % r and i / r. The null check rejects footprints that
        // run off the grid.
        var cells = World.inst.GetCellsData().Where(c => Enumerable.Range(0, r * r).All(i => open(World.inst.GetCellData(c.x + i % r, c.z + i / r))));
        // Nearest first by Manhattan distance, at most five tries.
        foreach (var c in cells.OrderBy(c => Math.Abs(c.x - near.x) + Math.Abs(c.z - near.z)).Take(5))
        {
            game.Run("click " + tab, "click " + name, "point " + c.x + " " + c.z, "wait 0.6", "point " + c.x + " " + c.z, "mouse 0", "wait 0.2", "mouse 1");
            var b = Player.inst.Buildings.LastOrDefault();
            // Newest is checked by name, unbuilt and no wood gathered, so a building of the same
            // name from an earlier call is not returned as this one.
            if (b != null && b.UniqueName == name && !b.IsBuilt() && b.CollectedForBuild.Get(FreeResourceType.Tree) == 0)
            {
                b.AddBuildResource(b.Cost);
                return b;
            }
        }
        return null;
    }

    static int Stock(FreeResourceType type) => Player.inst.Resources.Get(type);

    /// <summary>No tax without a throne room; with one, a full house pays the rate in gold each tax period.</summary>
    [Fact]
    public void AFullHousePaysTaxesOnceAThroneRoomAllowsThem()
    {
        var game = new TestGame().Play();
        var keep = Town(game);
        var home = Build(game, "Town", "smallhouse", keep.GetCell()).GetComponent<Home>();
        // A small house counts as full with three residents.
        Assert.True(game.Until(60, () => home.Residents.Count == 3));
        game.Run("click Tax rate", "wait 0.1");
        // Without a throne room, clicking the tax rate leaves it at zero.
        Assert.Equal(0, Player.inst.taxRate);

        Player.inst.keep.stoneStack.Add(20);
        // FreeCell(2) needs a clear 5x5 square, since r = 2 / 2 + 1 = 2, at least seven cells from
        // the keep in x or z.
        var at = game.FreeCell(2, keep.GetCell().x, keep.GetCell().z);
        string point = "point " + at.x + " " + at.z;
        game.Run("click Castle", "click throneroom", point, "wait 0.6", point, "mouse 0", "wait 0.2", "mouse 1");
        Assert.True(Player.inst.DoesAnyBuildingHaveUniqueName("throneroom"));
        // Two clicks take the rate to 2, as asserted below.
        game.Run("click Tax rate", "click Tax rate");
        int gold = Stock(FreeResourceType.Gold);
        Assert.True(game.Until(70, () => Stock(FreeResourceType.Gold) > gold));
        Assert.Equal(2, Player.inst.taxRate);
        // One tax period from the one house adds exactly the rate, 2 gold.
        Assert.Equal(gold + 2, Stock(FreeResourceType.Gold));
    }

    [Fact]
    public void ACharcoalMakerBurnsWoodFromTheKeepIntoCharcoal()
    {
        var game = new TestGame().Play();
        var keep = Town(game);
        var kiln = Build(game, "Industry", "charcoalmaker", keep.GetCell()).GetComponent<CharcoalMaker>();
        // Wood in the keep before the kiln starts, to show the kiln draws it down.
        int wood = Player.inst.keep.woodStack.Count();
        Assert.True(game.Until(90, () => kiln.charcoalStack.Count() > 0));
        Assert.True(Player.inst.keep.woodStack.Count() < wood);
    }

    /// <summary>A baker takes wheat from the keep and charcoal from a kiln and bakes bread.</summary>
    [Fact]
    public void ABakerBakesWheatAndCharcoalIntoBread()
    {
        var game = new TestGame().Play();
        var keep = Town(game);
        Build(game, "Industry", "charcoalmaker", keep.GetCell());
        var baker = Build(game, "Food", "baker", keep.GetCell()).GetComponent<Baker>();
        // Bread counts as made once any child of the bread stack is active.
        Assert.True(game.Until(150, () => baker.breadStack.Cast<UnityEngine.Transform>().Any(t => t.gameObject.activeSelf)));
    }

    /// <summary>A blacksmith takes ore and charcoal from piles left on the ground, as demolished workshops leave them, and makes tools.</summary>
    [Fact]
    public void ABlacksmithForgesOreAndCharcoalIntoTools()
    {
        var game = new TestGame().Play();
        var keep = Town(game);
        foreach (var t in new[] { FreeResourceType.IronOre, FreeResourceType.Charcoal })
        {
            // Two ground piles of three each, set on the keep's cell.
            FreeResourceManager.inst.GetAutoStackFor(t, 3).transform.position = keep.GetCell().Center;
        }
        var smith = Build(game, "Industry", "blacksmith", keep.GetCell()).GetComponent<Blacksmith>();
        // Ground piles count in the player's stock: 3 ore + 3 charcoal = 6.
        Assert.Equal(6, Stock(FreeResourceType.IronOre) + Stock(FreeResourceType.Charcoal));
        Assert.True(game.Until(120, () => smith.resourceStack.Count() > 0));
        Assert.Equal(0, Stock(FreeResourceType.IronOre));
        // Every tool made is in the smith's stack, so the two counts match.
        Assert.Equal(smith.resourceStack.Count(), Stock(FreeResourceType.Tools));
    }

    [Fact]
    public void AMarketStocksUpWithFoodFromTheKeep()
    {
        var game = new TestGame().Play();
        var keep = Town(game);
        var far = World.inst.GetCellData(keep.GetCell().x + 4, keep.GetCell().z + 1);
        // Each call lays the nearest road toward a cell four east and one north of the keep,
        // widening coverage so the 2x2 market has room.
        for (int i = 0; i < 3; i++)
        {
            Build(game, "Town", "road", far);
        }
        var market = (IResourceStorage)Build(game, "Food", "market", keep.GetCell()).GetComponent<Market>();
        Assert.True(game.Until(90, () => market.StoredPublicResources().Get(FreeResourceType.Wheat) > 0));
    }
}
