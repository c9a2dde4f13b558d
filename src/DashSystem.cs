/*
 * Runs the dash mechanic as one shared instance that DashRunner calls each frame. Update polls
 * input, watches for a new run, finds the wizard, tracks its walking, ticks the charge pool, and
 * starts or buffers dashes. LateUpdate then moves the active dash and updates effects and the
 * charge bar. Init runs lazily on the first Update. Damage hooks go in after a configured delay
 * from the first wizard's spawn. Stats, card progress, charges and the active dash are shared
 * state that a new run or a new wizard resets. Each frame method catches its exceptions and logs
 * them throttled, so one failure only skips the rest of that frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SpellBrigadeDash.Controls;
using SpellBrigadeDash.Core;
using SpellBrigadeDash.Discovery;
using SpellBrigadeDash.Fx;
using SpellBrigadeDash.Game;
using SpellBrigadeDash.Motion;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace SpellBrigadeDash
{
    internal sealed class DashSystem
    {
        /// <summary>
        /// Init is deferred to the first Update rather than run here, so config and cards are read
        /// once the game is already ticking.
        /// </summary>
        public static DashSystem Instance { get; } = new DashSystem();
        public PlayerLocator Locator { get; } = new PlayerLocator();
        public SoundPlayer Sound { get; } = new SoundPlayer();

        private readonly DashInput _input = new DashInput();
        private readonly DashProgress _progress = new DashProgress();
        /// <summary>
        /// Starts with a max of zero charges. SyncCharges sets the real max and recharge time every
        /// frame, and a change from a zero max to a positive one refills the pool.
        /// </summary>
        private readonly DashCharges _charges = new DashCharges(0, 2.0f);
        private readonly FxManager _fx = new FxManager();
        private readonly GameFireTrail _gameFire = new GameFireTrail();
        private readonly BlazeDamage _blaze = new BlazeDamage();
        private readonly DashBar _bar = new DashBar();
        private readonly RemoteDashDetector _remote = new RemoteDashDetector();
        private readonly List<RemoteEmitter> _remoteEmitters = new List<RemoteEmitter>();
        /// <summary>
        /// Ids of remote players already passed to DamageHooks.HookFor; HashSet.Add returning false
        /// keeps each id from being hooked twice.
        /// </summary>
        private readonly HashSet<long> _hookedRemotes = new HashSet<long>();
        /// <summary>
        /// Empty until Init builds the catalogue; ApplyCard ignores any id not found here.
        /// </summary>
        private IReadOnlyList<DashCardDef> _cards = Array.Empty<DashCardDef>();
        private DashBaseStats _stats = new DashBaseStats();

        private bool _initialized;
        /// <summary>
        /// Non-null only between StartDash and EndDash, or until the wizard disappears mid-dash.
        /// </summary>
        private ActiveDash _active;
        /// <summary>
        /// Game time until which a press made near the end of a dash still counts; -1 means nothing
        /// is buffered.
        /// </summary>
        private float _bufferedUntil = -1f;
        private bool _hooksInstalled;
        /// <summary>
        /// Last run key seen; a different non-null key from GameRun.Key triggers the new-run reset
        /// in CheckRun.
        /// </summary>
        private string _runKey;
        private float _nextRunCheck;
        /// <summary>
        /// Unscaled time at which the discovery report is due; the check requires a value above
        /// zero, so -1 means not scheduled.
        /// </summary>
        private float _discoveryAt = -1f;
        /// <summary>
        /// Unscaled time from which hooks may be installed; set only by OnNewLocalPlayer while
        /// hooks are not yet in.
        /// </summary>
        private float _hooksAt = -1f;
        private int _remoteDashes;
        private int _localDashes;

        private Color _ghostStart, _ghostEnd, _dustColor, _sparkleStart, _sparkleEnd, _streakColor;

        // Trail spacing factors, times the wizard's visual size: flames 0.22, or 0.42 with the
        // game's own flame; sparkles 0.16.
        private const float FlameSpacingFactor = 0.22f;
        private const float GameFlameSpacingFactor = 0.42f;
        private const float SparkleSpacingFactor = 0.16f;
        /// <summary>
        /// Seconds of dash time between streak pairs. The check is not a loop, so a frame longer
        /// than this still spawns only one pair.
        /// </summary>
        private const float StreakInterval = 0.018f;
        /// <summary>
        /// Scatters sparkles vertically within the wizard's body.
        /// </summary>
        private readonly System.Random _rng = new System.Random();

        // -------------------------------------------------------------- update

        public void Update()
        {
            // Scaled game time drives dash timing and charges, so these stop while paused. Run
            // checks, the locator, hooks and reports use unscaled time and keep running.
            float now = Time.time;
            float dt = Time.deltaTime;
            try
            {
                if (!_initialized) Init();

                // Set before any Grant or Prune call later in this frame.
                Invulnerability.Now = now;

                ModLog.StepOnce("poll", "first frame: reading input");
                _input.Poll();

                if (ModConfig.DebugHotkeys.Value) HandleHotkeys();

                // Runs before the wizard is handled, so a new run's reset of stats, progress and
                // charges applies before this frame's dash input.
                CheckRun(Time.unscaledTime);

                ModLog.StepOnce("locate", "first frame: looking for the wizard");
                Locator.Update(Time.unscaledTime);
                PlayerInfo local = Locator.Local;
                // A destroyed wizard object is treated the same as no wizard.
                if (local != null && local.IsDestroyed) local = null;

                if (local != null)
                {
                    TrackMovement(local, dt);
                }

                // Fires on the first frame at or after _hooksAt that has a live wizard;
                // InstallHooks sets _hooksInstalled, so this happens once.
                if (local != null && !_hooksInstalled && _hooksAt > 0f && Time.unscaledTime >= _hooksAt)
                {
                    InstallHooks(local);
                }

                // Keep the charge pool in sync with the (possibly changed) stats.
                SyncCharges();
                // A positive count is passed to the bar so it can show the refill.
                int newCharges = _charges.Tick(dt);
                if (newCharges > 0)
                {
                    _bar.OnRefilled(_charges, newCharges, now);
                }

                if (local != null)
                {
                    if (_input.DashPressed)
                    {
                        // A fresh press is always routed through OnDashPressed, which either
                        // starts a dash, buffers it during one, or rejects it.
                        OnDashPressed(local, now);
                    }
                    else if (_active == null && _bufferedUntil >= now)
                    {
                        // Cleared before use so the buffered press fires only once. A dash ends in
                        // LateUpdate, so a buffered press normally fires on the next frame's
                        // Update.
                        _bufferedUntil = -1f;
                        OnDashPressed(local, now);
                    }
                }

                UpdateRemotes(now);
                Invulnerability.Prune();
                CardBridge.Update(_cards, _progress, Time.unscaledTime);
                StatPanelRows.Update(_stats, _progress, Time.unscaledTime);
                DamageReference.Tick(Time.unscaledTime);

                // Discovery report, written once it is due after the wizard spawned with
                // discovery enabled.
                if (_discoveryAt > 0f && Time.unscaledTime >= _discoveryAt)
                {
                    // Cleared before writing, so the report is attempted once even if Write
                    // throws.
                    _discoveryAt = -1f;
                    ModLog.Step("discovery report: writing");
                    DiscoveryReport.Write(this, "run started");
                    ModLog.Step("discovery report: done");
                }
            }
            catch (Exception ex)
            {
                // An exception here skips every later step of this Update; repeats are logged at
                // most once per 10 seconds.
                ModLog.ErrorThrottled("DashSystem.Update", ex, Time.unscaledTime, 10.0f);
            }
        }

        public void LateUpdate()
        {
            float now = Time.time;
            float dt = Time.deltaTime;
            try
            {
                // Reuses the wizard found in this frame's Update instead of searching again.
                PlayerInfo local = Locator.Local;
                if (local != null && local.IsDestroyed) local = null;

                if (_active != null)
                {
                    if (local == null)
                    {
                        // Dropped without EndDash, so no landing puff, sparkle burst or speed-line
                        // shutdown runs for a vanished wizard.
                        _active = null;
                    }
                    else
                    {
                        StepDash(local, now, dt);
                    }
                }

                ModLog.StepOnce("fx", "first frame: effects + bar");
                _fx.Update(dt);
                _gameFire.Update(now);
                _blaze.Update(now);

                // The bar is hidden while paused (time scale zero), with no wizard, or when the
                // wizard is dead.
                bool show = local != null && Time.timeScale > 0f && !Locator.IsDead(local);
                _bar.Update(local, _charges, show, now, Time.unscaledDeltaTime);
                ModLog.StepOnce("frame-ok", "first frame completed");
            }
            catch (Exception ex)
            {
                ModLog.ErrorThrottled("DashSystem.LateUpdate", ex, Time.unscaledTime, 10.0f);
            }
        }

        // -------------------------------------------------------------- init

        private void Init()
        {
            ModLog.Step("Init: start");
            // Set first, so if anything below throws, the catch in Update logs it and Init is not
            // retried every frame.
            _initialized = true;
            _stats = ModConfig.BaseStats();
            _cards = DashCards.Build(ModConfig.CardSettings());
            // Each color is parsed from its config string, with a built-in default passed
            // alongside it.
            _ghostStart = FxAssets.ParseColor(ModConfig.AfterimageColor.Value,
                new Color(0.94f, 0.78f, 1.0f, 0.85f));
            _ghostEnd = FxAssets.ParseColor(ModConfig.AfterimageFadeColor.Value,
                new Color(0.42f, 0.17f, 1.0f, 0.0f));
            _dustColor = FxAssets.ParseColor(ModConfig.DustColor.Value,
                new Color(0.89f, 0.84f, 0.95f, 0.94f));
            _sparkleStart = FxAssets.ParseColor(ModConfig.SparkleColor.Value,
                new Color(1.0f, 0.88f, 1.0f, 1.0f));
            _sparkleEnd = FxAssets.ParseColor(ModConfig.SparkleFadeColor.Value,
                new Color(0.61f, 0.36f, 1.0f, 1.0f));
            _streakColor = FxAssets.ParseColor(ModConfig.StreakColor.Value,
                new Color(0.82f, 0.66f, 1.0f, 0.75f));

            // From here on every new local wizard resets dash state and schedules hooks.
            Locator.LocalChanged += OnNewLocalPlayer;
            // Card picks reported by the card bridge go through the same ApplyCard path as the
            // debug hotkeys.
            CardBridge.Picked = ApplyCard;
            ModLog.Step("Init: done");
        }

        private void InstallHooks(PlayerInfo p)
        {
            // Set before the SafeMode check and before any hook call, so installation is attempted
            // once even when skipped or when a hook throws.
            _hooksInstalled = true;
            // SafeMode skips the sound preparation, every hook and the method tracer.
            if (ModConfig.SafeMode.Value)
            {
                ModLog.Info("SafeMode: skipping i-frame hooks and tracing.");
                return;
            }
            if (ModConfig.SoundEnabled.Value)
            {
                ModLog.Step("sound: preparing FMOD event");
                FmodSound.Prepare();
            }
            ModLog.Step("hooks: start");
            // Configured hooks go in first, then the local wizard's, then the card-pick hook and
            // the tracer.
            DamageHooks.HookConfigured();
            DamageHooks.HookFor(p);
            CardBridge.InstallPickHook();
            MethodTracer.Install();
            ModLog.Step("hooks: done");
        }

        private void OnNewLocalPlayer(PlayerInfo p)
        {
            // A new wizard ends any dash and buffered press and drops every trail, flame, remote
            // track and remote emitter tied to the old one.
            _active = null;
            _bufferedUntil = -1f;
            _fx.Clear();
            _gameFire.Clear();
            _blaze.Clear();
            _remote.Clear();
            _remoteEmitters.Clear();
            // Syncs the max first, so RefillAll fills the pool at its current size.
            SyncCharges();
            _charges.RefillAll(); // start with a full pool
            ModLog.Info($"Wizard spawned; dash cards this run: {_progress}.");
            DamageHooks.SetLocal(p);
            if (!_hooksInstalled)
            {
                // The first wizard schedules hook installation; a negative delay is clamped to
                // zero. With a delay of 2, hooks go in 2 seconds after spawn.
                _hooksAt = Time.unscaledTime + Math.Max(0f, ModConfig.HookDelaySeconds.Value);
            }
            else if (!ModConfig.SafeMode.Value)
            {
                // Once hooks exist, each later wizard is hooked immediately unless SafeMode is on.
                DamageHooks.HookFor(p);
            }
            // The report is due 3 seconds after the hook time; with a 2-second delay that is 5
            // seconds after spawn.
            if (ModConfig.DiscoveryEnabled.Value)
            {
                // A few seconds after the hooks go in.
                _discoveryAt = Time.unscaledTime + Math.Max(0f, ModConfig.HookDelaySeconds.Value) + 3.0f;
            }
        }

        /// <summary>Resets run-shaped state (stats, progress, charges) at the start of each run.</summary>
        private void CheckRun(float now)
        {
            // Polls at most every half second of unscaled time. _nextRunCheck starts at zero, so
            // the first call checks at once.
            if (now < _nextRunCheck) return;
            _nextRunCheck = now + 0.5f;
            string key = GameRun.Key();
            // A null key means no run is active. An unchanged key means the same run, so nothing
            // resets.
            if (key == null || key == _runKey) return;
            _runKey = key;

            // Fresh base stats from config replace any bonuses taken during the previous run.
            _stats = ModConfig.BaseStats(); // restart picked-up bonuses against a fresh snapshot
            _active = null;
            _blaze.Clear();
            _progress.Reset();
            // With the debug option on, each run begins with the Dash card already applied.
            if (ModConfig.StartRunWithDash.Value) _progress.Apply(DashCardId.Dash);
            SyncCharges();
            // The pool is refilled after syncing, so a run starts with every charge available.
            _charges.RefillAll();
            ModLog.Info($"New run ({GameRun.Status}). " +
                        $"Dash {(_progress.Unlocked ? "unlocked (Debug.StartRunWithDash)" : "locked until the Dash card is picked")}.");
        }

        private void SyncCharges()
        {
            // The max comes from stats plus the cards taken, and is recomputed on every call.
            int max = DashTuning.MaxCharges(_stats, _progress);
            if (_charges.Max != max)
            {
                // Only growth from zero refills. Picking Dash takes a max of 0 to 1 and makes the
                // first dash usable at once, while a later increase does not refill here.
                bool wasEmpty = _charges.Max == 0 && max > 0;
                _charges.SetMax(max);
                if (wasEmpty) _charges.RefillAll();
            }
            // Written on every call, so recharge-time cards apply from the next tick.
            _charges.RechargeSeconds = DashTuning.RechargeSeconds(_stats, _progress);
        }

        // ------------------------------------------------------------ dash

        private void OnDashPressed(PlayerInfo p, float now)
        {
            // Presses while paused are dropped rather than buffered.
            if (Time.timeScale <= 0f) return; // paused
            if (!_progress.Unlocked) return;  // cards not unlocked yet
            if (Locator.IsDead(p)) return;

            if (_active != null)
            {
                // Already dashing: buffer the press if we'd land soon.
                float timeLeft = _active.Remaining / Math.Max(0.01f, _active.Speed);
                if (timeLeft <= ModConfig.InputBuffer.Value)
                    _bufferedUntil = now + timeLeft + 0.05f;
                // A press during a dash never consumes a charge; it is buffered or dropped.
                return;
            }

            // With no charge available the bar shows an empty-press cue and no dash starts.
            if (!_charges.TryConsume())
            {
                _bar.OnEmptyPress(now);
                return;
            }

            StartDash(p, now);
        }

        private void StartDash(PlayerInfo p, float now)
        {
            ModLog.StepOnce("first-dash", "first dash");
            Vector3 dir = ResolveDirection(p);
            // Speed is distance over duration. Distance 4 and duration 0.2 give 20 units per
            // second. MaxTime of 0.45 s ends a dash that walls keep from finishing.
            float dist = DashTuning.Distance(_stats, _progress);
            float dur = DashTuning.Duration(_stats);
            // Flame spacing is visual size times a factor: size 1.5 gives 0.33 with our flame and
            // 0.63 with the game's. The 0.05 floor keeps both spacings positive so StepDash's
            // placement loops end. NextFlameAt and NextSparkleAt start at zero, so the first step
            // places one of each at the start.
            _active = new ActiveDash
            {
                Dir = dir,
                Remaining = dist,
                Speed = dist / dur,
                MaxTime = dur * 2f + 0.05f,
                FlameSpacing = Math.Max(0.05f, p.VisualSize * (_gameFire.Usable ? GameFlameSpacingFactor : FlameSpacingFactor)),
                FlameRadius = DashTuning.Blazing(_progress) ? _blaze.FlameRadius(p, now) : 0f,
                SparkleSpacing = Math.Max(0.05f, p.VisualSize * SparkleSpacingFactor),
            };
            _localDashes++;

            // The same i-frame length is granted locally and sent to other players.
            float iframes = DashTuning.InvulnerableSeconds(_stats);
            Invulnerability.Grant(p, iframes);
            NetBridge.SendDash(iframes);

            // Ethereal Step's HP cost, as a fraction of max HP.
            float spent = HealthBridge.ApplyCost(p, DashTuning.HealthCostFraction(_stats, _progress));
            if (spent > 0f) ModLog.Debug($"Dash cost {spent:0.#} HP.");

            _bar.OnDash(now);
            if (ModConfig.DustPuff.Value) _fx.SpawnPuff(p, p.Feet, dir, _dustColor, 1.0f);
            if (ModConfig.Afterimages.Value)
                _fx.SpawnAfterimage(p, _ghostStart, _ghostEnd, ModConfig.AfterimageLifetime.Value);
            // The first afterimage was spawned just above, so the next is due one interval into
            // the dash.
            _active.NextGhost = ModConfig.AfterimageInterval.Value;
            Sound.Play(_fx.Root, p.Feet, now);

            // Blazing Dash's extra sound: the configured FMOD event at the wizard's feet.
            if (DashTuning.Blazing(_progress) && ModConfig.SoundEnabled.Value)
                FmodSound.PlayEvent(ModConfig.BlazingFmodEvent.Value, p.Feet);

            // Also play the game's own effects: the teleport burst once per dash, speed lines
            // for the duration.
            GameFx.TeleportBurst(p);
            // Speed lines are turned on here and off in EndDash.
            GameFx.SpeedLines(p, _fx.Root, true);
        }

        private static Vector3 BodyCenter(PlayerInfo p)
        {
            // Offset upward by 45% of visual size, roughly mid-body.
            return p.Feet + (p.Is2D ? new Vector3(0f, p.VisualSize * 0.45f, 0f)
                                    : Vector3.up * (p.VisualSize * 0.45f));
        }

        private static Vector3 RandomInBody(PlayerInfo p, System.Random rng)
        {
            // Height is uniform between 10% and 90% of visual size; size 2 gives 0.2 to 1.8 above
            // the feet.
            float h = p.VisualSize * (0.1f + 0.8f * (float)rng.NextDouble());
            return p.Feet + (p.Is2D ? new Vector3(0f, h, 0f) : Vector3.up * h);
        }

        private void StepDash(PlayerInfo p, float now, float dt)
        {
            ActiveDash d = _active;
            // A zero time step adds no motion and does not advance Elapsed, so a pause does not
            // count toward MaxTime.
            if (dt <= 0f) return;
            d.Elapsed += dt;

            // Goal is clamped to Remaining so the last step stops at the dash length. Moved is
            // what the motor actually covered, which walls can reduce.
            float goal = Math.Min(d.Speed * dt, d.Remaining);
            float moved = goal > 0f ? DashMotor.Move(p, d.Dir, goal) : 0f;
            // Remaining drops by the goal, not by actual movement, so blocked distance is not
            // retried. Travelled follows real movement and spaces the trails.
            d.Remaining -= goal;
            d.Travelled += moved;

            if (ModConfig.Afterimages.Value && d.Elapsed >= d.NextGhost)
            {
                _fx.SpawnAfterimage(p, _ghostStart, _ghostEnd, ModConfig.AfterimageLifetime.Value);
                // The next afterimage is timed from now with a 0.01 s floor, so at most one spawns
                // per frame.
                d.NextGhost = d.Elapsed + Math.Max(0.01f, ModConfig.AfterimageInterval.Value);
            }

            if (ModConfig.SpeedStreaks.Value && d.Elapsed >= d.NextStreak)
            {
                Vector3 center = BodyCenter(p);
                // Two streaks per trigger.
                _fx.SpawnStreak(p, center, d.Dir, _streakColor);
                _fx.SpawnStreak(p, center, d.Dir, _streakColor);
                d.NextStreak = d.Elapsed + StreakInterval;
            }

            // Sparkles at a fixed spacing along the distance travelled, each placed back along
            // the step by its overshoot.
            if (ModConfig.Sparkles.Value)
            {
                // Spacing 0.24 with NextSparkleAt 0.48 and Travelled 1.0 places sparkles 0.52,
                // 0.28 and 0.04 back from the body, then stops at 1.20.
                while (d.Travelled >= d.NextSparkleAt)
                {
                    float overshoot = d.Travelled - d.NextSparkleAt;
                    _fx.SpawnSparkle(p, RandomInBody(p, _rng) - d.Dir * overshoot,
                                     _sparkleStart, _sparkleEnd, 1.0f);
                    d.NextSparkleAt += d.SparkleSpacing;
                }
            }

            if (DashTuning.Blazing(_progress))
            {
                // Flames are placed back along the direction from the current feet by each
                // overshoot, like the sparkles.
                Vector3 feet = p.Feet;
                float life = ModConfig.BlazingTrailSeconds.Value;
                while (d.Travelled >= d.NextFlameAt)
                {
                    float overshoot = d.Travelled - d.NextFlameAt;
                    Vector3 at = feet - d.Dir * overshoot;
                    // The game's own flame if it can be spawned, otherwise ours.
                    if (!_gameFire.TrySpawn(p, at, _fx.Root.transform, life, now, _blaze.SizeMultiplier))
                        _fx.SpawnFlame(p, at, life);
                    // The damage area is registered whichever visual spawned, and it expires with
                    // the flame's lifetime.
                    _blaze.AddFlame(at, d.FlameRadius, now + life);
                    d.NextFlameAt += d.FlameSpacing;
                }
            }

            // Less than 30% of the goal achieved counts as a wall: goal 0.5 with 0.1 moved is
            // under 0.15. The 0.0001 check skips steps with no goal.
            bool hitWall = goal > 0.0001f && moved < goal * 0.3f;
            // Ends on whichever comes first: distance used up, wall hit, or MaxTime reached.
            if (d.Remaining <= 0.0001f || hitWall || d.Elapsed >= d.MaxTime)
            {
                EndDash(p);
            }
        }

        private void EndDash(PlayerInfo p)
        {
            ActiveDash d = _active;
            // Cleared first, so the landing effects below run with the dash already over.
            _active = null;
            GameFx.SpeedLines(p, _fx.Root, false);
            if (ModConfig.DustPuffOnLanding.Value)
                _fx.SpawnPuff(p, p.Feet, d.Dir, _dustColor, 0.6f);
            if (ModConfig.Sparkles.Value)
                _fx.SpawnSparkleBurst(p, BodyCenter(p), _sparkleStart, _sparkleEnd, 8);
        }

        // ----------------------------------------------------- direction

        private Vector3 ResolveDirection(PlayerInfo p)
        {
            Vector2 move = _input.Move;
            // A 0.04 squared magnitude is a 0.2 stick deadzone; weaker input falls through to the
            // last move direction.
            if (move.sqrMagnitude > 0.04f)
            {
                move.Normalize();
                if (p.Is2D)
                {
                    // In 2D the stick maps straight onto the x/y plane.
                    return new Vector3(move.x, move.y, 0f);
                }
                // In 3D the stick is taken relative to the camera, flattened onto the ground;
                // without a main camera, world axes are used.
                Vector3 forward = Vector3.forward;
                Vector3 right = Vector3.right;
                Camera main = Camera.main;
                if (main != null)
                {
                    Transform t = main.transform;
                    forward = t.forward;
                    forward.y = 0f;
                    // When the camera looks straight down its forward has no horizontal part, so
                    // its up vector gives the ground direction instead.
                    if (forward.sqrMagnitude < 0.0001f) { forward = t.up; forward.y = 0f; }
                    forward.Normalize();
                    right = t.right;
                    right.y = 0f;
                    right.Normalize();
                }
                return (forward * move.y + right * move.x).normalized;
            }
            // Without stick input, the last observed walking direction wins.
            if (p.LastMoveDir.sqrMagnitude > 0.01f) return p.LastMoveDir;
            // Fall back on facing.
            if (p.Is2D)
            {
                // A flipped sprite faces left. A negative x scale on the root flips it again, so
                // both together face right.
                float s = p.MainRenderer?.TryCast<SpriteRenderer>() is SpriteRenderer sr && sr.flipX ? -1f : 1f;
                if (p.RootT.lossyScale.x < 0f) s = -s;
                return new Vector3(s, 0f, 0f);
            }
            Vector3 f = p.RootT.forward;
            f.y = 0f;
            // Falls back to world forward when the root faces straight up or down.
            return f.sqrMagnitude > 0.0001f ? f.normalized : Vector3.forward;
        }

        /// <summary>
        /// Tracks the player's last move direction and walking speed from observed movement.
        /// Walking speed is only sampled outside a dash and below half the dash speed.
        /// </summary>
        private void TrackMovement(PlayerInfo p, float dt)
        {
            Vector3 pos = p.RootT.position;
            // Sampled only outside a dash, so dash motion never sets the move direction or walk
            // speed.
            if (p.HasLastPos && dt > 0f && _active == null)
            {
                Vector3 delta = pos - p.LastPos;
                // The height axis is dropped: z in 2D, y in 3D.
                if (p.Is2D) delta.z = 0f; else delta.y = 0f;
                float speed = delta.magnitude / dt;
                // Movement under 0.3 units per second counts as standing still and keeps the
                // previous direction.
                if (speed > 0.3f)
                {
                    p.LastMoveDir = delta.normalized;
                    // Distance 4 over duration 0.2 is a dash speed of 20, so only speeds below 10
                    // count as walking. The recorded max only ever grows.
                    if (speed < _stats.Distance / DashTuning.Duration(_stats) * 0.5f)
                        p.MaxWalkSpeed = Math.Max(p.MaxWalkSpeed, speed);
                }
            }
            // Recorded every frame, even during a dash, so the first delta after a dash covers one
            // frame.
            p.LastPos = pos;
            p.HasLastPos = true;
        }

        // -------------------------------------------------------- remotes

        private void UpdateRemotes(float now)
        {
            bool iframes = ModConfig.RemoteIFrames.Value;
            bool ghosts = ModConfig.RemoteAfterimages.Value;
            // With both options off, remote hooking, detection and emitter cleanup are all
            // skipped.
            if (!iframes && !ghosts) return;

            // Thresholds scale with the base dash speed.
            float speed = _stats.Distance / DashTuning.Duration(_stats);
            // Base speed 20 and a factor of 0.6 make 12 units per second the detection threshold.
            // MaxJump becomes 16 for distance 4.
            _remote.SpeedThreshold = speed * ModConfig.RemoteDashSpeedFactor.Value;
            _remote.MaxJump = _stats.Distance * 4f;

            foreach (PlayerInfo p in Locator.Remotes)
            {
                if (p.IsDestroyed) continue;
                // Remote players are hooked only after the local hooks are in, and each id only
                // once.
                if (_hooksInstalled && _hookedRemotes.Add(p.Id))
                    DamageHooks.HookFor(p); // teammates join the damage hooks lazily

                Vector3 pos = p.RootT.position;
                // Positions are passed to the detector as System.Numerics vectors.
                bool dashing = _remote.Observe(p.Id, new System.Numerics.Vector3(pos.x, pos.y, pos.z), now);
                if (!dashing) continue;
                _remoteDashes++;

                if (iframes)
                    Invulnerability.Grant(p, DashTuning.InvulnerableSeconds(_stats) + 0.1f);
                if (ghosts)
                    _remoteEmitters.Add(new RemoteEmitter(p, now + DashTuning.Duration(_stats)));
            }

            // Iterates backward so RemoveAt does not shift entries that are still to be visited.
            for (int i = _remoteEmitters.Count - 1; i >= 0; i--)
            {
                RemoteEmitter e = _remoteEmitters[i];
                if (e.Player.IsDestroyed || now > e.Until) { _remoteEmitters.RemoveAt(i); continue; }
                // Next starts at zero, so a new emitter spawns its first afterimage at once.
                if (now < e.Next) continue;
                _fx.SpawnAfterimage(e.Player, _ghostStart, _ghostEnd, ModConfig.AfterimageLifetime.Value);
                e.Next = now + Math.Max(0.02f, ModConfig.AfterimageInterval.Value);
            }

            _remote.Prune(now, 5f);
        }

        // --------------------------------------------------- debug tools

        private void HandleHotkeys()
        {
            if (_input.DebugPressed(DebugKey.Report))
            {
                ModLog.Step("discovery report (hotkey): writing");
                DiscoveryReport.Write(this, "hotkey");
                ModLog.Step("discovery report (hotkey): done");
            }
            if (_input.DebugPressed(DebugKey.ToggleDash))
            {
                // Toggles the base card: locks it if unlocked, otherwise applies it.
                if (_progress.Unlocked) _progress.Lock();
                else _progress.Apply(DashCardId.Dash);
                ModLog.Info($"[debug] Dash {(_progress.Unlocked ? "unlocked" : "locked")}.");
            }
            // Upgrade hotkeys go through ApplyCard, with the same limits as real picks.
            if (_input.DebugPressed(DebugKey.ExtraCharge)) ApplyCard(DashCardId.ExtraCharge);
            if (_input.DebugPressed(DebugKey.QuickRecovery)) ApplyCard(DashCardId.QuickRecovery);
            if (_input.DebugPressed(DebugKey.LongStride)) ApplyCard(DashCardId.LongStride);
            if (_input.DebugPressed(DebugKey.BlazingDash)) ApplyCard(DashCardId.BlazingDash);
            if (_input.DebugPressed(DebugKey.EtherealStep)) ApplyCard(DashCardId.EtherealStep);
        }

        public void ApplyCard(DashCardId id)
        {
            // Ids missing from the catalogue are ignored.
            DashCardDef def = _cards.FirstOrDefault(c => c.Id == id);
            if (def == null) return;
            if (id != DashCardId.Dash && !_progress.Unlocked)
            {
                // Dash is applied even if the requested upgrade is then refused at its limit.
                _progress.Apply(DashCardId.Dash); // upgrade cards imply the base card
            }
            // A card already at its max stacks is logged and not applied.
            if (!DashCards.IsAvailable(def, _progress))
            {
                ModLog.Info($"[cards] {def.Title} is at its limit ({_progress.Stacks(id)}/{def.MaxStacks}).");
                return;
            }
            _progress.Apply(id);
            // Syncs at once, so charge and recharge cards take effect before the next frame.
            SyncCharges();
            ModLog.Info($"[cards] {def.Title} ({def.Rarity}) applied. Run upgrades: {_progress}. " +
                        $"Charges {_charges.Max}, recharge {_charges.RechargeSeconds:0.00}s, " +
                        $"distance {DashTuning.Distance(_stats, _progress):0.00}.");
        }

        /// <summary>
        /// Writes one status line per subsystem, then the card catalogue with each card's taken and
        /// offerable state.
        /// </summary>
        public void AppendStatus(StringBuilder sb)
        {
            sb.AppendLine($"Input backend: {_input.BackendName}");
            sb.AppendLine($"Run upgrades: {_progress}   unlocked: {_progress.Unlocked}");
            sb.AppendLine($"Charges: {_charges.Full}/{_charges.Max}  " +
                          $"progress {_charges.Progress:0.00}  recharge {_charges.RechargeSeconds:0.00}s");
            sb.AppendLine($"Dash: distance {DashTuning.Distance(_stats, _progress):0.00}  " +
                          $"duration {DashTuning.Duration(_stats):0.000}s  " +
                          $"i-frames {DashTuning.InvulnerableSeconds(_stats):0.000}s");
            sb.AppendLine($"Dashes this session: yours {_localDashes}, " +
                          $"other players' detected {_remoteDashes}");
            sb.AppendLine($"Run: {GameRun.Status}");
            sb.AppendLine($"Card bridge: {CardBridge.Status}");
            sb.AppendLine($"Stats panel rows: {StatPanelRows.Status}");
            // Multi-line log entries are indented on every line.
            foreach (string line in CardBridge.Log) sb.AppendLine("  " + line.Replace("\n", "\n  "));
            sb.AppendLine("Card catalogue:");
            foreach (DashCardDef c in _cards)
            {
                sb.AppendLine($"  {c.Title,-16} {c.Rarity,-10} max {c.MaxStacks}  " +
                              $"taken {_progress.Stacks(c.Id)}  offerable now: {DashCards.IsAvailable(c, _progress)}");
            }
            sb.AppendLine($"Dash sound: {Sound.Status}");
            sb.AppendLine($"Game effects: {GameFx.Status}");
            sb.AppendLine($"Blazing Dash trail: {_gameFire.Status}");
            sb.AppendLine($"Blazing Dash damage: {_blaze.Status}");
            sb.AppendLine($"Wall checks: {DashMotor.Describe()}");
            sb.AppendLine($"Dash HP cost: {DashTuning.HealthCostFraction(_stats, _progress) * 100f:0.#}% of max HP; health: {HealthBridge.Status}");
        }

        // ---------------------------------------------------------------

        private sealed class ActiveDash
        {
            public Vector3 Dir;
            /// <summary>
            /// Distance still to cover; reduced by the goal each step, not by actual movement.
            /// </summary>
            public float Remaining;
            public float Speed;
            /// <summary>
            /// Dash time so far, in scaled seconds, compared against MaxTime, NextGhost and
            /// NextStreak.
            /// </summary>
            public float Elapsed;
            public float MaxTime;
            public float NextGhost;
            /// <summary>
            /// Actual distance moved; flame and sparkle placement follow this value.
            /// </summary>
            public float Travelled;
            /// <summary>
            /// Travelled distance at which the next flame is due; starts at zero.
            /// </summary>
            public float NextFlameAt;
            public float FlameSpacing;
            public float NextSparkleAt;
            public float SparkleSpacing;
            public float FlameRadius;
            public float NextStreak;
        }

        private sealed class RemoteEmitter
        {
            public RemoteEmitter(PlayerInfo player, float until)
            {
                Player = player;
                Until = until;
            }

            public PlayerInfo Player { get; }
            public float Until { get; }
            /// <summary>
            /// Defaults to zero, so the first afterimage is due immediately.
            /// </summary>
            public float Next { get; set; }
        }
    }
}
