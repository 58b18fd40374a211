// Stand-in for Unity's rendering types: materials, shaders, textures (pixels kept; PNG size read,
// real PNG written), sprites, meshes, renderers, lights, colliders and cameras. A camera renders
// only its background colour; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24, RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Clamp }
    public enum RenderTextureFormat { ARGB32 }
    public enum SpriteMeshType { FullRect }
    public enum LightType { Point }
    public enum LightShadows { None }
    public enum CameraClearFlags { SolidColor }

    public static class LayerMask
    {
        private static readonly List<string> names = new List<string>();

        // A layer is numbered the first time its name is asked for.
        public static int NameToLayer(string layerName)
        {
            // Unlike Unity, which returns -1 for a layer name not set up in the project, any name
            // gets a number here, counting from 0 in the order of first request.
            if (!names.Contains(layerName)) names.Add(layerName);
            return names.IndexOf(layerName);
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        // Every shader the game ships can be found by name.
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> properties = new Dictionary<int, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
            keywords.UnionWith(source.keywords);
        }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => properties.ContainsKey(nameID);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => properties[nameID] = value;
        private Color GetColor(string name) => properties.TryGetValue(Shader.PropertyToID(name), out object v) ? (Color)v : Color.clear;
        public void SetFloat(string name, float value) => properties[Shader.PropertyToID(name)] = value;
        public void SetInt(string name, int value) => properties[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => properties[Shader.PropertyToID(name)] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => properties.TryGetValue(Shader.PropertyToID("_MainTex"), out object v) ? (Texture)v : null; set => SetTexture("_MainTex", value); }
        /// <summary>
        /// Kept apart from the property table in this stub, so new Material(source) does not copy
        /// it, while Unity copies the offset with the other properties.
        /// </summary>
        public Vector2 mainTextureOffset { get; set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Color32[] pixels;
        internal readonly TextureFormat format;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color32[width * height];
        }

        internal void Reinitialize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color32[newWidth * newHeight];
        }

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i]; }
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        /// <summary>
        /// Empty in this stub, since readers use the pixel array directly, while Unity uploads the
        /// pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>
        /// Writes one colour into the source-sized block: the active render texture's contents, or
        /// opaque black when none is active. Unity copies the pixels actually rendered.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Color32 fill = RenderTexture.active != null ? RenderTexture.active.contents : new Color32(0, 0, 0, 255);
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, fill);
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        internal Color32 contents = new Color32(0, 0, 0, 0);

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture { width = width, height = height };
        public static void ReleaseTemporary(RenderTexture temp) => Destroy(temp);
    }

    public static class ImageConversion
    {
        // Reads a PNG's size; its pixels are not decoded.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < signature.Length; i++) if (data[i] != signature[i]) return false;
            if (Encoding.ASCII.GetString(data, 12, 4) != "IHDR") return false;
            // Reinitialize replaces the pixel array, so after a load every pixel is transparent
            // black at the PNG's size, while Unity fills the texture with the decoded image.
            tex.Reinitialize(ReadBigEndian(data, 16), ReadBigEndian(data, 20));
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.format != TextureFormat.RGB24;
            int channels = alpha ? 4 : 3;
            byte[] raw = new byte[tex.height * (1 + tex.width * channels)];
            int o = 0;
            for (int y = tex.height - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < tex.width; x++)
                {
                    Color32 c = tex.pixels[y * tex.width + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b;
                    if (alpha) raw[o++] = c.a;
                }
            }

            using MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, tex.width);
            WriteBigEndian(header, 4, tex.height);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(png, "IHDR", header);

            using MemoryStream zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            using (DeflateStream deflate = new DeflateStream(zlib, CompressionLevel.Fastest, true)) deflate.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (byte value in raw) { a = (a + value) % 65521; b = (b + a) % 65521; }
            byte[] adler = new byte[4];
            WriteBigEndian(adler, 0, (int)((b << 16) | a));
            zlib.Write(adler, 0, 4);
            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static int ReadBigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];

        private static void WriteBigEndian(byte[] d, int i, int v)
        {
            d[i] = (byte)(v >> 24); d[i + 1] = (byte)(v >> 16); d[i + 2] = (byte)(v >> 8); d[i + 3] = (byte)v;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] length = new byte[4];
            WriteBigEndian(length, 0, data.Length);
            s.Write(length, 0, 4);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte[] part in new[] { typeBytes, data })
            {
                foreach (byte value in part)
                {
                    crc ^= value;
                    for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            byte[] crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, (int)~crc);
            s.Write(crcBytes, 0, 4);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// Only texture and rect are kept in this stub, while Unity also keeps pivot, pixelsPerUnit
        /// and border on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.FullRect, Vector4 border = default)
            => new Sprite { texture = texture, rect = rect };
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector3[] normals;
        public Vector2[] uv;
        public int[] triangles;
        /// <summary>
        /// Empty in this stub, because this Mesh keeps no bounds.
        /// </summary>
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        [SerializeField] private Material shared;
        private bool instanced;

        public Material sharedMaterial
        {
            get => shared;
            set { shared = value; instanced = false; }
        }

        // Like Unity, the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!instanced && shared != null)
                {
                    shared = new Material(shared);
                    instanced = true;
                }
                return shared;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class Light : Behaviour
    {
        public LightType type;
        public float range;
        public float intensity;
        public Color color;
        public LightShadows shadows;
    }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
        public float nearClipPlane;
        public float farClipPlane;
        public float fieldOfView;
        public RenderTexture targetTexture;

        // Nothing is drawn: the target is cleared to the background colour.
        public void Render()
        {
            if (targetTexture != null) targetTexture.contents = backgroundColor;
        }
    }
}
