// Stands in for the Unity engine: colliders and ray casts, tested against each collider's world bounds.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 point;
    }

    public static class Physics
    {
        /// <summary>Every layer but Ignore Raycast (2).</summary>
        public const int DefaultRaycastLayers = ~4;

        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        /// <summary>The nearest hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            foreach (var h in RaycastAll(ray, maxDistance, layerMask))
            {
                if (hitInfo.collider == null || h.distance < hitInfo.distance)
                {
                    hitInfo = h;
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Enabled colliders of active scene objects on the mask's layers whose bounds the ray enters; a ray starting inside a box misses it.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Collider.All())
            {
                if (c.enabled && c.gameObject.Runs && (layerMask & (1 << c.gameObject.layer)) != 0
                    && c.bounds.IntersectRay(ray, out float d) && d >= 0 && d <= maxDistance)
                {
                    hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) });
                }
            }
            return hits.ToArray();
        }
    }

    public class Collider : Component
    {
        static readonly List<Collider> all = new List<Collider>();

        public bool enabled = true;

        public Collider()
        {
            all.Add(this);
        }

        internal static List<Collider> All()
        {
            all.RemoveAll(c => c == null);
            return all;
        }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The world-aligned box around a local box moved by the transform.</summary>
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 e = size * 0.5f;
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            }
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds => WorldBox(transform, center, size);
    }

    /// <summary>Bounds from its mesh, or a unit box without one.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        public override Bounds bounds => sharedMesh == null ? WorldBox(transform, Vector3.zero, Vector3.one) : WorldBox(transform, sharedMesh.bounds.center, sharedMesh.bounds.size);
    }
}
