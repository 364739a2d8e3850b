// Stands in for the Unity engine: GameObject, PrimitiveType, SendMessageOptions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only Cube and Quad exist here; their values match Unity's, where Sphere, Capsule, Cylinder
    /// and Plane fill the other numbers.
    /// </summary>
    public enum PrimitiveType
    {
        Cube = 3,
        Quad = 5
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeField = true;
        internal bool prefab;
        /// <summary>
        /// Any string is accepted here, unlike Unity, where setting a tag that is not defined in
        /// the project throws.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            Attach(new Transform());
            EngineHost.objects.Add(this);
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public bool activeSelf => activeField;

        public bool activeInHierarchy => activeField && (transform.parentT is null || transform.parentT.gameObject.activeInHierarchy);

        // False for a prefab asset and everything under it.
        internal bool InScene
        {
            get
            {
                for (Transform t = transform; t is not null; t = t.parentT)
                {
                    if (t.gameObject.prefab)
                    {
                        return false;
                    }
                }
                return !destroyed;
            }
        }

        // Active in a scene, so its behaviours get messages.
        internal bool Runs => activeInHierarchy && InScene;

        public void SetActive(bool value)
        {
            if (activeField != value)
            {
                activeField = value;
                EngineHost.Sync(this);
            }
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour m)
            {
                EngineHost.behaviours.Add(m);
            }
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (!typeof(Transform).IsAssignableFrom(type))
            {
                Component c = Attach((Component)EngineHost.New(type));
                if (c is MonoBehaviour m)
                {
                    EngineHost.Sync(new List<MonoBehaviour> { m });
                }
                return c;
            }
            Transform old = transform;
            if (type.IsInstanceOfType(old))
            {
                return old;
            }
            // A RectTransform takes the place of the plain Transform.
            var t = (Transform)EngineHost.New(type);
            t.go = this;
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.localScale = old.localScale;
            t.parentT = old.parentT;
            if (t.parentT is not null)
            {
                t.parentT.children[t.parentT.children.IndexOf(old)] = t;
            }
            t.children.AddRange(old.children);
            t.children.ForEach(ch => ch.parentT = t);
            old.destroyed = true;
            components[0] = t;
            return t;
        }

        // This object and those below it, leaving out inactive ones unless all is set.
        internal List<GameObject> Subtree(bool all)
        {
            var list = new List<GameObject>();
            if (all || activeInHierarchy)
            {
                AddTo(list, all);
            }
            return list;
        }

        void AddTo(List<GameObject> list, bool all)
        {
            list.Add(this);
            foreach (Transform t in transform.children.ToArray())
            {
                if (all || t.gameObject.activeField)
                {
                    t.gameObject.AddTo(list, all);
                }
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return InChildren(includeInactive).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return InChildren(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();
        }

        // As in Unity, the object's own components are found even while it is inactive.
        List<GameObject> InChildren(bool includeInactive)
        {
            return includeInactive || activeInHierarchy ? Subtree(includeInactive) : new List<GameObject> { this };
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>());
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = activeInHierarchy ? transform : null; t is not null; t = t.parentT)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default;
        }

        public void SendMessage(string methodName, SendMessageOptions options) => MonoBehaviour.Send(new[] { this }, methodName, null, false, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            MonoBehaviour.Send(new[] { this }, methodName, value, true, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options) => MonoBehaviour.Send(Subtree(false), methodName, null, false, options);

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            MonoBehaviour.Send(Subtree(false), methodName, value, true, options);
        }

        public static GameObject Find(string name)
        {
            // The whole name is compared, so a path such as "Parent/Child" finds nothing here,
            // unlike Unity, where a name containing slashes is looked up as a path through the
            // hierarchy.
            return EngineHost.objects.FirstOrDefault(g => g.name == name && g.InScene && g.activeInHierarchy);
        }

        // Carries a MeshFilter and MeshRenderer; a cube also gets its BoxCollider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>();
            g.AddComponent<MeshRenderer>();
            // A Quad gets no collider here, unlike Unity, which gives the quad primitive a
            // MeshCollider.
            if (type == PrimitiveType.Cube)
            {
                g.AddComponent<BoxCollider>();
            }
            return g;
        }
    }
}
