using System;
using System.Linq;
using Assets.Code;
using UnityEngine;
using Xunit;

public class ThreatTests
{
    /// <summary>A keep amid open land, a free cell all round it.</summary>
    static Building Keep(TestGame game)
    {
        var c = game.FreeCell();
        return game.Place("keep", World.inst.GetCellData(c.x - 1, c.z - 1));
    }

    /// <summary>A keep with a road beside it, so houses and towers may go next to it.</summary>
    static Building Town(TestGame game)
    {
        var keep = Keep(game);
        Build(game, "Town", "road", keep.GetCell());
        return keep;
    }

    /// <summary>Picks a one-cell building from the build menu and places it on the nearest open cell the town covers.</summary>
    static Building Build(TestGame game, string tab, string name, Cell near)
    {
        var cells = World.inst.GetCellsData().Where(c => c.Type == ResourceType.None && c.TreeAmount == 0 && c.OccupyingStructure.Count == 0
            && (name == "road" ? c.RoadConnectCoverage : c.RoadCoverage) > 0);
        foreach (var c in cells.OrderBy(c => Math.Abs(c.x - near.x) + Math.Abs(c.z - near.z)).Take(5))
        {
            game.Run("click " + tab, "click " + name, "point " + c.x + " " + c.z, "wait 0.6", "point " + c.x + " " + c.z, "mouse 0", "wait 0.2", "mouse 1");
            if (c.OccupyingStructure.Count > 0)
            {
                return c.OccupyingStructure[0];
            }
        }
        return null;
    }

    /// <summary>A building whose stone is in the keep and whose whole cost is at once on site, as the keep's own is.</summary>
    static Building Supplied(TestGame game, string tab, string name, Building keep)
    {
        keep.GetComponent<Keep>().stoneStack.Add(5);
        game.Run("wait 0.1");
        var b = Build(game, tab, name, keep.GetCell());
        b.AddBuildResource(b.Cost);
        return b;
    }

    /// <summary>Adds villagers at the keep the way the debug key Minus does.</summary>
    static void Crowd(Building keep, int count)
    {
        for (int i = 0; i < count; i++)
        {
            var v = World.inst.personModel.Create(Vector3.zero);
            Player.inst.Workers.Add(v);
            Player.inst.Homeless.Add(v);
            v.TeleportTo(keep.GetCell().Center);
        }
    }

    static Fire[] Fires() => FireManager.inst.fireContainer.GetComponentsInChildren<Fire>();

    /// <summary>
    /// Villagers fetch water at the well beside the house and douse the fire until it goes out,
    /// or it burns the house down first; either way their jobs end and the cell is freed.
    /// </summary>
    [Fact]
    public void VillagersFightAFireOnAHouse()
    {
        var game = new TestGame().Play();
        var keep = Town(game);
        var well = Supplied(game, "Town", "well", keep);
        var house = Build(game, "Town", "smallhouse", well.GetCell());
        Assert.True(game.Until(40, well.IsBuilt));
        var cell = house.GetCell();

        FireManager.inst.StartFireAt(cell);
        var fire = cell.GetAssociatedData<Fire>();
        Assert.True(cell.Busy);
        Assert.True(game.Until(40, () => fire.Dying));
        Assert.True(fire.life < 1);
        Assert.Equal(fire.life > 0 ? "rubble" : "smallhouse", cell.TopStructure.UniqueName);
        Assert.False(cell.Busy);
        Assert.DoesNotContain(JobSystem.inst.jobs, j => j.employer == (IEmployer)fire);
        game.Run("wait 7");
        Assert.Null(cell.GetAssociatedData<Fire>());
    }

    /// <summary>
    /// A fire put out spares its building; a cell already burning takes no second fire; a sure
    /// spread reaches every neighbour, but none from a cell beside a built well.
    /// </summary>
    [Fact]
    public void FireRules()
    {
        var game = new TestGame().Play();
        var keep = Town(game);
        var house = Build(game, "Town", "smallhouse", keep.GetCell());
        FireManager.inst.StartFireAt(house.GetCell());
        var fire = house.GetCell().GetAssociatedData<Fire>();
        FireManager.inst.StartFireAt(house.GetCell());
        Assert.Single(Fires());
        fire.PutOut(1);
        game.Run("wait 0.1");
        Assert.True(fire.Dying);
        Assert.Same(house, house.GetCell().TopStructure);

        var well = Supplied(game, "Town", "well", keep);
        Assert.True(game.Until(40, well.IsBuilt));
        var open = game.FreeCell(1, keep.GetCell().x, keep.GetCell().z);
        var guarded = World.inst.GetCellsData().First(c => c.Type == ResourceType.None && c.TreeAmount == 0 && c.OccupyingStructure.Count == 0
            && Vector3.Distance(c.Position, well.GetCell().Position) < 3);
        FireManager.inst.StartFireAt(open, 1, 1, 1, 1);
        FireManager.inst.StartFireAt(guarded, 1, 1, 1, 1);
        game.Run("wait 8");
        Assert.All(open.Neighbors, n => Assert.NotNull(n.GetAssociatedData<Fire>()));
        Assert.All(guarded.Neighbors, n => Assert.Null(n.GetAssociatedData<Fire>()));
    }

    [Fact]
    public void RaidersLandAndBurnBuildingsAndCarryOffVillagers()
    {
        var game = new TestGame().Play();
        var keep = Town(game);
        Build(game, "Town", "smallhouse", keep.GetCell());
        RaiderSystem.inst.SpawnDecider(2, 4, 1);
        Assert.True(game.Until(120, () => Fires().Length > 0 && Player.inst.TotalWorkers() < Player.inst.InitialWorkers));
        Assert.Contains(RaiderSystem.inst.raiderSpawns, s => s.state == RaiderSpawn.RaidState.Attacking);
    }

    [Fact]
    public void AStaffedArcherTowerKillsRaidersAndTheBeatenRaidSailsOff()
    {
        var game = new TestGame().Play();
        var keep = Town(game);
        var tower = Supplied(game, "Castle", "archer", keep);
        RaiderSystem.inst.SpawnDecider(2, 4, 1);
        RaiderSpawn beaten = null;
        Assert.True(game.Until(80, () => (beaten = RaiderSystem.inst.raiderSpawns.FirstOrDefault(s => s.aliveRaiders.Any(r => !r.IsAlive()))) != null));
        Assert.True(tower.IsBuilt() && tower.GetWorkerPercent() > 0);
        Assert.True(game.Until(60, () => !RaiderSystem.inst.raiderSpawns.Contains(beaten)));
    }

    /// <summary>An ogre, kill quota one in a small town, wrecks one of two houses and walks back to sleep.</summary>
    [Fact]
    public void AnOgreKnocksDownAHouseThenGoesBackToSleep()
    {
        var game = new TestGame().Play();
        var keep = Town(game);
        var houses = new[] { Build(game, "Town", "smallhouse", keep.GetCell()), Build(game, "Town", "smallhouse", keep.GetCell()) };
        var cells = houses.Select(h => h.GetCell()).ToArray();
        // As the debug key O does, on open land a few cells off.
        var ogre = UnityEngine.Object.Instantiate(RaiderSystem.inst.spawnPrefab.ogrePrefab);
        ogre.transform.position = World.inst.GetCellsData().First(c => c.Type == ResourceType.None && c.TreeAmount == 0 && c.OccupyingStructure.Count == 0
            && Vector3.Distance(c.Position, cells[0].Position) is > 3 and < 5).Center;
        ogre.Wake();
        Assert.True(game.Until(60, () => cells.Count(c => c.TopStructure.UniqueName == "rubble") == 1));
        Assert.True(game.Until(60, ogre.IsSleeping));
        var spared = houses.Single(h => h);
        Assert.Equal(spared.ModifiedMaxLife, spared.Life);
        Assert.Equal(keep.ModifiedMaxLife, keep.Life);
    }

    [Fact]
    public void ADragonBreathesFireOnTheTownAndLeaves()
    {
        var game = new TestGame().Play();
        Build(game, "Town", "smallhouse", Town(game).GetCell());
        DragonSpawn.inst.DragonVisit(1);
        var dragon = DragonSpawn.inst.currentDragons.Single();
        Assert.True(game.Until(150, () => Fires().Length > 0));
        Assert.True(game.Until(20, () => dragon.GetState() == DragonController.DragonState.Leaving));
    }

    [Fact]
    public void AnArcherTowerShootsDownAWeakDragon()
    {
        var game = new TestGame().Play();
        var tower = Supplied(game, "Castle", "archer", Town(game));
        var dragon = UnityEngine.Object.Instantiate(DragonSpawn.inst.dragonLevel1Prefab).GetComponent<DragonController>();
        DragonSpawn.inst.Spawn(dragon, 1, 600, 3, 0, 2, 3, 1);
        Assert.True(game.Until(90, () => dragon.GetState() == DragonController.DragonState.Dead));
        Assert.True(game.Until(30, () => dragon.transform.position.y <= 0));
        Assert.True(game.Until(30, () => DragonSpawn.inst.currentDragons.Count == 0));
    }

    /// <summary>
    /// A town of five never draws raiders; over a year a town of 66 gets a raid but no dragon on
    /// Easy, and a dragon but no raid when peaceful.
    /// </summary>
    [Fact]
    public void RaidsNeedATownAndEasyHasNoDragonsAndPeacefulNoRaids()
    {
        foreach (var (mode, easy) in new[] { ("Easy", true), ("Peaceful", false) })
        {
            var game = new TestGame();
            game.Run("click New", "click " + mode, "click Start map", "click Accept", "wait 0.5");
            var keep = Keep(game);
            if (easy)
            {
                RaiderSystem.inst.SpawnDecider();
                game.Run("wait 1");
                Assert.Empty(RaiderSystem.inst.raiderSpawns);
            }
            Crowd(keep, 61);
            Weather.inst.weatherTimeScale = 20;
            Assert.True(game.Until(10, () => Player.inst.CurrYear == 2));
            game.Run("wait 1");
            Assert.Equal(easy, RaiderSystem.inst.raiderSpawns.Count > 0);
            Assert.Equal(!easy, DragonSpawn.inst.currentDragons.Count > 0);
        }
    }
}
