/*
 * Builds a plain-text diagnostic report about the running game and the dash mod, and writes it to
 * one file under the BepInEx root. Write is the only entry point: it fills a single StringBuilder
 * section by section, wrapping each section in Safe so that one failing probe adds an error line
 * and the rest still run. The sections read state kept elsewhere, such as the player locator,
 * damage hooks, method tracer, sound and health bridges, and scan loaded game types by name
 * patterns with reflection. The text is cut to MaxChars and then overwrites the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using SpellBrigadeDash.Game;
using SpellBrigadeDash.Fx;
using SpellBrigadeDash.Motion;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace SpellBrigadeDash.Discovery
{
    /// <summary>
    /// Stateless helper; the only stored data are the size limit and the compiled name-matching
    /// regexes.
    /// </summary>
    internal static class DiscoveryReport
    {
        /// <summary>
        /// Cap on report length in characters, applied once at the end of Write; anything past it
        /// is dropped and a truncation marker is appended.
        /// </summary>
        private const int MaxChars = 2500000;

        /// <summary>
        /// Fixed file name, so each report replaces the previous one.
        /// </summary>
        public static string Path => System.IO.Path.Combine(BepInEx.Paths.BepInExRootPath, "SpellBrigadeDash-discovery.txt");

        /// <summary>
        /// Runs every section in a fixed order; sections 5 and 6 need a live local wizard, and
        /// several later sections add wizard-specific lines only when it exists.
        /// </summary>
        public static void Write(DashSystem sys, string reason)
        {
            // Starts with room for 256K characters, since the member and type dumps are large.
            var sb = new StringBuilder(256 * 1024);
            sb.AppendLine($"{Plugin.Name} {Plugin.Version} discovery report");
            sb.AppendLine($"Written: {DateTime.Now:yyyy-MM-dd HH:mm:ss}  (reason: {reason})");

            // Prints a title between two 100-character '=' rules, so the sections are easy to find
            // in the file.
            void Section(string title) { sb.AppendLine(); sb.AppendLine(new string('=', 100)); sb.AppendLine("== " + title); sb.AppendLine(new string('=', 100)); }
            // Catches any exception from one section and logs its type and message inline as a
            // "!!" line, so one failing probe never stops the report.
            void Safe(string what, Action a) { try { a(); } catch (Exception ex) { sb.AppendLine($"  !! {what} failed: {ex.GetType().Name}: {ex.Message}"); } }

            Safe("app info", () => { sb.AppendLine($"Game: {Application.productName} {Application.version}   Unity {Application.unityVersion}"); sb.AppendLine($"Scene: {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}   Screen: {Screen.width}x{Screen.height}   timeScale: {Time.timeScale}"); });

            Section("1. Mod status");
            Safe("status", () => sys.AppendStatus(sb));

            Section("2. Libraries");
            Safe("libraries", () =>
            {
                // Sorted short assembly names, shared by the Flag checks below and the full list;
                // a null name becomes "".
                var asms = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name ?? "").OrderBy(n => n).ToList();
                var net = NetBridge.DetectLibraries();
                sb.AppendLine($"Networking: {(net.Count == 0 ? "none recognised" : string.Join(", ", net))}");
                sb.AppendLine($"Audio middleware: {Flag(asms, "FMODUnity", "FMOD")} {Flag(asms, "AkSoundEngine", "Wwise")} {Flag(asms, "MasterAudio", "MasterAudio")}");
                sb.AppendLine($"Input: {Flag(asms, "Unity.InputSystem", "Unity.InputSystem")} {Flag(asms, "Rewired_Core", "Rewired")} {Flag(asms, "InControl", "InControl")}");
                sb.AppendLine($"Rendering: {Flag(asms, "Unity.RenderPipelines.Universal.Runtime", "URP")} {Flag(asms, "Unity.RenderPipelines.HighDefinition.Runtime", "HDRP")}");
                sb.AppendLine("Loaded assemblies:");
                foreach (var n in asms) sb.AppendLine("  " + n);
            });

            Section("3. API self-test");
            Safe("self-test", () => SelfTest(sb, sys.Locator.Local));

            Section("4. Player candidates");
            Safe("candidates", () =>
            {
                sb.AppendLine("Search: " + sys.Locator.LastSearchSummary);
                foreach (var c in sys.Locator.LastCandidates) sb.AppendLine("  " + c);
            });

            var local = sys.Locator.Local;
            Section("5. Your wizard");
            // With no live wizard, the member dump and its section header are skipped entirely,
            // not just left empty.
            if (local == null || local.IsDestroyed)
            {
                sb.AppendLine("(no local wizard found - start a run, then press the report hotkey)");
            }
            else
            {
                Safe("wizard", () => DescribePlayer(sb, local));
                Safe("remote", () => { foreach (var r in sys.Locator.Remotes) if (!r.IsDestroyed) sb.AppendLine($"Other player: {PathOf(r.Root)} ({r.LocalReason})"); });
                Section("6. Your wizard's game components (members)");
                Safe("members", () => DescribeMembers(sb, local));
            }

            Section("7. Damage hooks (i-frames)");
            Safe("damage", () =>
            {
                sb.AppendLine($"Hits cancelled by i-frames so far: {Invulnerability.BlockedHits}");
                sb.AppendLine("Installed:");
                foreach (var n in DamageHooks.PatchedNames) sb.AppendLine("  + " + n);
                sb.AppendLine("Skipped/failed:");
                foreach (var n in DamageHooks.FailedNames) sb.AppendLine("  - " + n);
                sb.AppendLine("Calls on your wizard:");
                foreach (var kv in DamageHooks.CallsOnLocal) sb.AppendLine($"  {kv.Key}: {kv.Value}");
                sb.AppendLine("All damage-like methods in game code:");
                int listed = 0;
                // Scans every game type by full name and prints methods whose names the damage
                // hooks would treat as damage-like, at most 400 lines in all.
                foreach (var t in Il2CppNames.GameTypes().OrderBy(t => t.FullName))
                {
                    // The inner break below only leaves the method loop; this check then stops the
                    // outer type loop too.
                    if (listed >= 400) break;
                    foreach (var m in SafeMethods(t))
                        if (DamageHooks.IsDamageLikeName(m.Name) && !m.IsSpecialName)
                        {
                            sb.AppendLine("  " + MethodTracer.Label(m) + " : " + MethodTracer.Pretty(m.ReturnType) + (m.IsStatic ? "  [static]" : ""));
                            if (++listed >= 400) break;
                        }
                }
            });

            // Upgrades
            Section("8. Upgrade / level-up system candidates");
            Safe("upgrades", () => DescribeUpgradeTypes(sb));

            Section("9. Method trace (level up during a run, then press the report hotkey)");
            Safe("trace", () =>
            {
                sb.AppendLine($"Traced {MethodTracer.Traced.Count} method(s). Calls so far:");
                // Most-called methods first; counts are right-aligned in six columns.
                foreach (var kv in MethodTracer.Calls.OrderByDescending(k => k.Value)) sb.AppendLine($"  {kv.Value,6}x  {kv.Key}");
                sb.AppendLine("Traced methods:");
                foreach (var t in MethodTracer.Traced) sb.AppendLine("  " + t);
                if (MethodTracer.Skipped.Count > 0)
                {
                    sb.AppendLine($"Skipped because they crashed the game in an earlier session ({MethodTracer.SkipFilePath}):");
                    foreach (var t in MethodTracer.Skipped) sb.AppendLine("  " + t);
                }
                if (MethodTracer.Failed.Count > 0)
                {
                    sb.AppendLine("Could not trace:");
                    foreach (var t in MethodTracer.Failed) sb.AppendLine("  " + t);
                }
            });

            Section("10. Input bindings (game's InputActionAssets)");
            Safe("input", () => sb.AppendLine(InputAssetsJson()));

            Section("11. Audio");
            Safe("audio", () =>
            {
                sb.AppendLine("Dash sound: " + sys.Sound.Status);
                sb.AppendLine("Mixer groups: " + string.Join(", ", SoundPlayer.AllMixerGroups()));
                var clips = SoundPlayer.AllClipNames();
                sb.AppendLine($"Loaded AudioClips ({clips.Count}):");
                foreach (var c in clips.Take(800)) sb.AppendLine("  " + c);
            });

            Section("12. Physics layers");
            Safe("layers", () =>
            {
                // Lists only the layers of the 32 that have a name.
                for (int i = 0; i < 32; i++) { var nm = LayerMask.LayerToName(i); if (!string.IsNullOrEmpty(nm)) sb.AppendLine($"  {i,2}: {nm}"); }
                if (local != null && !local.IsDestroyed)
                {
                    int mask = DashMotor.BlockingMask(local);
                    // Expands the bit mask into "index:name" pairs; for example mask 9 (bits 0 and
                    // 3) prints layers 0 and 3.
                    sb.AppendLine($"Dash collides with: {string.Join(", ", Enumerable.Range(0, 32).Where(i => (mask & (1 << i)) != 0).Select(i => $"{i}:{LayerMask.LayerToName(i)}"))}");
                }
            });

            Section("13. Camera");
            Safe("camera", () =>
            {
                var cam = Camera.main;
                if (cam == null) { sb.AppendLine("Camera.main = null"); return; }
                var t = cam.transform;
                sb.AppendLine($"{PathOf(cam.gameObject)} ortho={cam.orthographic} size={cam.orthographicSize} fov={cam.fieldOfView}");
                sb.AppendLine($"pos={t.position} euler={t.eulerAngles} forward={t.forward}");
                // Camera position minus wizard position, in world units.
                if (local != null && !local.IsDestroyed) sb.AppendLine($"offset to wizard: {t.position - local.RootT.position}");
            });

            Section("14. ScriptableObjects in memory (by class)");
            Safe("scriptables", () =>
            {
                // Groups ScriptableObjects by full class name, leaving out Unity and TextMeshPro
                // classes, largest groups first, up to 200 groups with at most 12 instance names
                // each.
                foreach (var g in Resources.FindObjectsOfTypeAll<ScriptableObject>()
                             .Where(o => o != null).Select(o => (Il2CppNames.FullName(o), o.name))
                             .Where(x => !x.Item1.StartsWith("UnityEngine", StringComparison.Ordinal) && !x.Item1.StartsWith("TMPro", StringComparison.Ordinal))
                             .GroupBy(x => x.Item1).OrderByDescending(g => g.Count()).Take(200))
                    sb.AppendLine($"  {g.Key} x{g.Count()}: {string.Join(", ", g.Select(x => x.Item2).Take(12))}");
            });

            Section("15. Game UI bars (to match the dash bar's style)");
            Safe("ui bars", () => DescribeUiBars(sb));

            Section("16. Health on your wizard (for the dash's HP cost)");
            Safe("health", () =>
            {
                sb.AppendLine("In use: " + HealthBridge.Status);
                if (local != null && !local.IsDestroyed)
                    foreach (var line in HealthBridge.DescribeCandidates(local)) sb.AppendLine("  " + line);
            });

            Section("17. FMOD sound events (pick one for Sound.FmodEvent)");
            Safe("fmod", () =>
            {
                sb.AppendLine("Dash sound: " + sys.Sound.Status);
                var events = FmodSound.ListEvents();
                sb.AppendLine($"{events.Count} event(s) in the loaded banks:");
                foreach (var e in events.Take(3000)) sb.AppendLine("  " + e);
            });

            Section("18. Level-up shop (for wiring the dash cards)");
            Safe("store", () => DescribeStore(sb));

            Section("19. The game's damage numbers (to balance Blazing Dash's fire)");
            Safe("damage reference", () => DamageReference.Describe(sb));

            // Cuts at exactly MaxChars characters before writing; shorter reports are written
            // whole.
            var text = sb.Length > MaxChars ? sb.ToString(0, MaxChars) + "\n...(truncated)" : sb.ToString();
            File.WriteAllText(Path, text);
            ModLog.Info($"Discovery report written to {Path} ({text.Length / 1024} KB).");
        }

        /// <summary>
        /// Unanchored and case-insensitive, so any type name that contains one of these words
        /// matches, e.g. "PlayerLevel".
        /// </summary>
        private static readonly Regex UpgradeTypeRx = new Regex("(level|upgrade|perk|reward|offer|choice|card|shop|rarity|boon|blessing|augment|talent|draft|relic|infusion|experience|xp)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        /// <summary>
        /// Anchored, so a whole enum value name must be one of these words; "Rare" matches but
        /// "RareDrop" does not.
        /// </summary>
        private static readonly Regex RarityValueRx = new Regex("^(common|uncommon|rare|epic|legendary|mythic|mythical|unique|exotic)$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// Counts an assembly as present when its name equals the given one, with or without an
        /// "Il2Cpp" prefix, ignoring case; e.g. "Il2CppFMODUnity" sets the FMOD flag.
        /// </summary>
        private static string Flag(List<string> names, string asm, string label)
            => names.Any(n => n.Equals(asm, StringComparison.OrdinalIgnoreCase) || n.Equals("Il2Cpp" + asm, StringComparison.OrdinalIgnoreCase)) ? $"[{label}: yes]" : $"[{label}: no]";

        // ---- API self-test --------------------------------------------------------------------

        private static void SelfTest(StringBuilder sb, PlayerInfo p)
        {
            // Runs one probe and prints "OK" with its result or "FAIL" with the exception, so each
            // check is reported on its own.
            void R(string what, Func<string> f) { try { sb.AppendLine($"  OK   {what}: {f()}"); } catch (Exception ex) { sb.AppendLine($"  FAIL {what}: {ex.GetType().Name}: {ex.Message}"); } }

            // A missing shader still prints OK, with the text "null" as the result.
            R("Shader.Find(Sprites/Default)", () => Shader.Find("Sprites/Default")?.name ?? "null");
            R("Shader.Find(UI/Default)", () => Shader.Find("UI/Default")?.name ?? "null");
            R("Shader.Find(GUI/Text Shader)", () => Shader.Find("GUI/Text Shader")?.name ?? "null");
            // Reading the shared texture makes it get created, which exercises texture and sprite
            // creation.
            R("Texture2D + Sprite.Create", () => { var t = FxAssets.SoftCircle; return t.name; });
            R("Physics2D.GetLayerCollisionMask", () => Physics2D.GetLayerCollisionMask(0).ToString());
            // Casts far from any likely geometry over a tiny distance on all layers (~0); the hit
            // count only shows that the call works through the interop layer.
            R("Physics2D.CircleCastAll", () => Physics2D.CircleCastAll(new Vector2(99999, 99999), 0.1f, Vector2.right, 0.01f, ~0).Length.ToString());
            R("Physics.GetIgnoreLayerCollision", () => Physics.GetIgnoreLayerCollision(0, 0).ToString());
            R("Physics.SphereCastAll", () => Physics.SphereCastAll(new Vector3(99999, 99999, 99999), 0.1f, Vector3.right, 0.01f, ~0, QueryTriggerInteraction.Ignore).Length.ToString());
            R("Physics.SphereCast", () => Physics.SphereCast(new Vector3(99999, 99999, 99999), 0.1f, Vector3.right, out _, 0.01f, ~0, QueryTriggerInteraction.Ignore).ToString());
            R("Physics.Raycast", () => Physics.Raycast(new Vector3(99999, 99999, 99999), Vector3.right, out _, 0.01f, ~0, QueryTriggerInteraction.Ignore).ToString());
            R("LayerMask.NameToLayer(Obstacles)", () => LayerMask.NameToLayer("Obstacles").ToString());
            if (p != null && !p.IsDestroyed)
            {
                // Searches within 2 units on all NavMesh areas.
                R("NavMesh.SamplePosition at wizard", () => UnityEngine.AI.NavMesh.SamplePosition(p.RootT.position, out var h, 2f, UnityEngine.AI.NavMesh.AllAreas) ? $"on NavMesh at {h.position}" : "not on NavMesh");
                // Computes the wizard's blocking mask on first use and stores it in CachedMask, so
                // later calls reuse it; the wall probe reaches 10 units ahead.
                R("wall distance ahead (obstacles)", () => DashMotor.ObstacleDistance(p, p.RootT.position, p.RootT.forward, 10f, p.CachedMask ?? (p.CachedMask = DashMotor.BlockingMask(p)).Value).ToString("0.00"));
                // Probes up to 50 units along the wizard's facing for the edge of the NavMesh.
                R("map-edge distance ahead (NavMesh)", () => DashMotor.NavMeshDistance(p.RootT.position, p.RootT.forward, 50f).ToString("0.00"));
                R("wall checks in use", () => DashMotor.Describe());
            }
            R("FMOD RuntimeManager", () => FmodSound.Available ? "found" : "not found");
            R("Camera.main", () => Camera.main?.name ?? "null");
            R("Time.timeScale", () => Time.timeScale.ToString());
            if (p != null && !p.IsDestroyed)
            {
                R("wizard SpriteRenderers", () => p.Root.GetComponentsInChildren<SpriteRenderer>(false).Length.ToString());
                R("wizard SkinnedMeshRenderers", () => p.Root.GetComponentsInChildren<SkinnedMeshRenderer>(false).Length.ToString());
                R("wizard MeshRenderers", () => p.Root.GetComponentsInChildren<MeshRenderer>(false).Length.ToString());
            }
        }

        // ---- player / members -----------------------------------------------------------------

        private static void DescribePlayer(StringBuilder sb, PlayerInfo p)
        {
            sb.AppendLine($"Identified by: {p.ComponentName}   ({p.LocalReason})");
            sb.AppendLine($"Anchor: {PathOf(p.Anchor)}");
            sb.AppendLine($"Movement root: {PathOf(p.Root)}  layer {p.Root.layer} ({LayerMask.LayerToName(p.Root.layer)})");
            sb.AppendLine($"Mode: {p.Mode}  radius {p.Radius:0.000}  visual size {p.VisualSize:0.00}  main renderer: {(p.MainRenderer != null ? Il2CppNames.FullName(p.MainRenderer) + " on " + p.MainRenderer.gameObject.name : "none")}");
            sb.AppendLine($"Position {p.RootT.position}  rotation {p.RootT.eulerAngles}  lossyScale {p.RootT.lossyScale}");
            // Dash speed is Distance / Duration, with the duration floored at 0.01 to avoid
            // dividing by zero; e.g. 5 units over 0.25 s prints 20.0.
            sb.AppendLine($"Max observed walking speed: {p.MaxWalkSpeed:0.00} units/s  (dash speed now: {ModConfig.Distance.Value / Math.Max(0.01f, ModConfig.Duration.Value):0.0})");

            sb.AppendLine("Hierarchy (components per object):");
            // The one-element array is a shared counter, so the budget limits the whole tree walk
            // rather than each branch.
            DumpHierarchy(sb, p.Root.transform, 1, new int[] { 0 });
            if (p.Root.transform.parent != null)
            {
                sb.AppendLine("Parents:");
                for (var t = p.Root.transform.parent; t != null; t = t.parent)
                    sb.AppendLine($"  {t.gameObject.name}: {string.Join(", ", ComponentView.Of(t.gameObject).Select(v => v.ShortName))}");
            }
        }

        /// <summary>
        /// Depth-first dump, two spaces of indent per level, with active state and components for
        /// each object.
        /// </summary>
        private static void DumpHierarchy(StringBuilder sb, Transform t, int depth, int[] budget)
        {
            // The counter is incremented before the depth test, so nodes deeper than 8 still use
            // budget; about 251 objects are printed at most.
            if (budget[0]++ > 250 || depth > 8) return;
            var comps = ComponentView.Of(t.gameObject).Select(v => v.ShortName);
            sb.AppendLine($"{new string(' ', depth * 2)}{t.gameObject.name} [{(t.gameObject.activeSelf ? "on" : "off")}]: {string.Join(", ", comps)}");
            for (int i = 0; i < t.childCount; i++) DumpHierarchy(sb, t.GetChild(i), depth + 1, budget);
        }

        /// <summary>
        /// Collects the game-defined component types on the wizard and its children (inactive ones
        /// included), plus the locator's views, then prints each type with its game base classes.
        /// </summary>
        private static void DescribeMembers(StringBuilder sb, PlayerInfo p)
        {
            var types = new HashSet<Type>();
            foreach (var b in p.Root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (b == null) continue;
                var t = Il2CppNames.FindInteropType(Il2CppNames.FullName(b));
                if (t != null && Il2CppNames.IsGameType(t)) types.Add(t);
                // Stops collecting from components after 61 types; types from the views below are
                // still added.
                if (types.Count > 60) break;
            }
            foreach (var v in p.Views) if (v.InteropType != null && Il2CppNames.IsGameType(v.InteropType)) types.Add(v.InteropType);

            foreach (var t in types.OrderBy(t => t.FullName))
                foreach (var bt in Reflect.SelfAndGameBases(t))
                    DescribeType(sb, bt);
        }

        /// <summary>
        /// Prints the class header, then its properties and methods declared on that type alone;
        /// inherited members appear under their base class through SelfAndGameBases.
        /// </summary>
        private static void DescribeType(StringBuilder sb, Type t)
        {
            sb.AppendLine();
            sb.AppendLine($"class {t.FullName} : {t.BaseType?.FullName}   [{t.Assembly.GetName().Name}]");
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly).OrderBy(x => x.Name))
            {
                // Names starting with "Native" are skipped.
                if (p.Name.StartsWith("Native", StringComparison.Ordinal)) continue;
                sb.AppendLine($"    {MethodTracer.Pretty(p.PropertyType)} {p.Name}");
            }
            foreach (var m in SafeMethods(t).OrderBy(x => x.Name))
            {
                // Skips property and event accessors and other special-name methods, names
                // starting with "Native", and names with '<'.
                if (m.IsSpecialName || m.Name.StartsWith("Native", StringComparison.Ordinal) || m.Name.Contains('<')) continue;
                sb.AppendLine($"    {(m.IsStatic ? "static " : "")}{MethodTracer.Pretty(m.ReturnType)} {m.Name}({string.Join(", ", m.GetParameters().Select(x => MethodTracer.Pretty(x.ParameterType) + " " + x.Name))})");
            }
        }

        // ---- store / upgrade system ----------------------------------------------------------

        private static readonly Regex StoreTypeRx = new Regex("(Store|Improvement|PartyLevel|LevelUp|Rarity|StatType|Reroll|UpgradeManager|UpgradeBuyer|Offer|Shop)", RegexOptions.CultureInvariant);
        /// <summary>
        /// Case-insensitive substring match against a UI image's object name or sprite name.
        /// </summary>
        private static readonly Regex UiBarRx = new Regex("(bar|hp|health|xp|exp|fill|mana|shield|progress|slider|level|stamina|energy)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// Lists enums and then classes whose names match StoreTypeRx, which is case-sensitive,
        /// unlike the other name patterns.
        /// </summary>
        private static void DescribeStore(StringBuilder sb)
        {
            var types = Il2CppNames.GameTypes().Where(t => !t.Name.Contains('<') && StoreTypeRx.IsMatch(t.Name)).OrderBy(t => t.FullName).ToList();
            sb.AppendLine("Enums:");
            foreach (var e in types.Where(t => t.IsEnum))
                try { sb.AppendLine($"  enum {e.FullName} = {{ {string.Join(", ", Enum.GetNames(e))} }}"); } catch { }
            // StatType is looked up directly by name and printed whenever it resolves to an enum.
            var stat = Il2CppNames.FindInteropType("StatType");
            if (stat != null && stat.IsEnum) sb.AppendLine($"  enum StatType = {{ {string.Join(", ", Enum.GetNames(stat))} }}");
            sb.AppendLine();
            sb.AppendLine("Classes:");
            int n = 0;
            foreach (var t in types.Where(t => !t.IsEnum))
            {
                DescribeType(sb, t);
                // At most 150 classes get full member lists.
                if (++n >= 150) break;
            }
        }

        /// <summary>
        /// Prints enums that look like rarity or tier lists, then game classes whose names match
        /// UpgradeTypeRx.
        /// </summary>
        private static void DescribeUpgradeTypes(StringBuilder sb)
        {
            var gameTypes = Il2CppNames.GameTypes().Where(t => !t.Name.Contains('<')).OrderBy(t => t.FullName).ToList();
            sb.AppendLine("Enums that look like rarities:");
            foreach (var e in gameTypes.Where(t => t.IsEnum))
            {
                string[] names;
                // An enum whose names cannot be read is skipped.
                try { names = Enum.GetNames(e); } catch { continue; }
                if (names.Any(v => RarityValueRx.IsMatch(v)) || e.Name.Contains("Rarity", StringComparison.OrdinalIgnoreCase) ||
                    e.Name.Contains("Tier", StringComparison.OrdinalIgnoreCase))
                    sb.AppendLine($"  enum {e.FullName} = {{ {string.Join(", ", names)} }}");
            }

            sb.AppendLine();
            sb.AppendLine("Classes whose name suggests upgrades / level-ups (full member lists):");
            int n = 0;
            foreach (var t in gameTypes.Where(t => !t.IsEnum && UpgradeTypeRx.IsMatch(t.Name)))
            {
                // n counts before the test, so the first 60 matches get full member lists and
                // later ones a one-line header; the loop ends after the 401st match.
                if (n++ >= 60) sb.AppendLine($"  class {t.FullName} : {t.BaseType?.Name}");
                else DescribeType(sb, t);
                if (n > 400) break;
            }
        }

        /// <summary>
        /// Finds Images whose object or sprite name looks bar-like and prints path, sprite,
        /// nine-slice border, image type, rect size and colour, up to 80 entries.
        /// </summary>
        private static void DescribeUiBars(StringBuilder sb)
        {
            int count = 0;
            foreach (var comp in UnityFind.All(typeof(Image)))
            {
                // Skips entries that do not cast to Image.
                var img = comp.TryCast<Image>();
                if (img == null) continue;
                var sprite = img.sprite;
                var spriteName = sprite != null ? sprite.name : "(none)";
                if (!UiBarRx.IsMatch(img.gameObject.name) && !UiBarRx.IsMatch(spriteName)) continue;
                var rt = img.GetComponent<RectTransform>();
                var size = rt != null ? $"{rt.rect.width:0}x{rt.rect.height:0}" : "?";
                // Sprite border order is left/bottom/right/top, in pixels.
                var border = sprite != null ? $"border {sprite.border.x:0}/{sprite.border.y:0}/{sprite.border.z:0}/{sprite.border.w:0}" : "";
                var col = img.color;
                sb.AppendLine($"  {PathOf(img.gameObject)}");
                sb.AppendLine($"      sprite '{spriteName}' {border}  type {img.type}  size {size}  colour #{ToHex(col)}");
                if (++count >= 80) break;
            }
            if (count == 0) sb.AppendLine("  (no bar-like UI images found right now; press the report hotkey during a run)");
            sb.AppendLine("Tip: put one of the sprite names above into Bar.GameSpriteName in the config to draw the dash bar with it.");
        }

        /// <summary>
        /// RRGGBBAA, each channel scaled to 0–255 and truncated; e.g. 0.5 becomes 127, shown as 7F.
        /// </summary>
        private static string ToHex(Color c) => $"{(int)(c.r * 255):X2}{(int)(c.g * 255):X2}{(int)(c.b * 255):X2}{(int)(c.a * 255):X2}";

        /// <summary>
        /// Methods declared on the type only; if reflection throws, an empty array is returned so
        /// callers can still enumerate.
        /// </summary>
        private static IEnumerable<MethodInfo> SafeMethods(Type t)
        { try { return t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly); } catch { return Array.Empty<MethodInfo>(); } }

        /// <summary>
        /// Walks from the object up to the scene root and joins the names top-down, e.g.
        /// "Canvas/HUD/HpBar".
        /// </summary>
        public static string PathOf(GameObject go)
        {
            var parts = new List<string>();
            for (var t = go.transform; t != null; t = t.parent) parts.Add(t.gameObject.name);
            parts.Reverse();
            return string.Join("/", parts);
        }

        /// <summary>
        /// Kept out of line so that if the Input System assembly cannot be loaded, the failure
        /// happens when the method below is called, inside this try, and not when this method is
        /// compiled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string InputAssetsJson()
        {
            try { return InputAssetsJsonImpl(); }
            catch (Exception ex) { return $"(Input System not available: {ex.Message})"; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string InputAssetsJsonImpl()
        {
            var sb = new StringBuilder();
            foreach (var a in Resources.FindObjectsOfTypeAll<UnityEngine.InputSystem.InputActionAsset>())
            {
                if (a == null) continue;
                sb.AppendLine($"--- {a.name}");
                var j = a.ToJson();
                // Each asset's JSON is cut at 60000 characters.
                sb.AppendLine(j.Length > 60000 ? j.Substring(0, 60000) + "...(truncated)" : j);
            }
            // Returns a placeholder when no assets were found, so the section is never blank.
            return sb.Length == 0 ? "(no InputActionAssets loaded)" : sb.ToString();
        }
    }
}
