using UnityEngine;

/// <summary>
/// A built, open tavern cheers the homes within its radius; a home counts only its best tavern.
/// </summary>
public class Tavern : MonoBehaviour
{
    public float radius = 8;
    public int happiness = 8;

    public int GetHappiness()
    {
        return happiness;
    }

    public bool InRadius(Building bIn)
    {
        return World.inst.IsBuildingTouchingRadius(bIn, GetComponent<Building>().Center(), radius);
    }
}
