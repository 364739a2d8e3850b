using Assets;
using System.Collections.Generic;
using UnityEngine;

namespace Assets
{
    /// <summary>
    /// Manages multiple resource text stacks to keep them grouped separately
    /// </summary>
    public class ResourceTextStackManager : MonoBehaviour
    {

        public static ResourceTextStackManager inst;

        /// <summary>
        /// Stacks are keyed by owner, so pop-ups from different sources do not merge into one
        /// column.
        /// </summary>
        List<ResourceTextStack> oldRts = new List<ResourceTextStack>(20);

        Dictionary<object, ResourceTextStack> stacks = new Dictionary<object, ResourceTextStack>();

        private void Awake()
        {
            inst = this;
        }

        #region Methods

        /// <summary>
        /// Shows the Resource Text animation above an initial world position, given the type and amount of the resource.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="start"></param>
        /// <param name="type"></param>
        /// <param name="amount"></param>
        public void ShowResourceAmount(object owner, Vector3 start, FreeResourceType type, int amount, float holdDuration = -1) {
            // Zero amounts are dropped so no empty pop-up appears.
            if (amount == 0)
                return;
            var stack = GetStack(owner);
            stack.ShowResourceAmount(type, amount, start, holdDuration);
        }

        public void ShowText(object owner, Vector3 start, string text, float holdDuration = -1) {
            var stack = GetStack(owner);
            stack.ShowText(text, start, holdDuration);
        }

        List<string> keysToRecycle = new List<string>();

        void Update() {
        }

        ResourceTextStack GetStack(object owner) {
            if (stacks.ContainsKey(owner) == false) {
                // Each new owner adds one more component to this object. Entries are never
                // removed, so the map and component count grow with every distinct owner.
                var s = this.gameObject.AddComponent<ResourceTextStack>();
                stacks[owner] = s;
            }
            return stacks[owner];
        }

        #endregion

    }


}
