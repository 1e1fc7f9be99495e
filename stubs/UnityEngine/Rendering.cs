// Stand-in for the Unity engine: meshes, materials, lights, cameras, gizmos, gradients, curves and
// assets. Nothing is rendered; values are kept so that a run can read them back.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        int[] m_Triangles = new int[0];

        public Bounds bounds { get; set; }
        public int vertexCount { get { return m_Vertices.Length; } }

        // Like Unity's, the arrays are copied in and out.
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }
        public Vector4[] tangents { get { return (Vector4[])m_Tangents.Clone(); } set { m_Tangents = (Vector4[])value.Clone(); } }
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); } }

        // Nothing is uploaded to a GPU here.
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each vertex takes the area-weighted sum of the normals of the triangles that use it.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        internal Mesh Clone()
        {
            return new Mesh
            {
                name = name,
                m_Vertices = m_Vertices,
                m_Normals = m_Normals,
                m_Tangents = m_Tangents,
                m_Triangles = m_Triangles,
                bounds = bounds
            };
        }
    }

    public class MeshFilter : Component
    {
        bool ownsMesh;
        Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; ownsMesh = false; } }

        // The first read gives this object its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (!ownsMesh && m_Mesh != null)
                {
                    m_Mesh = m_Mesh.Clone();
                    ownsMesh = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; ownsMesh = true; }
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        /// <summary>
        /// Any name gives a new shader here, even one that names no shader, where Unity returns
        /// null.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; name = shader.name; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<int, float>(source.floats);
            colors = new Dictionary<int, Color>(source.colors);
            vectors = new Dictionary<int, Vector4>(source.vectors);
        }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int id, float value) { floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int id) { return floats.TryGetValue(id, out float v) ? v : 0f; }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int id, Color value) { colors[id] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int id) { return colors.TryGetValue(id, out Color v) ? v : Color.clear; }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int id, Vector4 value) { vectors[id] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int id) { return vectors.TryGetValue(id, out Vector4 v) ? v : Vector4.zero; }
    }

    public class Renderer : Component
    {
        bool ownsMaterial;
        Material m_Material;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; ownsMaterial = false; } }

        // The first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!ownsMaterial && m_Material != null)
                {
                    // The copy keeps the source's name unchanged, whereas Unity appends "
                    // (Instance)" to the name of a material copied this way.
                    m_Material = new Material(m_Material);
                    ownsMaterial = true;
                }
                return m_Material;
            }
            set { m_Material = value; ownsMaterial = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public class Camera : Behaviour
    {
        public DepthTextureMode depthTextureMode { get; set; }
    }

    public static class Gizmos
    {
        public struct Line
        {
            public Vector3 from, to;
            public Color color;
        }

        /// <summary>What was drawn since Host.DrawGizmos began.</summary>
        public static readonly List<Line> lines = new List<Line>();
        public static int meshesDrawn { get; private set; }

        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { lines.Add(new Line { from = from, to = to, color = color }); }

        public static void DrawMesh(Mesh mesh, int submeshIndex, Vector3 position, Quaternion rotation, Vector3 scale) { meshesDrawn++; }

        internal static void Clear()
        {
            lines.Clear();
            meshesDrawn = 0;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = (GradientColorKey[])colorKeys.Clone();
            this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(this.colorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(this.alphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        // Blends linearly between the keys on either side of time.
        public Color Evaluate(float time)
        {
            int i = Find(Array.ConvertAll(colorKeys, k => k.time), time, out float t);
            Color c = i == 0 ? colorKeys[0].color : Color.Lerp(colorKeys[i - 1].color, colorKeys[i].color, t);
            int j = Find(Array.ConvertAll(alphaKeys, k => k.time), time, out float u);
            c.a = j == 0 ? alphaKeys[0].alpha : Mathf.Lerp(alphaKeys[j - 1].alpha, alphaKeys[j].alpha, u);
            return c;
        }

        // The first key at or after time (else the last), and how far time lies toward it from the one before.
        static int Find(float[] times, float time, out float t)
        {
            int i = 0;
            while (i < times.Length - 1 && time > times[i]) i++;
            t = i == 0 ? 1 : Mathf.Clamp01((time - times[i - 1]) / (times[i] - times[i - 1]));
            return i;
        }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) : this(time, value, 0, 0) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        /// <summary>
        /// The curve holds the very array it was given or assigned, so changing an element changes
        /// the curve, while Unity's keys property hands out a copy that must be assigned back.
        /// </summary>
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // Equal start and end times divide by zero here, giving an infinite or NaN slope,
            // while Unity returns a curve of a single key in that case.
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, slope), new Keyframe(timeEnd, valueEnd, slope, 0));
        }

        // Hermite interpolation between the keys on either side of time, held flat past the ends.
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                float t = (time - a.time) / dt;
                float t2 = t * t, t3 = t2 * t;
                return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * dt
                    + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * dt;
            }
            return keys[keys.Length - 1].value;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; private set; }
    }

    public class Texture : Object { }

    public class Texture3D : Texture { }

    // Assets come from a Resources folder beside the program.
    public static class Resources
    {
        public static Object Load(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string[] files = Directory.GetFiles(dir, Path.GetFileName(path) + ".*");
            if (files.Length == 0) return null;
            // A matching mesh file is not read: the mesh comes back empty, carrying only the
            // file's name, and any type other than Mesh or TextAsset gives null even when a file
            // matches.
            if (systemTypeInstance == typeof(Mesh)) return new Mesh { name = Path.GetFileName(path) };
            if (systemTypeInstance == typeof(TextAsset)) return new TextAsset(File.ReadAllText(files[0])) { name = Path.GetFileName(path) };
            return null;
        }
    }
}
