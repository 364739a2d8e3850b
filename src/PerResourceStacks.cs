using UnityEngine;

[System.Serializable]
public class StackTypeBinding
{
    public Stack Stack;
    public FreeResourceType Type;
}

/// <summary>
/// Spreads one resource total over several stacks bound to the same type, filling them in array
/// order.
/// </summary>
public class ResourceStacks : MonoBehaviour
{
    // Hook up arrays of stacks to resource types
    public StackTypeBinding[] Stacks;
    Assets.Code.ResourceAmount lastAmount;

    public void UpdateAmounts(Assets.Code.ResourceAmount amount)
    {
        // Skips the work when the amount is the same as the last one, by whatever equality
        // ResourceAmount defines.
        if( amount == lastAmount)
        {
            return;
        }

        // amount is changed in the loop below; if ResourceAmount is a reference type, lastAmount
        // is that same changed object.
        lastAmount = amount;
        
        for(int i=0; i<Stacks.Length; ++i)
        {
            FreeResourceType type = Stacks[i].Type;
            int sourceAmt = amount.Get(type);

            // Truncate that stack if there is nothing in the world, currently
            if (sourceAmt <= 0)
            {
                Stacks[i].Stack.Set(0);
                continue;
            }

            Stacks[i].Stack.Set(sourceAmt);

            // This logic will work.  For example
            // If the source has 23 iron
            // Stack("iron1") is full already, so its count will not increase.    So it will remain with 20 items.
            // We will remove 20 items from the 23 counter and loop around
            // "iron2" has 2 slots, so we'll fill its bin with two itmes.  
            // We remove 2 from the 23, leaving 1

            amount.Set( type, sourceAmt - Stacks[i].Stack.Count());
        }
    }
}
