using UnityEngine;
using Assets.Code;

/// <summary>
/// Types of resource cell
/// </summary>
public enum ResourceType
{
    /// <summary>
    /// None is 0 and is therefore the default cell type.
    /// </summary>
    None,
    Wood,
    Stone,
    Water,
    UnusableStone,
    IronDeposit
}
