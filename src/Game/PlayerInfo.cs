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
    /// <summary>The components from Anchor up to Root, each read as its own type.</summary>
    public List<ComponentView> Views = new();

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
