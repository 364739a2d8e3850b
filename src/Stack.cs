using UnityEngine;
using System.Collections;

/// <summary>
/// Builds every item up front as inactive children laid out in a grid; the count only switches the
/// first N on, so children are filled in index order.
/// </summary>
public class Stack : MonoBehaviour
{
    public GameObject resourcePrefab;
    public int maxStackCount;
    public int xStackSize;
    public int zStackSize;
    public bool rowAlternateRotation = true;
    public int DegreesRotationVariation;
    public float spacing;
    public bool refresh;
    public int InitCount = 0;
    [HideInInspector]
    public Transform stackContainer;

    // count of on items in the stack    
    private int internalCount = 0;


    void Awake ()
    {
        Init();
    }

    // note: only does setup once
    void Init()
    {
        if (stackContainer != null)
            return;

        stackContainer = new GameObject("container").transform;
        stackContainer.SetParent(this.transform, false);
        stackContainer.localPosition = Vector3.zero;
        // Example: xStackSize 4 and zStackSize 5 give 20 items per layer, so item 23 lands on
        // layer 1 at slot 3.
        int perRow = xStackSize * zStackSize;

        Material material = resourcePrefab.GetComponentInChildren<MeshRenderer>().sharedMaterial;

        for (int i = 0; i < maxStackCount; ++i)
        {
            // Which layer are we on?   Layer0 == the first row
            // Each layer gets stacked a bit higher
            int layer = i / perRow;

            GameObject gameObjectCopy = GameObject.Instantiate(resourcePrefab);
            gameObjectCopy.transform.SetParent(stackContainer, false);
            // The layer height comes from each copy's own mesh bounds, which assumes all copies
            // are the same height.
            float prefabHeight = gameObjectCopy.GetComponentInChildren<MeshRenderer>().bounds.size.y;

            // i index of item within stack 
            int indexOfItemInLayer = i % perRow;
                        
            // x and z are centered around 0; each item gets spaced out by "spacing"
            float x = (indexOfItemInLayer % xStackSize) * spacing - (xStackSize - 1) * spacing / 2;
            float z = (indexOfItemInLayer / xStackSize) * spacing - (zStackSize - 1) * spacing / 2;
            
            // alternate row rotations
            if (rowAlternateRotation && layer%2==1)
            {
                float temp = x;
                x = z;
                z = temp;
                gameObjectCopy.transform.localRotation = Quaternion.Euler( 0, 90+(Random.value - .5f) * DegreesRotationVariation , 0);
            }
            else
            {
                gameObjectCopy.transform.localRotation = Quaternion.Euler(0, (Random.value -.5f)* DegreesRotationVariation, 0);
            }
            gameObjectCopy.transform.localPosition = new Vector3(x, prefabHeight*layer, z);
            gameObjectCopy.SetActive(false);
            gameObjectCopy.GetComponentInChildren<MeshRenderer>().material = material;
        }

        // turn stack off
        internalCount = 0;
        // InitCount is capped at maxStackCount by Add.
        Add( InitCount);
    }

    /// <summary>
    /// Assumes Init has made exactly maxStackCount children; a smaller container would throw in
    /// GetChild.
    /// </summary>
    void Start()
    {
        // if we toggle colors, all instances use a different material
        Material material = resourcePrefab.GetComponentInChildren<MeshRenderer>().sharedMaterial;
        //also fix the copied stack objects color
        for (int i = 0; i < maxStackCount; ++i)
        {
            Transform stack = stackContainer.GetChild(i);
            stack.GetComponentInChildren<MeshRenderer>().material = material;
        }
    }

    // returns amount actually added (in case it exceeds capacity)
    public int Add(int num)
    {
        // Only the free slots are added; a negative num gives a negative canAdd, and then the loop
        // does nothing but the count still drops.
        int canAdd = Mathf.Min(num, maxStackCount - internalCount);

        for (int i = internalCount; i < internalCount + canAdd; ++i)
        {
            Transform t = stackContainer.GetChild(i);
            t.gameObject.SetActive(true);
        }

        internalCount += canAdd;
        return canAdd;
    }

    // Returns amount actually removed
    public int Remove(int num)
    {
        int canRemove = Mathf.Min(num, internalCount);
        // Turns off items from the top down, so the active ones are always the first internalCount
        // children.
        for (int i = internalCount-1; i >= internalCount - canRemove; --i)
        {
            Transform t = stackContainer.GetChild(i);
            t.gameObject.SetActive(false);
        }

        internalCount -= canRemove;
        return canRemove;
    }

    public int Count()
    {
        return internalCount;
    }

    public int MaxCapacity()
    {
        return maxStackCount;
    }

    public bool Full()
    {
        return internalCount == maxStackCount;
    }

    public void Set(int newCount)
    {
        // sometimes we call this OnEnable(), which can be before we even get an Awake call
        Init();

        // Every child is visited, so Set also turns off items above newCount; a negative newCount
        // hides everything but leaves the count negative.
        for (int i = 0; i < maxStackCount; ++i)
        {
            stackContainer.GetChild(i).gameObject.SetActive(i < newCount);
        }
        internalCount = Mathf.Min(newCount, maxStackCount);
    }
}
