using UnityEngine;

namespace Assets
{
    /// <summary>
    /// A pier over water: a sub-structure that villagers cross cheaply, boats cannot pass and
    /// castle blocks may stand on. It keeps no state of its own beyond the building's.
    /// </summary>
    public class Pier : MonoBehaviour
    {
        [System.Serializable]
        public class PierSaveData : SaveClass<Pier, PierSaveData>
        {
            public override PierSaveData Pack(Pier obj)
            {
                return this;
            }

            public override Pier Unpack(Pier obj)
            {
                return obj;
            }
        }
    }
}
