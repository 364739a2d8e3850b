/// <summary>
/// a left, right, up, or down direction.
/// </summary>
public enum Direction {
    /// <summary>
    /// Order matters for any code that casts these to int.
    /// </summary>
    North,
    South,
    East,
    West
}
