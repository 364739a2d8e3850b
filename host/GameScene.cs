using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The scene the game's Unity scene would hold, built in code: the singletons with their fields,
    /// the UI, and the prefabs (kept out of the scene, so nothing ticks them). Art is a blank
    /// placeholder: plain cubes, blank materials, silent clips. Each part is in a file of its own.
    /// </summary>
    public partial class GameScene
    {
        // ---- what the parts hand each other ----

        /// <summary>The UI roots, for the host's screen and click commands (UI part).</summary>
        public readonly List<Canvas> Canvases = new List<Canvas>();

        /// <summary>Every building prefab by its UniqueName, rubble included (buildings part).</summary>
        public readonly Dictionary<string, Building> Buildings = new Dictionary<string, Building>();

        /// <summary>The object with GameState and its modes (world part).</summary>
        public GameState gameState;

        /// <summary>The main camera, carrying Cam and its effects (world part).</summary>
        public Camera mainCamera;

        /// <summary>The loose resource prefab of each type, as FreeResourceManager maps them (world part).</summary>
        public readonly Dictionary<FreeResourceType, Assets.FreeResource> ResourcePrefabs = new Dictionary<FreeResourceType, Assets.FreeResource>();

        /// <summary>The ballista's bolt (world part).</summary>
        public Projectile projectilePrefab;

        /// <summary>
        /// Prefabs first, since the scene's objects hold them; then the scene's singletons in the order
        /// their Awake and Start need; the UI last, as it points at both.
        /// </summary>
        void BuildAll()
        {
            BuildPrefabs();
            BuildBuildings();
            BuildWorld();
            BuildUI();
        }

        public static GameScene Build()
        {
            var scene = new GameScene();
            EngineHost.BeginScene();
            scene.BuildAll();
            EngineHost.EndScene();
            return scene;
        }

        // ---- plain building blocks ----

        static GameObject Obj(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent)
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        static T Add<T>(GameObject go) where T : Component
        {
            return go.AddComponent<T>();
        }

        static T Add<T>(string name, Transform parent = null) where T : Component
        {
            return Obj(name, parent).AddComponent<T>();
        }

        /// <summary>A root kept out of the scene until the game instantiates it.</summary>
        static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            EngineHost.MakePrefab(go);
            return go;
        }

        static T Prefab<T>(string name) where T : Component
        {
            return Prefab(name).AddComponent<T>();
        }

        static Material Mat(string name, string shader = "Standard")
        {
            return new Material(Shader.Find(shader)) { name = name };
        }

        static Mesh cube;

        /// <summary>A unit cube of 24 vertices, four a face.</summary>
        static Mesh Cube()
        {
            if (cube != null)
            {
                return cube;
            }
            var v = new List<Vector3>();
            var tris = new List<int>();
            Vector3[] normals = { Vector3.up, Vector3.down, -Vector3.right, Vector3.right, Vector3.forward, -Vector3.forward };
            foreach (var n in normals)
            {
                Vector3 a = n.x != 0 ? Vector3.up : Vector3.right;
                Vector3 b = Vector3.Cross(n, a);
                int i = v.Count;
                v.Add((n - a - b) * 0.5f); v.Add((n - a + b) * 0.5f); v.Add((n + a + b) * 0.5f); v.Add((n + a - b) * 0.5f);
                tris.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            cube = new Mesh { name = "cube" };
            cube.SetVertices(v);
            cube.SetTriangles(tris, 0);
            cube.RecalculateNormals();
            return cube;
        }

        /// <summary>A child with a blank cube model.</summary>
        static MeshRenderer Model(string name, Transform parent, Material mat = null)
        {
            var go = Obj(name, parent);
            Add<MeshFilter>(go).sharedMesh = Cube();
            var r = Add<MeshRenderer>(go);
            r.sharedMaterial = mat ?? Mat(name);
            return r;
        }

        static AnimationCurve Curve(float from = 0, float to = 1)
        {
            return new AnimationCurve(new Keyframe(0, from, to - from, to - from), new Keyframe(1, to, to - from, to - from));
        }

        static AudioClip Clip(string name)
        {
            return AudioClip.Create(name, 4410, 1, 44100, false);
        }

        // ---- UI ----

        static GameObject UI(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        static Text Label(string name, Transform parent, string text = "")
        {
            var t = UI(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        static Button Btn(string name, Transform parent, UnityAction onClick, string label = null)
        {
            var go = UI(name, parent);
            Add<Image>(go);
            var b = Add<Button>(go);
            if (onClick != null)
            {
                b.onClick.AddListener(onClick);
            }
            Label("Text", go.transform, label ?? name);
            return b;
        }

        static Toggle Tgl(string name, Transform parent, bool on = false)
        {
            var go = UI(name, parent);
            Add<Image>(go);
            var t = Add<Toggle>(go);
            t.isOn = on;
            return t;
        }
    }
}
