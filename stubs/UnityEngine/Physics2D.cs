// Stand-in for Unity's 2-D physics queries: Physics2D's layer collision matrix and CircleCastAll, RaycastHit2D.
// Casts sweep a circle on the X/Y plane against active, enabled Collider2Ds (axis-aligned, rotation ignored;
// see Colliders.cs). Triggers are reported (queriesHitTriggers is on by default in Unity).
namespace UnityEngine;

public struct RaycastHit2D
{
    public Collider2D collider { get; internal set; }
    public float distance { get; set; }
    public float fraction { get; set; }
    public Vector2 point { get; set; }
    public Vector2 normal { get; set; }
    public Transform transform => collider?.transform;
    public static implicit operator bool(RaycastHit2D h) => h.collider != null;
}

public static class Physics2D
{
    public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;
    static readonly int[] _ignore = new int[32];

    public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) => Physics.SetPair(_ignore, layer1, layer2, ignore);
    public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (_ignore[layer1] >> layer2 & 1) != 0;
    public static int GetLayerCollisionMask(int layer) => ~_ignore[layer];
    internal static void ResetMatrix() => Array.Clear(_ignore);

    // Sorted by distance; colliders overlapping the start come first with distance 0 (as in Unity).
    public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
    {
        var hits = new List<RaycastHit2D>();
        float len = direction.magnitude;
        if (len < 1e-8f) return hits.ToArray();
        var d = direction / len;
        foreach (var c in Object.FindObjectsOfType<Collider2D>())
        {
            if ((layerMask >> c.gameObject.layer & 1) == 0) continue;
            c.Shape(out var mn, out var mx, out float round);
            float t = Sweep.Cast(2, origin, d, distance, mn, mx, round + radius, out var n);
            if (t < 0) continue;
            var p = (Vector3)(origin + d * t);
            hits.Add(new RaycastHit2D
            {
                collider = c, distance = t, fraction = float.IsInfinity(distance) ? 0 : t / distance, normal = n,
                point = t == 0 ? origin : new Vector2(Math.Clamp(p.x, mn.x, mx.x), Math.Clamp(p.y, mn.y, mx.y)) + (Vector2)(n * round),
            });
        }
        return hits.OrderBy(h => h.distance).ToArray();
    }
}
