using System;
using UnityEngine;

/// <summary>
/// A range from Min to Max, set in the inspector.
/// </summary>
[Serializable]
public class MinMax
{
    public float Min;
    public float Max;

    public MinMax(float min, float max)
    {
        Min = min;
        Max = max;
    }

    public float Lerp(float t)
    {
        return Mathf.Lerp(Min, Max, t);
    }

    public float Rand()
    {
        return UnityEngine.Random.Range(Min, Max);
    }

    public float Clamp(float value)
    {
        return Mathf.Clamp(value, Min, Max);
    }
}
