/*
 * Plays the game through TestGame's text commands to check the economy: building costs and
 * delivery, housing, demolition refunds, storage, gathering buildings, placement rules and a
 * resource stack's claims. Most tests first call Town, which finds a spot where a keep and the
 * cells a plan asks for are open and on screen, builds the keep, lays the plan's roads and hands
 * back the cells to build on. Put then places buildings on those cells. Until runs game time until
 * a condition holds or a time budget runs out, so each test asserts the condition again afterward.
 * State is read from the shared Player, World and GameUI instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code;
using Xunit;
using static FreeResourceType;

public class EconomyTests
{
    [Fact]
    public void BuildersCarryAHousesCostFromTheKeepAndRaiseIt()
    {
        var game = new TestGame().Play();
        // Beside(Open) asks for one open cell near a road laid beside the keep; site[0] is that
        // cell.
        var site = Town(game, Beside(Open));
        var house = Put(game, "Town", "smallhouse", site[0]);
        // The wood stock drops as soon as the house is placed, before any builder arrives.
        Assert.Equal(12 - 1 - 4, Stock(Tree));

        Until(game, () => house.IsBuilt(), 60);
        // When the house is built, the collected amount equals its cost. The keep's pile then
        // matches the stock from placement time, so the builders took that wood from the pile and
        // it was not charged a second time.
        Assert.True(house.CollectedForBuild == house.Cost);
        Assert.Equal(12 - 1 - 4, Player.inst.keep.woodStack.Count());
        Assert.Equal(12 - 1 - 4, Stock(Tree));
    }

    [Fact]
    public void ABuiltHouseTakesInHomelessVillagers()
    {
        var game = new TestGame().Play();
        var site = Town(game, Beside(Open));
        var home = Put(game, "Town", "smallhouse", site[0]).GetComponent<Home>();
        Assert.Equal(5, Player.inst.Homeless.Count);

        // Until stops as soon as three residents have moved in, and the homeless count falls by
        // those same three.
        Until(game, () => home.Residents.Count == 3, 60);
        Assert.Equal(3, home.Residents.Count);
        Assert.Equal(2, Player.inst.Homeless.Count);
        Assert.All(home.Residents, v => Assert.Same(home, v.Residence));
    }

    [Fact]
    public void DemolishingABuiltHouseLeavesHalfItsWood()
    {
        var game = new TestGame().Play();
        var site = Town(game, Beside(Open));
        var house = Put(game, "Town", "smallhouse", site[0]);
        Until(game, () => house.IsBuilt(), 60);
        // Selecting the finished house's cell opens its panel, and the next click demolishes it
        // through that panel.
        Select(game, site[0]);
        game.Run("click 垃圾", "wait 0.5");

        // A destroyed UnityEngine.Object converts to false, so this checks that the house is gone.
        Assert.False(house);
        Assert.Empty(site[0].OccupyingStructure);
        Assert.Equal(12 - 1 - 4 + 2, Stock(Tree));
    }

    [Fact]
    public void DemolishingASiteGivesBackTheWoodDeliveredToIt()
    {
        var game = new TestGame().Play();
        var site = Town(game, Beside(Open));
        var house = Put(game, "Town", "smallhouse", site[0]);
        // A step of 0.2 seconds ends the wait soon after the first wood arrives, so the site is
        // still unfinished when it is demolished, as the next assertion checks.
        Until(game, () => house.CollectedForBuild.Get(Tree) > 0, 60, 0.2f);
        Select(game, site[0]);
        Assert.False(house.IsBuilt());
        game.Run("click Demolish", "wait 0.1");

        Assert.False(house);
        // The whole amount charged at placement returns to the stock at once. The keep's pile only
        // refills as the delivered wood is carried back, which is why the later check waits.
        Assert.Equal(12 - 1, Stock(Tree));
        Until(game, () => Player.inst.keep.woodStack.Count() == 12 - 1, 60);
        Assert.Equal(12 - 1, Player.inst.keep.woodStack.Count());
    }

    [Fact]
    public void AGranaryRaisesTheFoodTheTownCanHold()
    {
        var game = new TestGame().Play();
        var site = Town(game, Beside(Open));
        // The food line on the screen shows stock over capacity. The extra wait after the granary
        // is built gives the game a moment before the screen is read again.
        Assert.Contains("Food: 30/50", game.Run("screen"));
        var granary = Put(game, "Food", "smallgranary", site[0]);
        Until(game, () => granary.IsBuilt(), 60);
        game.Run("wait 0.1");
        Assert.Contains("Food: 30/75", game.Run("screen"));
    }

    [Fact]
    public void ChopOnATreeCellFellsItsTreesAndTheWoodIsCarriedHome()
    {
        var game = new TestGame().Play();
        // Here the planned cell is one with trees and no resource type: a cell to chop, not one to
        // build on.
        var site = Town(game, Beside(c => c.Type == ResourceType.None && c.TreeAmount > 0));
        var tree = site[0];
        int trees = tree.TreeAmount;
        Select(game, tree);
        Assert.Contains("Chop [button]", game.Run("screen"));
        game.Run("click Chop");

        // Each felled tree is expected to add two wood to the keep's pile, so a cell with 3 trees
        // raises the target by 6.
        Until(game, () => Player.inst.keep.woodStack.Count() == 12 - 1 + 2 * trees, 120);
        Assert.Equal(0, tree.TreeAmount);
        Assert.Equal(12 - 1 + 2 * trees, Player.inst.keep.woodStack.Count());
    }

    [Fact]
    public void IronOreFromAMineIsStoredInAStockpile()
    {
        var game = new TestGame().Play();
        // Two cells are asked for: one open and touching an iron deposit on a side (not
        // diagonally) for the mine, and any other open cell for the stockpile.
        var site = Town(game, Beside(c => Open(c) && World.inst.IsResourceAdjacentCardinal(c.x, c.z, ResourceType.IronDeposit), Open));
        var mine = Put(game, "Industry", "ironmine", site[0]);
        var pile = Put(game, "Industry", "smallstockpile", site[1]).GetComponent<Stockpile>();
        Assert.NotNull(mine);

        Until(game, () => pile.StoredPublicResources().Get(IronOre) > 0, 120);
        Assert.True(pile.StoredPublicResources().Get(IronOre) > 0);
        // The player's iron ore equals what is in the pile plus what still sits in the mine's own
        // stack, so no ore is counted anywhere else at that moment.
        Assert.Equal(pile.StoredPublicResources().Get(IronOre) + mine.GetComponent<IronMine>().resourceStack.Count(), Stock(IronOre));
    }

    [Fact]
    public void AForesterFellsNearbyTreesAndTheWoodIsCarriedHome()
    {
        var game = new TestGame().Play();
        // The forester's cell must have a tree within radius 3, found with Around.
        var site = Town(game, Beside(c => Open(c) && Around(c, 3, n => n.TreeAmount > 0) != null));
        Assert.NotNull(Put(game, "Industry", "forester", site[0]));

        // The check is a lower bound, so extra felling that happens before Until notices does not
        // fail it.
        Until(game, () => Player.inst.keep.woodStack.Count() >= 12 - 1 - 4 + 4, 120);
        Assert.True(Player.inst.keep.woodStack.Count() >= 12 - 1 - 4 + 4);
    }

    [Fact]
    public void AQuarryBesideADepositCutsStone()
    {
        var game = new TestGame().Play();
        var site = Town(game, Beside(c => Open(c) && World.inst.IsResourceAdjacentCardinal(c.x, c.z, ResourceType.Stone)));
        Assert.NotNull(Put(game, "Industry", "quarry", site[0]));

        Until(game, () => Player.inst.keep.stoneStack.Count() >= 2, 120);
        Assert.True(Player.inst.keep.stoneStack.Count() >= 2);
    }

    [Fact]
    public void AFarmBringsInWheat()
    {
        var game = new TestGame().Play();
        // A 3x3 field beside the keep, its sides covered by a line of four roads each.
        var site = Town(game, (kx, kz) =>
        {
            // Each r turns the layout one more quarter turn about the keep's middle cell (kx+1,
            // kz+1), so the four sides of the keep are tried in turn.
            for (int r = 0; r < 4; r++)
            {
                Func<int, int, Cell> at = (dx, dz) =>
                {
                    // This applies (dx, dz) → (-dz, dx) r times; for r = 1 the road offset (-2,
                    // -1) becomes (1, -2).
                    for (int i = 0; i < r; i++)
                    {
                        (dx, dz) = (-dz, dx);
                    }
                    return World.inst.GetCellData(kx + 1 + dx, kz + 1 + dz);
                };
                // Roads form two lines at dx = -2 and dx = 2, running from dz = -1 to -4. The
                // cells at dz = -1 sit beside the keep block, whose offsets run from -1 to 1.
                var roads = Enumerable.Range(0, 8).Select(i => at(i < 4 ? -2 : 2, -1 - i % 4)).ToArray();
                // The field is the 3x3 block dx -1..1, dz -4..-2, which lies against the keep's
                // side between the two road lines.
                var field = Enumerable.Range(0, 9).Select(i => at(i % 3 - 1, -4 + i / 3)).ToArray();
                if (roads.All(Open) && field.All(c => Open(c) && c.fertile > 0))
                {
                    // The roads go out as the list to lay. The field cell with the least x + z is
                    // the spot the farm is placed on; of (5,7) and (6,7), the first wins.
                    return new[] { roads, new[] { field.OrderBy(c => c.x + c.z).First() } };
                }
            }
            // Null makes Town move on to the next keep spot.
            return null;
        });
        var farm = Put(game, "Food", "farm", site[0]);
        Assert.NotNull(farm);
        Until(game, () => farm.IsBuilt(), 90);
        Until(game, () => Stock(Wheat) > 30, 90);
        Assert.True(Stock(Wheat) > 30);
    }

    [Fact]
    public void TheGroundDecidesWhereTheFirstBuildingMayStand()
    {
        new TestGame().Play();
        // Lists every grid cell row by row: index i is cell (i % width, i / width).
        var cells = Enumerable.Range(0, World.inst.GridWidth * World.inst.GridHeight).Select(i => World.inst.GetCellData(i % World.inst.GridWidth, i / World.inst.GridWidth)).ToList();
        // True when the 3x3 block with c at its low corner is all of type None. Through ?., a null
        // cell gives a null type, which is not None, so the block fails.
        Func<Cell, bool> fieldOfNone = c => Enumerable.Range(0, 9).All(i => World.inst.GetCellData(c.x + i % 3, c.z + i / 3)?.Type == ResourceType.None);

        Assert.Equal(PlacementValidationResult.MustBeOnFlatLand, Try("keep", cells.First(c => c.Type == ResourceType.Water)));
        Assert.Equal(PlacementValidationResult.MustBeOnFlatLand, Try("smallhouse", cells.First(c => c.Type == ResourceType.Stone)));
        Assert.Equal(PlacementValidationResult.MustBeOnFlatLand, Try("smallhouse", cells.First(c => c.TreeAmount > 0)));
        // Trees on the cell block a house (previous line) but not a keep whose 3x3 block has no
        // resource.
        Assert.Equal(PlacementValidationResult.Valid, Try("keep", cells.First(c => c.TreeAmount > 0 && fieldOfNone(c))));
        Assert.Equal(PlacementValidationResult.QuarryMustBeAdjacentToStone, Try("quarry", cells.First(c => Open(c) && !World.inst.IsResourceAdjacentCardinal(c.x, c.z, ResourceType.Stone))));
        Assert.Equal(PlacementValidationResult.Valid, Try("quarry", cells.First(c => Open(c) && World.inst.IsResourceAdjacentCardinal(c.x, c.z, ResourceType.Stone))));
        Assert.Equal(PlacementValidationResult.IronMineMustBeAdjacentToIron, Try("ironmine", cells.First(c => Open(c) && !World.inst.IsResourceAdjacentCardinal(c.x, c.z, ResourceType.IronDeposit))));
    }

    [Fact]
    public void OnceAKeepStandsBuildingsNeedTerritoryAndAFreeCellAndNoSecondKeepIsOffered()
    {
        var game = new TestGame().Play();
        var site = Town(game, Beside(Open));
        // Scans a 30 by 30 block of cells row by row for an open cell that no road covers.
        var far = Enumerable.Range(0, 900).Select(i => World.inst.GetCellData(i % 30, i / 30)).First(c => Open(c) && c.RoadCoverage == 0);

        Assert.Equal(PlacementValidationResult.Valid, Try("smallhouse", site[0]));
        // A house is refused on that far cell, while a castle block on the same cell passes.
        Assert.Equal(PlacementValidationResult.OutsideOfTerritory, Try("smallhouse", far));
        Assert.Equal(PlacementValidationResult.Valid, Try("castleblock", far));
        // The cell of any laid road counts as taken.
        Assert.Equal(PlacementValidationResult.ExistingStructure, Try("smallhouse", Player.inst.Buildings.First(b => b.UniqueName == "road").GetCell()));
        string castle = game.Run("click Castle", "screen");
        Assert.Contains("gate [button]", castle);
        Assert.DoesNotContain("keep [button]", castle);
    }

    [Fact]
    public void AResourceStackHoldsUpToItsCapacityAndClaimsHoldBackUnits()
    {
        new TestGame().Play();
        // A fresh copy of the quarry gives a stack to test without placing anything in the world.
        var stack = UnityEngine.Object.Instantiate(GameState.inst.GetPlaceableByUniqueName("quarry")).GetComponent<Quarry>().resourceStack;
        int max = stack.MaxCapacity();
        // Filling to max - 2 and then adding 5 takes only 2. Removing max + 3 from the graphical
        // stack removes just the max it holds and leaves the stack empty.
        Assert.Equal(max - 2, stack.Add(max - 2));
        Assert.Equal(2, stack.Add(5));
        Assert.Equal(max, stack.Count());
        Assert.Equal(max, stack.GraphicalStack.Remove(max + 3));
        // This leaves five units, which the numbers below work from.
        stack.Add(5);

        var a = World.inst.personModel.Create(UnityEngine.Vector3.zero);
        var b = World.inst.personModel.Create(UnityEngine.Vector3.zero);
        // Stone claims get units but a wheat claim gets 0, so this stack holds stone.
        Assert.Equal(0, stack.MakeClaim(Wheat, 1, a));
        Assert.Equal(3, stack.MakeClaim(Stone, 3, a));
        // b asks for 4 of the 5, but only 2 are unclaimed, so a claim is cut to what is left.
        Assert.Equal(2, stack.MakeClaim(Stone, 4, b));
        Assert.False(stack.Available(Stone));
        // Releasing a's 3 leaves 5 - 2 = 3 free. Handing one out drops the count to 4 and the free
        // amount to 4 - 2 = 2, because b's claim still holds.
        stack.ReleaseClaim(Stone, a);
        Assert.Equal(3, stack.AvailableAmount().Get(Stone));
        Assert.NotNull(stack.ProvideResource(Stone));
        Assert.Equal(4, stack.Count());
        Assert.Equal(2, stack.AvailableAmount().Get(Stone));
    }

    // ---- helpers ----

    /// <summary>What World.CanPlace says of a fresh copy of the building set down at the cell.</summary>
    static PlacementValidationResult Try(string name, Cell at)
    {
        var b = UnityEngine.Object.Instantiate(GameState.inst.GetPlaceableByUniqueName(name));
        b.Init();
        b.transform.position = at.Position;
        var result = World.inst.CanPlace(b);
        // The copy is destroyed after the check so that no test building stays in the scene.
        UnityEngine.Object.Destroy(b.gameObject);
        return result;
    }

    static int Stock(FreeResourceType type)
    {
        // Reads the player's ledger. This can differ for a while from the keep's visible piles, as
        // the demolition test shows.
        return Player.inst.Resources.Get(type);
    }

    static bool Open(Cell c)
    {
        return c != null && c.Type == ResourceType.None && c.TreeAmount == 0 && c.OccupyingStructure.Count == 0 && c.SubStructure.Count == 0;
    }

    /// <summary>The first cell within r of c that passes the test, or null.</summary>
    static Cell Around(Cell c, int r, Func<Cell, bool> test)
    {
        // Scans the (2r+1) square row by row from offset (-r, -r) and keeps only cells inside the
        // circle of radius r. For r = 2 that is 25 lookups and 12 candidates besides c, since (±2,
        // ±1) and (±2, ±2) lie outside.
        for (int i = 0; i < (2 * r + 1) * (2 * r + 1); i++)
        {
            int dx = i % (2 * r + 1) - r, dz = i / (2 * r + 1) - r;
            var n = World.inst.GetCellData(c.x + dx, c.z + dz);
            if (n != null && n != c && dx * dx + dz * dz <= r * r && test(n))
            {
                return n;
            }
        }
        return null;
    }

    /// <summary>
    /// A plan of one road beside the keep whose territory reaches a cell for each test, in order.
    /// </summary>
    static Func<int, int, Cell[][]> Beside(params Func<Cell, bool>[] fits)
    {
        // kx, kz is the keep's low corner, and its 3x3 block spans kx..kx+2 and kz..kz+2.
        return (kx, kz) =>
        {
            for (int i = 0; i < 25; i++)
            {
                // Candidate roads lie in the 5x5 square one cell round the keep.
                var road = World.inst.GetCellData(kx - 1 + i % 5, kz - 1 + i / 5);
                // Exactly one of x or z must lie on that square's border. This picks the 12 cells
                // along the keep's sides and leaves out the four corners, which touch the keep
                // only diagonally.
                bool ring = road != null && (road.x == kx - 1 || road.x == kx + 3) != (road.z == kz - 1 || road.z == kz + 3);
                // The road sits at index 0, so the Contains check below also keeps each building
                // cell off the road.
                var cells = new List<Cell> { road };
                foreach (var fit in fits)
                {
                    // Each test gets a cell within radius 2 of the road that is not taken yet and
                    // lies outside the keep. A road that is off the ring or not open gives null
                    // for every test.
                    var t = ring && Open(road) ? Around(road, 2, c => fit(c) && !cells.Contains(c) && (c.x < kx || c.x > kx + 2 || c.z < kz || c.z > kz + 2)) : null;
                    cells.Add(t);
                }
                // The first road where every test found a cell wins. The result is {[road], [cells
                // in test order]}.
                if (!cells.Contains(null))
                {
                    return new[] { cells.Take(1).ToArray(), cells.Skip(1).ToArray() };
                }
            }
            return null;
        };
    }

    /// <summary>
    /// Builds a keep on the first open spot in view where the plan finds its cells (the
    /// roads to lay, in order, and the cells to build on), lays those roads and returns the cells
    /// to build on.
    /// </summary>
    static Cell[] Town(TestGame game, Func<int, int, Cell[][]> plan)
    {
        var w = World.inst;
        // The keep's low corner runs from 1 to size - 5, so the ring one cell out (up to kx + 3)
        // stays on the grid; with width 30, kx stops at 25 and the ring at 28.
        for (int kz = 1; kz < w.GridHeight - 4; kz++)
        {
            for (int kx = 1; kx < w.GridWidth - 4; kx++)
            {
                // The plan is asked only when the 3x3 keep block is open.
                var cells = Enumerable.Range(0, 9).All(i => Open(w.GetCellData(kx + i % 3, kz + i / 3))) ? plan(kx, kz) : null;
                // Every planned cell and the keep's corner must be on screen, since each one is
                // placed by pointing at it.
                if (cells != null && cells.SelectMany(c => c).Append(w.GetCellData(kx, kz)).All(Seen))
                {
                    Assert.NotNull(Put(game, "Castle", "keep", w.GetCellData(kx, kz)));
                    // Speed 3 shortens the wait for the keep, which gets a budget of 30 seconds.
                    game.Run("click Speed 3");
                    Until(game, () => Player.inst.keep.GetComponent<Building>().IsBuilt(), 30);
                    // Opens the Town tab and picks the road tool once; the loop below lays every
                    // road with it.
                    game.Run("click Town", "click road");
                    foreach (var road in cells[0])
                    {
                        string point = "point " + road.x + " " + road.z;
                        // Each road gets the same double aim as in Put, just before its click.
                        game.Run(point, "wait 0.6", point, "mouse 0", "wait 0.2");
                        Assert.NotEmpty(road.OccupyingStructure);
                    }
                    game.Run("mouse 1", "wait 0.1");
                    return cells[1];
                }
            }
        }
        // Thrown when no spot on the grid fits the plan.
        throw new InvalidOperationException("no site");
    }

    /// <summary>
    /// Picks the building from the tab and clicks it onto the cell, aiming again just before the
    /// click since the camera still sways from the last placement; returns the building there.
    /// </summary>
    static Building Put(TestGame game, string tab, string name, Cell at)
    {
        string point = "point " + at.x + " " + at.z;
        game.Run("click " + tab, "click " + name, point, "wait 0.6", point, "mouse 0", "wait 0.2", "mouse 1", "wait 0.1");
        // Takes the last match from the structures on the cell, then from those in SubStructure.
        // It gives null when placement failed, which callers check with Assert.NotNull.
        return at.OccupyingStructure.Concat(at.SubStructure).LastOrDefault(b => b.UniqueName == name);
    }

    /// <summary>Whether the cell is well inside the screen, where a player would build.</summary>
    static bool Seen(Cell c)
    {
        var p = UnityEngine.Camera.main.WorldToScreenPoint(c.Center);
        // p.z > 0 keeps only points in front of the camera. The rest asks for the middle 90% of
        // the screen on both axes.
        return p.z > 0 && p.x > 0.05f * UnityEngine.Screen.width && p.x < 0.95f * UnityEngine.Screen.width && p.y > 0.05f * UnityEngine.Screen.height && p.y < 0.95f * UnityEngine.Screen.height;
    }

    /// <summary>Clicks the cell until it is selected, as a click on a villager standing there picks the villager.</summary>
    static void Select(TestGame game, Cell c)
    {
        // Tries up to ten clicks. The loop goes on while another cell is selected or the villager
        // panel is open, and it ends quietly if the selection never takes.
        for (int i = 0; i < 10 && (GameUI.inst.GetCellSelected() != c || GameUI.inst.personUI.gameObject.activeSelf); i++)
        {
            game.Run("point " + c.x + " " + c.z, "mouse 0", "wait 0.2");
        }
    }

    static void Until(TestGame game, Func<bool> done, float seconds, float step = 1)
    {
        // Waits in steps of step seconds until done holds or about seconds have passed, and
        // returns without failing on timeout; 60 seconds in steps of 0.2 is about 300 waits.
        for (float t = 0; t < seconds && !done(); t += step)
        {
            // Invariant formatting keeps a dot as the decimal mark, giving "wait 0.2" rather than
            // "wait 0,2" under cultures that use a comma.
            game.Run(FormattableString.Invariant($"wait {step}"));
        }
    }
}
