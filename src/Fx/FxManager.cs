/*
 * Spawns and animates short-lived visual effects around a player: faded copies of the character's
 * sprites or meshes, dust puffs, sparkles, streaks, flames and embers. Each Spawn method builds
 * GameObjects under the shared Root, wraps them in an FxItem subclass and registers it through
 * Add, which evicts the oldest item once the cap is reached. Update must be called each frame with
 * the frame delta. It ages every item, calls Tick with the normalized progress t = Age/Life, and
 * destroys and unregisters items that expire or throw. All random offsets come from one
 * System.Random instance through Range.
 */
using System;
using System.Collections.Generic;
using SpellBrigadeDash.Game;
using UnityEngine;

namespace SpellBrigadeDash.Fx;

/// <summary>
/// Owns all short-lived presentation objects (particles, ground puffs, star
/// sparkles, speed streaks, afterimage clones). Items are plain objects with an
/// Age/Life and per-frame tick; the manager parents everything under one
/// DontDestroyOnLoad root and has a global cap so effects can't stack unboundedly
/// during long-lived dash buffs.
/// </summary>
internal sealed class FxManager
{
    /// <summary>
    /// Once 260 items are live, each Add destroys the oldest entry before appending, so a
    /// 14-particle puff spawned at the cap removes the 14 oldest effects.
    /// </summary>
    private const int MaxItems = 260;

    /// <summary>
    /// Items are appended at the end and removed in place, so index 0 always holds the oldest
    /// surviving item, which Add relies on for eviction.
    /// </summary>
    private readonly List<FxItem> _items = new();
    private readonly System.Random _rng = new();
    private GameObject? _root;

    public GameObject Root
    {
        get
        {
            // Unity's overloaded == also treats a destroyed root as null, so a new root is built
            // if the old one was destroyed.
            if (_root == null)
            {
                _root = new GameObject("SpellBrigadeDash_FX");
                UnityEngine.Object.DontDestroyOnLoad(_root);
            }
            return _root;
        }
    }

    public void Update(float dt)
    {
        Camera? cam = null;
        // If Camera.main throws, cam stays null and billboarded items keep their unrotated facing.
        try { cam = Camera.main; } catch { /* OK */ }
        // Walking backward lets RemoveAt(i) run without shifting items that have not been visited
        // yet.
        for (int i = _items.Count - 1; i >= 0; i--)
        {
            FxItem item = _items[i];
            item.Age += dt;
            // Expiry is checked before ticking, so Tick never sees t >= 1. With Life 0.5, Age 0.48
            // and dt 0.03, Age becomes 0.51 and the item is destroyed without a final tick.
            bool done = item.Age >= item.Life;
            try { if (!done) item.Tick(item.Age / item.Life, dt, cam); }
            catch { done = true; }
            if (done)
            {
                item.Destroy();
                _items.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Destroys every item but leaves Root itself alive.
    /// </summary>
    public void Clear()
    {
        foreach (var item in _items) item.Destroy();
        _items.Clear();
    }

    private void Add(FxItem item)
    {
        if (_items.Count >= MaxItems)
        {
            // Evicts the oldest item at the cap, destroying its objects before dropping the
            // reference.
            _items[0].Destroy();
            _items.RemoveAt(0);
        }
        _items.Add(item);
    }

    // ----------------------------------------------------------- afterimages

    public void SpawnAfterimage(PlayerInfo p, Color start, Color end, float life)
    {
        ModLog.StepOnce("ghost", p.Is2D ? "fx: first afterimage (sprites)" : "fx: first afterimage (meshes)");
        // The 2D and 3D paths differ: sprites get one material per part, meshes share a single
        // material.
        if (p.Is2D) SpawnSpriteGhost(p, start, end, life);
        else SpawnMeshGhost(p, start, end, life);
    }

    /// <summary>2D: clone the wizard's own sprite parts (current animation
    /// frame) into a world-space group that fades out.</summary>
    private void SpawnSpriteGhost(PlayerInfo p, Color start, Color end, float life)
    {
        // The group is created before the scan and destroyed again if no usable sprite part is
        // found.
        var go = new GameObject("SBD_Afterimage");
        go.transform.SetParent(Root.transform, false);
        var ghost = new SpriteGhost(go, start, end, life);

        // With no shader, parts keep the default sprite material and only the color tint fades.
        Shader? sh = FxAssets.SilhouetteShader2D;
        var renderers = p.Root.GetComponentsInChildren<SpriteRenderer>(false);
        foreach (var r in renderers)
        {
            if (r == null || !r.enabled || r.sprite == null) continue;
            var part = new GameObject("part");
            part.transform.SetParent(go.transform, false);
            var st = r.transform;
            part.transform.position = st.position;
            part.transform.rotation = st.rotation;
            // Root and the group keep identity local transforms, so using the source's world scale
            // as the local scale reproduces its on-screen size.
            part.transform.localScale = st.lossyScale;
            var sr = part.AddComponent<SpriteRenderer>();
            sr.sprite = r.sprite;
            sr.flipX = r.flipX;
            sr.flipY = r.flipY;
            sr.sortingLayerID = r.sortingLayerID;
            // One order below the source sprite, so the ghost draws behind the live character on
            // the same layer.
            sr.sortingOrder = r.sortingOrder - 1;
            if (sh != null)
            {
                // Each part gets its own material instance, recorded in Materials so Destroy frees
                // them all.
                var mat = new Material(sh);
                sr.material = mat;
                ghost.Materials.Add(mat);
            }
            sr.color = start;
            // The base scale is stored so Tick can grow the part relative to it.
            ghost.Parts.Add((part.transform, st.lossyScale, sr));
        }
        if (ghost.Parts.Count == 0) { UnityEngine.Object.Destroy(go); return; }
        Add(ghost);
    }

    /// <summary>3D: the wizard's model is a child of the root that also holds
    /// spell/cast/status effects, so copying the root would drag all of those
    /// along. Clone only the model.</summary>
    private void SpawnMeshGhost(PlayerInfo p, Color start, Color end, float life)
    {
        Shader? sh = FxAssets.GhostShader3D;
        // The 3D path needs the ghost shader. Without it, nothing is created and a warning is
        // logged under a fixed key.
        if (sh == null) { ModLog.WarnOnce("no-ghost-shader", "No usable shader for 3D afterimages; afterimages disabled."); return; }
        var go = new GameObject("SBD_Afterimage");
        go.transform.SetParent(Root.transform, false);
        // One material is shared by every part, so a single color write in Tick fades the whole
        // ghost.
        var mat = new Material(sh) { color = start };
        var ghost = new MeshGhost(go, mat, start, end, life);

        Transform model = ModelRoot(p);
        foreach (var smr in model.GetComponentsInChildren<SkinnedMeshRenderer>(false))
        {
            if (smr == null || !smr.enabled) continue;
            var baked = new Mesh();
            // BakeMesh snapshots the current skinned pose into a new Mesh. The ghost owns it and
            // records it in Meshes so Destroy frees it.
            smr.BakeMesh(baked);
            ghost.Meshes.Add(baked);
            ghost.Parts.Add(AddMeshPart(go, smr.transform, baked, mat));
        }
        foreach (var mr in model.GetComponentsInChildren<MeshRenderer>(false))
        {
            if (mr == null || !mr.enabled) continue;
            var mf = mr.GetComponent<MeshFilter>();
            if (mf == null || mf.sharedMesh == null) continue;
            // Static meshes are referenced, not copied, and are not added to Meshes, so Destroy
            // leaves the source mesh alone.
            ghost.Parts.Add(AddMeshPart(go, mr.transform, mf.sharedMesh, mat));
        }
        // ghost.Destroy frees the material and the empty group built above.
        if (ghost.Parts.Count == 0) { ghost.Destroy(); return; }
        ModLog.InfoOnce("ghost-model-" + p.Id, $"Afterimages copy the model '{model.name}' ({ghost.Parts.Count} mesh(es)), not the whole wizard (spells, effects).");
        Add(ghost);
    }

    /// <summary>The parent of the main renderer, if the renderer lies under the
    /// player root (i.e. the model part of the player); otherwise the root.</summary>
    private static Transform ModelRoot(PlayerInfo p)
    {
        // Takes the main renderer's immediate parent as the model if the player root is among its
        // ancestors. For Root > Model > Renderer, the walk reaches Root and returns Model. When
        // the renderer sits directly under Root, it returns the renderer's own transform.
        // Otherwise, or on any exception, it falls back to the root.
        try
        {
            Renderer? mr = p.MainRenderer;
            if (mr == null) return p.RootT;
            Transform t = mr.transform;
            Transform? child = t.parent;
            for (Transform? c = child; c != null; c = c.parent)
            {
                if (c.Pointer == p.RootT.Pointer)
                    return child == p.RootT ? t : child!; // degenerate direct parent -> use renderer itself
            }
            return p.RootT;
        }
        catch { return p.RootT; }
    }

    /// <summary>
    /// Returns a null sprite slot so the tuple matches the shape of MeshGhost.Parts.
    /// </summary>
    private static (Transform transform, Vector3 scale, SpriteRenderer? sr) AddMeshPart(GameObject ghost, Transform src, Mesh mesh, Material mat)
    {
        var part = new GameObject("part");
        part.transform.SetParent(ghost.transform, false);
        part.transform.position = src.position;
        part.transform.rotation = src.rotation;
        part.transform.localScale = src.lossyScale;
        var mf = part.AddComponent<MeshFilter>();
        mf.sharedMesh = mesh;
        var mr = part.AddComponent<MeshRenderer>();
        mr.sharedMaterial = mat;
        return (part.transform, src.lossyScale, null);
    }

    // ------------------------------------------------------ ground dust puffs

    public void SpawnPuff(PlayerInfo p, Vector3 feet, Vector3 dashDir, Color color, float strength)
    {
        ModLog.StepOnce("puff", "fx: first dust puff");
        // VisualSize scales every offset, velocity and size below, so effects track the
        // character's size.
        float s = p.VisualSize;
        Vector3 left = Side(p, dashDir);
        // In 2D, up is zero; the small vertical lift comes from the separate y term instead.
        Vector3 up = p.Is2D ? Vector3.zero : Vector3.up;
        // With strength 1 this gives 14 particles, with 0.5 gives 7, and with 0.2 gives (int)2.8 =
        // 2, which is raised to the floor of 4.
        int count = Math.Max(4, (int)(14 * strength));
        for (int i = 0; i < count; i++)
        {
            // Velocity points mostly against the dash with a sideways spread, scaled by size, 1.6
            // and strength.
            var vel = (-dashDir * Range(0.4f, 1.6f) + left * Range(-1.6f, 1.6f) + up * Range(0.3f, 1.1f)) * s * 1.6f * strength;
            var pos = feet + left * Range(-0.25f, 0.25f) * s
                      + up * s * Range(0.15f, 0.35f)
                      + (p.Is2D ? new Vector3(0f, s * Range(0.02f, 0.12f), 0f) : Vector3.zero);
            var sr = MakeSprite(p, FxAssets.SoftCircle, pos, -2, false);
            // Drag 3.2 slows the puffs quickly. Each one grows from about 0.3 to 0.9 of the visual
            // size and ends with the same hue at 60% alpha.
            Add(new Particle(sr, vel, 3.2f, Vector3.zero,
                s * Range(0.28f, 0.40f) * strength, s * Range(0.75f, 1.05f) * strength,
                color, FxAssets.WithAlpha(color, color.a * 0.6f),
                alphaPow: 1.6f, twinkle: 0f, spin: Range(-60f, 60f), life: Range(0.45f, 0.7f), billboard: !p.Is2D, seed: Range(0f, 10f)));
        }
    }

    // ------------------------------------------------------- sparkle effects

    public void SpawnSparkle(PlayerInfo p, Vector3 pos, Color start, Color end, float scale = 1f)
    {
        ModLog.StepOnce("sparkle", "fx: first sparkle");
        float s = p.VisualSize;
        Vector3 vel = p.Is2D
            ? new Vector3(Range(-0.4f, 0.4f), Range(0.2f, 0.7f), 0f)
            : new Vector3(Range(-0.4f, 0.4f), Range(0.4f, 1f), Range(-0.4f, 0.4f));
        var sr = MakeSprite(p, FxAssets.Sparkle, pos, -1, true);
        // The start size is larger than the end size, so each sparkle shrinks while it drifts up
        // and slows.
        Add(new Particle(sr, vel * s * 0.6f, 1.5f, Vector3.zero,
            s * Range(0.16f, 0.28f) * scale, s * Range(0.04f, 0.08f) * scale,
            start, end, alphaPow: 1.2f, twinkle: 0.55f, spin: Range(-120f, 120f), life: Range(0.45f, 0.85f), billboard: !p.Is2D, seed: Range(0f, 10f)));
    }

    public void SpawnSparkleBurst(PlayerInfo p, Vector3 center, Color start, Color end, int count)
    {
        float s = p.VisualSize;
        for (int i = 0; i < count; i++)
        {
            // Angles are spaced evenly around the circle with up to 0.5 rad of jitter; count 8
            // gives steps of pi/4. A count of 0 skips the loop, so there is no division.
            float a = (float)(i / (double)count * Math.PI * 2.0 + Range(0f, 0.5f));
            Vector3 dir = p.Is2D
                ? new Vector3(MathF.Cos(a), MathF.Sin(a), 0f)
                : new Vector3(MathF.Cos(a), 0.35f, MathF.Sin(a));
            var pos = center + dir * s * 0.15f;
            var sr = MakeSprite(p, FxAssets.Sparkle, pos, -1, true);
            Add(new Particle(sr, dir * s * Range(1.4f, 2.4f), 4f, Vector3.zero,
                s * Range(0.18f, 0.26f), s * 0.05f, start, end, alphaPow: 1.3f, twinkle: 0.4f,
                spin: Range(-180f, 180f), life: Range(0.35f, 0.6f), billboard: !p.Is2D, seed: Range(0f, 10f)));
        }
    }

    // ------------------------------------------------------------ speed streak

    public void SpawnStreak(PlayerInfo p, Vector3 bodyCenter, Vector3 dashDir, Color color)
    {
        ModLog.StepOnce("streak", "fx: first speed streak");
        float s = p.VisualSize;
        Vector3 left = Side(p, dashDir);
        Vector3 up = Vector3.up;
        float length = s * Range(0.9f, 1.6f);
        // Offset sideways and vertically from the body center, then pushed behind it along
        // -dashDir by 40 to 80 percent of the streak's length.
        var pos = bodyCenter + left * Range(-0.45f, 0.45f) * s + up * Range(-0.35f, 0.35f) * s
                  - dashDir * length * Range(0.4f, 0.8f);
        var sr = MakeSprite(p, FxAssets.Streak, pos, -1, true);
        Add(new Streak(sr, dashDir, p.Is2D, length, s * Range(0.06f, 0.10f), color, Range(0.14f, 0.24f)));
    }

    // ----------------------------------------------------------------- flames

    public void SpawnFlame(PlayerInfo p, Vector3 feet, float life)
    {
        ModLog.StepOnce("flame", "fx: first flame");
        float vs = p.VisualSize;
        var go = new GameObject("SBD_Flame");
        go.transform.SetParent(Root.transform, false);
        // In 3D the flame sits 0.02 above the feet. In 2D it sits exactly at the feet.
        go.transform.position = feet + (p.Is2D ? Vector3.zero : Vector3.up * 0.02f);
        // The outer layer draws one order below the player without glow; the core draws at the
        // player's order with the glow material.
        var outer = AddChildSprite(go, p, FxAssets.Flame, -1, false);
        var core = AddChildSprite(go, p, FxAssets.Flame, 0, true);
        float height = vs * Range(0.45f, 0.7f);
        // Lifetime is jittered by plus or minus 0.2. A base life at or below 0.2 can give Life <=
        // 0, and Update then removes the flame on its first frame without a tick.
        Add(new Flame(go, outer, core, height, life + Range(-0.2f, 0.2f), billboard: !p.Is2D, seed: Range(0f, 10f)));

        // With 60% probability, an ember spawns at 40% of the flame's height.
        if (_rng.NextDouble() < 0.6)
            SpawnEmber(p, feet + (p.Is2D ? new Vector3(0f, height * 0.4f, 0f) : Vector3.up * height * 0.4f));
    }

    private void SpawnEmber(PlayerInfo p, Vector3 pos)
    {
        float vs = p.VisualSize;
        var vel = p.Is2D
            ? new Vector3(Range(-0.3f, 0.3f), Range(0.8f, 1.4f), 0f)
            : new Vector3(Range(-0.3f, 0.3f), Range(0.9f, 1.6f), Range(-0.3f, 0.3f));
        var sr = MakeSprite(p, FxAssets.SoftCircle, pos, 1, true);
        Add(new Particle(sr, vel * vs, 0.8f, Vector3.zero,
            vs * 0.07f, vs * 0.02f,
            new Color(1.0f, 0.85f, 0.4f, 1f), new Color(1.0f, 0.3f, 0.1f, 0.8f),
            alphaPow: 1.0f, twinkle: 0.5f, spin: 0f, life: Range(0.6f, 1.1f), billboard: !p.Is2D, seed: Range(0f, 10f)));
    }

    // ------------------------------------------------------------- primitives

    private SpriteRenderer MakeSprite(PlayerInfo p, Sprite sprite, Vector3 pos, int orderOffset, bool glow)
    {
        var go = new GameObject("SBD_Particle");
        go.transform.SetParent(Root.transform, false);
        go.transform.position = pos;
        return SetupRenderer(go, p, sprite, orderOffset, glow);
    }

    private static SpriteRenderer AddChildSprite(GameObject parent, PlayerInfo p, Sprite sprite, int orderOffset, bool glow)
    {
        var go = new GameObject("layer");
        go.transform.SetParent(parent.transform, false);
        return SetupRenderer(go, p, sprite, orderOffset, glow);
    }

    private static SpriteRenderer SetupRenderer(GameObject go, PlayerInfo p, Sprite sprite, int orderOffset, bool glow)
    {
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = sprite;
        // Glow is applied only when requested and FxAssets.Glow exists; otherwise the renderer
        // keeps its default material.
        Material? glowMat = glow ? FxAssets.Glow : null;
        if (glowMat != null) sr.sharedMaterial = glowMat;
        var mr = p.MainRenderer?.TryCast<SpriteRenderer>();
        // Sorting is copied only when the main renderer is a SpriteRenderer. In 3D, particles keep
        // the default layer and order.
        if (mr != null)
        {
            sr.sortingLayerID = mr.sortingLayerID;
            sr.sortingOrder = mr.sortingOrder + orderOffset;
        }
        return sr;
    }

    private static Vector3 Side(PlayerInfo p, Vector3 dir)
    {
        // In 3D this is the horizontal perpendicular, Cross(up, dir). It becomes zero when dir is
        // vertical, because normalizing a zero vector gives zero.
        if (!p.Is2D) return Vector3.Cross(Vector3.up, dir).normalized;
        // In 2D the direction is rotated 90 degrees counter-clockwise without normalizing, so
        // (1,0,0) becomes (0,1,0) and the length follows dir.
        return new Vector3(-dir.y, dir.x, 0f);
    }

    /// <summary>
    /// Uniform value from min up to but not including max, because NextDouble is below 1.
    /// </summary>
    private float Range(float min, float max) => min + (float)_rng.NextDouble() * (max - min);

    private static void SafeDestroy(UnityEngine.Object o)
    {
        // Skips objects that are already destroyed and swallows exceptions, so Destroy paths never
        // throw out of Update or Clear.
        try { if (o != null) UnityEngine.Object.Destroy(o); } catch { /* OK */ }
    }

    /// <summary>Face the camera (billboard) and add a screen-roll angle.</summary>
    private static Quaternion Facing(Camera? cam, bool billboard, float spinDegrees)
    {
        // Billboarding takes the camera's rotation, then rolls around the view axis by
        // spinDegrees.
        if (billboard && cam != null)
            return cam.transform.rotation * Quaternion.Euler(0f, 0f, spinDegrees);
        return Quaternion.Euler(0f, 0f, spinDegrees);
    }

    // =================================================== concrete fx items ===

    private abstract class FxItem
    {
        /// <summary>
        /// Update advances Age; each subclass constructor sets Life.
        /// </summary>
        public float Age;
        public float Life;
        /// <summary>
        /// t lies in [0, 1) because Update stops ticking once Age reaches Life.
        /// </summary>
        public abstract void Tick(float t, float dt, Camera? cam);
        public abstract void Destroy();
    }

    private sealed class SpriteGhost : FxItem
    {
        private readonly GameObject _go;
        private readonly Color _start, _end;
        public readonly List<(Transform transform, Vector3 scale, SpriteRenderer sr)> Parts = new();
        public readonly List<Material> Materials = new();

        public SpriteGhost(GameObject go, Color start, Color end, float life)
        { _go = go; _start = start; _end = end; Life = life; }

        public override void Tick(float t, float dt, Camera? cam)
        {
            // RGB blends toward end, but alpha ignores end and falls as start.a times (1-t)
            // squared; at t = 0.5 it is 25% of the start alpha.
            Color c = FxAssets.WithAlpha(Color.Lerp(_start, _end, t), _start.a * (1f - t) * (1f - t));
            // Parts swell by up to 10% of their stored base scale over the lifetime.
            float grow = 1f + 0.1f * t;
            foreach (var (transform, scale, sr) in Parts)
            {
                sr.color = c;
                transform.localScale = scale * grow;
            }
        }

        public override void Destroy()
        {
            foreach (var m in Materials) SafeDestroy(m);
            SafeDestroy(_go);
        }
    }

    private sealed class MeshGhost : FxItem
    {
        private readonly GameObject _go;
        private readonly Material _mat;
        private readonly Color _start, _end;
        public readonly List<Mesh> Meshes = new();
        public readonly List<(Transform transform, Vector3 scale, SpriteRenderer? sr)> Parts = new();

        public MeshGhost(GameObject go, Material mat, Color start, Color end, float life)
        { _go = go; _mat = mat; _start = start; _end = end; Life = life; }

        public override void Tick(float t, float dt, Camera? cam)
        {
            Color c = Color.Lerp(_start, _end, t);
            // Same quadratic fade as the sprite ghost, written once to the shared material.
            _mat.color = FxAssets.WithAlpha(c, _start.a * (1f - t) * (1f - t));
            // Mesh ghosts swell by only 6% over their lifetime.
            float grow = 1f + 0.06f * t;
            foreach (var (transform, scale, _) in Parts)
                transform.localScale = scale * grow;
        }

        public override void Destroy()
        {
            foreach (var m in Meshes) SafeDestroy(m);
            SafeDestroy(_mat);
            SafeDestroy(_go);
        }
    }

    private sealed class Particle : FxItem
    {
        private readonly SpriteRenderer _sr;
        private readonly Transform _t;
        private readonly float _drag;
        private readonly Vector3 _accel;
        private readonly float _size0, _size1;
        private readonly Color _c0, _c1;
        private readonly float _alphaPow, _twinkle, _spin, _seed;
        private readonly bool _billboard;
        private Vector3 _vel;

        public Particle(SpriteRenderer sr, Vector3 vel, float drag, Vector3 accel, float size0, float size1,
            Color c0, Color c1, float alphaPow, float twinkle, float spin, float life, bool billboard, float seed)
        {
            _sr = sr; _t = sr.transform; _vel = vel; _drag = drag; _accel = accel;
            _size0 = size0; _size1 = size1; _c0 = c0; _c1 = c1; _alphaPow = alphaPow;
            _twinkle = twinkle; _spin = spin; _billboard = billboard; _seed = seed; Life = life;
            _t.localScale = Vector3.one * size0;
            _sr.color = c0;
        }

        public override void Tick(float t, float dt, Camera? cam)
        {
            // Position moves with the previous velocity, then velocity is updated, an explicit
            // Euler step.
            _t.position += _vel * dt;
            // The drag factor is clamped at 0, so a large frame (for example drag 4 with dt 0.3)
            // stops the particle instead of reversing it.
            _vel = (_vel + _accel * dt) * Math.Max(0f, 1f - _drag * dt);
            // Ease-out curve for size: t = 0.5 gives e = 0.75, so most of the size change happens
            // early.
            float e = 1f - (1f - t) * (1f - t);
            _t.localScale = Vector3.one * Mathf.Lerp(_size0, _size1, e);
            // The seed gives a fixed base roll of 0 to 360 degrees; spin then adds degrees per
            // second of age.
            _t.rotation = Facing(cam, _billboard, _seed * 36f + _spin * Age);

            Color c = Color.Lerp(_c0, _c1, t);
            // The factor swings between 1 - _twinkle and 1 at 28 rad/s. A twinkle of 0 keeps it at
            // 1, and 0.55 lets it dip to 0.45.
            float twinkle = 1f - _twinkle + _twinkle * (0.5f + 0.5f * Mathf.Sin(Age * 28f + _seed * 7f));
            // Alpha is the blended alpha times (1-t) raised to _alphaPow, times the twinkle
            // factor.
            _sr.color = FxAssets.WithAlpha(c, c.a * MathF.Pow(1f - t, _alphaPow) * twinkle);
        }

        public override void Destroy() => SafeDestroy(_sr.gameObject);
    }

    private sealed class Streak : FxItem
    {
        private readonly SpriteRenderer _sr;
        private readonly Transform _t;
        private readonly Vector3 _dir;
        private readonly bool _is2D;
        private readonly float _length, _thickness;
        private readonly Color _color;

        public Streak(SpriteRenderer sr, Vector3 dir, bool is2D, float length, float thickness, Color color, float life)
        { _sr = sr; _t = sr.transform; _dir = dir; _is2D = is2D; _length = length; _thickness = thickness; _color = color; Life = life; _sr.color = color; }

        public override void Tick(float t, float dt, Camera? cam)
        {
            if (_is2D)
            {
                // In 2D, the streak's x axis is rotated to the dash angle in the screen plane.
                float angle = MathF.Atan2(_dir.y, _dir.x) * Mathf.Rad2Deg;
                _t.rotation = Quaternion.Euler(0f, 0f, angle);
            }
            else if (cam != null)
            {
                // Billboard the streak along the dash direction, seen by the camera.
                Vector3 camFwd = cam.transform.forward;
                // Removes the component of the dash direction along the camera's view, leaving
                // only the part visible on screen.
                Vector3 along = _dir - camFwd * Vector3.Dot(_dir, camFwd);
                // With up = Cross(camFwd, along), the resulting right axis equals along, so the
                // sprite's x axis follows the dash. If the dash points nearly straight at the
                // camera, the previous rotation is kept.
                if (along.sqrMagnitude > 1e-6f) _t.rotation = Quaternion.LookRotation(camFwd, Vector3.Cross(camFwd, along.normalized));
            }
            float grow = 1f - 0.4f * t;
            // Over the lifetime, the length shrinks to 60% and the thickness to 50%.
            _t.localScale = new Vector3(_length * grow, _thickness / 0.125f * (1f - 0.5f * t), 1f);
            _sr.color = FxAssets.WithAlpha(_color, _color.a * (1f - t));
        }

        public override void Destroy() => SafeDestroy(_sr.gameObject);
    }

    private sealed class Flame : FxItem
    {
        private readonly GameObject _go;
        private readonly SpriteRenderer _outer, _core;
        private readonly float _height;
        private readonly bool _billboard;
        private readonly float _seed;

        private static readonly Color OuterHot = new(1.0f, 0.55f, 0.12f, 0.95f);
        private static readonly Color OuterCool = new(0.85f, 0.18f, 0.08f, 0.85f);
        private static readonly Color CoreColor = new(1.0f, 0.93f, 0.60f, 1.0f);

        public Flame(GameObject go, SpriteRenderer outer, SpriteRenderer core, float height, float life, bool billboard, float seed)
        { _go = go; _outer = outer; _core = core; _height = height; Life = life; _billboard = billboard; _seed = seed; }

        public override void Tick(float t, float dt, Camera? cam)
        {
            // The flame grows in over the first 0.12 seconds of real age, regardless of Life.
            float rise = Mathf.Clamp01(Age / 0.12f);
            // Fade stays full until t = 0.65, then falls linearly to 0 at t = 1; t = 0.825 gives
            // 0.5.
            float fade = t < 0.65f ? 1f : 1f - (t - 0.65f) / 0.35f;
            // The product of two sines lies in [-1, 1], so flicker ranges from 0.64 to 1.0.
            float flicker = 0.82f + 0.18f * Mathf.Sin(Age * 23f + _seed) * Mathf.Sin(Age * 13.7f + _seed * 2f);
            float h = _height * rise * fade * flicker;
            // Width ignores fade, so a dying flame gets shorter but not narrower.
            float w = _height * 0.55f * rise * (0.9f + 0.1f * Mathf.Sin(Age * 17f + _seed * 3f));

            float lean = 7f * Mathf.Sin(Age * 9f + _seed);
            _go.transform.rotation = Facing(cam, _billboard, lean);
            _outer.transform.localScale = new Vector3(w * 2f, h, 1f);
            _core.transform.localScale = new Vector3(w * 1.1f, h * 0.6f, 1f);

            Color outer = Color.Lerp(OuterHot, OuterCool, t);
            // Multiplying fade by 1.3 and clamping keeps the outer layer fully opaque until fade
            // drops below about 0.77.
            _outer.color = FxAssets.WithAlpha(outer, outer.a * Mathf.Clamp01(fade * 1.3f));
            // The core dims with both fade and flicker, never below 75% of its faded alpha.
            _core.color = FxAssets.WithAlpha(CoreColor, Mathf.Clamp01(fade * 1.2f) * (0.75f + 0.25f * flicker));
        }

        public override void Destroy() => SafeDestroy(_go);
    }
}
