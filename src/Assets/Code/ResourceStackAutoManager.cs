using UnityEngine;
using System.Collections.Generic;

namespace Assets.Code
{
    // Place on a stack in the Stockpile UI page to automate managing its lifecycle
    [RequireComponent( typeof(ResourceStack))]
    class ResourceStackAutoManager : MonoBehaviour
    {
        // Put a comprehensive list of all available stacks here.
        public static List<ResourceStack> stacks = new List<ResourceStack>();

        // If true, destroy this game object and all of its children when the stack becomes empty.
        public bool DeleteOnEmpty;

        // self ref to the stack
        ResourceStack stack;

        void Awake()
        {
            stack = GetComponent<ResourceStack>();
        }

        /// <summary>
        /// Registration waits for Start, so that FreeResourceManager.inst has been assigned by its
        /// own Awake.
        /// </summary>
        void Start()
        {
            // register to the free resource pool
            FreeResourceManager.inst.AddResourceProvider(stack);

            // add to list of all stacks
            stacks.Add(stack);
        }

        void Update()
        {
            if( DeleteOnEmpty && stack.Count() == 0)
            {
                // Unhook runs here and again from OnDestroy, so both removals must tolerate a
                // stack that was already removed.
                Unhook();
                Destroy(this.gameObject);
            }
        }
        
        void Unhook()
        {
            // remove from free resource pool
            FreeResourceManager.inst.RemoveResourceProvider(stack);

            // remove from list of all stacks
            stacks.Remove(stack);
        }

        void OnDestroy()
        {
            Unhook();
        }

    }
}
