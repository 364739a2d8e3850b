/*
 * Keeps a registry of resource providers in the world and answers nearest-provider and
 * nearest-storage queries for villagers. Providers join and leave through AddResourceProvider and
 * RemoveResourceProvider. On save, the save data walks the same registry to record loose resources
 * and auto-managed stacks; on load, it recreates them from the prefab tables. The static inst is
 * set in Start, so other code can reach the manager only after that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets;
using UnityEngine;
using Assets.Code.Interface;
using Assets.Code;
using System.Linq;
using Assets.Interface;

public class FreeResourceManager : MonoBehaviour {
    [Serializable]
    public class FreeResourceManagerSaveData : SaveClass<FreeResourceManager, FreeResourceManagerSaveData> {

        /// <summary>
        /// Saved state for tracked resources that have no holder and for tracked auto-managed
        /// stacks.
        /// </summary>
        List<FreeResource.FreeResourceSaveData> orphanedResources;
        List<ResourceStack.ResourceStackSaveData> orphanedStacks;

        public override FreeResourceManagerSaveData Pack(FreeResourceManager f) {
            orphanedResources = new List<FreeResource.FreeResourceSaveData>();
            for (int i = 0; i < f.trackedResources.Count;i++) {
                var provider = f.trackedResources.data[i];
                // Providers are cast to MonoBehaviour, and a FreeResource is saved only while
                // nothing holds it.
                FreeResource res = (provider as MonoBehaviour).GetComponent<FreeResource>();
                if (res != null)
                    if (res.Holder == null) {
                        var data = new FreeResource.FreeResourceSaveData().Pack((provider as MonoBehaviour).GetComponent<FreeResource>());
                        orphanedResources.Add(data);
                    }
            }

            orphanedStacks = new List<ResourceStack.ResourceStackSaveData>();
            for (int i = 0; i < f.trackedResources.Count;i++) {
                var provider = f.trackedResources.data[i];
                // A second pass saves providers that carry both a ResourceStackAutoManager and a
                // ResourceStack.
                if ((provider as MonoBehaviour).GetComponent<ResourceStackAutoManager>()!=null)
                    if ((provider as MonoBehaviour).GetComponent<ResourceStack>()!=null) {
                    var data = new ResourceStack.ResourceStackSaveData().Pack((provider as MonoBehaviour).GetComponent<ResourceStack>());
                    orphanedStacks.Add(data);
                }
            }

            return this;

        }
        public override FreeResourceManager Unpack(FreeResourceManager f) {
            foreach(var stackData in orphanedResources) {
                // Each loose resource is recreated from the prefab for its type at its saved
                // position, then its saved state is restored.
                var ob = f.GetPrefabFor(stackData.type).Create(stackData.position);
                stackData.Unpack(ob);
            }
            if (orphanedStacks!=null)
            foreach (var stackData in orphanedStacks) {
                // Stacks of 1 or fewer are not rebuilt. Larger ones get a fresh auto stack sized
                // to the saved count.
                if (stackData.count > 1) {

                    var PilePrefab = f.GetAutoStackFor(stackData.type,stackData.count);
                    PilePrefab.transform.position = stackData.pos;
                }
            }
            return f;
        }
    }


    [Serializable]
    public struct ResourceToPrefab {
        public FreeResourceType type;
        public FreeResource prefab;
    }

    [Serializable]
    public struct ResourceToStackPrefab {
        public FreeResourceType type;
        public GameObject prefab;
    }
    /// <summary>
    /// Type-to-prefab tables filled in the Inspector. Lookups take the first entry with a matching
    /// type and return null when none matches.
    /// </summary>
    public ResourceToPrefab[] prefabs = new ResourceToPrefab[4];

    public FreeResource GetPrefabFor(FreeResourceType t) {
        for (int i = 0; i < prefabs.Length; i++) {
            if (prefabs[i].type == t)
                return prefabs[i].prefab;
        }
        return null;
    }

    public ResourceToStackPrefab[] autoStackPrefabs = new ResourceToStackPrefab[4];

    public GameObject GetAutoStackFor(FreeResourceType t, int count) {
        for (int i = 0; i < autoStackPrefabs.Length; i++) {
            if (autoStackPrefabs[i].type == t) {
                var stackItem = autoStackPrefabs[i].prefab.GetComponent<Stack>();
                // The count is written to the prefab's Stack before Instantiate, so the new copy
                // starts with it as both its initial and maximum size.
                stackItem.InitCount = count;
                stackItem.maxStackCount = count;
                return GameObject.Instantiate(autoStackPrefabs[i].prefab);
            }
        }
        return null;
    }
    public static FreeResourceManager inst = null;
    void Start() {
        inst = this;
    }

    /// <summary>
    /// Starts with room for 200 entries. Saving and ClearOrphans cast each entry to MonoBehaviour.
    /// </summary>
    internal ArrayExt<IResourceProvider> trackedResources = new ArrayExt<IResourceProvider>(200);

    public void ClearOrphans() {
        // let's get rid of orphans

        List<FreeResource> removals = new List<FreeResource>(trackedResources.Count);
        List<MonoBehaviour> stackRemovals = new List<MonoBehaviour>(trackedResources.Count);

        // The first pass only collects. Release and Destroy run afterwards, so the scan does not
        // depend on what they do to trackedResources. Every tracked FreeResource is released,
        // whatever its Holder.
        for (int i = 0; i < trackedResources.Count; i++) {
            var ob = trackedResources.data[i] as MonoBehaviour;
            var res  = ob.GetComponent<FreeResource>();
            if (res)
                removals.Add(res);
            else if (ob.GetComponent<ResourceStackAutoManager>() && ob.GetComponent<ResourceStack>())
                stackRemovals.Add(ob);
        }
        foreach (var obj in removals)
            obj.Release();
        foreach (var stack in stackRemovals)
            Destroy(stack.gameObject);

    }

    public void AddResourceProvider(IResourceProvider resource) {
        trackedResources.Add(resource);
    }

    public void RemoveResourceProvider(IResourceProvider resource) {
        trackedResources.Remove(resource);
    }


    public delegate bool providerFilter(IResourceProvider x);

    public IResourceProvider FindClosestResourceProviderFor(FreeResourceType type, Villager villager, providerFilter filter) {

        IResourceProvider best = null;
        float closest = float.MaxValue;

        int _trackedResources = trackedResources.Count;
        var TR = trackedResources.data;

        for (int i = 0, endi = _trackedResources; i < endi; i++) {
            var provider = TR[i];

            // A provider must offer the type, have it available and pass the optional filter; a
            // null filter accepts every provider.
            if (!provider.ProvidesType(type))
                continue;

            if (!provider.Available(type))
                continue;

            if (filter != null && !filter(provider))
                continue;

            // Comparing squared distances to the villager's localPosition keeps the same order as
            // plain distance without a square root. The method returns null when no provider
            // qualifies.
            float thisDist = (provider.Position(type) - villager.transform.localPosition).sqrMagnitude;
            if (thisDist<closest) {
                closest = thisDist;
                best = provider;
            }
        }
        return best;
    }

    /// <param name="loc">location where the agent is currently</param>
    public IResourceStorage FindClosestBuilidngAccepting(FreeResourceType resourceType, ResourceAmount amount, Villager employee, Vector3 loc) {
        IResourceStorage best = null;
        float closest = float.MaxValue;
        for (int i = 0; i < Player.inst.ResourceStorage.Count; i++) {
            var storeTest = Player.inst.ResourceStorage[i];
            // A storage qualifies only if its Building is built, it accepts the type and it has
            // space of at least amount.
            if (!(storeTest as MonoBehaviour).GetComponent<Building>().IsBuilt())
                continue;
            if (!storeTest.AcceptsType(resourceType))
                continue;
            if (!(storeTest.SpaceAvailable() >= amount))
                continue;

            // Distance is measured from loc to the type's drop-off point, and null is returned
            // when no storage qualifies.
            float thisDist = (loc - storeTest.DropOffLocation(resourceType)).sqrMagnitude;
            if (thisDist < closest) {
                closest = thisDist;
                best = storeTest;
            }

        }
        return best;
    }
}
