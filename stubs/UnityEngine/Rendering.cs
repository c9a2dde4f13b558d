// Stand-in for Unity's renderers: Renderer (world bounds, sorting, materials), SpriteRenderer,
// MeshRenderer/MeshFilter and SkinnedMeshRenderer.
namespace UnityEngine;

public static class SortingLayer
{
    static readonly List<string> _names = new() { "Default" };
    // Stand-in only: adds a sorting layer (its id is its index).
    public static int Add(string name) { if (!_names.Contains(name)) _names.Add(name); return _names.IndexOf(name); }
    public static int NameToID(string name) => Math.Max(0, _names.IndexOf(name));
    public static string IDToName(int id) => id >= 0 && id < _names.Count ? _names[id] : "";
    internal static void Clear() => _names.RemoveRange(1, _names.Count - 1);
}

public class Renderer : Component
{
    Material[] _shared = Array.Empty<Material>();
    bool _ownMaterials;
    public Renderer() { }
    public Renderer(IntPtr pointer) : base(pointer) { }
    public bool enabled { get; set; } = true;
    public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
    public int sortingOrder { get; set; }
    public int sortingLayerID { get; set; }
    public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
    public Material sharedMaterial { get => _shared.FirstOrDefault(); set { _shared = value == null ? Array.Empty<Material>() : new[] { value }; _ownMaterials = false; } }
    public Material[] sharedMaterials { get => (Material[])_shared.Clone(); set { _shared = (Material[])value.Clone(); _ownMaterials = false; } }
    // Like Unity, reading material gives this renderer its own copies; setting one uses it as given.
    public Material material
    {
        get { OwnMaterials(); return _shared.FirstOrDefault(); }
        set { _shared = value == null ? Array.Empty<Material>() : new[] { value }; _ownMaterials = true; }
    }
    public Material[] materials { get { OwnMaterials(); return (Material[])_shared.Clone(); } set { _shared = (Material[])value.Clone(); _ownMaterials = true; } }
    void OwnMaterials()
    {
        if (_ownMaterials) return;
        if (_shared.Length == 0) _shared = new[] { new Material(DefaultShader) };
        else _shared = _shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
        _ownMaterials = true;
    }
    internal virtual Shader DefaultShader => Shader.Find("Standard");

    // The local box this renderer draws (sprite rect, mesh bounds); world bounds come from the transform.
    internal virtual Bounds LocalBounds => new(Vector3.zero, Vector3.zero);
    public Bounds bounds
    {
        get
        {
            var lb = LocalBounds; var t = transform;
            var b = new Bounds(t.TransformPoint(lb.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
    }
    public Bounds localBounds => LocalBounds;
}

public class SpriteRenderer : Renderer
{
    public SpriteRenderer() { }
    public SpriteRenderer(IntPtr pointer) : base(pointer) { }
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
    public bool flipX { get; set; }
    public bool flipY { get; set; }
    internal override Shader DefaultShader => Shader.Find("Sprites/Default");
    internal override Bounds LocalBounds
    {
        get
        {
            if (sprite == null) return base.LocalBounds;
            var b = sprite.bounds; var c = b.center;
            if (flipX) c.x = -c.x;
            if (flipY) c.y = -c.y;
            return new Bounds(c, b.size);
        }
    }
}

public class MeshFilter : Component
{
    public MeshFilter() { }
    public MeshFilter(IntPtr pointer) : base(pointer) { }
    public Mesh sharedMesh { get; set; }
    public Mesh mesh
    {
        get { if (sharedMesh != null && !_own) { var m = new Mesh { name = sharedMesh.name + " Instance" }; m.CopyFrom(sharedMesh); sharedMesh = m; _own = true; } return sharedMesh; }
        set { sharedMesh = value; _own = true; }
    }
    bool _own;
}

public class MeshRenderer : Renderer
{
    public MeshRenderer() { }
    public MeshRenderer(IntPtr pointer) : base(pointer) { }
    internal override Bounds LocalBounds => GetComponent<MeshFilter>()?.sharedMesh is { } m && m != null ? m.bounds : base.LocalBounds;
}

public class SkinnedMeshRenderer : Renderer
{
    public SkinnedMeshRenderer() { }
    public SkinnedMeshRenderer(IntPtr pointer) : base(pointer) { }
    public Mesh sharedMesh { get; set; }
    internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds;
    // The stand-in has no bones: the baked pose is the bind pose.
    public void BakeMesh(Mesh mesh) { if (mesh == null) throw new ArgumentNullException(nameof(mesh)); if (sharedMesh != null) mesh.CopyFrom(sharedMesh); else mesh.Clear(); }
}
