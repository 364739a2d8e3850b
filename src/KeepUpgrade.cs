using System;

/// <summary>
/// Serializable so upgrade values can be set in the inspector.
/// </summary>
[Serializable]
public struct KeepUpgrade
{
    /// <summary>
    /// Adds how much food storage
    /// </summary>
    public int foodStorage;
}
