// Stand-in for Unity's colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider, CharacterController,
// Collider2D, BoxCollider2D, CircleCollider2D) and rigid bodies (Rigidbody, Rigidbody2D). Shapes are world
// axis-aligned: position and lossyScale count, ROTATION IS IGNORED. Each shape is a box [mn, mx] rounded by a
// radius (a sphere is a point box, a capsule a segment box), which the casts in Physics.cs sweep exactly.
// No simulation step: bodies only carry their position; CharacterController.Move sweeps and slides.
namespace UnityEngine;

public class Collider : Component
{
    public bool enabled { get; set; } = true;
    public bool isTrigger { get; set; }
    public Bounds bounds { get { Shape(out var mn, out var mx, out float r); var b = new Bounds(); b.SetMinMax(mn - Vector3.one * r, mx + Vector3.one * r); return b; } }
    internal virtual void Shape(out Vector3 mn, out Vector3 mx, out float round) { mn = mx = transform.position; round = 0; }
    internal static Vector3 Abs(Vector3 v) => new(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    // A capsule along axis dir: the segment box and the radius.
    internal void Capsule(Vector3 center, float radius, float height, int dir, out Vector3 mn, out Vector3 mx, out float round)
    {
        var s = Abs(transform.lossyScale);
        var c = transform.position + Vector3.Scale(center, transform.lossyScale);
        round = radius * Math.Max(s[(dir + 1) % 3], s[(dir + 2) % 3]);
        var half = Vector3.zero;
        half[dir] = Math.Max(0f, height * s[dir] * 0.5f - round);
        (mn, mx) = (c - half, c + half);
    }
}

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
    internal override void Shape(out Vector3 mn, out Vector3 mx, out float round)
    {
        var c = transform.position + Vector3.Scale(center, transform.lossyScale);
        var half = Abs(Vector3.Scale(size, transform.lossyScale)) * 0.5f;
        (mn, mx, round) = (c - half, c + half, 0f);
    }
}

public class SphereCollider : Collider
{
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;
    internal override void Shape(out Vector3 mn, out Vector3 mx, out float round)
    {
        var s = Abs(transform.lossyScale);
        mn = mx = transform.position + Vector3.Scale(center, transform.lossyScale);
        round = radius * Math.Max(s.x, Math.Max(s.y, s.z));
    }
}

public class CapsuleCollider : Collider
{
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;
    public float height { get; set; } = 2f;
    public int direction { get; set; } = 1;   // 0 = X, 1 = Y, 2 = Z
    internal override void Shape(out Vector3 mn, out Vector3 mx, out float round) => Capsule(center, radius, height, direction, out mn, out mx, out round);
}

[Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

// An upright capsule. Move sweeps it against non-trigger colliders whose layer collides with its own
// (Physics.GetIgnoreLayerCollision), skipping colliders in its own hierarchy, and slides along what it hits.
public class CharacterController : Collider
{
    const float Contact = 0.01f;
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;
    public float height { get; set; } = 2f;
    internal override void Shape(out Vector3 mn, out Vector3 mx, out float round) => Capsule(center, radius, height, 1, out mn, out mx, out round);

    public CollisionFlags Move(Vector3 motion)
    {
        var flags = CollisionFlags.None;
        var pos = transform.position;
        Shape(out var smn, out var smx, out float r);
        var up = (smx - smn) * 0.5f;   // the capsule's half segment: grows each obstacle so the sweep is a sphere's
        var mid = (smn + smx) * 0.5f - pos;
        for (int i = 0; i < 4 && motion.sqrMagnitude > 1e-12f; i++)
        {
            float len = motion.magnitude, best = len;
            var d = motion / len;
            Vector3 n = default;
            bool hit = false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || c.isTrigger || c.transform.IsChildOf(transform) ||
                    Physics.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer)) continue;
                c.Shape(out var mn, out var mx, out float round);
                float t = Sweep.Cast(3, pos + mid, d, best, mn - up, mx + up, round + r, out var cn);
                if (t > 0 && t < best) { best = t; n = cn; hit = true; }   // 0 = already touching: not blocked
            }
            float go = hit ? Math.Max(0f, best - Contact) : len;
            pos += d * go;
            if (!hit) break;
            flags |= n.y > 0.7f ? CollisionFlags.Below : n.y < -0.7f ? CollisionFlags.Above : CollisionFlags.Sides;
            motion = d * (len - go);
            motion -= n * Math.Min(0f, Vector3.Dot(motion, n));   // slide along the surface
        }
        transform.position = pos;
        return flags;
    }
}

public class Collider2D : Behaviour
{
    public bool isTrigger { get; set; }
    public Vector2 offset { get; set; }
    public Bounds bounds { get { Shape(out var mn, out var mx, out float r); var b = new Bounds(); b.SetMinMax(mn - new Vector3(r, r, 0), mx + new Vector3(r, r, 0)); return b; } }
    // World box on X/Y (z = the transform's z) and rounding radius.
    internal virtual void Shape(out Vector3 mn, out Vector3 mx, out float round) { mn = mx = Center(); round = 0; }
    internal Vector3 Center() { var s = transform.lossyScale; var p = transform.position; return new(p.x + offset.x * s.x, p.y + offset.y * s.y, p.z); }
}

public class BoxCollider2D : Collider2D
{
    public Vector2 size { get; set; } = Vector2.one;
    internal override void Shape(out Vector3 mn, out Vector3 mx, out float round)
    {
        var s = transform.lossyScale;
        var half = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0f) * 0.5f;
        (mn, mx, round) = (Center() - half, Center() + half, 0f);
    }
}

public class CircleCollider2D : Collider2D
{
    public float radius { get; set; } = 0.5f;
    internal override void Shape(out Vector3 mn, out Vector3 mx, out float round)
    {
        var s = transform.lossyScale;
        (mn, mx, round) = (Center(), Center(), radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
    }
}

// Bodies carry no simulation: position is the transform's.
public class Rigidbody : Component
{
    public Vector3 position { get => transform.position; set => transform.position = value; }
}

public class Rigidbody2D : Component
{
    public Vector2 position
    {
        get => transform.position;
        set => transform.position = new Vector3(value.x, value.y, transform.position.z);
    }
}
