// Stand-in for Unity's 3-D physics queries: LayerMask (layer names), the layer collision matrix, Physics.Raycast /
// SphereCast / SphereCastAll, RaycastHit, QueryTriggerInteraction. No simulation: the casts sweep a point or sphere
// against the shapes of active, enabled colliders. Every collider is an axis-aligned box (world position and
// lossyScale, ROTATION IGNORED) possibly rounded by a radius (capsules); none is a trigger, so
// QueryTriggerInteraction changes nothing. Stand-in only: LayerMask.SetLayerName(int layer, string name).
namespace UnityEngine;

public struct LayerMask
{
    static readonly string[] _names = new string[32];
    static LayerMask() => (_names[0], _names[1], _names[2], _names[4], _names[5]) = ("Default", "TransparentFX", "Ignore Raycast", "Water", "UI");
    public static string LayerToName(int layer) => layer is >= 0 and < 32 ? _names[layer] ?? "" : "";
    public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(_names, layerName);
    /// <summary>Stand-in only: names a layer (null or "" unnames it).</summary>
    public static void SetLayerName(int layer, string name) => _names[layer] = name;
}

public enum QueryTriggerInteraction { Ignore = 1 }

public struct RaycastHit
{
    public float distance { get; internal set; }
    public Collider collider { get; internal set; }
}

public static class Physics
{
    // The layer collision matrix (bit b of _ignore[a]: layers a and b don't collide). It stays Unity's
    // default, every pair colliding: the stand-in has no call that changes it.
    static readonly int[] _ignore = new int[32];
    public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (_ignore[layer1] >> layer2 & 1) != 0;

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
        SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

    // Colliders that the sphere overlaps at the start are not reported (as in Unity).
    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
        QueryTriggerInteraction queryTriggerInteraction)
    {
        hitInfo = default;
        foreach (var h in Cast(origin, radius, direction, maxDistance, layerMask, false))
            if (hitInfo.collider == null || h.distance < hitInfo.distance) hitInfo = h;
        return hitInfo.collider != null;
    }

    // Overlapping colliders come back with distance 0 (as in Unity).
    public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask,
        QueryTriggerInteraction queryTriggerInteraction) =>
        Cast(origin, radius, direction, maxDistance, layerMask, true).ToArray();

    static List<RaycastHit> Cast(Vector3 o, float r, Vector3 dir, float max, int mask, bool overlaps)
    {
        var hits = new List<RaycastHit>();
        float len = dir.magnitude;
        if (len < 1e-8f) return hits;
        var d = dir / len;
        foreach (var c in Object.FindObjectsOfType<Collider>())
        {
            if (!c.enabled || (mask >> c.gameObject.layer & 1) == 0) continue;
            c.Shape(out var mn, out var mx, out float round);
            float t = Sweep.Cast(3, o, d, max, mn, mx, round + r, out _);
            if (t < 0 || t == 0 && !overlaps) continue;
            hits.Add(new RaycastHit { collider = c, distance = t });
        }
        return hits;
    }
}

// Swept point against a rounded axis-aligned box {x : distance(x, [mn, mx]) <= r} over the first n axes (2 or 3).
// The rounded box is the union of its slabs (faces), cylinders (edges) and spheres (corners): each piece
// "pins" a set of axes to a face value and leaves the others free within [mn, mx].
internal static class Sweep
{
    // First distance along unit d (<= max) where the point enters; 0 (normal -d) when it starts inside; -1 on a miss.
    internal static float Cast(int n, Vector3 o, Vector3 d, float max, Vector3 mn, Vector3 mx, float r, out Vector3 normal)
    {
        normal = -d;
        var q = o;
        for (int k = 0; k < n; k++) q[k] = Math.Clamp(o[k], mn[k], mx[k]);
        float gap = 0;
        for (int k = 0; k < n; k++) gap += (o[k] - q[k]) * (o[k] - q[k]);
        if (MathF.Sqrt(gap) <= r) return 0f;
        float best = -1f;
        for (int pin = 1; pin < 1 << n; pin++)
            for (int side = pin; ; side = (side - 1) & pin)   // every face choice on the pinned axes
            {
                Vector3 f = default;
                float a = 0, b = 0, c = -r * r;
                for (int k = 0; k < n; k++)
                {
                    if ((pin >> k & 1) == 0) continue;
                    f[k] = (side >> k & 1) != 0 ? mx[k] : mn[k];
                    float e = o[k] - f[k];
                    a += d[k] * d[k]; b += 2 * e * d[k]; c += e * e;
                }
                float disc = b * b - 4 * a * c, t;
                if (a > 1e-12f && disc >= 0 && (t = (-b - MathF.Sqrt(disc)) / (2 * a)) >= 0 && t <= max && (best < 0 || t < best))
                {
                    var p = o + d * t;
                    bool within = true;
                    for (int k = 0; k < n; k++)
                        if ((pin >> k & 1) == 0 && (p[k] < mn[k] - 1e-5f || p[k] > mx[k] + 1e-5f)) within = false;
                    if (within)
                    {
                        best = t; normal = Vector3.zero;
                        for (int k = 0; k < n; k++)
                            if ((pin >> k & 1) != 0) normal[k] = r > 0 ? p[k] - f[k] : (side >> k & 1) != 0 ? 1 : -1;
                        normal = normal.normalized;
                    }
                }
                if (side == 0) break;
            }
        return best;
    }
}
