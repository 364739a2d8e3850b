// Stands in for the Unity engine: materials, shaders, meshes and renderers. They keep their values and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            // Makes a shader for any name; Unity's Find gives null when no shader has that name.
            if (!found.TryGetValue(name, out var s))
            {
                found[name] = s = new Shader { name = name };
            }
            return s;
        }
    }

    /// <summary>Properties read back what was set; unset ones read 0 or default.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        internal Renderer owner;

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props = new Dictionary<string, object>(source.props);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        T Get<T>(string name) => props.TryGetValue(name, out var v) && v is T t ? t : default;

        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public Vector4 GetVector(string name) => Get<Vector4>(name);
        public void SetColor(string name, Color value) => props[name] = (Vector4)value;
        public Color GetColor(string name) => Get<Vector4>(name);
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name);
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        internal MeshFilter owner;

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
        /// <summary>
        /// Plain fields, so reads give the mesh's own array, shared with any Copy, and nothing
        /// checks indices or lengths against the vertex count; Unity's getters return copies and
        /// its setters reject out-of-range triangles or mismatched uv and normals.
        /// </summary>
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Bounds bounds;

        internal Mesh Copy() => new Mesh { name = name + " Instance", verts = verts, triangles = triangles, uv = uv, normals = normals, tangents = tangents, bounds = bounds };

        public void Clear()
        {
            verts = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            bounds = default;
        }

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        /// <summary>
        /// The channel is ignored and always fills uv; Unity writes channel 1 to uv2 and so on.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> v) => uv = v.ToArray();
        /// <summary>
        /// Ignores submesh and replaces all triangles; Unity sets only that submesh's.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            bounds = verts.Length > 0 ? new Bounds(verts[0], Vector3.zero) : default;
            foreach (var v in verts)
            {
                bounds.Encapsulate(v);
            }
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                n[a] += f;
                n[b] += f;
                n[c] += f;
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            normals = n;
        }

        /// <summary>Concatenates the meshes, each moved by its matrix, into this one.</summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            var v = new List<Vector3>();
            var nrm = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null)
                {
                    continue;
                }
                int start = v.Count;
                foreach (var p in ci.mesh.verts)
                {
                    v.Add(ci.transform.MultiplyPoint3x4(p));
                }
                for (int i = 0; i < ci.mesh.verts.Length; i++)
                {
                    nrm.Add(i < ci.mesh.normals.Length ? ci.transform.MultiplyVector(ci.mesh.normals[i]).normalized : Vector3.zero);
                    uvs.Add(i < ci.mesh.uv.Length ? ci.mesh.uv[i] : Vector2.zero);
                }
                foreach (var t in ci.mesh.triangles)
                {
                    tris.Add(t + start);
                }
            }
            Clear();
            vertices = v.ToArray();
            normals = nrm.ToArray();
            uv = uvs.ToArray();
            triangles = tris.ToArray();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        /// <summary>As in Unity, the first read gives this filter its own copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null || sharedMesh.owner != this)
                {
                    sharedMesh = sharedMesh == null ? new Mesh() : sharedMesh.Copy();
                    sharedMesh.owner = this;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        /// <summary>As in Unity, the first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial != null && sharedMaterial.owner != this)
                {
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)", owner = this };
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
            }
        }

        internal virtual Mesh DrawnMesh => null;

        /// <summary>The world box around the mesh's bounds, or an empty box at the position.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh m = DrawnMesh;
                return m == null ? new Bounds(transform.position, Vector3.zero) : Collider.WorldBox(transform, m.bounds.center, m.bounds.size);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Mesh DrawnMesh => GetComponent<MeshFilter>()?.sharedMesh;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        internal override Mesh DrawnMesh => sharedMesh;

        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public float startWidth = 1;
        public float endWidth = 1;
        public bool useWorldSpace = true;

        public int numPositions { get => positions.Length; set => Array.Resize(ref positions, value); }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Sprite : Object
    {
    }

    public class Tree : Component
    {
    }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count) { }
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor;
        public static float fogStartDistance;
        public static float fogEndDistance = 300;
    }

    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    public static class QualitySettings
    {
        /// <summary>
        /// Fixed at Linear; Unity reports the project's setting.
        /// </summary>
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always true; Unity reports what the device supports.
        /// </summary>
        public static bool supportsInstancing => true;
    }
}
