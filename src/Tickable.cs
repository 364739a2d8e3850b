using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the components Player ticks each frame with game time. Enabled instances are
/// registered; a disabled or destroyed one stops ticking at once.
/// </summary>
public class Tickable : MonoBehaviour
{
    static List<Tickable> registered = new List<Tickable>();
    static List<Tickable> ticking = new List<Tickable>();

    /// <summary>
    /// Set by classes that drive themselves (villagers, effects, free resources).
    /// </summary>
    protected bool disableBuiltInTickable = false;
    bool isRegistered = false;

    void OnEnable()
    {
        registered.Add(this);
        isRegistered = true;
        OnEnableInternal();
    }

    void OnDisable()
    {
        registered.Remove(this);
        isRegistered = false;
        OnDisableInternal();
    }

    public virtual void OnEnableInternal()
    {
    }

    public virtual void OnDisableInternal()
    {
    }

    public virtual void Tick(float dt)
    {
    }

    /// <summary>
    /// Ticks a copy of the list, so instances may enable or disable others meanwhile; ones enabled
    /// during the loop start next frame.
    /// </summary>
    public static void TickAll(float dt)
    {
        ticking.Clear();
        ticking.AddRange(registered);
        for (int i = 0; i < ticking.Count; i++)
        {
            Tickable t = ticking[i];
            if (t.isRegistered && !t.disableBuiltInTickable)
            {
                t.Tick(dt);
            }
        }
        ticking.Clear();
    }
}
