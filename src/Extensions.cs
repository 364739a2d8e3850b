using UnityEngine;

public static class Extensions
{
    /// <summary>
    /// Remaps the value relatively to the given two ranges. Useful when using table lookup to emulate potential curve response (e.g. given EnemyPower, How many new enemies I should get in the next wave).
    /// </summary>
    /// <param name="value">The value to remap</param>
    /// <param name="from1">The minunum value of the original range</param>
    /// <param name="to1">The maximum value of the original range</param>
    /// <param name="from2">The minunum value of the remapped range</param>
    /// <param name="to2">The maximum value of the remapped range</param>
    public static float Remap(this float value, float from1, float to1, float from2, float to2)
    {
        // Linear map from [from1, to1] to [from2, to2]. For example, 5 in [0, 10] maps to 150 in
        // [100, 200]. When from1 equals to1 this divides by zero. Values outside the range are not
        // clamped.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }


    /// <summary>
    /// Uses the plain reference comparison on System.Object, not Unity's overloaded equality, so a
    /// destroyed UnityEngine.Object is not reported as null.
    /// </summary>
    public static bool IsNull( this System.Object value )
    {
        return (value == null);
    }

}
