using Assets.Code;
using UnityEngine;

/// <summary>
/// Base of the manned defences. Each payday of a built, open and staffed building, wage gold
/// leaves the treasury, never below zero. Paydays come every payTimer.Duration seconds of game
/// time, like the homes' taxes.
/// </summary>
public class WagePayer : Tickable
{
    public ResourceAmount wage;
    internal Building bi;
    Timer payTimer = new Timer(60);

    void Awake()
    {
        bi = GetComponentInParent<Building>();
    }

    public float PaydaysPerYear()
    {
        return Weather.inst.TimeInYear() / payTimer.Duration;
    }

    public override void Tick(float dt)
    {
        base.Tick(dt);
        if (bi && bi.IsBuilt() && bi.IsOpen() && bi.GetWorkerPercent() > 0 && payTimer.Update(dt))
        {
            int gold = Player.inst.Resources.Get(FreeResourceType.Gold);
            Player.inst.Resources.Add(FreeResourceType.Gold, -Mathf.Min(gold, wage.Get(FreeResourceType.Gold)));
        }
    }
}
