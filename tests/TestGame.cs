using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A game started as the user starts it: the host's scene, a fixed random seed, and the host's
/// commands. One engine runs at a time, so the tests run one after another.
/// </summary>
public sealed class TestGame
{
    public readonly GameHost Host;
    public readonly StringWriter Output = new StringWriter();

    public TestGame(int seed = 1)
    {
        UnityEngine.Random.InitState(seed);
        Time.timeScale = 1;
        Host = new GameHost(Path.Combine(Path.GetTempPath(), "citybuilder-tests", Guid.NewGuid().ToString("N")), Output);
    }

    public string Run(params string[] commands)
    {
        Output.GetStringBuilder().Clear();
        foreach (var c in commands)
        {
            Host.Run(c);
        }
        return Output.ToString();
    }

    /// <summary>Plays a second at a time until the condition holds or the seconds run out.</summary>
    public bool Until(int seconds, Func<bool> done)
    {
        for (int i = 0; i < seconds && !done(); i++)
        {
            Run("wait 1");
        }
        return done();
    }

    /// <summary>New game on easy, straight to the playing screen.</summary>
    public TestGame Play()
    {
        Run("click New", "click Easy", "click Start map", "click Accept", "wait 0.5");
        return this;
    }

    /// <summary>The centre of a free square of open land, size cells wide, away from (avoidX, avoidZ).</summary>
    public Cell FreeCell(int size = 3, int avoidX = -100, int avoidZ = -100)
    {
        var w = World.inst;
        int r = size / 2 + 1;
        for (int z = r; z < w.GridHeight - r; z++)
        {
            for (int x = r; x < w.GridWidth - r; x++)
            {
                bool open = Math.Abs(x - avoidX) > 6 || Math.Abs(z - avoidZ) > 6;
                for (int dz = -r; dz <= r && open; dz++)
                {
                    for (int dx = -r; dx <= r && open; dx++)
                    {
                        var c = w.GetCellData(x + dx, z + dz);
                        open = c.Type == ResourceType.None && c.TreeAmount == 0 && c.OccupyingStructure.Count == 0 && c.SubStructure.Count == 0;
                    }
                }
                if (open)
                {
                    return w.GetCellData(x, z);
                }
            }
        }
        throw new InvalidOperationException("no free land");
    }

    /// <summary>
    /// Picks the building from the build menu and, past the menu's half-second safety delay, places
    /// it at the cell with a click, as a player does; it aims again, as the camera may have moved.
    /// </summary>
    public Building Place(string uniqueName, Cell at)
    {
        Run("click Build", "click " + uniqueName, "point " + at.x + " " + at.z, "wait 0.6", "point " + at.x + " " + at.z, "mouse 0", "wait 0.2");
        return World.inst.GetCellData(at.x, at.z).OccupyingStructure.LastOrDefault();
    }
}
