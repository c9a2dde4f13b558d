// Stand-in for Unity's renderers: Renderer (world bounds, sorting, material), SpriteRenderer,
// MeshRenderer/MeshFilter and SkinnedMeshRenderer.
namespace UnityEngine;

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
    public int sortingOrder { get; set; }
    public int sortingLayerID { get; set; }
    public Material sharedMaterial { get; set; }
    // Setting material gives the renderer that material as given (as in Unity).
    public Material material { set => sharedMaterial = value; }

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
}

public class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
    public bool flipX { get; set; }
    public bool flipY { get; set; }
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
    public Mesh sharedMesh { get; set; }
}

public class MeshRenderer : Renderer
{
    internal override Bounds LocalBounds => GetComponent<MeshFilter>()?.sharedMesh is { } m && m != null ? m.bounds : base.LocalBounds;
}

public class SkinnedMeshRenderer : Renderer
{
    public Mesh sharedMesh { get; set; }
    internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds;
    // The stand-in has no bones: the baked pose is the bind pose.
    public void BakeMesh(Mesh mesh) { if (mesh == null) throw new ArgumentNullException(nameof(mesh)); if (sharedMesh != null) mesh.CopyFrom(sharedMesh); else mesh.Clear(); }
}
