/*
 * Finds every player component (GameHooks.PlayerComponent, or `auto` name scoring), builds a
 * PlayerInfo for each one, and picks a single local wizard; the rest are kept in Remotes. Update
 * runs every frame but searches at most once a second while no local player exists, and every
 * three seconds once one does. Each search reuses the PlayerInfo cached under the anchor's
 * GameObject pointer and rebuilds it only when destroyed. The local pick tries the
 * LocalPlayerMembers flags, then the previous pick, then the only player, then the one nearest the
 * screen centre. Build walks up to four levels looking for a physics body, which decides the
 * MoveMode, the radius and the set of the player's own objects to ignore.
 */
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using SpellBrigadeDash.Core;
using UnityEngine;

namespace SpellBrigadeDash.Game
{
    /// <summary>
    /// Finds the local player and the other players in the scene.
    ///
    /// The game's player type is named via GameHooks.PlayerComponent (leave it on "auto" and it scores
    /// component names instead). Once an anchor component is found, the locator walks up a few levels of the
    /// hierarchy to the character root (where a CharacterController / Rigidbody2D / Rigidbody lives), records
    /// the components from the anchor up to the root, every GameObject below the root, and the main body renderer.
    /// </summary>
    internal sealed class PlayerLocator
    {
        /// <summary>
        /// Game time of the next search. 0 makes the next Update search at once.
        /// </summary>
        private float _nextSearch;
        /// <summary>
        /// Set once a local wizard has been picked. Later searches then look up this type directly
        /// instead of scanning every MonoBehaviour.
        /// </summary>
        private System.Type? _knownType;
        private string[]? _deadMembers;
        /// <summary>
        /// Keyed by anchor GameObject pointer, so an anchor that survives keeps the same PlayerInfo
        /// instance. The Local reference comparisons in Search depend on that.
        /// </summary>
        private readonly Dictionary<IntPtr, PlayerInfo> _known = new();

        /// <summary>every other wizard found by the last search, the local one excluded</summary>
        public List<PlayerInfo> Remotes { get; } = new();

        /// <summary>what the most recent name scan turned up</summary>
        public List<string> LastCandidates { get; } = new();

        public string LastSearchSummary { get; private set; } = "not searched yet";

        public PlayerInfo? Local { get; private set; }
        public event Action<PlayerInfo>? LocalChanged;

        /// <summary>Call often. Cheap: most frames is just the "is it still there" check.</summary>
        public void Update(float now)
        {
            // Dropping a destroyed Local also drops the retry interval back to 1 s.
            if (Local != null && Local.IsDestroyed) Local = null;
            Remotes.RemoveAll(r => r.IsDestroyed);
            if (now < _nextSearch) return;
            // Retries every second while no local wizard is known, every 3 s once one is.
            _nextSearch = now + (Local == null ? 1.0f : 3.0f);
            try
            {
                Search();
            }
            catch (Exception ex)
            {
                // A search that throws on every attempt logs at most once per 30 s.
                ModLog.ErrorThrottled("PlayerLocator.Search", ex, now, 30f);
            }
        }

        public void ForceSearch() => _nextSearch = 0f;

        /// <summary>true if the game says this guy is dead (e.g. while spectating). Unknown members are treated as alive.</summary>
        public bool IsDead(PlayerInfo p)
        {
            // The member list is read from config on the first call and kept for later calls.
            _deadMembers ??= ModConfig.SplitList(ModConfig.DeadMembers.Value, ',');
            // No readable member gives false, so a player is treated as alive unless a member
            // reads true.
            return Reflect.TryReadAnyBool(p.Views, _deadMembers, out var dead, out _) && dead;
        }

        private void Search()
        {
            var anchors = FindPlayerAnchors(out var className);
            if (anchors.Count == 0)
            {
                LastSearchSummary = "no player-like component found";
                return;
            }

            // de-dupe: each anchor -> its root, keeping one info per GameObject
            var roots = new List<PlayerInfo>();
            foreach (var anchor in anchors)
            {
                IntPtr ptr = anchor.Pointer;
                // A cached info is reused only while its object still exists. A destroyed one is
                // rebuilt and overwritten below.
                if (_known.TryGetValue(ptr, out var info) && !info.IsDestroyed)
                {
                    roots.Add(info);
                    continue;
                }
                info = Build(anchor, className);
                _known[ptr] = info;
                roots.Add(info);
            }

            // decide which one is us
            var localMembers = ModConfig.SplitList(ModConfig.LocalPlayerMembers.Value, ',');
            PlayerInfo? local = null;
            foreach (var r in roots)
            {
                // LocalReason is recorded whether the flag reads true or false. The first root
                // reading true wins.
                if (Reflect.TryReadAnyBool(r.Views, localMembers, out bool isLocal, out var member))
                {
                    r.LocalReason = $"{member} = {isLocal}";
                    if (isLocal && local == null) local = r;
                }
            }
            // With no flag reading true, the previous local is kept if it is still present. This
            // stops the pick from jumping to the screen-centre guess on every search.
            if (local == null && Local != null && !Local.IsDestroyed && roots.Contains(Local)) local = Local;
            if (local == null && roots.Count == 1)
            {
                local = roots[0];
                local.LocalReason = "only player in scene";
            }
            // last resort: the one closest to the middle of the screen
            if (local == null) local = ClosestToScreenCenter(roots);

            // If local is null here, every root ends up with IsLocal false.
            foreach (var r in roots) r.IsLocal = r == local;

            Remotes.Clear();
            Remotes.AddRange(roots.Where(p => p != local));

            // The event fires only when the chosen instance changes. A search that finds no local
            // leaves the old Local in place.
            if (local != null && local != Local)
            {
                Local = local;
                _knownType ??= Il2CppNames.FindInteropType(className);
                ModLog.Info($"Local wizard: '{local.Root.name}' via {className} ({local.LocalReason}), mode {local.Mode}, radius {local.Radius:0.00}, " +
                            $"body '{(local.MainRenderer != null ? local.MainRenderer.gameObject.name : "none")}', {Remotes.Count} other player(s).");
                LocalChanged?.Invoke(local);
            }

            LastSearchSummary = $"class {className}: {roots.Count} player(s), local = {(Local != null ? Local.Root.name : "none")}";

            // prune dead entries
            foreach (IntPtr p in _known.Where(kv => kv.Value.IsDestroyed).Select(kv => kv.Key).ToList()) _known.Remove(p);
        }

        /// <summary>Returns the component(s) to treat as "the" player.</summary>
        private List<GameObject> FindPlayerAnchors(out string className)
        {
            // explicit class name from the config wins
            var configured = ModConfig.PlayerComponent.Value.Trim();
            // An empty setting or "auto" means score component names instead.
            if (!string.IsNullOrEmpty(configured) && !configured.Equals("auto", StringComparison.OrdinalIgnoreCase))
            {
                className = configured;
                var type = Il2CppNames.FindInteropType(configured);
                if (type == null)
                    ModLog.WarnOnce("cfg-player-type", $"GameHooks.PlayerComponent '{configured}' not found among interop types; falling back to auto.");
                else
                    return UnityFind.All(type).Select(c => c.gameObject).ToList();
            }

            // remembered type
            if (_knownType != null)
            {
                // If no instances are found, the scan below overwrites className.
                className = _knownType.Name;
                var again = UnityFind.All(_knownType).Select(c => c.gameObject).ToList();
                if (again.Count > 0) return again;
            }

            // first scan: walk every MonoBehaviour, score it by name. This is the expensive bit, so cache the winner.
            ModLog.StepOnce("scan", "player: first scan of all MonoBehaviours");
            LastCandidates.Clear();
            var scored = new Dictionary<string, (int score, List<GameObject> objs)>();
            foreach (var comp in UnityFind.All(typeof(MonoBehaviour)))
            {
                List<string> chain;
                try { chain = Il2CppNames.Chain(comp); } catch { continue; }
                string full = chain.Count > 0 ? chain[0] : "?";
                int score = Score(chain);
                // Needs at least a "Player"-level hit. "PlayerController" scores 10 + 6 + 2 = 18,
                // while "CharacterController" (2 + 2) is dropped. The physics bonus only counts
                // after this check.
                if (score < 6) continue;
                var go = comp.gameObject;
                score += PhysicsBonus(go);
                // Buckets by full class name and keeps the highest score of its instances. The
                // tuple is a copy, so it is written back below.
                if (!scored.TryGetValue(full, out var bucket)) bucket = (score, new List<GameObject>());
                bucket.score = Math.Max(bucket.score, score);
                bucket.objs.Add(go);
                scored[full] = bucket;
            }
            foreach (var kv in scored.OrderByDescending(kv => kv.Value.score))
                LastCandidates.Add($"{kv.Key} (score {kv.Value.score}, {kv.Value.objs.Count} object(s))");

            if (scored.Count == 0)
            {
                className = "";
                return new List<GameObject>();
            }
            // Only the top-scoring class is used. Every other bucket is only reported in
            // LastCandidates.
            var best = scored.OrderByDescending(kv => kv.Value.score).First();
            className = best.Key;
            // The same GameObject can appear more than once in a bucket, so it is kept once per
            // pointer.
            return best.Value.objs
                .GroupBy(g => g.Pointer)
                .Select(g => g.First())
                .ToList();
        }

        private static int Score(List<string> chain)
        {
            int score = 0;
            foreach (var raw in chain)
            {
                // The chain is walked until the first UnityEngine type, so names like
                // MonoBehaviour never add points.
                if (raw.StartsWith("UnityEngine.", StringComparison.Ordinal)) break;
                // Only the name after the last '.' is scored.
                string name = raw.Contains('.') ? raw[(raw.LastIndexOf('.') + 1)..] : raw;
                int s = 0;
                if (ExactNames.Contains(name)) s += 10;
                if (name.Contains("Player")) s += 6;
                if (name.Contains("Wizard")) s += 5;
                if (name.Contains("Hero")) s += 3;
                if (name.Contains("Character")) s += 2;
                if (name.Contains("Movement") || name.Contains("Motor") || name.Contains("Controller")) s += 2;
                // Each matching token costs 8. "PlayerSpawner" is 6 − 8 ("Spawner") − 8 ("Spawn")
                // = −10.
                foreach (var t in NegativeTokens)
                    if (name.Contains(t, StringComparison.Ordinal)) s -= 8;
                // The class scores its best single link, and never below 0.
                score = Math.Max(score, s);
            }
            return score;
        }

        private static int PhysicsBonus(GameObject go)
        {
            var t = go.transform;
            int bonus = 0;
            // Looks at the object and at most two parents, and adds a flat +4 once.
            for (int i = 0; i < 3 && t != null; i++, t = t.parent)
            {
                var g = t.gameObject;
                if (UnityFind.Has<Rigidbody2D>(g) || UnityFind.Has<Rigidbody>(g) || UnityFind.Has<CharacterController>(g))
                {
                    bonus += 4;
                    break;
                }
            }
            return bonus;
        }

        /// <summary>Walks up from the anchor to the character root, then collects components and the root's subtree.</summary>
        private static PlayerInfo Build(GameObject anchor, string className)
        {
            ModLog.Step($"player: reading '{anchor.name}' ({className})");
            var info = new PlayerInfo { Anchor = anchor, ComponentName = className };

            var root = anchor;
            var t0 = anchor.transform;
            // Checks the anchor and up to three ancestors, with priority CharacterController, then
            // Rigidbody2D, then Rigidbody. The fields are reassigned on every pass, so they end up
            // holding the root's components or all null, with root left as the anchor.
            for (int i = 0; i < 4 && t0 != null; i++, t0 = t0.parent)
            {
                var go = t0.gameObject;
                info.Cc = UnityFind.Get<CharacterController>(go);
                info.Rb2D = info.Cc == null ? UnityFind.Get<Rigidbody2D>(go) : null;
                info.Rb = info.Cc == null && info.Rb2D == null ? UnityFind.Get<Rigidbody>(go) : null;
                if (info.Cc != null || info.Rb2D != null || info.Rb != null) { root = go; break; }
            }
            info.Root = root;
            info.RootPtr = root.Pointer;
            if (info.Cc != null) info.Mode = MoveMode.CharacterController;
            else if (info.Rb2D != null) info.Mode = MoveMode.Rigidbody2D;
            else if (info.Rb != null) info.Mode = MoveMode.Rigidbody3D;
            else info.Mode = (UnityFind.InChildren<Collider2D>(root) != null || UnityFind.InChildren<SpriteRenderer>(root) != null) ? MoveMode.Transform2D : MoveMode.Transform3D;

            // gather the components from the anchor up through the root, then remember every GameObject
            // in the root's subtree as well as those on the way up.
            var seen = new HashSet<IntPtr>();
            void collect(GameObject go)
            {
                if (!seen.Add(go.Pointer)) return;
                info.Views.AddRange(ComponentView.Of(go));
            }
            // The root is the anchor or one of its ancestors, so this walk always reaches it and
            // stops there.
            for (var t = anchor.transform; t != null; t = t.parent)
            {
                collect(t.gameObject);
                if (t.gameObject.Pointer == root.Pointer) break;
            }
            if (seen.Add(root.Pointer)) info.Views.AddRange(ComponentView.Of(root));
            // Inactive children are included.
            foreach (var t in root.GetComponentsInChildren<Transform>(true)) info.GameObjectPtrs.Add(t.gameObject.Pointer);
            foreach (var p in seen) info.GameObjectPtrs.Add(p);

            info.Radius = EstimateRadius(info);
            info.MainRenderer = FindMainRenderer(root);
            return info;
        }

        private static float EstimateRadius(PlayerInfo info)
        {
            try
            {
                if (info.Cc != null)
                {
                    var s = info.Root.transform.lossyScale;
                    // Uses the larger horizontal scale. A radius of 0.5 at scale (2, 1, 1.5) gives
                    // 1.0, clamped to 0.05–3.
                    return Mathf.Clamp(info.Cc.radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z)), 0.05f, 3f);
                }
                if (info.Is2D)
                {
                    var col = UnityFind.InChildren<Collider2D>(info.Root);
                    // Uses the smaller half-extent in the 2D plane. Extents (0.4, 0.9) give 0.4.
                    if (col != null) { var e = col.bounds.extents; return Mathf.Clamp(Math.Min(e.x, e.y), 0.05f, 3f); }
                }
                else
                {
                    var col = UnityFind.InChildren<Collider>(info.Root);
                    // For 3D, uses the ground-plane extents x and z.
                    if (col != null) { var e = col.bounds.extents; return Mathf.Clamp(Math.Min(e.x, e.z), 0.05f, 3f); }
                }
            }
            catch { }
            // The fallback for a missing collider or any interop failure.
            return 0.3f;
        }

        private static Renderer? FindMainRenderer(GameObject root)
        {
            var renderers = new List<Renderer>();
            var candidates = new List<BodyPick.Candidate>();
            // Only active renderers are taken, and disabled ones are skipped below. Other renderer
            // kinds are ignored.
            foreach (var r in root.GetComponentsInChildren<Renderer>(false))
            {
                if (r == null || !r.enabled) continue;
                BodyPick.Kind kind;
                if (r.TryCast<SkinnedMeshRenderer>() != null) kind = BodyPick.Kind.Skinned;
                else if (r.TryCast<SpriteRenderer>() != null) kind = BodyPick.Kind.Sprite;
                else if (r.TryCast<MeshRenderer>() != null) kind = BodyPick.Kind.Mesh;
                else continue;
                var b = r.bounds.size;
                renderers.Add(r);
                // Size is the sum of the three face areas of the bounds box. A 1×2×0.5 box gives 2
                // + 1 + 0.5 = 3.5. renderers and candidates stay index-aligned for BodyPick.Best.
                candidates.Add(new BodyPick.Candidate(kind, b.x * b.y + b.y * b.z + b.x * b.z, UnderSpells(r.transform, root.transform)));
            }
            int best = BodyPick.Best(candidates);
            // A negative index means no body renderer was chosen.
            return best >= 0 ? renderers[best] : null;
        }

        // Spells UI: r or an ancestor below root holds a Canvas and has "spell" in its name.
        private static bool UnderSpells(Transform r, Transform root)
        {
            for (var t = r; t != null && t != root; t = t.parent)
                if (t.name.Contains("spell", StringComparison.OrdinalIgnoreCase) && UnityFind.Has<Canvas>(t.gameObject)) return true;
            return false;
        }

        private static PlayerInfo? ClosestToScreenCenter(List<PlayerInfo> players)
        {
            var cam = Camera.main;
            if (cam == null || players.Count == 0) return null;
            PlayerInfo? best = null;
            float bestD = float.MaxValue;
            foreach (var p in players)
            {
                var vp = cam.WorldToViewportPoint(p.RootT.position);
                // A negative z means the root is behind the camera.
                if (vp.z < 0) continue;
                float dx = vp.x - 0.5f, dy = vp.y - 0.5f;
                // Squared distance from the viewport centre (0.5, 0.5). Ordering is unchanged, so
                // no square root is needed.
                float d = dx * dx + dy * dy;
                if (d < bestD) { bestD = d; best = p; }
            }
            if (best != null) best.LocalReason = "closest to screen centre (no local-player flag found)";
            return best;
        }

        // wizard/player-ish exact names are the strongest hint when "auto" is on
        private static readonly string[] ExactNames =
        {
            "PlayerController", "Player", "PlayerCharacter", "PlayerMovement", "PlayerMotor", "Wizard", "WizardController",
            "PlayerWizard", "LocalPlayer", "Hero", "HeroController", "PlayerBehaviour", "PlayerBehavior", "PlayerEntity", "PlayerUnit"
        };

        private static readonly string[] NegativeTokens =
        {
            "Camera", "UI", "Hud", "HUD", "Menu", "Manager", "Spawner", "Spawn", "Input", "Settings", "Data",
            "Lobby", "Audio", "Sound", "Select", "Preview", "Portrait", "Icon", "Button", "Card", "Panel", "Screen",
            "Indicator", "Arrow", "Marker", "Spell", "Projectile", "Enemy", "Pickup", "Loot", "Name", "Label", "Text",
            "Bar", "Ping", "Emote", "Chat", "Cursor", "Aim", "Visual", "Animation", "Animator", "Shadow", "Effect",
            "Fx", "FX", "Sfx", "Outline", "Collector", "Magnet", "Range", "Trigger"
        };
    }
}
