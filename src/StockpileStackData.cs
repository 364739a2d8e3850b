/*
 * Pairs a resource type with a list of Stack entries for a stockpile.
 */
using System.Collections.Generic;
using Assets;
using UnityEngine;
using Assets.Code;
using System;

public class StockpileStackData
{
	public FreeResourceType Type;
	public List<Stack> stack = new List<Stack>();
}
