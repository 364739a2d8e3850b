/*
 * Hides a building's cloth renderer until the building is both placed and built. A static list
 * holds every live instance so that CheckCloth can turn all cloth simulation off while the time
 * scale is at or below 0.01 and back on otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClothTimescaleFix : MonoBehaviour {

    static List<ClothTimescaleFix> fixes = new List<ClothTimescaleFix>();

    public static void CheckCloth()
    {
        if (Time.timeScale <= 0.01f)
        {
            for (int i = 0; i < fixes.Count; i++)
            {
                fixes[i].cloth.enabled = false;
            }
        } else
        {
            for (int i = 0; i < fixes.Count; i++)
            {
                fixes[i].cloth.enabled = true;
            }
        }
    }


    private SkinnedMeshRenderer renderer;
    public Building building;
    private Cloth cloth;

	// Use this for initialization
	void Start () {
        cloth = GetComponent<Cloth>();

        renderer = GetComponent<SkinnedMeshRenderer>();
        
        if (building)
        {
            renderer.enabled = building.IsPlaced() && building.IsBuilt();
        }
        fixes.Add(this);
    }

    void OnDestroy()
    {
        fixes.Remove(this);
    }
	
	// Update is called once per frame
	void Update () {
		if (building)
        {
            // Once the renderer shows, the component disables itself, which ends this per-frame
            // check. The instance stays in the list, so CheckCloth still reaches it.
            renderer.enabled = building.IsPlaced() && building.IsBuilt();
            if (renderer.enabled)
                enabled = false;
        }
	}
}
