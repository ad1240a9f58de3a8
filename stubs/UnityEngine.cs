// Stand-in for the Unity engine, which no registry serves: only the members that the plug-in, the
// example and the tests call. Objects, components and math work for real; rendering draws nothing,
// and the IMGUI labels are written to the console, which serves as the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum PrimitiveType { Cube = 3 }
    public enum CameraClearFlags { SolidColor = 2 }
    public enum LightType { Directional = 1 }
    public enum LightShadows { None }
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Bilinear = 1 }
    public enum TextureWrapMode { Clamp = 1 }
    public enum RenderTextureFormat { ARGB32 }
    public enum TextAnchor { MiddleLeft = 3 }
    public enum FontStyle { Normal, Bold }
    public enum ScaleMode { ScaleToFit = 2 }
    public enum EventType { Repaint = 7, Layout = 8 }

    public class Object
    {
        public string name;
        public HideFlags hideFlags;
        bool destroyed;

        // As in the engine, a destroyed object compares equal to null.
        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return this == other as Object; }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Only the name and pose are set here: the components and children of original are not
        /// copied, unlike Unity's Instantiate, which clones the whole hierarchy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// Destruction happens at once here, while Unity defers Destroy to the end of the current
        /// frame and only DestroyImmediate acts at once.
        /// </summary>
        public static void Destroy(Object obj) { if (obj != null) obj.OnDestroyed(); }
        public static void DestroyImmediate(Object obj) { Destroy(obj); }
        internal virtual void OnDestroyed() { destroyed = true; }
    }

    public sealed class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        /// <summary>
        /// Only a mesh filter holding an empty Mesh and a renderer are added here; Unity's
        /// primitives also get a collider and a real mesh.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            go.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material() };
            return go;
        }

        /// <summary>Creates the component and calls its Awake, as the engine does.</summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            // Only Awake is called here; Unity also calls OnEnable on an enabled behaviour right
            // after Awake.
            c.Call("Awake");
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // Nothing here is ever inactive, so includeInactive changes nothing.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return components.OfType<T>()
                .Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }

        /// <summary>Calls the named method on every component that has one, as the engine's frame loop does.</summary>
        public void SendMessage(string methodName)
        {
            // A message that no component handles is ignored here, while Unity's SendMessage logs
            // an error by default in that case.
            foreach (Component c in components.ToList()) c.Call(methodName);
        }

        internal void Remove(Component c) { components.Remove(c); }

        internal override void OnDestroyed()
        {
            foreach (Transform child in transform.children.ToList()) Destroy(child.gameObject);
            foreach (Component c in components.ToList()) Destroy(c);
            base.OnDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        internal void Call(string methodName)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) m.Invoke(this, null);
        }

        internal override void OnDestroyed()
        {
            gameObject.Remove(this);
            // Only OnDestroy is called here; Unity calls OnDisable on an enabled behaviour before
            // OnDestroy.
            Call("OnDestroy");
            base.OnDestroyed();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        /// <summary>
        /// Reports enabled alone, while Unity also requires the GameObject to be active in the
        /// hierarchy.
        /// </summary>
        public bool isActiveAndEnabled { get { return enabled; } }
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// A plain world position: moving a parent does not move its children here, unlike Unity.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (parentTransform != null) parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null) value.children.Add(this);
            }
        }

        public void LookAt(Vector3 target)
        {
            Vector3 d = (target - position).normalized;
            rotation = Quaternion.Euler(-(float)Math.Asin(d.y) / Mathf.Deg2Rad, (float)Math.Atan2(d.x, d.z) / Mathf.Deg2Rad, 0f);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this * (1f / m) : new Vector3(); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        // The engine turns about z, then x, then y.
        public static Quaternion Euler(float x, float y, float z)
        {
            float h = Mathf.Deg2Rad * 0.5f;
            float sx = (float)Math.Sin(x * h), cx = (float)Math.Cos(x * h);
            float sy = (float)Math.Sin(y * h), cy = (float)Math.Cos(y * h);
            float sz = (float)Math.Sin(z * h), cz = (float)Math.Cos(z * h);
            return new Quaternion(cy * sx * cz + sy * cx * sz, sy * cx * cz - cy * sx * sz,
                cy * cx * sz - sy * sx * cz, cy * cx * cz + sy * sx * sz);
        }
    }

    public struct Matrix4x4
    {
        // Row-major: element (row, column) is m[row * 4 + column].
        readonly float[] m;
        /// <summary>
        /// A default Matrix4x4 has no array here, so indexing it throws, while Unity's default is
        /// the zero matrix.
        /// </summary>
        Matrix4x4(float[] m) { this.m = m; }
        float this[int row, int column] { get { return m[row * 4 + column]; } }

        public static Matrix4x4 Translate(Vector3 v)
        {
            return new Matrix4x4(new[] { 1f, 0f, 0f, v.x, 0f, 1f, 0f, v.y, 0f, 0f, 1f, v.z, 0f, 0f, 0f, 1f });
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            float[] r = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++) r[i * 4 + j] += a[i, k] * b[k, j];
            return new Matrix4x4(r);
        }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public void Encapsulate(Bounds b)
        {
            Vector3 min = center - extents, max = center + extents;
            Vector3 bMin = b.center - b.extents, bMax = b.center + b.extents;
            min = new Vector3(Mathf.Min(min.x, bMin.x), Mathf.Min(min.y, bMin.y), Mathf.Min(min.z, bMin.z));
            max = new Vector3(Mathf.Max(max.x, bMax.x), Mathf.Max(max.y, bMax.y), Mathf.Max(max.z, bMax.z));
            center = (min + max) * 0.5f;
            extents = (max - min) * 0.5f;
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            return Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1f, 1f, 1f); } }
        public static Color red { get { return new Color(1f, 0f, 0f); } }
        public static Color black { get { return new Color(0f, 0f, 0f); } }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp(t, 0f, 1f);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public static class ColorUtility
    {
        static int Byte(float f) { return (int)Mathf.Clamp(Mathf.RoundToInt(f * 255f), 0, 255); }
        public static string ToHtmlStringRGB(Color c) { return Byte(c.r).ToString("X2") + Byte(c.g).ToString("X2") + Byte(c.b).ToString("X2"); }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    // Rendering is not rebuilt: these hold what the plug-in sets and draw nothing.
    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public int cullingMask = -1;
        public bool allowHDR, allowMSAA;
        public RenderTexture targetTexture;
        public void Render() { }
    }

    public class Light : Behaviour
    {
        public LightType type;
        public float intensity = 1f;
        public LightShadows shadows;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        // A unit box at the object's place; the object's rotation is left out.
        public Bounds bounds { get { return new Bounds(transform.position, new Vector3(1f, 1f, 1f)); } }
        /// <summary>
        /// Translation only: rotation and scale are left out, unlike Unity's localToWorldMatrix.
        /// </summary>
        public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.Translate(transform.position); } }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class MeshFilter : Component { public Mesh sharedMesh; }
    public class Mesh : Object { public int subMeshCount = 1; }
    public class Material : Object { }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex) { }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        public static readonly Texture2D whiteTexture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        /// <summary>
        /// Always reports success here, as no GPU resource is made.
        /// </summary>
        public bool Create() { return true; }
        public void Release() { }
    }

    public static class ImageConversion
    {
        static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>Takes a PNG's size from its header; the pixels are not decoded.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            if (data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature)) return false;
            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            return true;
        }

        static int BigEndian(byte[] d, int i) { return d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]; }
    }

    public class GUIStyleState { public Color textColor; }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap, richText;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            fontStyle = other.fontStyle;
            normal.textColor = other.normal.textColor;
        }
    }

    public class GUISkin { public GUIStyle label = new GUIStyle(); }

    public static class GUI
    {
        public static Color color = Color.white;
        public static GUISkin skin = new GUISkin();
        // The console is the screen: each label is written when it is drawn, on a Repaint event.
        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (Event.current.type == EventType.Repaint) Console.WriteLine(text);
        }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
    }

    public class Event
    {
        public static Event current = new Event();
        public EventType type;
    }

    /// <summary>
    /// A fixed height, whereas Unity reports the current screen or window size.
    /// </summary>
    public static class Screen { public static int height = 1080; }

    /// <summary>The host's frame loop moves these on.</summary>
    public static class Time { public static float unscaledTime, unscaledDeltaTime; }

    /// <summary>What the game holds under a Resources path.</summary>
    public static class Resources
    {
        public static readonly Dictionary<string, Object> held = new Dictionary<string, Object>();
        public static T Load<T>(string path) where T : Object { Object o; return held.TryGetValue(path, out o) ? o as T : null; }
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    /// <summary>What the game holds under an Addressables key.</summary>
    public static class Addressables
    {
        public static readonly Dictionary<object, Object> held = new Dictionary<object, Object>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            Object o;
            // An unknown key gives a handle whose result is null here; Addressables instead fails
            // the operation with an error.
            return new AsyncOperationHandle<T>(held.TryGetValue(key, out o) ? o as T : null);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        readonly T result;
        public AsyncOperationHandle(T result) { this.result = result; }
        public T WaitForCompletion() { return result; }
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active;
        /// <summary>
        /// Only prints the object's name and place, while UNet's Spawn registers the object and
        /// tells clients to create it.
        /// </summary>
        public static void Spawn(GameObject obj) { Console.WriteLine("Spawned " + obj.name + " at " + obj.transform.position); }
    }
}
