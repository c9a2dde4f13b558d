// Stand-in for Unity's asset types: Texture/Texture2D (pixels in memory), ImageConversion (PNG size),
// Sprite, Shader (a fixed set of built-in names), Material and Mesh.
namespace UnityEngine;

public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
public enum SpriteMeshType { FullRect = 0, Tight = 1 }

public class Texture : Object
{
    public Texture() { }
    public Texture(IntPtr pointer) : base(pointer) { }
    public virtual int width { get; protected set; }
    public virtual int height { get; protected set; }
    public TextureWrapMode wrapMode { get; set; }
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
}

public class Texture2D : Texture
{
    internal Color[] pixels;
    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
    public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Resize(width, height); this.format = format; }
    public TextureFormat format { get; }
    public int appliedCount { get; private set; } // stand-in only: how often Apply was called
    internal void Resize(int w, int h) { width = w; height = h; pixels = Enumerable.Repeat(new Color(1, 1, 1, 1), w * h).ToArray(); }
    int Index(int x, int y) => Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1);
    public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
    public Color GetPixel(int x, int y) => pixels[Index(x, y)];
    public void SetPixels(Color[] colors) { if (colors.Length != pixels.Length) throw new ArgumentException("SetPixels: wrong array size"); colors.CopyTo(pixels, 0); }
    public Color[] GetPixels() => (Color[])pixels.Clone();
    public void Apply() => appliedCount++;
    public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) => Apply();
}

public static class ImageConversion
{
    // Reads the size from a PNG's IHDR chunk (the stand-in keeps the pixels white); false for other data.
    public static bool LoadImage(Texture2D tex, byte[] data) => LoadImage(tex, data, false);
    public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
    {
        byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        if (tex == null || data == null || data.Length < 24 || !data.Take(8).SequenceEqual(sig) || System.Text.Encoding.ASCII.GetString(data, 12, 4) != "IHDR") return false;
        int w = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16)), h = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
        if (w <= 0 || h <= 0 || w > 16384 || h > 16384) return false;
        tex.Resize(w, h);
        return true;
    }
}

public class Sprite : Object
{
    public Sprite() { }
    public Sprite(IntPtr pointer) : base(pointer) { }
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; } // in pixels, as Unity reports it
    public float pixelsPerUnit { get; private set; } = 100;
    public Vector4 border { get; private set; }
    public Bounds bounds => new(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit));

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
    {
        if (texture == null) throw new ArgumentNullException(nameof(texture));
        if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height) throw new ArgumentException("Sprite.Create: rect outside the texture");
        return new Sprite { texture = texture, rect = rect, pivot = new(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit > 0 ? pixelsPerUnit : 100, border = border };
    }
}

public class Shader : Object
{
    static readonly string[] BuiltIn = { "Sprites/Default", "UI/Default", "GUI/Text Shader", "Standard", "Unlit/Color" };
    static readonly Dictionary<string, Shader> _loaded = new();
    Shader(string name) { this.name = name; }
    public Shader(IntPtr pointer) : base(pointer) { }
    public static Shader Find(string name)
    {
        if (name == null || !BuiltIn.Contains(name)) return null;
        if (!_loaded.TryGetValue(name, out var s) || s == null) _loaded[name] = s = new Shader(name);
        return s;
    }
}

public class Material : Object
{
    readonly Dictionary<string, object> _props = new();
    public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
    public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source._props) _props[p.Key] = p.Value; renderQueue = source.renderQueue; }
    public Material(IntPtr pointer) : base(pointer) { }
    public Shader shader { get; set; }
    public int renderQueue { get; set; } = -1;
    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
    public bool HasProperty(string n) => _props.ContainsKey(n) || n is "_Color" or "_MainTex";
    public void SetColor(string n, Color c) => _props[n] = c;
    public Color GetColor(string n) => _props.TryGetValue(n, out var v) && v is Color c ? c : Color.white;
    public void SetFloat(string n, float f) => _props[n] = f;
    public float GetFloat(string n) => _props.TryGetValue(n, out var v) && v is float f ? f : 0;
    public void SetInt(string n, int i) => _props[n] = (float)i;
    public void SetTexture(string n, Texture t) => _props[n] = t;
    public Texture GetTexture(string n) => _props.TryGetValue(n, out var v) ? v as Texture : null;
}

public class Mesh : Object
{
    public Mesh() { }
    public Mesh(IntPtr pointer) : base(pointer) { }
    Vector3[] _vertices = Array.Empty<Vector3>();
    public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set { _vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
    public int[] triangles { get; set; } = Array.Empty<int>();
    public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
    public Color[] colors { get; set; } = Array.Empty<Color>();
    public int vertexCount => _vertices.Length;
    public Bounds bounds { get; set; }
    public void RecalculateBounds()
    {
        if (_vertices.Length == 0) { bounds = default; return; }
        var b = new Bounds(_vertices[0], Vector3.zero);
        foreach (var v in _vertices) b.Encapsulate(v);
        bounds = b;
    }
    public void RecalculateNormals() { }
    public void Clear() { _vertices = Array.Empty<Vector3>(); triangles = Array.Empty<int>(); uv = Array.Empty<Vector2>(); colors = Array.Empty<Color>(); bounds = default; }
    internal void CopyFrom(Mesh m) { _vertices = m.vertices; triangles = (int[])m.triangles.Clone(); uv = (Vector2[])m.uv.Clone(); colors = (Color[])m.colors.Clone(); bounds = m.bounds; }
}
