/*
 * Keeps a UI Text showing a value and rewrites the string only when Update receives a value
 * unequal to the last one.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Assets;

public class TextChanger<T> {
	
	private T lastVal;
	private Text text;

	public TextChanger(Text ourText, T newVal)
	{
		lastVal = newVal;
		text = ourText;
		text.text = newVal.ToString();
	}

	public void Update(T val)
	{
		if(!val.Equals(lastVal))
		{
			lastVal = val;
			text.text = val.ToString();
		}
	}
}
