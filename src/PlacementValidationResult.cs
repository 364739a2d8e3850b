/// <summary>
/// Outcome of a placement check: Valid, or the one reason the spot is rejected.
/// </summary>
public enum PlacementValidationResult
{
    Valid,
    OutsideOfTerritory,
    ExistingStructure,
    BridgeNotInWater,
    PierNotInWater,
    RoadNotOnLand,
    RoadCoverage,
    ForesterNotNearTrees,
    QuarryMustBeAdjacentToStone,
    MustBeOnFlatLand,
    MustBeOnFertileLand,
    OnlyStackOnCastleBlocks,
    IronMineMustBeAdjacentToIron,
    ForesterTooCloseToForester
}
