// Stand-in for the Unity engine: meshes, renderers, materials, shaders and cameras. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private static readonly Dictionary<PrimitiveType, Mesh> primitives = new Dictionary<PrimitiveType, Mesh>();
        private readonly List<int[]> triangles = new List<int[]> { new int[0] };

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get { return triangles.Count; }
            set
            {
                while (triangles.Count < value) triangles.Add(new int[0]);
                if (value >= 0 && triangles.Count > value) triangles.RemoveRange(value, triangles.Count - value);
            }
        }

        // Assigning triangles recalculates the bounds, as Unity does by default.
        public void SetTriangles(int[] tris, int submesh)
        {
            if (submesh < 0 || submesh >= triangles.Count) throw new ArgumentOutOfRangeException(nameof(submesh));
            triangles[submesh] = (int[])tris.Clone();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            var v = vertices;
            if (v.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(v[0], Vector3.zero);
            foreach (var p in v) b.Encapsulate(p);
            bounds = b;
        }

        // Normals only matter for drawing, which the stand-in does not do.
        public void RecalculateNormals() { }

        // The shared mesh of a primitive, with the local bounds of Unity's default sizes.
        internal static Mesh Primitive(PrimitiveType type)
        {
            if (primitives.TryGetValue(type, out var m)) return m;
            Vector3 size;
            switch (type)
            {
                case PrimitiveType.Quad: size = new Vector3(1f, 1f, 0f); break;
                case PrimitiveType.Plane: size = new Vector3(10f, 0f, 10f); break;
                case PrimitiveType.Cylinder:
                case PrimitiveType.Capsule: size = new Vector3(1f, 2f, 1f); break;
                default: size = Vector3.one; break;
            }
            // Only a name and bounds, with no vertices or triangles, unlike Unity's built-in
            // primitives; calling RecalculateBounds on this mesh would reset its bounds, since its
            // vertex list is empty.
            m = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            primitives[type] = m;
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        private Material[] materials = new Material[0];

        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                materials[0] = value;
            }
        }

        // A copy, as in Unity: changing the returned array changes nothing until it is assigned.
        public Material[] sharedMaterials
        {
            get { return (Material[])materials.Clone(); }
            set { materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // World box: the mesh's local box through the transform for a mesh renderer, a small box
        // at the position for others.
        public Bounds bounds
        {
            get
            {
                var mf = this is MeshRenderer ? GetComponent<MeshFilter>() : null;
                if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.one * 0.1f);
                var local = mf.sharedMesh.bounds;
                Vector3 lo = local.min, hi = local.max;
                var b = new Bounds(transform.TransformPoint(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                return b;
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer { }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float minVertexDistance { get; set; } = 0.1f;
        public bool emitting { get; set; } = true;

        /// <summary>
        /// Does nothing, as no trail points are kept; Unity's Clear removes all points of the
        /// trail.
        /// </summary>
        public void Clear() { }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        // URP shaders name their main colour and texture _BaseColor and _BaseMap.
        internal string MainColor => name.StartsWith("Universal Render Pipeline/") ? "_BaseColor" : "_Color";
        internal string MainTexture => name.StartsWith("Universal Render Pipeline/") ? "_BaseMap" : "_MainTex";

        /// <summary>
        /// Always true here; Unity gives false for a shader the graphics device cannot run.
        /// </summary>
        public bool isSupported => true;

        // Every shader is "found": the stand-in has no shader list to miss.
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> props = new Dictionary<int, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Shader shader { get; }
        /// <summary>
        /// Fixed at 2000 for any shader; in Unity the getter gives the shader's own queue unless
        /// the material overrides it.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            name = source.name;
            foreach (var p in source.props) props[p.Key] = p.Value;
            keywords.UnionWith(source.keywords);
        }

        private string MainColor => shader != null ? shader.MainColor : "_Color";
        private string MainTexture => shader != null ? shader.MainTexture : "_MainTex";

        public Color color
        {
            get { return props.TryGetValue(Shader.PropertyToID(MainColor), out var v) && v is Color c ? c : Color.white; }
            set { SetColor(MainColor, value); }
        }
        public Texture mainTexture
        {
            get { return props.TryGetValue(Shader.PropertyToID(MainTexture), out var v) ? v as Texture : null; }
            set { SetTexture(MainTexture, value); }
        }

        public void SetColor(string name, Color value) => props[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => props[id] = value;
        public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => props[Shader.PropertyToID(name)] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        // The shader's main colour and texture exist, and so does anything that has been set.
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        /// <summary>
        /// Unity answers from the properties the shader declares, so a property the shader has but
        /// nobody has set is found there and not here.
        /// </summary>
        public bool HasProperty(int id) =>
            props.ContainsKey(id) || id == Shader.PropertyToID(MainColor) || id == Shader.PropertyToID(MainTexture);
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // Perspective projection onto the full screen: pixels from the bottom left, z = depth in
        // metres along the view (negative behind the camera).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // The viewport is always the whole screen here; Unity uses the camera's pixel rect.
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Math.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
            float h = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = Screen.width / (float)Math.Max(1, Screen.height);
            return new Vector3(
                (p.x / (z * h * aspect) + 1f) * 0.5f * Screen.width,
                (p.y / (z * h) + 1f) * 0.5f * Screen.height,
                p.z);
        }
    }

    public static class Graphics
    {
        // Copies the source into the render texture, scaled with bilinear sampling.
        public static void Blit(Texture source, RenderTexture dest)
        {
            // A null destination just returns here; in Unity it blits to the screen.
            if (source == null || dest == null) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.Put(x, y, source.Sample((x + 0.5f) / dest.width, (y + 0.5f) / dest.height));
        }
    }
}
