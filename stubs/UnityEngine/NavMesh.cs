// Stand-in for Unity's navigation mesh queries (UnityEngine.AI.NavMesh, NavMeshHit). The walkable area is a set of
// axis-aligned rectangles on the XZ plane, each at a height; all of it is area 0 ("Walkable", mask bit 1).
// Stand-in only: NavMesh.AddWalkableArea(float minX, float minZ, float maxX, float maxZ, float y = 0f).
// Raycast works on the XZ plane (heights between rectangles are not checked).
namespace UnityEngine.AI;

public struct NavMeshHit
{
    public Vector3 position { get; internal set; }
}

public static class NavMesh
{
    public const int AllAreas = -1;
    static readonly List<(float x0, float z0, float x1, float z1, float y)> _areas = new();

    /// <summary>Stand-in only: adds a walkable rectangle at height y.</summary>
    public static void AddWalkableArea(float minX, float minZ, float maxX, float maxZ, float y = 0f) =>
        _areas.Add((Math.Min(minX, maxX), Math.Min(minZ, maxZ), Math.Max(minX, maxX), Math.Max(minZ, maxZ), y));

    // The nearest walkable point within maxDistance.
    public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
    {
        hit = default;
        float best = float.MaxValue;
        if ((areaMask & 1) != 0)
            foreach (var a in _areas)
            {
                var p = new Vector3(Math.Clamp(sourcePosition.x, a.x0, a.x1), a.y, Math.Clamp(sourcePosition.z, a.z0, a.z1));
                float d = Vector3.Distance(p, sourcePosition);
                if (d <= maxDistance && d < best) (best, hit.position) = (d, p);
            }
        return best < float.MaxValue;
    }

    // True when the segment leaves the walkable area; hit.position is where it leaves (the source when it starts off it).
    public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
    {
        float dx = targetPosition.x - sourcePosition.x, dz = targetPosition.z - sourcePosition.z, t = 0f;
        for (bool grew = (areaMask & 1) != 0; grew && t < 1f;)
        {
            grew = false;   // extend t through every rectangle that holds the segment at t
            foreach (var a in _areas)
            {
                float t0 = 0f, t1 = 1f;
                if (!Clip(sourcePosition.x, dx, a.x0, a.x1, ref t0, ref t1) || !Clip(sourcePosition.z, dz, a.z0, a.z1, ref t0, ref t1)) continue;
                if (t0 > t + 1e-4f || t1 <= t + 1e-6f) continue;
                t = t1; grew = true;
            }
        }
        hit = new NavMeshHit { position = Vector3.LerpUnclamped(sourcePosition, targetPosition, Math.Min(t, 1f)) };
        return t < 1f;
    }

    // Liang-Barsky: narrows [t0, t1] to where p + dp * t lies in [lo, hi].
    static bool Clip(float p, float dp, float lo, float hi, ref float t0, ref float t1)
    {
        if (Math.Abs(dp) < 1e-9f) return p >= lo - 1e-5f && p <= hi + 1e-5f;
        float a = (lo - p) / dp, b = (hi - p) / dp;
        if (a > b) (a, b) = (b, a);
        t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
        return t0 <= t1;
    }
}
