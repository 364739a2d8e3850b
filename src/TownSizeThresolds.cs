using System;

/// <summary>
/// A town title and the population that earns it.
/// </summary>
[Serializable]
public class TownSizeThresolds
{
    public string name = "";
    public int peopleRequired;
}
