// Stands in for the Unity engine: UnityEngine.Object (destroyed objects equal null, Instantiate, Destroy).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int id;
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// Hands out ids on first call, counting up from 1; Unity gives every object its id when
        /// the object is created.
        /// </summary>
        public int GetInstanceID() => id != 0 ? id : (id = ++lastId);

        static bool Alive(Object o) => o is not null && !o.destroyed;

        public static implicit operator bool(Object o) => Alive(o);

        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!Alive(a) && !Alive(b));

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => (other is null || other is Object) && this == (Object)other;

        /// <summary>
        /// Hashes by reference, while Unity's hash is the instance id.
        /// </summary>
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj)
        {
            if (obj)
            {
                EngineHost.pending.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);

        /// <summary>
        /// Keeps no object across scene loads, since the body is empty; Unity keeps the target's
        /// root object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, true, position, rotation);
        }

        // Copies the whole hierarchy with every component's fields; references into the copied
        // hierarchy point to the copies. Awake and OnEnable run at once for an active clone.
        static Object Clone(Object original, Transform parent, bool pose, Vector3 position, Quaternion rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                var copy = (Object)EngineHost.New(original.GetType());
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var pairs = new List<(Component, Component)>();
            GameObject root = CloneTree(src, map, pairs);
            foreach (var (from, to) in pairs)
            {
                CopyFields(from, to, map);
                if (from is Behaviour b)
                {
                    ((Behaviour)to).on = b.on;
                }
            }
            Transform t = root.transform;
            root.name = src.name + "(Clone)";
            if (parent is not null)
            {
                t.parentT = parent;
                parent.children.Add(t);
            }
            if (pose)
            {
                t.position = position;
                t.rotation = rotation;
            }
            else if (parent is null)
            {
                t.localPosition = src.transform.position;
                t.localRotation = src.transform.rotation;
            }
            EngineHost.Sync(root);
            return map[original] as Object;
        }

        static GameObject CloneTree(GameObject g, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var c = new GameObject(g.name) { tag = g.tag, layer = g.layer, activeField = g.activeField };
            Transform from = g.transform;
            Transform to = (Transform)c.AddComponent(from.GetType());
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[g] = c;
            foreach (Component comp in g.components)
            {
                Component n = comp is Transform ? to : c.Attach((Component)EngineHost.New(comp.GetType()));
                map[comp] = n;
                pairs.Add((comp, n));
            }
            foreach (Transform child in from.children)
            {
                Transform ct = CloneTree(child.gameObject, map, pairs).transform;
                ct.parentT = to;
                to.children.Add(ct);
            }
            return c;
        }

        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        // Instance fields through base classes, leaving out the engine's own bookkeeping.
        static FieldInfo[] Fields(Type type)
        {
            if (!fields.TryGetValue(type, out FieldInfo[] f))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                    && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
                {
                    // Takes every instance field, private and [NonSerialized] ones too, so a clone
                    // also gets dictionaries and delegates. Unity's Instantiate copies only
                    // serialized fields (public or [SerializeField]), and leaves the rest at what
                    // the clone's own initializers give.
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                }
                fields[type] = f = list.ToArray();
            }
            return f;
        }

        // Marked [Serializable] itself or through a base class, like a UnityEvent subclass.
        static bool Serializable(Type t)
        {
#pragma warning disable SYSLIB0050
            return t != null && t != typeof(object) && (t.IsSerializable || Serializable(t.BaseType));
#pragma warning restore SYSLIB0050
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                object v = f.GetValue(from);
                // Unity's serializer skips a plain object of a class not marked [Serializable]: the
                // clone keeps the value its own constructor gave it.
                if (v != null && !(v is Object || v is Array || v is Delegate || v is MemberInfo || v is string)
                    && !v.GetType().IsValueType && !Serializable(v.GetType()) && !map.ContainsKey(v))
                {
                    continue;
                }
                f.SetValue(to, CopyValue(v, map));
            }
        }

        // Engine objects outside the copied hierarchy are shared; arrays, lists and other
        // serializable objects get their own copy, as Unity's serializer gives them.
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v is null || v is string || v.GetType().IsValueType)
            {
                return v;
            }
            if (map.TryGetValue(v, out object m))
            {
                return m;
            }
            if (v is Object || v is MemberInfo)
            {
                return v;
            }
            if (v is Delegate d)
            {
                return d.Target is Object o && map.TryGetValue(o, out object target) && d.GetInvocationList().Length == 1
                    ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d;
            }
            Type type = v.GetType();
            if (v is Array a)
            {
                Array n = (Array)a.Clone();
                map[v] = n;
                if (a.Rank == 1 && !type.GetElementType().IsValueType)
                {
                    for (int i = 0; i < a.Length; i++)
                    {
                        n.SetValue(CopyValue(a.GetValue(i), map), i);
                    }
                }
                return n;
            }
            if (!Serializable(type))
            {
                return v;
            }
            object c = RuntimeHelpers.GetUninitializedObject(type);
            map[v] = c;
            CopyFields(v, c, map);
            return c;
        }
    }
}
