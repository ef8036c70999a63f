// Stand-in for the Unity engine: textures, sprites, materials, meshes, renderers, cameras, canvases, GL (state holders, no rendering).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityStub;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14, ETC_RGB4 = 34 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGB565 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror }

    public partial class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        /// <summary>No graphics device: a stable non-zero handle per texture.</summary>
        public IntPtr GetNativeTexturePtr() => new IntPtr(GetInstanceID());
    }

    public partial class Texture2D : Texture
    {
        private byte[] m_Encoded;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        public bool mipmap { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_Width = width; m_Height = height; this.format = format; this.mipmap = mipmap; m_Name = "";
        }

        /// <summary>Keeps the encoded bytes and takes the size from the PNG or JPEG header; false for other data.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || !ImageSize(data, out int w, out int h))
            {
                m_Width = m_Height = 8;
                m_Encoded = null;
                return false;
            }
            // Format and mipmap stay as they were, and markNonReadable is unused. Unity loads a
            // JPEG as RGB24 and a PNG as ARGB32.
            m_Width = w; m_Height = h; m_Encoded = (byte[])data.Clone();
            return true;
        }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

        /// <summary>The loaded JPEG bytes, else a blank PNG of this size (no JPEG codec in the stand-in).</summary>
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        /// <summary>
        /// The quality argument is ignored. Unity encodes the texture's pixels at that quality.
        /// </summary>
        public byte[] EncodeToJPG(int quality) => m_Encoded != null && IsJpeg(m_Encoded) ? (byte[])m_Encoded.Clone() : EncodeToPNG();
        /// <summary>The loaded PNG bytes, else a blank (white) PNG of this size.</summary>
        public byte[] EncodeToPNG() => m_Encoded != null && IsPng(m_Encoded) ? (byte[])m_Encoded.Clone() : BlankPng(Math.Max(1, m_Width), Math.Max(1, m_Height));

        private static bool IsPng(byte[] d) => d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G';
        private static bool IsJpeg(byte[] d) => d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8;

        internal static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (IsPng(d))
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (!IsJpeg(d)) return false;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte marker = d[i + 1];
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF) { i += marker == 0xFF ? 1 : 2; continue; }
                int len = (d[i + 2] << 8) | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return true;
                }
                i += 2 + len;
            }
            return false;
        }

        internal static byte[] BlankPng(int w, int h)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < h; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w * 3; x++) raw.WriteByte(255);
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            Be(ihdr, 0, w); Be(ihdr, 4, h); ihdr[8] = 8; ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        private static void Be(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            Be(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8); s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Concat(head, 4, data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            var c = new byte[4];
            Be(c, 0, (int)~crc);
            s.Write(c, 0, 4);
        }
        private static IEnumerable<byte> Concat(byte[] head, int from, byte[] data)
        {
            for (int i = from; i < head.Length; i++) yield return head[i];
            foreach (byte b in data) yield return b;
        }
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width; m_Height = height; this.depth = depth; this.format = format; m_Name = "";
        }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        private bool created;
        public bool IsCreated() => created;
        public bool Create() => created = true;
        public void Release() => created = false;
    }

    public partial struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    public partial class WebCamTexture : Texture
    {
        /// <summary>A phone's cameras: the back one and the front one.</summary>
        public static WebCamDevice[] devices => new[]
        {
            new WebCamDevice { name = "Camera 0", isFrontFacing = false }, new WebCamDevice { name = "Camera 1", isFrontFacing = true }
        };
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        /// <summary>
        /// pixelsPerUnit is dropped, since this sprite has no such property. Unity keeps it and
        /// uses it to size the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, m_Name = texture != null ? texture.name : "" };
    }

    public partial class Shader : Object
    {
        /// <summary>
        /// This always returns a new shader, even for a name that matches nothing. Unity returns
        /// null when no shader of that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { m_Name = name };
    }

    public partial class Material : Object
    {
        private readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; m_Name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; m_Name = source.name; foreach (var p in source.m_Props) m_Props[p.Key] = p.Value; }
        public Shader shader { get; set; }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => Get("_MainTex_ST", Vector2.one); set => m_Props["_MainTex_ST"] = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        private T Get<T>(string n, T def) => m_Props.TryGetValue(n, out object v) && v is T t ? t : def;
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public void SetTexture(string n, Texture t) => m_Props[n] = t;
        public Color GetColor(string n) => Get(n, Color.white);
        public void SetColor(string n, Color c) => m_Props[n] = c;
        public float GetFloat(string n) => Get(n, 0f);
        public void SetFloat(string n, float v) => m_Props[n] = v;
        internal override Object CloneAsset() => new Material(this);
    }

    public partial class Mesh : Object
    {
        public Mesh() { m_Name = ""; }
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public partial class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        private bool m_Instanced;
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Instanced = false; } }
        /// <summary>As in Unity: the first read makes an instance of the shared mesh for this filter.</summary>
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced && m_Mesh != null) { m_Mesh = (Mesh)m_Mesh.CloneAsset(); m_Instanced = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }

    public partial class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        private bool m_Instanced;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set { m_Materials = new[] { value }; m_Instanced = false; } }
        /// <summary>As in Unity: the first read makes instances of the shared materials for this renderer.</summary>
        public Material material
        {
            get { Instance(); if (m_Materials.Length == 0) m_Materials = new[] { new Material((Shader)null) }; return m_Materials[0]; }
            set { m_Materials = new[] { value }; m_Instanced = true; }
        }
        private void Instance()
        {
            if (m_Instanced) return;
            // The copies keep the source's name. Unity appends " (Instance)" to the names of
            // materials it instances.
            for (int i = 0; i < m_Materials.Length; i++) if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]);
            m_Instanced = true;
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public partial class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_Near = 0.3f, m_Far = 1000f;
        private Matrix4x4? m_Projection;

        /// <summary>The first enabled camera tagged "MainCamera" in the scene.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Lifecycle.Objects.ToArray())
                    if (go.IsLive && go.tag == "MainCamera" && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_Near; set => m_Near = value; }
        public float farClipPlane { get => m_Far; set => m_Far = value; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight;
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection != null) return m_Projection.Value;
                float f = 1f / (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad / 2);
                var m = new Matrix4x4();
                m[0, 0] = f / aspect; m[1, 1] = f; m[2, 2] = -(m_Far + m_Near) / (m_Far - m_Near);
                m[2, 3] = -2 * m_Far * m_Near / (m_Far - m_Near); m[3, 2] = -1;
                return m;
            }
            set => m_Projection = value;
        }

        /// <summary>Camera-space point (x right, y up, z forward) for viewport coordinates at distance z.</summary>
        private Vector3 ViewToCamera(Vector3 v)
        {
            if (orthographic)
                return new Vector3((2 * v.x - 1) * orthographicSize * aspect, (2 * v.y - 1) * orthographicSize, v.z);
            float t = (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad / 2);
            return new Vector3((2 * v.x - 1) * t * aspect * v.z, (2 * v.y - 1) * t * v.z, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v) => transform.position + transform.rotation * ViewToCamera(v);
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
        public Ray ViewportPointToRay(Vector3 v)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, orthographic ? 0 : 1));
            // Perspective rays start at the camera's position and orthographic ones on the
            // camera's own plane. Unity starts both on the near clip plane.
            return orthographic ? new Ray(near, transform.forward) : new Ray(transform.position, near - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));

        /// <summary>Viewport point (0..1, z the distance along the camera's forward axis) of a world point: ViewToCamera inverted.</summary>
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 c = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float t = orthographic ? orthographicSize : (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad / 2) * c.z;
            return t == 0 ? new Vector3(0.5f, 0.5f, c.z) : new Vector3((c.x / (t * aspect) + 1) / 2, (c.y / t + 1) / 2, c.z);
        }
    }

    public partial class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public partial class CanvasGroup : Component
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true, m_BlocksRaycasts = true;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }

    public partial class CanvasRenderer : Component
    {
        public float GetAlpha() => alpha;
        public void SetAlpha(float a) => alpha = a;
        internal float alpha = 1f;
    }

    public sealed partial class GL
    {
        public static bool invertCulling { get; set; }
        public static void InvalidateState() { }
    }
}
