// Stands in for the Unity engine's player loop: what the host calls to load the scene and run frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pending = new List<Object>();
        internal static bool loading;
        internal static float loadTime;
        internal static int frame;

        public static event Action QuitRequested;

        internal static void RaiseQuit() => QuitRequested?.Invoke();

        public static void SetPersistentDataPath(string path) => Application.persistentDataPath = path;

        public static void RegisterResource(string name, Object obj) => Resources.registered[name] = obj;

        // Like loading a scene in Unity, this first destroys every object of the one before. Until
        // EndScene, nothing gets Awake or OnEnable.
        public static void BeginScene()
        {
            // The old scene's handlers do not draw on the random stream a caller may have just seeded.
            var seeded = Random.state;
            // A root made a prefab by MakePrefab has no parent, so it is destroyed here too and
            // dropped from objects, unlike a Unity prefab asset, which outlives a scene load.
            foreach (GameObject g in objects.Where(g => g.transform.parentT is null).ToArray())
            {
                DestroyNow(g);
            }
            Random.state = seeded;
            objects.Clear();
            behaviours.Clear();
            pending.Clear();
            MonoBehaviour.invokes.Clear();
            Coroutine.all.Clear();
            loading = true;
        }

        public static void EndScene()
        {
            loading = false;
            loadTime = Time.time;
            Sync(behaviours.ToList());
        }

        // The root and everything under it stay out of the scene: no messages, not found by Find.
        public static void MakePrefab(GameObject go)
        {
            go.prefab = true;
            Sync(go);
        }

        // One frame: Start where due, Update, Invokes and coroutines, LateUpdate, then Destroys.
        public static void Step(float dt)
        {
            frame++;
            Time.Advance(dt);
            Input.NextFrame();
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (b.live && !b.started)
                {
                    b.started = true;
                    // Only Update and LateUpdate are bound, so Step never calls FixedUpdate, which
                    // Unity's player loop calls on its fixed timestep.
                    b.update = b.Bind("Update");
                    b.lateUpdate = b.Bind("LateUpdate");
                    b.Call("Start");
                }
            }
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (b.live && b.started && b.update != null)
                {
                    MonoBehaviour.Guard(b.update);
                }
            }
            MonoBehaviour.RunInvokes();
            Coroutine.Tick();
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (b.live && b.started && b.lateUpdate != null)
                {
                    MonoBehaviour.Guard(b.lateUpdate);
                }
            }
            while (pending.Count > 0)
            {
                Object[] now = pending.ToArray();
                pending.Clear();
                foreach (Object o in now)
                {
                    DestroyNow(o);
                }
            }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        internal static object New(Type type)
        {
            ConstructorInfo c = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return c != null ? c.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        internal static void Sync(GameObject g) => Sync(g.Subtree(true).SelectMany(x => x.components).OfType<MonoBehaviour>().ToList());

        // Awake for those whose object is now active in the scene, then OnEnable or OnDisable
        // where being active and enabled changed.
        internal static void Sync(List<MonoBehaviour> list)
        {
            if (loading)
            {
                return;
            }
            foreach (MonoBehaviour b in list)
            {
                if (!b.awoken && !b.destroyed && b.gameObject.Runs)
                {
                    b.awoken = true;
                    b.Call("Awake");
                }
            }
            foreach (MonoBehaviour b in list)
            {
                bool want = b.awoken && !b.destroyed && b.on && b.gameObject.Runs;
                if (want != b.live)
                {
                    b.live = want;
                    b.Call(want ? "OnEnable" : "OnDisable");
                }
            }
        }

        internal static void DestroyNow(Object o)
        {
            // Destroying a Transform is silently ignored here, while Unity logs an error saying
            // the Transform component can't be destroyed.
            if (o is null || o.destroyed || o is Transform)
            {
                return;
            }
            GameObject g = o as GameObject;
            List<MonoBehaviour> list = g is not null ? g.Subtree(true).SelectMany(x => x.components).OfType<MonoBehaviour>().ToList()
                : o is MonoBehaviour m ? new List<MonoBehaviour> { m } : new List<MonoBehaviour>();
            foreach (MonoBehaviour b in list.Where(b => b.live))
            {
                b.live = false;
                b.Call("OnDisable");
            }
            foreach (MonoBehaviour b in list.Where(b => b.awoken))
            {
                b.Call("OnDestroy");
            }
            if (g is not null)
            {
                g.transform.parentT?.children.Remove(g.transform);
                foreach (GameObject x in g.Subtree(true))
                {
                    x.destroyed = true;
                    x.components.ForEach(c => c.destroyed = true);
                }
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }
    }
}
