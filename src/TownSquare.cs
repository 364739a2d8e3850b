using UnityEngine;

/// <summary>
/// A built, open town square gives the homes within its radius their town square bonus.
/// </summary>
public class TownSquare : MonoBehaviour
{
    public float radius = 8;

    public bool InRadius(Building bIn)
    {
        return World.inst.IsBuildingTouchingRadius(bIn, GetComponent<Building>().Center(), radius);
    }
}
