// Stand-in for the engine's rendering types (textures, sprites, shaders, materials, meshes, renderers, camera,
// text mesh, gizmos): they hold the values set on them and draw nothing. The camera's projection math is real.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum LightProbeUsage { Off, BlendProbes }
    public enum ReflectionProbeUsage { Off, BlendProbes }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4) { name = "UnityWhite" };
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        // Local bounds in world units around the pivot.
        public Bounds bounds => new Bounds((rect.size * .5f - pivot) / pixelsPerUnit, rect.size / pixelsPerUnit);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) =>
            new Sprite { rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new();
        static readonly Dictionary<string, int> ids = new();
        /// <summary>
        /// Always true here; Unity reports whether the shader can run on the current hardware.
        /// </summary>
        public bool isSupported => true;
        public static Shader Find(string name)
        {
            // An unknown name creates and caches a new shader, so Find never gives null here,
            // unlike Unity, which returns null for a shader it cannot find.
            if (!found.TryGetValue(name, out Shader shader)) found[name] = shader = new Shader { name = name };
            return shader;
        }
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> values = new();
        internal Renderer owner;
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; name = source.name; values = new(source.values); }
        public Color color { get => values.TryGetValue(Shader.PropertyToID("_Color"), out object v) ? (Color)v : Color.white; set => values[Shader.PropertyToID("_Color")] = value; }
        public void SetFloat(int id, float value) => values[id] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

    }

    public class Mesh : Object
    {
        readonly List<Vector3> verts = new();
        readonly List<Color> cols = new();
        readonly List<Vector2> uvs = new();
        readonly List<int> tris = new();
        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public Vector3[] vertices { get => verts.ToArray(); set => SetVertices(new List<Vector3>(value)); }
        public Color[] colors { get => cols.ToArray(); set => SetColors(new List<Color>(value)); }
        public Vector2[] uv { get => uvs.ToArray(); set => SetUVs(0, new List<Vector2>(value)); }
        /// <summary>
        /// Setting triangles, by this property or SetTriangles, leaves bounds as they were here;
        /// Unity recalculates bounds when triangles are assigned, but here only RecalculateBounds
        /// does.
        /// </summary>
        public int[] triangles { get => tris.ToArray(); set => SetTriangles(new List<int>(value), 0); }
        public void MarkDynamic() { }
        public void Clear() { verts.Clear(); cols.Clear(); uvs.Clear(); tris.Clear(); bounds = default; }
        public void SetVertices(List<Vector3> list) { verts.Clear(); verts.AddRange(list); }
        public void SetColors(List<Color> list) { cols.Clear(); cols.AddRange(list); }
        /// <summary>
        /// The channel is ignored and every channel shares one UV list, unlike Unity, which keeps
        /// one per channel; SetTriangles likewise ignores its submesh.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> list) { uvs.Clear(); uvs.AddRange(list); }
        public void SetTriangles(List<int> list, int submesh) { tris.Clear(); tris.AddRange(list); }
        public void RecalculateBounds()
        {
            if (verts.Count == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public Material sharedMaterial { get; set; }
        // Reading material gives this renderer its own copy of the shared material, once.
        public Material material
        {
            // The copy keeps the shared material's name, where Unity's instance gets " (Instance)"
            // appended.
            get { if (sharedMaterial && sharedMaterial.owner != this) sharedMaterial = new Material(sharedMaterial) { owner = this }; return sharedMaterial; }
            set { sharedMaterial = value; if (value) value.owner = this; }
        }
        internal virtual Bounds LocalBounds => default;
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                // Only scale is applied to the local size, not rotation, so a rotated renderer
                // keeps its unrotated extent; Unity's bounds enclose the rotated box.
                Vector3 size = Vector3.Scale(local.size, transform.lossyScale);
                return new Bounds(transform.TransformPoint(local.center), new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds => GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? default;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; }
        internal override Bounds LocalBounds => sprite ? sprite.bounds : default;
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> points = new();
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public float widthMultiplier { get; set; } = 1;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public int positionCount
        {
            get => points.Count;
            set { while (points.Count > value) points.RemoveAt(points.Count - 1); while (points.Count < value) points.Add(Vector3.zero); }
        }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < points.Count; i++) points[i] = positions[i]; }
    }

    public class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1;
        public TextAnchor anchor { get; set; }
        public FontStyle fontStyle { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Font : Object { }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (!camera.enabled) continue;
                    if (camera.CompareTag("MainCamera")) return camera;
                    // With no enabled camera tagged MainCamera, the first enabled camera is
                    // returned; Unity returns null in that case.
                    first ??= camera;
                }
                return first;
            }
        }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        /// <summary>
        /// Fixed values here; in Unity fieldOfView and nearClipPlane are settable properties with
        /// these defaults.
        /// </summary>
        const float fieldOfView = 60, nearClipPlane = .3f;
        public float aspect => Screen.width / (float)Screen.height;

        // Half the view height at a depth in front of the camera.
        float HalfHeight(float depth) => orthographic ? orthographicSize : depth * System.MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float half = HalfHeight(local.z);
            return new Vector3(.5f + local.x / (2 * half * aspect), .5f + local.y / (2 * half), local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 viewport)
        {
            float half = HalfHeight(viewport.z);
            return transform.position + transform.rotation * new Vector3((viewport.x - .5f) * 2 * half * aspect, (viewport.y - .5f) * 2 * half, viewport.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 screen) => ViewportToWorldPoint(new Vector3(screen.x / Screen.width, screen.y / Screen.height, screen.z));
        public Ray ScreenPointToRay(Vector3 screen)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(screen.x, screen.y, nearClipPlane));
            return new Ray(near, orthographic ? transform.rotation * Vector3.forward : near - transform.position);
        }
    }

    public static class Gizmos
    {
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
