using System;

/// <summary>
/// Type of resource that is freely allowed to exist by itself in the world
/// </summary>
public enum FreeResourceType
{
    Wheat,
    Tree,
    Stone,
    Charcoal,
    Gold,
    IronOre,
	Tools,
	/// <summary>
	/// NumTypes counts the real types before it, so it can size arrays. None comes after it and is
	/// excluded.
	/// </summary>
	NumTypes,
    None
}
