using System;

/// <summary>
/// How well a villager does the work named by name, from 0 to 1.
/// </summary>
[Serializable]
public class Skill
{
    public string name = "";
    public float value = 0f;
}
