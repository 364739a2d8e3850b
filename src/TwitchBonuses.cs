public enum TwitchBonuses {
    /// <summary>
    /// Placing None at 0 means an unset field never grants a bonus.
    /// </summary>
    None, //so no one sets it by accident
    Dragon,
    Raider,
    Flood,
    Crops,
    Axe,
    SafeYear,
    Wood,
    Stone,
    Gold
}
