// Stand-in for UnityEngine's rendering types (Unity engine): Renderer, SpriteRenderer, Sprite, Texture,
// Material, RenderTexture, Graphics, Gizmos, SortingLayer, Camera, RectTransformUtility. Nothing is drawn;
// they keep what the code sets, and the camera converts between screen and world as an orthographic one.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public void Release() { }
    }

    public class Sprite : Object { }

    /// <summary>Shader properties kept by name.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => props.TryGetValue(name, out var v) ? (Color)v : Color.white;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => props.TryGetValue(name, out var v) ? v as Texture : null;
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public Vector4 GetVector(string name) => props.TryGetValue(name, out var v) ? (Vector4)v : Vector4.zero;
    }

    public class Renderer : Component
    {
        Material m_Material;
        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public Material material { get => m_Material ?? (m_Material = new Material()); set => m_Material = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = new Vector2(1f, 1f);
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    /// <summary>Sorting layers by name; ids are given in order of first use ("Default" is 0).</summary>
    public struct SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };
        public static int NameToID(string name)
        {
            var i = names.IndexOf(name);
            if (i < 0) { names.Add(name); i = names.Count - 1; }
            return i;
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    /// <summary>Orthographic: the view is 2*orthographicSize high and aspect times that wide, centred on
    /// the camera's position; the screen is Screen.width x Screen.height pixels (or the target texture's).</summary>
    public class Camera : Behaviour
    {
        float m_Aspect = -1f;
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight; set => m_Aspect = value; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : System.Math.Max(1, Screen.width);
        public int pixelHeight => targetTexture != null ? targetTexture.height : System.Math.Max(1, Screen.height);

        /// <summary>The first enabled camera tagged or named MainCamera, else any enabled one.</summary>
        public static Camera main
        {
            get
            {
                Camera any = null;
                foreach (var c in Object.FindObjectsOfType<Camera>())
                {
                    if (!c.enabled) continue;
                    if (c.gameObject.tag == "MainCamera" || c.gameObject.name == "MainCamera") return c;
                    if (any == null) any = c;
                }
                return any;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var p = transform.position;
            float h = orthographicSize * 2f, w = h * aspect;
            return new Vector3(p.x + (position.x / pixelWidth - 0.5f) * w, p.y + (position.y / pixelHeight - 0.5f) * h, p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = transform.position;
            float h = orthographicSize * 2f, w = h * aspect;
            return new Vector3(((position.x - p.x) / w + 0.5f) * pixelWidth, ((position.y - p.y) / h + 0.5f) * pixelHeight, position.z - p.z);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Through the camera; without one the world point is taken as a screen point.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            var s = cam != null ? cam.WorldToScreenPoint(worldPoint) : worldPoint;
            return new Vector2(s.x, s.y);
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Sorts a group of renderers together; kept values only.</summary>
    public sealed class SortingGroup : Behaviour
    {
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm = 8 }
}
