// Stand-in for Unity's colliders (Collider, BoxCollider, CharacterController, Collider2D, BoxCollider2D) and
// rigid bodies (Rigidbody, Rigidbody2D). Shapes are world axis-aligned: position and lossyScale count, ROTATION IS
// IGNORED. Each shape is a box [mn, mx] rounded by a radius (a capsule is a segment box), which the casts in
// Physics.cs sweep exactly. No simulation step: bodies only carry their position; CharacterController.Move sweeps
// and slides.
namespace UnityEngine;

public abstract class Collider : Component
{
    public bool enabled { get; set; } = true;
    public Bounds bounds { get { Shape(out var mn, out var mx, out float r); var b = new Bounds(); b.SetMinMax(mn - Vector3.one * r, mx + Vector3.one * r); return b; } }
    internal abstract void Shape(out Vector3 mn, out Vector3 mx, out float round);
}

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
    internal override void Shape(out Vector3 mn, out Vector3 mx, out float round)
    {
        var c = transform.position + Vector3.Scale(center, transform.lossyScale);
        var s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
        var half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
        (mn, mx, round) = (c - half, c + half, 0f);
    }
}

// An upright capsule. Move sweeps it against colliders whose layer collides with its own
// (Physics.GetIgnoreLayerCollision), skipping colliders in its own hierarchy, and slides along what it hits.
public class CharacterController : Collider
{
    const float Contact = 0.01f;
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;
    public float height { get; set; } = 2f;
    internal override void Shape(out Vector3 mn, out Vector3 mx, out float round)
    {
        var s = transform.lossyScale;
        var c = transform.position + Vector3.Scale(center, s);
        round = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
        var half = new Vector3(0f, Math.Max(0f, height * Math.Abs(s.y) * 0.5f - round), 0f);
        (mn, mx) = (c - half, c + half);
    }

    public void Move(Vector3 motion)
    {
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
                if (!c.enabled || c.transform.IsChildOf(transform) || Physics.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer)) continue;
                c.Shape(out var mn, out var mx, out float round);
                float t = Sweep.Cast(3, pos + mid, d, best, mn - up, mx + up, round + r, out var cn);
                if (t > 0 && t < best) { best = t; n = cn; hit = true; }   // 0 = already touching: not blocked
            }
            float advance = hit ? Math.Max(0f, best - Contact) : len;
            pos += d * advance;
            if (!hit) break;
            motion = d * (len - advance);
            motion -= n * Math.Min(0f, Vector3.Dot(motion, n));   // slide along the surface
        }
        transform.position = pos;
    }
}

public abstract class Collider2D : Behaviour
{
    public bool isTrigger { get; set; }
    public Vector2 offset { get; set; }
    public Bounds bounds { get { Shape(out var mn, out var mx, out float r); var b = new Bounds(); b.SetMinMax(mn - new Vector3(r, r, 0), mx + new Vector3(r, r, 0)); return b; } }
    // World box on X/Y (z = the transform's z) and rounding radius.
    internal abstract void Shape(out Vector3 mn, out Vector3 mx, out float round);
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
