// Stand-in for Unity's 2-D physics queries: Physics2D's layer collision matrix and CircleCastAll, RaycastHit2D.
// Casts sweep a circle on the X/Y plane against active, enabled Collider2Ds (axis-aligned, rotation ignored;
// see Colliders.cs). Triggers are reported (queriesHitTriggers is on by default in Unity).
namespace UnityEngine;

public struct RaycastHit2D
{
    public Collider2D collider { get; internal set; }
    public float distance { get; internal set; }
}

public static class Physics2D
{
    // The 2-D layer collision matrix, as in Physics.cs: Unity's default, every pair colliding.
    static readonly int[] _ignore = new int[32];
    public static int GetLayerCollisionMask(int layer) => ~_ignore[layer];

    // Sorted by distance; colliders overlapping the start come first with distance 0 (as in Unity).
    public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
    {
        var hits = new List<RaycastHit2D>();
        float len = direction.magnitude;
        if (len < 1e-8f) return hits.ToArray();
        var d = direction / len;
        foreach (var c in Object.FindObjectsOfType<Collider2D>())
        {
            if ((layerMask >> c.gameObject.layer & 1) == 0) continue;
            c.Shape(out var mn, out var mx, out float round);
            float t = Sweep.Cast(2, origin, d, distance, mn, mx, round + radius, out _);
            if (t >= 0) hits.Add(new RaycastHit2D { collider = c, distance = t });
        }
        return hits.OrderBy(h => h.distance).ToArray();
    }
}
