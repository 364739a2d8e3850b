/*
 * Extension methods that build a new Vector3 from selected components of the input and zero the
 * rest, keeping two components or just one. A separate check reports whether any component is NaN.
 * The input vector is never modified.
 */
using UnityEngine;

public static class Vector3Extensions
{
    public static Vector3 xy(this Vector3 input)
    {
        return new Vector3(input.x, input.y, 0.0f);
    }
    public static Vector3 yz(this Vector3 input)
    {
        return new Vector3(0.0f, input.y, input.z);
    }
    public static Vector3 xz(this Vector3 input)
    {
        return new Vector3(input.x, 0.0f, input.z);
    }
    public static Vector3 xv(this Vector3 input)
    {
        return new Vector3(input.x, 0.0f, 0.0f);
    }
    public static Vector3 yv(this Vector3 input)
    {
        return new Vector3(0, input.y, 0);
    }
    public static Vector3 zv(this Vector3 input)
    {
        return new Vector3(0, 0, input.z);
    }
    public static bool IsNan(this Vector3 input)
    {
        return (float.IsNaN(input.x) || float.IsNaN(input.y) || float.IsNaN(input.z));
    }
}
