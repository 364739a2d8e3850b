using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code;
using UnityEngine;
using Xunit;

public class WorldTests
{
    [Fact]
    public void JobBoardStaffsAnOpenWorkplaceAndFreesItsWorkerWhenClosedOrDemolished()
    {
        var game = Play();
        var at = Town(game);
        var pile = Build(game, "Industry", "smallstockpile", at.x - 1, at.z);
        game.Run("wait 7");
        Job job = pile.jobs.Single();
        Villager worker = job.employee;
        Assert.NotNull(worker);
        Assert.Same(job, worker.job);

        game.Run("mouse 1", "point " + (at.x - 1) + " " + at.z, "mouse 0", "click Door", "wait 0.2");
        Assert.False(pile.IsOpen());
        Assert.Null(job.employee);
        Assert.Null(worker.job);

        game.Run("click Door", "wait 0.2");
        Assert.NotNull(job.employee);
        worker = job.employee;

        game.Run("click 垃圾", "wait 0.2");
        Assert.Null(worker.job);
        Assert.DoesNotContain(job, JobSystem.inst.jobs);
    }

    /// <summary>
    /// With no food in store, residents eat their pantry empty, miss meals and some starve, while
    /// the town's mood from food sinks.
    /// </summary>
    [Fact]
    public void ResidentsEatTheirPantryAndStarveWhenFoodIsGone()
    {
        var game = Play();
        Player.inst.StartingResources = ResourceAmount.Make(FreeResourceType.Gold, 100);
        Player.inst.InitialWorkers = 8;
        var at = Town(game);
        var home = Build(game, "Town", "smallhouse", at.x - 2, at.z + 1).GetComponent<Home>();
        game.Run("wait 5");
        Assert.Equal(3, home.Residents.Count);

        game.Run("wait 15");
        Assert.False(home.HasResources(ResourceAmount.Make(FreeResourceType.Wheat, 1)));
        Assert.True(Player.inst.HappinessFromFood < 0);
        Assert.True(Player.inst.TotalWorkers() < 8);
        Assert.Contains("平民饿死了", game.Run("screen"));
    }

    [Fact]
    public void VillagerWalksRoundALakeToItsDestination()
    {
        var game = Play(3);
        game.Place("keep", game.FreeCell());
        game.Run("click Speed 3", "wait 7");
        var (from, to) = AcrossALake();
        var v = Player.inst.Workers.First(w => w.job == null);
        v.TeleportTo(from.Center);

        var path = new List<Vector3>();
        World.inst.FindFootPath(from.Center, to.Center, ref path);
        Assert.DoesNotContain(path, p => World.inst.GetCellData(p).Type == ResourceType.Water);
        Assert.True(v.MoveTo(to.Center));
        game.Run("wait 5");
        Assert.False(v.IsTraveling());
        Assert.True(Vector3.Distance(v.transform.position, to.Center) < 0.01f);

        var stone = World.inst.GetCellsData().First(c => c.Type == ResourceType.Stone || c.Type == ResourceType.UnusableStone);
        Assert.False(v.MoveTo(stone.Center));
    }

    /// <summary>
    /// A tree planted as a forester replants holds its cell busy while it grows: no second tree
    /// and no felling there until it is grown.
    /// </summary>
    [Fact]
    public void GrowingTreeHoldsItsCellBusyUntilGrown()
    {
        var game = Play();
        var cell = game.FreeCell(1);
        TreeSystem.inst.PlaceTree(cell);
        int tree = cell.FirstTree();
        TreeSystem.inst.PlaceTree(cell);
        TreeSystem.inst.FellAllTrees(cell);
        Assert.True(cell.Busy);
        Assert.Equal(1, cell.TreeAmount);

        game.Run("wait 2");
        Assert.InRange(TreeSystem.inst.GetTree(tree).scale.y, 0.1f, 0.7f);
        game.Run("wait 5");
        Assert.False(cell.Busy);
        Assert.InRange(TreeSystem.inst.GetTree(tree).scale.y, 0.75f, 1f);
        TreeSystem.inst.PlaceTree(cell);
        Assert.Equal(2, cell.TreeAmount);
    }

    [Fact]
    public void LoadingBringsBackEveryTree()
    {
        var game = Play();
        var trees = World.inst.GetCellsData().Select(c => c.TreeAmount).ToArray();
        game.Run("click Menu", "click Save", "click Slot", "click Menu", "click Load", "click Slot", "click Yes", "wait 0.5");
        Assert.Equal(trees, World.inst.GetCellsData().Select(c => c.TreeAmount));
    }

    [Fact]
    public void NewMapHasAWaterRimStoneAndTreesAndRepeatsForTheSameSeed()
    {
        var game = new TestGame();
        game.Run("click New", "click Easy");
        UnityEngine.Random.InitState(7);
        string map = game.Run("click Regenerate", "map");
        var w = World.inst;
        Assert.All(w.GetCellsData().Where(c => c.x == 0 || c.z == 0 || c.x == w.GridWidth - 1 || c.z == w.GridHeight - 1),
            c => Assert.Equal(ResourceType.Water, c.Type));
        Assert.Contains(w.GetCellsData(), c => c.Type == ResourceType.Stone);
        Assert.Contains(w.GetCellsData(), c => c.TreeAmount > 0);

        UnityEngine.Random.InitState(7);
        Assert.Equal(map, game.Run("click Regenerate", "map"));
    }

    /// <summary>
    /// Castle blocks stack on castle blocks and a ballista tops them; demolishing a block takes
    /// down what stands on it.
    /// </summary>
    [Fact]
    public void StackedBuildingsNeedTheRightBaseAndFallWithIt()
    {
        var game = Play();
        var at = game.FreeCell();
        var tree = World.inst.GetCellsData().First(c => c.TreeAmount > 0);
        Assert.Equal(PlacementValidationResult.MustBeOnFlatLand, World.inst.CanPlace(Put("castleblock", tree)));
        Assert.Equal(PlacementValidationResult.OnlyStackOnCastleBlocks, World.inst.CanPlace(Put("ballista", at)));

        var blocks = new List<Building>();
        foreach (string name in new[] { "castleblock", "castleblock", "ballista" })
        {
            var b = Put(name, at);
            Assert.Equal(PlacementValidationResult.Valid, World.inst.CanPlace(b));
            World.inst.Place(b);
            blocks.Add(b);
        }
        Assert.Equal(blocks, at.OccupyingStructure);
        Assert.Equal(2, at.CurrentStackHeight());

        World.inst.DemolishBuilding(blocks[1]);
        Assert.Equal(new[] { blocks[0] }, at.OccupyingStructure);
        Assert.DoesNotContain(blocks[2], Player.inst.Buildings);
    }

    [Fact]
    public void NeighbourAndRadiusQueriesStayOnTheGridAndCountOnlyBuiltBuildings()
    {
        var game = Play();
        var w = World.inst;
        var corner = w.GetCellData(0, 0);
        Assert.Equal(new[] { w.GetCellData(1, 0), w.GetCellData(0, 1), null, null }, w.GetNeighborCells(corner));
        Assert.Equal(2, corner.Neighbors.Length);

        var at = game.FreeCell();
        game.Place("keep", at);
        Assert.False(w.IsBuildingInRadius<Keep>(at.x + 4, at.z, 2));
        game.Run("click Speed 3", "wait 7");
        Assert.True(w.IsBuildingInRadius<Keep>(at.x + 4, at.z, 2));
        Assert.False(w.IsBuildingInRadius<Keep>(at.x + 4, at.z + 4, 2));
        Assert.False(w.IsBuildingInRadius<Keep>(0, 0, 3));
    }

    /// <summary>
    /// A new game on easy on a map made from a fixed seed. The menu's first map depends on the
    /// test before: tearing down its scene sends villagers away, which draws random numbers.
    /// </summary>
    static TestGame Play(int seed = 1)
    {
        var game = new TestGame();
        game.Run("click New", "click Easy");
        UnityEngine.Random.InitState(seed);
        game.Run("click Regenerate", "click Start map", "click Accept", "wait 0.5");
        return game;
    }

    /// <summary>A keep with a road by its west side, as a player starts a town.</summary>
    static Cell Town(TestGame game)
    {
        var at = game.FreeCell();
        game.Place("keep", at);
        game.Run("click Speed 3", "wait 7");
        Build(game, "Town", "road", at.x - 1, at.z + 1);
        return at;
    }

    /// <summary>
    /// Picks a building from a tab of the build menu and places it at the cell, once the camera
    /// has stood still for a second after the shake of the last placement, so the pointer stays
    /// over the cell.
    /// </summary>
    static Building Build(TestGame game, string tab, string name, int x, int z)
    {
        for (int i = 0, still = 0; i < 300 && still < 10; i++)
        {
            var before = Camera.main.transform.position;
            game.Run("wait 0.1");
            still = Vector3.Distance(before, Camera.main.transform.position) < 0.002f ? still + 1 : 0;
        }
        // A right click first drops the road the game stages again after a road.
        game.Run("mouse 1", "click Build", "click " + tab, "click " + name, "point " + x + " " + z, "wait 0.6", "mouse 0", "wait 0.2");
        return World.inst.GetCellData(x, z).OccupyingStructure.LastOrDefault();
    }

    /// <summary>A building off the prefab, ready to place on top of the cell's stack.</summary>
    static Building Put(string name, Cell at)
    {
        var b = UnityEngine.Object.Instantiate(GameState.inst.GetPlaceableByUniqueName(name));
        b.Init();
        b.transform.position = at.Position + new Vector3(0, at.CurrentStackHeight(), 0);
        return b;
    }

    /// <summary>Open land on both sides of a lake, on one row.</summary>
    static (Cell, Cell) AcrossALake()
    {
        var w = World.inst;
        var sea = new HashSet<Cell> { w.GetCellData(0, 0) };
        var todo = new Stack<Cell>(sea);
        while (todo.Count > 0)
        {
            foreach (var n in todo.Pop().Neighbors.Where(n => n.Type == ResourceType.Water && sea.Add(n)))
            {
                todo.Push(n);
            }
        }
        foreach (var c in w.GetCellsData().Where(c => c.Type == ResourceType.Water && !sea.Contains(c)))
        {
            int a = c.x, b = c.x;
            while (w.GetCellData(a, c.z).Type == ResourceType.Water) a--;
            while (w.GetCellData(b, c.z).Type == ResourceType.Water) b++;
            if (w.GetCellData(a, c.z).Type == ResourceType.None && w.GetCellData(b, c.z).Type == ResourceType.None)
            {
                return (w.GetCellData(a, c.z), w.GetCellData(b, c.z));
            }
        }
        throw new InvalidOperationException("no lake");
    }
}
