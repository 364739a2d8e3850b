/*
 * Serializable settings object that carries a single ambient light colour.
 */
using System;
using UnityEngine;

[Serializable]
public class DifficultySettings
{
	public Color AmbientLightColor;
}
