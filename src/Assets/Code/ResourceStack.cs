/*
 * Makes a graphical stack act as a resource provider for villagers. Counts, adds and removals pass
 * straight through to GraphicalStack. The resourceClaims list reserves units, so the amount free
 * to claim is the stack count minus the number of claim entries. ProvideResource takes one unit
 * off the visual stack and spawns a loose FreeResource at its position. The nested save class
 * records count, type and position.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Authentication.ExtendedProtection;
using UnityEngine;

// Ehh, MonoBehaviour for now I guess....
namespace Assets.Code
{
    public class ResourceStack : MonoBehaviour, Interface.IResourceProvider
    {
        public Stack GraphicalStack;
        public FreeResourceType StackType;
        private FreeResourceType[] Types;
        public FreeResource prefab;

        /// <summary>
        /// Holds one entry per reserved unit, so a villager that claimed three units appears here
        /// three times.
        /// </summary>
        private List<Villager> resourceClaims = new List<Villager>();

        private void Awake()
        {
            // Built once in Awake from the inspector value, so ProvidesType only sees the
            // StackType that was set at that point.
            Types = new FreeResourceType[] { StackType };
        }

		// These functions basically just pass their args down to
		// the GraphicalStack object.
        public int Add(int num)
        {
            return GraphicalStack.Add(num);
        }

        public void Clear()
        {
            // Removes the stack's whole current count in one call.
            GraphicalStack.Remove(GraphicalStack.Count());
        }
        public int Count()
        {
            return GraphicalStack.Count();
        }

        public int MaxCapacity()
        {
            return GraphicalStack.MaxCapacity();
        }

        // IResourceProvider
        public bool Available(FreeResourceType type)
        {
            // True while at least one unit is unreserved; with 5 units and 5 claim entries it is
            // false.
            return GraphicalStack.Count() > resourceClaims.Count;
        }

        public ResourceAmount AvailableAmount()
		{
            // Example: 6 units with 2 claim entries reports 4 of StackType.
            return ResourceAmount.Make(StackType, GraphicalStack.Count() - resourceClaims.Count);
        }
        public bool ProvidesType(FreeResourceType t)
        {
            for (int i = 0; i < Types.Length; i++)
            {
                if (Types[i] == t) { return true; }
            }
            return false;
        }

        public int MakeClaim(FreeResourceType forType, int count, Villager claimer)
        {
            // Uses Contains, so a villager that already holds any claim on this stack trips the
            // assertion.
            Debug.Assert(!resourceClaims.Contains(claimer), "Villager is trying to claim the same resource twice");
            // A request for any other type reserves nothing.
            if (forType != StackType) return 0;

            // Example: 4 units, 1 already claimed, 5 requested gives min(3, 5) = 3 entries added
            // and a return of 3.
            int numberOfClaims = Mathf.Min(GraphicalStack.Count() - resourceClaims.Count, count);
            for (int i = 0; i < numberOfClaims; i++)
            {
                resourceClaims.Add(claimer);
            }
            return numberOfClaims;
        }

        public void ReleaseClaim(FreeResourceType forType, Villager claimer)
        {
            // Matches by guid, so all units this villager reserved are released at once; forType
            // is not consulted.
            resourceClaims.RemoveAll(x => x.guid == claimer.guid);
        }

        public FreeResource ProvideResource(FreeResourceType type)
        {
            FreeResource newResource = null;
            // The visual unit is removed before the loose resource is spawned at the stack's
            // position.
            GraphicalStack.Remove(1);

            // The local prefab takes precedence; without one, the manager supplies the prefab for
            // StackType.
            if (prefab)
            {
                newResource = prefab.Create(GraphicalStack.transform.position);
            }
            else
            {
                newResource = FreeResourceManager.inst.GetPrefabFor(StackType).Create(GraphicalStack.transform.position);
            }

            if (newResource == null)
            {
                // This path only raises the assertion; the null resource is still returned.
                Debug.Assert(false, "Misconfigured resource stack, bad FreeResourceType.");
            }

            return newResource;
        }

        public void Remove(int a)
        {
            GraphicalStack.Remove(a);
        }

        public Vector3 Position(FreeResourceType type)
        {
            return transform.position;
        }
        // end IResourceProvider

        [System.Serializable]      
        public class ResourceStackSaveData : SaveClass<ResourceStack, ResourceStackSaveData>
        {
            public int count;
            public FreeResourceType type;
            public SerializableVector3 pos;
            public ResourceStackSaveData() { }
            public override ResourceStackSaveData Pack(ResourceStack s)
            {
                count = s.Count();
                type = s.StackType;
                // Converted to the serializable vector form so the position can be saved.
                pos = (SerializableVector3)s.transform.position;
                return this;
            }

            public override ResourceStack Unpack(ResourceStack s)
            {
                return s;
            }
        }
    }
}
