/*
 * Each frame, including in the editor, destroys the container of every stack flagged for refresh,
 * clears that flag, then passes TestAmount to the sibling ResourceStacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Code;

[ExecuteInEditMode]
public class ResourceStacksTester : MonoBehaviour {
	public ResourceAmount TestAmount;

	// Update is called once per frame
	void Update () {
		ResourceStacks  stacks = GetComponent<ResourceStacks>();
		for (int i = 0; i < stacks.Stacks.Length; i++)
		{
			if (stacks.Stacks[i].Stack.refresh)
			{
				if (stacks.Stacks[i].Stack.stackContainer != null)
				{
					DestroyImmediate(stacks.Stacks[i].Stack.stackContainer.gameObject);

					// Drop the reference so later code finds no container for this stack.
					stacks.Stacks[i].Stack.stackContainer = null;
				}

				stacks.Stacks[i].Stack.refresh = false;
			}
		}

		stacks.UpdateAmounts(TestAmount);
	}
}
