using System;
using UnityEngine;

/// <summary>
/// One level of an Upgradeable: the model shown at that level and the text that offers it.
/// </summary>
[Serializable]
public class Upgrade
{
    public string description = "";
    public GameObject model;
}
