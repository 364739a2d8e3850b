// Stands in for the Unity engine: Resources, holding what the host registered by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        public static Object Load(string path) => registered.TryGetValue(path, out Object o) ? o : null;
    }
}
