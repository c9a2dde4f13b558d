// Stand-in for Unity's asset types: Texture/Texture2D (pixels in memory), ImageConversion (PNG size),
// Sprite, Shader (a fixed set of built-in names), Material and Mesh.
namespace UnityEngine;

public enum TextureWrapMode { Clamp = 1 }
public enum SpriteMeshType { FullRect = 0, Tight = 1 }

public class Texture : Object
{
    public int width { get; protected set; }
    public int height { get; protected set; }
    public TextureWrapMode wrapMode { get; set; }
}

public class Texture2D : Texture
{
    Color[] pixels;
    public Texture2D(int width, int height) => Resize(width, height);
    internal void Resize(int w, int h) { width = w; height = h; pixels = Enumerable.Repeat(new Color(1, 1, 1, 1), w * h).ToArray(); }
    public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
    public void Apply() { }   // no GPU to upload the pixels to
}

public static class ImageConversion
{
    // Reads the size from a PNG's IHDR chunk (the stand-in keeps the pixels white); false for other data.
    public static bool LoadImage(Texture2D tex, byte[] data)
    {
        // Only PNG data is read here, while Unity's LoadImage also decodes JPG.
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
    public Vector4 border { get; private set; }
    public Bounds bounds { get; private set; }   // local, in units: the rect around the pivot

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
    /// <summary>
    /// The extrude and meshType arguments are ignored here: the sprite keeps only its bounds and
    /// border, and has no texture, rect or mesh as a Unity sprite does.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
    {
        if (texture == null) throw new ArgumentNullException(nameof(texture));
        if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height) throw new ArgumentException("Sprite.Create: rect outside the texture");
        var size = new Vector3(rect.width, rect.height) / (pixelsPerUnit > 0 ? pixelsPerUnit : 100);
        return new Sprite { bounds = new(Vector3.Scale(size, new Vector3(0.5f - pivot.x, 0.5f - pivot.y)), size), border = border };
    }
}

public class Shader : Object
{
    static readonly string[] BuiltIn = { "Sprites/Default", "UI/Default", "GUI/Text Shader", "Standard", "Unlit/Color" };
    static readonly Dictionary<string, Shader> _loaded = new();
    Shader(string name) { this.name = name; }
    public static Shader Find(string name)
    {
        if (name == null || !BuiltIn.Contains(name)) return null;
        if (!_loaded.TryGetValue(name, out var s) || s == null) _loaded[name] = s = new Shader(name);
        return s;
    }
}

public class Material : Object
{
    public Material(Shader shader) => name = shader?.name ?? "";
    public Color color { get; set; } = Color.white;
}

// A mesh keeps what is read of it: its vertex count and bounds.
public class Mesh : Object
{
    /// <summary>
    /// Vertices can only be set here and are not kept, while Unity's Mesh also hands them back,
    /// along with its triangles and other data.
    /// </summary>
    public Vector3[] vertices
    {
        set
        {
            (vertexCount, bounds) = (value.Length, default);
            if (value.Length == 0) return;
            var b = new Bounds(value[0], Vector3.zero);
            foreach (var v in value) b.Encapsulate(v);
            bounds = b;
        }
    }
    public int vertexCount { get; private set; }
    public Bounds bounds { get; private set; }
    public void Clear() => (vertexCount, bounds) = (0, default);
    internal void CopyFrom(Mesh m) => (vertexCount, bounds) = (m.vertexCount, m.bounds);
}
