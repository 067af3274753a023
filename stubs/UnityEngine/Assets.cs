// Stand-in for Unity's asset types: TextAsset, Texture/Texture2D/RenderTexture (pixels kept in memory, nothing drawn),
// Sprite, Material, Shader, and Resources (registered assets first, then files under Engine.ResourcesRoot).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { data = bytes; objectName = name; }
        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
        public override string ToString() => text;
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444, RGB24, RGBA32, ARGB32, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444, BGRA32, RHalf, RGHalf, RGBAHalf, RFloat, RGFloat, RGBAFloat, ETC2_RGBA8 = 47, ASTC_6x6 = 50 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Init(width, height); format = textureFormat; }
        void Init(int w, int h) { base.width = Math.Max(0, w); base.height = Math.Max(0, h); pixels = new Color[base.width * base.height]; for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public void SetPixels(Color[] colors) { if (colors != null) Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public Color32[] GetPixels32() => pixels.Select(c => (Color32)c).ToArray();
        public void SetPixels32(Color32[] colors) => SetPixels(colors.Select(c => (Color)c).ToArray());
        /// <summary>
        /// Apply does nothing here, and the pixels stay in the managed array. Unity uploads the
        /// pending pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public bool Reinitialize(int width, int height) { Init(width, height); return true; }
        /// <summary>Copies from the active RenderTexture: nothing is drawn, so the pixels read are clear.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { for (int j = 0; j < (int)source.height; j++) for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, Color.clear); }
        public byte[] EncodeToPNG() => ImageConversion.EncodeToPNG(this);
        public bool LoadImage(byte[] data) => ImageConversion.LoadImage(this, data);
    }

    /// <summary>Stand-in for Unity's ImageConversion: reads PNG/JPEG sizes from the header; pixels become blank.</summary>
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        /// <summary>
        /// markNonReadable is ignored and no pixels are decoded. Unity decodes the image into the
        /// texture and, when the flag is set, drops the readable CPU copy.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (!TryGetSize(data, out int w, out int h)) return false;
            tex.Reinitialize(w, h); return true;
        }
        /// <summary>
        /// Returns only 24 bytes that carry the width and height, big-endian at offsets 16 and 20.
        /// Unity returns the full encoded image with every pixel.
        /// </summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var b = new byte[24]; new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 }.CopyTo(b, 0);
            BE(b, 16, tex.width); BE(b, 20, tex.height); return b;
        }
        static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        internal static bool TryGetSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47) { w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19]; h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23]; return w > 0 && h > 0; }
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                for (int i = 2; i + 9 < d.Length;)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte m = d[i + 1];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { h = d[i + 5] << 8 | d[i + 6]; w = d[i + 7] << 8 | d[i + 8]; return w > 0 && h > 0; }
                    i += 2 + (d[i + 2] << 8 | d[i + 3]);
                }
            }
            return false;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.depth = depth; this.format = format; }
        /// <summary>
        /// Every call builds a new texture and ReleaseTemporary does nothing. Unity hands textures
        /// out from a pool and takes them back into it.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, objectName = texture != null ? texture.name : "" };
        /// <summary>Stand-in helper: a blank sprite of the given size (placeholder art).</summary>
        internal static Sprite Blank(string name, int w = 4, int h = 4) { var t = new Texture2D(w, h) { name = name }; var s = Create(t, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f)); s.objectName = name; return s; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader, even when no such shader exists. Unity returns null when
        /// the shader is not found.
        /// </summary>
        public static Shader Find(string name) => new Shader { objectName = name };
    }

    public class Material : Object
    {
        [NonSerialized] Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Material(Shader shader) { this.shader = shader; objectName = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; objectName = source.objectName; renderQueue = source.renderQueue; props = new Dictionary<string, object>(source.props); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Vector2 mainTextureOffset { get; set; }
        T Get<T>(string n, T d) => props.TryGetValue(n, out var v) && v is T t ? t : d;
        public void SetFloat(string name, float value) => props[name] = value;
        public void SetInt(string name, int value) => props[name] = (float)value;
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetTexture(string name, Texture value) => props[name] = value;
    }

    public static class Resources
    {
        static readonly string[] textExt = { ".csv", ".txt", ".json", ".bytes", ".xml", ".html", ".htm", ".yaml", ".md" };
        static readonly string[] imageExt = { ".png", ".jpg", ".jpeg", ".psd", ".tga" };
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        internal static void Reset() => cache.Clear();

        static string Find(string path, string[] exts)
        {
            if (string.IsNullOrEmpty(Engine.ResourcesRoot) || path == null) return null;
            foreach (var e in exts) { var f = Path.Combine(Engine.ResourcesRoot, path + e); if (File.Exists(f)) return f; }
            return null;
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            var type = systemTypeInstance ?? typeof(Object);
            if (Engine.TryGetAsset(path, out var a))
            {
                if (type.IsInstanceOfType(a)) return a;
                if (a is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
                if (a is Texture2D t && type == typeof(Sprite)) return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
                if (a is Sprite s && (type == typeof(Texture2D) || type == typeof(Texture))) return s.texture;
            }
            string key = type.FullName + "|" + path;
            if (cache.TryGetValue(key, out var hit) && hit) return hit;
            Object r = null;
            string file;
            if ((type == typeof(Object) || type == typeof(TextAsset)) && (file = Find(path, textExt)) != null)
                r = new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file));
            else if ((type == typeof(Object) || type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture)) && (file = Find(path, imageExt)) != null)
            {
                // Pixels are never read here: the file only gives its size to a blank white
                // texture. A PSD or TGA fails the size check, so a 512x256 TGA comes back as 1x1.
                // Unity would load the real image.
                ImageConversion.TryGetSize(File.ReadAllBytes(file), out int w, out int h);
                var s = Sprite.Blank(Path.GetFileNameWithoutExtension(file), Math.Max(w, 1), Math.Max(h, 1));
                r = type == typeof(Sprite) ? s : (Object)s.texture;
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && (file = Find(path, new[] { ".json" })) != null)
            {
                // Unity loads ScriptableObjects from its own serialized assets. Here a .json file
                // at the same path is read and laid over a new instance with JsonUtility.
                var json = File.ReadAllText(file);
                r = ScriptableObject.Create(type, so => { JsonUtility.FromJsonOverwrite(json, so); so.name = Path.GetFileNameWithoutExtension(file); });
            }
            if (r != null) cache[key] = r;
            return r;
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type type)
        {
            path = (path ?? "").Trim('/');
            var res = new List<Object>();
            var seen = new HashSet<string>();
            foreach (var kv in Engine.Assets.ToArray())
                if ((path == "" || kv.Key.StartsWith(path + "/") || kv.Key == path) && seen.Add(kv.Key)) { var o = Load(kv.Key, type); if (o != null) res.Add(o); }
            var dir = Path.Combine(Engine.ResourcesRoot ?? "", path);
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir).OrderBy(x => x, StringComparer.Ordinal))
                {
                    var rel = (path == "" ? "" : path + "/") + Path.GetFileNameWithoutExtension(f);
                    if (!seen.Add(rel)) continue;
                    var o = Load(rel, type); if (o != null) res.Add(o);
                }
            return res.ToArray();
        }
        /// <summary>
        /// Nothing is unloaded, and the operation is already complete when it is returned. Unity
        /// frees unreferenced assets asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new ResourceRequest(); op.Done(); return op; }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal void Done() => Complete();
    }
}
