/*
 * Finds every GameplayPlayer in the scene, builds a PlayerInfo for each one, and picks a single
 * local wizard; the rest are kept in Remotes. Update runs every frame but searches at most once a
 * second while no local player exists, and every three seconds once one does. Each search reuses
 * the PlayerInfo cached under the player's GameObject pointer and rebuilds it only when destroyed.
 * The local pick tries the netcode owner flag, then the previous pick, then the only player, then
 * the one nearest the screen centre. Build walks up to four levels looking for a physics body,
 * which decides the MoveMode, the radius and the set of the player's own objects to ignore.
 */
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using SpellBrigadeDash.Core;
using UnityEngine;

namespace SpellBrigadeDash.Game;

/// <summary>A found wizard: its scripts, the body that moves, and its size.</summary>
internal sealed class PlayerInfo
{
    public GameObject Anchor = null!;       // where the player scripts live
    public GameObject Root = null!;         // the root of the body that moves
    /// <summary>
    /// Native pointer of Root; Id exposes it as a number, so two infos built for the same body
    /// share an Id.
    /// </summary>
    public nint RootPtr;
    public long Id => RootPtr.ToInt64();
    public GameplayPlayer? Player;          // when known
    public PlayerHealthContainer? Health;
    public PlayerMotor? Motor;

    /// <summary>
    /// Set once in Build from the first physics body found, in the order CharacterController,
    /// Rigidbody2D, Rigidbody, with a transform mode when there is none.
    /// </summary>
    public MoveMode Mode;
    public Rigidbody2D? Rb2D;
    public Rigidbody? Rb;
    public CharacterController? Cc;
    public Renderer? MainRenderer;          // for size-based blast
    public int? CachedMask;

    /// <summary>Name of the component that marked this player.</summary>
    public string ComponentName = "";

    /// <summary>Horizontal collider radius (world units).</summary>
    public float Radius = 0.3f;

    /// <summary>
    /// Pointers of Root and all of its children (inactive ones included), plus the chain from
    /// Anchor up to Root.
    /// </summary>
    public readonly HashSet<nint> GameObjectPtrs = new();

    /// <summary>Why this player counts as the local wizard.</summary>
    public string LocalReason = "";

    /// <summary>Whether the ground plane is XZ (3D/CC) or XY (2D).</summary>
    public bool Is2D => Mode is MoveMode.Rigidbody2D or MoveMode.Transform2D;

    /// <summary>
    /// Rewritten for every found player on each search, so at most one player has it set.
    /// </summary>
    public bool IsLocal;

    public bool IsDestroyed
    {
        get
        {
            // Unity's == treats destroyed objects as null; an interop failure while checking is
            // also counted as destroyed.
            try { return Root == null || Anchor == null; }
            catch { return true; }
        }
    }

    public Transform RootT => Root.transform;

    /// <summary>Where the player's feet are.</summary>
    public Vector3 Feet
    {
        get
        {
            // For 2D bodies the feet are the bottom-centre of the renderer bounds at the
            // transform's z; without a renderer, and in 3D, the root position is used.
            if (Is2D && MainRenderer != null)
            {
                var b = MainRenderer.bounds;
                return new Vector3(b.center.x, b.min.y, RootT.position.z);
            }
            return RootT.position;
        }
    }

    /// <summary>Size of the body, used to scale the blast radius. ~1 for a normal human.</summary>
    public float VisualSize
    {
        get
        {
            if (MainRenderer == null) return 1f;
            var s = MainRenderer.bounds.size;
            // Example: bounds 0.8 x 1.8 x 0.8 give max(1.8, 0.48) = 1.8; a flat 2 x 0.5 x 0 sprite
            // gives max(0.5, 1.2) = 1.2; the result is then clamped to between 0.2 and 10.
            return Mathf.Clamp(Math.Max(s.y, Math.Max(s.x, s.z) * 0.6f), 0.2f, 10f);
        }
    }

    public Vector3 LastPos;
    public bool HasLastPos;
    public Vector3 LastMoveDir;
    public float MaxWalkSpeed;
}

/// <summary>
/// Finds the wizards and works out which one is the local player.
///
/// The netcode flag (NetworkBehaviour.IsOwner) decides first; failing that, the previous local
/// player, the only player in the scene, or the one closest to the screen centre. Each player is
/// then followed up to the nearest CharacterController / Rigidbody2D / Rigidbody to find the body
/// that moves.
/// </summary>
internal sealed partial class PlayerLocator
{
    /// <summary>Component that marks a wizard.</summary>
    private const string PlayerClass = "GameplayPlayer";

    /// <summary>
    /// Keyed by the anchor GameObject's pointer, so Build runs once per wizard unless that wizard
    /// was destroyed.
    /// </summary>
    private readonly Dictionary<nint, PlayerInfo> _known = new();

    public PlayerInfo? Local { get; private set; }
    public List<PlayerInfo> Remotes { get; } = new();
    /// <summary>
    /// Raised only when the chosen local player becomes a different object, never when the same one
    /// is picked again.
    /// </summary>
    public event Action<PlayerInfo>? LocalChanged;

    /// <summary>How the last search went, for the status panel.</summary>
    public string LastSearchSummary { get; private set; } = "not searched yet";

    private float _nextSearch;

    /// <summary>Call once per frame.</summary>
    public void Update(float now)
    {
        // Destroyed players are dropped every frame, before the search throttle, so Local and
        // Remotes never keep a dead reference between searches.
        if (Local is { IsDestroyed: true }) Local = null;
        Remotes.RemoveAll(r => r.IsDestroyed);

        if (now < _nextSearch) return;
        // Example: a search at now = 10 sets the next one for 11 when there is no local player,
        // and for 13 once one is found.
        _nextSearch = now + (Local == null ? 1.0f : 3.0f);
        try { Search(); }
        catch (Exception e) { ModLog.ErrorThrottled("PlayerLocator.Search", e, now, 30f); }
    }

    /// <summary>
    /// Zero is never later than the current time, so the very next Update searches.
    /// </summary>
    public void ForceSearch() => _nextSearch = 0;

    /// <summary>Whether the player is a ghost.</summary>
    public bool IsDead(PlayerInfo p)
    {
        try
        {
            var motor = p.Motor;
            // With no motor, or when reading fails, the player counts as alive.
            return motor != null && motor.isGhost;
        }
        catch { return false; }
    }

    /// <summary>Finds every live wizard and picks the local one.</summary>
    private void Search()
    {
        var found = new List<PlayerInfo>();

        foreach (var c in UnityFind.All(typeof(GameplayPlayer)))
        {
            var gp = c.TryCast<GameplayPlayer>();
            if (gp == null) continue;
            var obj = gp.gameObject;
            var key = obj.Pointer;

            // A cached entry whose objects were destroyed is rebuilt under the same key.
            if (!_known.TryGetValue(key, out var info) || info.IsDestroyed)
            {
                info = Build(gp);
                _known[key] = info;
            }
            found.Add(info);
        }

        if (found.Count == 0)
        {
            LastSearchSummary = "no GameplayPlayer in the scene";
            return;
        }

        // the netcode says who owns each copy
        PlayerInfo? local = null;
        // The first owner in search order wins; a player whose getter throws is skipped and keeps
        // its earlier LocalReason.
        foreach (var f in found)
        {
            bool owner;
            try { owner = f.Player!.IsOwner; }   // native getter; can throw when destroyed
            catch { continue; }
            f.LocalReason = $"GameplayPlayer.IsOwner = {owner}";
            if (owner && local == null) local = f;
        }

        // when ownership is unreadable, keep the previous one if it still exists
        if (local == null && Local is { IsDestroyed: false } && found.Contains(Local)) local = Local;

        // single-player: nobody else with netcode owns it
        if (local == null && found.Count == 1)
        {
            local = found[0];
            local.LocalReason = "only player in scene";
        }

        // last resort: the one closest to the middle of the screen
        if (local == null) local = ClosestToScreenCenter(found);

        // Every found player's flag and the Remotes list are rebuilt on each search, even when the
        // local player has not changed.
        foreach (var f in found) f.IsLocal = ReferenceEquals(f, local);
        Remotes.Clear();
        Remotes.AddRange(found.Where(p => !ReferenceEquals(p, local)));

        if (local != null && !ReferenceEquals(local, Local))
        {
            Local = local;
            ModLog.Info($"Local wizard: '{local.Root.name}' ({local.LocalReason}), mode {local.Mode}, " +
                $"radius {local.Radius:0.00}, body '{(local.MainRenderer != null ? local.MainRenderer.gameObject.name : "none")}', " +
                $"{Remotes.Count} other player(s).");
            LocalChanged?.Invoke(local);
        }

        LastSearchSummary = $"{found.Count} {PlayerClass}(s), local = {(Local != null ? Local.Root.name : "none")}";

        // Destroyed entries are pruned after the pick, and the keys are copied to a list first so
        // the dictionary is not changed while it is being enumerated.
        foreach (var k in _known.Where(kv => kv.Value.IsDestroyed).Select(kv => kv.Key).ToList())
            _known.Remove(k);
    }

    /// <summary>Pulls the wizard's movement and body off a found GameplayPlayer.</summary>
    private static PlayerInfo Build(GameplayPlayer gp)
    {
        var anchor = gp.gameObject;
        ModLog.Step($"player: reading '{anchor.name}' ({PlayerClass})");

        var info = new PlayerInfo { Anchor = anchor, ComponentName = PlayerClass, Player = gp };
        try
        {
            info.Health = gp.HealthContainer;
            info.Motor = gp.PlayerMotor;
        }
        catch (Exception e)
        {
            ModLog.Warn($"Reading the wizard's health/motor failed: {e.Message}");
        }

        // the body that moves: the first of the object and its next three parents with a physics body
        GameObject? root = null;
        var t = anchor.transform;
        // Example: if the CharacterController sits on the anchor's grandparent, depth 2 becomes
        // the root. Each level resets the three body fields, so afterwards they hold only the
        // chosen object's components, or all null when nothing was found.
        for (var depth = 0; depth < 4 && t != null; depth++, t = t.parent)
        {
            var go = t.gameObject;
            info.Cc = UnityFind.Get<CharacterController>(go);
            // Only one body kind is kept per object, with a CharacterController first, then a
            // Rigidbody2D, then a Rigidbody.
            info.Rb2D = info.Cc == null ? UnityFind.Get<Rigidbody2D>(go) : null;
            info.Rb = info.Cc == null && info.Rb2D == null ? UnityFind.Get<Rigidbody>(go) : null;
            if (info.Cc != null || info.Rb2D != null || info.Rb != null) { root = go; break; }
        }
        // When no body is found within four levels, the scripts' own object is treated as the
        // body.
        root ??= anchor;

        info.Root = root;
        info.RootPtr = root.Pointer;
        if (info.Cc != null)
        {
            info.Mode = MoveMode.CharacterController;
        }
        else if (info.Rb2D != null)
        {
            info.Mode = MoveMode.Rigidbody2D;
        }
        else if (info.Rb != null)
        {
            info.Mode = MoveMode.Rigidbody3D;
        }
        else
        {
            // no physics body at all -- move by moving the transform
            var has2dVisuals = UnityFind.InChildren<Collider2D>(root) != null
                               || UnityFind.InChildren<SpriteRenderer>(root) != null;
            // The search includes inactive children, so a disabled Collider2D or SpriteRenderer
            // still selects Transform2D.
            info.Mode = has2dVisuals ? MoveMode.Transform2D : MoveMode.Transform3D;
        }

        // the player's own objects, to ignore
        var ptrs = new HashSet<nint>();
        // Root is either Anchor or one of its ancestors, so this walk stops at Root and never
        // climbs above it.
        for (var a = anchor.transform; a != null; a = a.parent)
        {
            ptrs.Add(a.gameObject.Pointer);
            if (a.gameObject.Pointer == root.Pointer) break;
        }
        ptrs.Add(root.Pointer);
        foreach (var tr in root.GetComponentsInChildren<Transform>(true))
            info.GameObjectPtrs.Add(tr.gameObject.Pointer);
        foreach (var p in ptrs) info.GameObjectPtrs.Add(p);

        // EstimateRadius uses only Mode, Cc and Root, so it can run before MainRenderer is set.
        info.Radius = EstimateRadius(info);
        info.MainRenderer = FindMainRenderer(root);
        return info;
    }

    /// <summary>Horizontal collider radius, for picking nearby things and scaling the blast.</summary>
    private static float EstimateRadius(PlayerInfo info)
    {
        try
        {
            if (info.Cc != null)
            {
                var s = info.Root.transform.lossyScale;
                // Example: a radius of 0.5 with lossyScale (2, 1, 1.5) gives 0.5 x 2 = 1.0; y is
                // ignored because the radius is horizontal, and the result is clamped to between
                // 0.05 and 3.
                return Mathf.Clamp(info.Cc.radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z)), 0.05f, 3f);
            }
            if (info.Is2D)
            {
                var col = UnityFind.InChildren<Collider2D>(info.Root);
                if (col != null)
                {
                    var e = col.bounds.extents;
                    // The smaller ground-plane extent is used, so a long thin collider yields its
                    // narrow half-width.
                    return Mathf.Clamp(Math.Min(e.x, e.y), 0.05f, 3f);
                }
            }
            else
            {
                var col = UnityFind.InChildren<Collider>(info.Root);
                if (col != null)
                {
                    var e = col.bounds.extents;
                    return Mathf.Clamp(Math.Min(e.x, e.z), 0.05f, 3f);
                }
            }
        }
        catch { }
        // Used when no collider is found or reading one fails.
        return 0.3f;
    }

    /// <summary>
    /// The body of the wizard: the character model with the largest presence, not a hat,
    /// wand, spell effect or book hovering near them. Body parts are SkinnedMeshRenderer pieces
    /// on one rig; the largest part is the most representative sample of the body.
    /// </summary>
    private static Renderer? FindMainRenderer(GameObject root)
    {
        var entries = new List<Renderer>();
        var candidates = new List<BodyPick.Candidate>();
        // Only active renderers are listed, and disabled ones are skipped as well.
        foreach (var r in root.GetComponentsInChildren<Renderer>(false))
        {
            if (r == null || !r.enabled) continue;

            BodyPick.Kind kind;
            if (r.TryCast<SkinnedMeshRenderer>() != null) kind = BodyPick.Kind.Skinned;
            else if (r.TryCast<SpriteRenderer>() != null) kind = BodyPick.Kind.Sprite;
            else if (r.TryCast<MeshRenderer>() != null) kind = BodyPick.Kind.Mesh;
            else continue; // particles, lines, trails, GUI

            var s = r.bounds.size;
            entries.Add(r);
            // Scored by the sum of the bounds' face areas, so 1 x 2 x 1 bounds score 2 + 2 + 1 =
            // 5.
            candidates.Add(new BodyPick.Candidate(kind, s.x * s.y + s.y * s.z + s.x * s.z,
                UnderSpells(r.transform, root.transform)));
        }

        // entries and candidates are filled in the same order, so the returned index maps straight
        // back to a renderer; a negative index means no pick.
        var i = BodyPick.Best(candidates);
        return i < 0 ? null : entries[i];
    }

    /// <summary>Screen centre, as a last resort.</summary>
    private static PlayerInfo? ClosestToScreenCenter(List<PlayerInfo> players)
    {
        var cam = Camera.main;
        if (cam == null || players.Count == 0) return null;

        PlayerInfo? best = null;
        var bestD = float.MaxValue;
        foreach (var p in players)
        {
            var v = cam.WorldToViewportPoint(p.RootT.position);
            // Players behind the camera have a negative viewport z and are skipped, so the result
            // is null when all of them are behind it.
            if (v.z < 0) continue;
            // Squared distance from the viewport centre; a player at (0.7, 0.5) scores 0.04.
            var d = (v.x - 0.5f) * (v.x - 0.5f) + (v.y - 0.5f) * (v.y - 0.5f);
            if (d < bestD) { bestD = d; best = p; }
        }
        if (best != null) best.LocalReason = "closest to screen centre (no local-player flag found)";
        return best;
    }

}

/// <summary>Interop-safe Unity lookups.</summary>
internal static class UnityFind
{
    public static List<Component> All(Type interopType)
    {
        var list = new List<Component>();
        try
        {
            // FindObjectsOfType leaves out inactive objects, and any result that does not cast to
            // Component is skipped.
            var objs = UnityEngine.Object.FindObjectsOfType(Il2CppType.From(interopType));
            foreach (var o in objs)
            {
                var c = o?.TryCast<Component>();
                if (c != null) list.Add(c);
            }
        }
        catch (Exception e)
        {
            // A failure is warned once per type name and then gives an empty list.
            ModLog.WarnOnce("find-" + interopType.Name, $"FindObjectsOfType({interopType.Name}) failed: {e.Message}");
        }
        return list;
    }

    public static T? Get<T>(GameObject go) where T : Component
    {
        try
        {
            var c = go.GetComponent<T>();
            // Turns a destroyed or missing Unity object into a real C# null, so callers can use ??
            // and != null directly.
            return c == null ? null : c;
        }
        catch { return null; }
    }

    public static bool Has<T>(GameObject go) where T : Component => Get<T>(go) != null;

    public static T? InChildren<T>(GameObject go) where T : Component
    {
        try
        {
            // Inactive children are searched too.
            var c = go.GetComponentInChildren<T>(true);
            return c == null ? null : c;
        }
        catch { return null; }
    }
}
