// Stand-in for Unity's assets and built-in components: Resources, TextAsset, blank textures/sprites/clips, AssetBundle (holds what it is given), AudioSource, Camera, colliders, UI.RawImage.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        // A registered GameObject becomes a prefab asset: out of the scene, no lifecycle; Instantiate clones it into the scene.
        public static void Register(string path, Object asset)
        {
            assets[path] = asset;
            if (asset is GameObject g) { g.asset = true; g.RefreshTree(); }
        }

        public static T Load<T>(string path) where T : Object
        {
            if (assets.TryGetValue(path, out var a)) return a as T;
            var t = typeof(T);
            if (t.IsAssignableFrom(typeof(TextAsset)))
                foreach (var ext in new[] { ".xml", ".txt", ".json", ".bytes" })
                {
                    var f = Path.Combine(Root, path + ext);
                    if (File.Exists(f)) return (T)(Object)new TextAsset(File.ReadAllText(f)) { name = Path.GetFileName(path) };
                }
            // A missing path of any other concrete type, such as Texture2D, AudioClip or Sprite,
            // gives a new blank object named after the last path segment; Unity's Resources.Load
            // returns null for a missing asset.
            if (t == typeof(Object) || t == typeof(GameObject) || t == typeof(TextAsset) || t.IsAbstract || typeof(Component).IsAssignableFrom(t)) return null;
            var o = (T)Activator.CreateInstance(t, true);
            o.name = Path.GetFileName(path);
            return o;
        }

        internal static void Clear() => assets.Clear();
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        Texture2D() : this(8, 8) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The format and mipmap arguments are ignored here; the texture keeps only its size.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public void Apply() { }
        /// <summary>
        /// ReadPixels and Apply do nothing in this stub, and neither does Camera.Render, so a
        /// texture holds only what SetPixels gave it; in Unity, ReadPixels copies from the active
        /// render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public byte[] EncodeToPNG()
        {
            int w = Math.Max(width, 1), h = Math.Max(height, 1);
            var raw = new byte[h * (w * 4 + 1)];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = (h - 1 - y) * w + x, o = y * (w * 4 + 1) + 1 + x * 4;
                    if (pixels == null || i >= pixels.Length) continue;
                    var c = pixels[i];
                    raw[o] = Byte(c.r); raw[o + 1] = Byte(c.g); raw[o + 2] = Byte(c.b); raw[o + 3] = Byte(c.a);
                }
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Fastest, true)) z.Write(raw);
            var ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
            BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
            ihdr[8] = 8; ihdr[9] = 6;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte Byte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255);

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(b, data.Length);
            s.Write(b);
            var body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
            data.CopyTo(body, 4);
            s.Write(body);
            uint crc = ~0u;
            foreach (var x in body)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            BinaryPrimitives.WriteUInt32BigEndian(b, ~crc);
            s.Write(b);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object { }
    /// <summary>
    /// Here length can be set and defaults to one second; Unity's AudioClip.length is read-only and
    /// comes from the clip data.
    /// </summary>
    public class AudioClip : Object { public float length { get; set; } = 1f; }
    public class AssetBundle : Object
    {
        readonly Object[] assets;
        public AssetBundle(params Object[] assets) { this.assets = assets; }
        public Object[] LoadAllAssets() => assets;
    }

    public class AudioSource : Behaviour
    {
        public static readonly List<AudioClip> Played = new List<AudioClip>();
        bool playing;
        double end;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool loop { get; set; }
        public bool isPlaying => playing && live && (loop || Time.t < end);

        public void Play()
        {
            Played.Add(clip);
            playing = clip != null && live;
            end = Time.t + (clip?.length ?? 0);
        }

        public void Stop() => playing = false;
    }

    public class Camera : Behaviour
    {
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public void Render() { }

        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsOfType<Camera>()) if (c.live && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
    }

    public class Canvas : Behaviour { }
    public class Collider : Component { public bool enabled { get; set; } = true; }
    public class BoxCollider : Collider { }
    public class Collider2D : Behaviour { }
    public class BoxCollider2D : Collider2D { public Vector2 size { get; set; } = new Vector2(1, 1); }
}

namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour { public Texture texture { get; set; } }
}
