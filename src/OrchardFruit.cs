using UnityEngine;

/// <summary>
/// Sits on the root of an orchard tree: scales the tree's fruit and gives its crown the orchard's
/// shared material.
/// </summary>
public class OrchardFruit : MonoBehaviour
{
    public Transform fruit;
    public Renderer treeTop;

    public void SetFruitScale(Vector3 scale)
    {
        fruit.localScale = scale;
    }

    public void ResetSharedMaterials()
    {
        if (treeTop)
            treeTop.sharedMaterial = GetComponentInParent<Orchard>().sharedOrchardTreeTop;
    }
}
