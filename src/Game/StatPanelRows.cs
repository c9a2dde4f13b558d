using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Il2CppInterop.Runtime;
using SpellBrigadeDash.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace SpellBrigadeDash.Game;

/// <summary>Put the dash run's own rows on the game's "Stats" list. Each row is a copy of one of
/// the list's own stat rows, placed after the last of them, with its texts and icon set from
/// the dash stats.
///
/// The rows are fitted by shrinking the list's own gap, never by shrinking the rows, which
/// are the game's pixel art. The gap may go slightly negative (a fifth of a row) before the
/// list is simply reported as too tall.</summary>
internal static partial class StatPanelRows
{
    private const string RowPrefix = "SBD_DashRow_";
    private const float ScanSeconds = 2f;
    private const float RefreshSeconds = 0.25f;
    // The room a panel is fitted to is capped at about this many rows, so a tall panel
    // doesn't spread its rows out.
    private const float DesignedRows = 14.5f;

    private static readonly Dictionary<nint, PanelRows> Panels = new();
    /// <summary>
    /// Panels with no rows to copy are remembered here, so each scan doesn't warn about them again.
    /// </summary>
    private static readonly HashSet<nint> Skipped = new();
    private static float _nextScan;
    private static float _nextRefresh;
    private static bool _off;
    private static string _shown = "";

    /// <summary>What this did last, for one line in the in-game status panel.</summary>
    public static string? Status { get; private set; } = "no stats panel seen yet";

    // The Escape menu: what it shows is logged as it changes, up to PauseLogLines lines.
    private const int PauseLogLines = 400;
    private static PauseMenuManager? _pause;
    private static bool _pauseOpen;
    private static float _nextPauseLook;
    private static int _pauseLogged;
    private static HashSet<string> _pauseShowing = new();

    private sealed class PanelRows
    {
        public PanelRows(StatPanel_Player source, string name, VerticalLayoutGroup? layout, RectTransform? box)
        {
            Source = source;
            Name = name;
            Layout = layout;
            Box = box;
            // Read once, before Fit first changes the gap, so every later fit starts from the
            // game's own spacing and not from the last one this code set.
            BaseSpacing = layout != null ? layout.spacing : 0f;
        }

        public StatPanel_Player Source { get; }
        public string Name { get; }
        public VerticalLayoutGroup? Layout { get; }
        public RectTransform? Box { get; }
        public float BaseSpacing { get; }
        public Dictionary<string, Row> Rows { get; } = new();
        public string LastFit { get; set; } = "";
        public float ShownSince { get; set; } = -1f;
        public bool Measured { get; set; }
        /// <summary>Whether the panel was last seen active and not faded out; null until first checked.</summary>
        public bool? OnScreen { get; set; }
        public int OnScreenLogs { get; set; }
    }

    private sealed class Row
    {
        public Row(GameObject go, TMP_Text? title, TMP_Text? value, Image? icon)
        {
            Go = go;
            Title = title;
            Value = value;
            Icon = icon;
        }

        public GameObject Go { get; }
        public TMP_Text? Title { get; }
        public TMP_Text? Value { get; }
        public Image? Icon { get; }
        public DashCardId? ShownIcon { get; set; }
    }

    public static void Update(DashBaseStats stats, DashProgress progress, float now)
    {
        if (_off || !ModConfig.StatsPanelRows.Value) return;
        try
        {
            if (now >= _nextScan)
            {
                _nextScan = now + ScanSeconds;
                Scan();
            }

            if (now < _nextRefresh || Panels.Count == 0) return;
            _nextRefresh = now + RefreshSeconds;

            var rows = DashStatRows.Build(stats, progress);
            foreach (var panel in Panels.Values)
            {
                // A destroyed Unity object compares equal to null here, so panels whose view was
                // torn down are passed over until the next scan drops them.
                if (panel.Source == null) continue; // destroyed with its view
                Fill(panel, rows);
                Fit(panel);
                if (ModConfig.DiscoveryEnabled.Value)
                {
                    MeasureOnce(panel, now);
                    TrackOnScreen(panel);
                }
            }

            if (ModConfig.DiscoveryEnabled.Value) WatchPauseMenu(now);
            // Empty when no row is visible. It is logged only when it differs from last time.
            var shown = string.Join(", ", rows.Where(r => r.Visible).Select(r => $"{r.Title} {r.Value}"));
            if (shown != _shown)
            {
                _shown = shown;
                ModLog.Info($"Stats list dash rows: {(shown.Length == 0 ? "hidden (dash locked)" : shown)}.");
            }
        }
        catch (Exception e)
        {
            // Latches for the session: Update returns at once from now on.
            _off = true;
            Status = "off after an error (see the log)";
            ModLog.Error($"Stats panel rows switched off for this session after an error: {e}");
        }
    }

    /// <summary>Find any game stat panels not seen yet. A reward view builds its own panel, so
    /// the scan keeps running for as long as the run does.</summary>
    private static void Scan()
    {
        // Keys are copied to a list first, because removing from the dictionary while enumerating
        // it would throw.
        foreach (var key in Panels.Where(kv => kv.Value.Source == null).Select(kv => kv.Key).ToList())
        {
            Panels.Remove(key); // the view it was on is gone; the next one gets a fresh panel
        }

        // Passing true includes inactive objects, so panels on views that aren't open yet still
        // get their rows.
        var found = UnityEngine.Object.FindObjectsOfType(Il2CppType.Of<StatPanel_Player>(), true);
        if (found == null) return;
        foreach (var obj in found)
        {
            var panel = obj?.TryCast<StatPanel_Player>();
            if (panel == null || Panels.ContainsKey(panel.Pointer) || Skipped.Contains(panel.Pointer)) continue;

            var rows = AddRows(panel);
            if (rows == null) Skipped.Add(panel.Pointer);
            else Panels[panel.Pointer] = rows;
        }

        if (_pause == null)
        {
            var pauses = UnityEngine.Object.FindObjectsOfType(Il2CppType.Of<PauseMenuManager>(), true);
            // Only the first manager is kept. Once it is destroyed it compares equal to null, and
            // the search runs again.
            if (pauses != null && pauses.Length > 0) _pause = pauses[0]?.TryCast<PauseMenuManager>();
        }

        Status = Panels.Count == 0
            ? "no stats panel found yet"
            : $"{Panels.Count} stats panel(s): " + string.Join(", ", Panels.Values.Select(p => Path(p.Source.transform)));
    }

    /// <summary>Copy one of the game's list rows for each dash row, after the same list.
    /// Null when it holds no rows to copy.</summary>
    private static PanelRows? AddRows(StatPanel_Player panel)
    {
        var entries = panel.entries;
        PlayerStatEntry? donor = null;
        if (entries != null)
        {
            for (var i = entries.Length - 1; i >= 0 && donor == null; i--) // the last real row
            {
                if (entries[i] != null) donor = entries[i];
            }
        }

        if (donor == null)
        {
            ModLog.Warn($"Stats panel '{Path(panel.transform)}' has no stat rows to copy; no dash rows added to it.");
            return null;
        }

        var parent = donor.transform.parent;

        // Rows from an earlier build can still be parented here; they're removed before new
        // ones are added.
        for (var i = parent.childCount - 1; i >= 0; i--)
        {
            var child = parent.GetChild(i);
            if (child != null && child.gameObject.name.StartsWith(RowPrefix, StringComparison.Ordinal))
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        // Made under an inactive holder and then moved into the list, so a row never shows up
        // anywhere else on its way to its place.
        var holder = new GameObject("SBD_DashRowHolder");
        holder.SetActive(false);

        var path = Path(panel.transform);
        var created = new PanelRows(panel, path, parent.GetComponent<VerticalLayoutGroup>(), parent.TryCast<RectTransform>());
        // Rows are inserted one after another straight after the donor, in the order of
        // DashStatRows.Keys.
        var index = donor.transform.GetSiblingIndex() + 1;
        try
        {
            foreach (var key in DashStatRows.Keys)
            {
                // Instantiating under an inactive holder means the copy's own components don't
                // wake up while it sits outside the list.
                var row = UnityEngine.Object.Instantiate(donor.gameObject, holder.transform);
                row.name = RowPrefix + key;
                created.Rows[key] = Prepare(row);
                // Switched off before the move, since a row made active under the inactive holder
                // would come alive the moment it joins an active list, before Fill has given it
                // its texts.
                row.SetActive(false); // shown by Fill once it has something to show
                // Passing false keeps the copied local position, size and scale as the donor had
                // them, rather than adjusting them to hold the row's place in the world.
                row.transform.SetParent(parent, false);
                row.transform.SetSiblingIndex(index++);
            }
        }
        finally
        {
            // The rows have all been moved out of it.
            UnityEngine.Object.Destroy(holder);
        }

        // entries can't be null here: a donor was found only by reading from it.
        ModLog.Info($"Stats panel '{path}': added {created.Rows.Count} dash rows after '{donor.gameObject.name}' " +
            $"({entries!.Length} game rows). Layout: {Describe(parent)}; row {Size(donor.transform)}; " +
            $"{(created.Layout == null ? "no VerticalLayoutGroup, rows can't be fitted." : $"gap {created.BaseSpacing:0.#}, padding {created.Layout.padding.top}/{created.Layout.padding.bottom}.")}");
        return created;
    }

    /// <summary>Settle one copied row for dash-stat display, after Instantiate and before it is placed.</summary>
    private static Row Prepare(GameObject go)
    {
        // The copied entry and its localised title are switched off, so only Fill writes the
        // row's texts.
        var entry = go.GetComponent<PlayerStatEntry>();
        TMP_Text? title = null;
        TMP_Text? value = null;
        Image? icon = null;
        if (entry != null)
        {
            value = entry.valueText;
            icon = entry.statIcon; // the stat's own marker -- the one to swap the card's art into
            var titleEvent = entry.statTitle;
            if (titleEvent != null)
            {
                // With its localised title event off, a language change can't write the copied
                // stat's name back over the dash title.
                titleEvent.enabled = false;
                title = titleEvent.GetComponent<TMP_Text>() ?? titleEvent.GetComponentInChildren<TMP_Text>(true);
            }

            // The entry itself is off as well, so it doesn't refresh the value text with the
            // copied stat's number.
            entry.enabled = false;
        }

        if (title == null || value == null)
        {
            // Fallback by order: title is the first text that isn't the value, value the last that
            // isn't the title. With a single text it becomes the title and the value stays null.
            var texts = go.GetComponentsInChildren<TMP_Text>(true).Where(t => t != null).ToList();
            title ??= texts.FirstOrDefault(t => t != value);
            value ??= texts.LastOrDefault(t => t != title);
        }

        if (title == null || value == null)
        {
            ModLog.WarnOnce("statrow-texts", "Stats panel row: couldn't find both of its texts; the dash rows may show the copied stat's name.");
        }

        return new Row(go, title, value, icon);
    }

    private static void Fill(PanelRows panel, IReadOnlyList<DashStatRow> rows)
    {
        foreach (var row in rows)
        {
            if (!panel.Rows.TryGetValue(row.Key, out var r) || r.Go == null) continue;

            // SetActive is called only on a change, not every pass.
            if (r.Go.activeSelf != row.Visible) r.Go.SetActive(row.Visible);
            if (!row.Visible) continue;

            // These are set every pass, not once: something else may rewrite these texts
            // after us, and the dash rows would quietly show the copied stat's name.
            // One comparison is cheaper than being wrong.
            if (r.Title != null && r.Title.text != row.Title) r.Title.text = row.Title;
            if (r.Value != null && r.Value.text != row.Value) r.Value.text = row.Value;

            // The card last applied is remembered, so the sprite lookup runs only when the card
            // changes.
            if (r.Icon != null && r.ShownIcon != row.Icon)
            {
                var sprite = CardIcons.For(row.Icon);
                if (sprite != null) r.Icon.sprite = sprite;
                // Set whether or not there was one, so a card with no art isn't looked up
                // every pass either.
                r.ShownIcon = row.Icon;
            }
        }
    }

    /// <summary>Fit the rows into the list's room by changing its gap.
    ///
    /// Never by making a row smaller than the game's: the rows are pixel art, and a
    /// scaled one comes out soft. The room is the list's own, capped at what the
    /// designed number of rows needs, and the gap may go down to a fifth of a row of
    /// overlap. Whatever still doesn't fit is reported in the log.</summary>
    private static void Fit(PanelRows panel)
    {
        var layout = panel.Layout;
        var box = panel.Box;
        if (layout == null || box == null) return;

        var count = 0;
        var rowsHeight = 0f;
        // The smallest positive height among the active children stands for "a row". Zero-height
        // children are still counted and summed.
        var rowHeight = float.MaxValue;
        for (var i = 0; i < box.childCount; i++)
        {
            var child = box.GetChild(i);
            if (child == null || !child.gameObject.activeSelf) continue;
            var rt = child.TryCast<RectTransform>();
            if (rt == null) continue;

            var height = rt.rect.height;
            count++;
            rowsHeight += height;
            if (height > 0f) rowHeight = Math.Min(rowHeight, height);
        }
        // No active child with a positive height, so there is nothing to size the gap from.
        if (rowHeight == float.MaxValue) return;

        var padding = layout.padding;
        var innerRoom = Math.Min(box.rect.height - padding.top - padding.bottom,
            ListFit.DesignedRoom(DesignedRows, rowHeight, panel.BaseSpacing));
        // The floor is a fifth of the smallest row as overlap: with rows 40 high, the gap goes no
        // lower than -8.
        var spacing = ListFit.Spacing(innerRoom, rowsHeight, count, panel.BaseSpacing, -0.2f * rowHeight);
        // Only a real change is written, so an unchanged fit doesn't set the layout's spacing
        // every refresh.
        if (Math.Abs(layout.spacing - spacing) > 0.05f) layout.spacing = spacing;

        // Only one fit line per distinct spacing: this is re-run every refresh.
        var key = $"{count}:{spacing:0.0}";
        if (key == panel.LastFit) return;
        panel.LastFit = key;
        // Height left over after the gaps. For example, 10 rows 400 high with a gap of -2 take 400
        // - 18 = 382; in 370 of room that is 12 too tall. Half a unit or less is not reported.
        var over = rowsHeight + spacing * (count - 1) - innerRoom;
        ModLog.Info(
            $"Stats panel '{panel.Name}': {count} rows ({rowsHeight:0} high) in {innerRoom:0} of room, " +
            $"gap {panel.BaseSpacing:0.#} -> {spacing:0.#}" +
            (over > 0.5f ? $"; still {over:0} too tall." : "."));
    }

    private static void TrackOnScreen(PanelRows panel)
    {
        // On screen means active in the hierarchy and not faded below 0.01 by its canvas groups.
        var shown = panel.Source.gameObject.activeInHierarchy && GroupAlpha(panel.Source.transform) > 0.01f;
        if (panel.OnScreen == shown) return;
        var first = panel.OnScreen == null;
        panel.OnScreen = shown;
        // The first check is not logged when the panel starts off screen, and each panel logs at
        // most 6 changes.
        if (first && !shown || panel.OnScreenLogs >= 6) return;
        panel.OnScreenLogs++;
        var rows = panel.Rows.Values.Count(r => r.Go != null && r.Go.activeSelf);
        ModLog.Info($"Stats panel '{panel.Name}' {(shown ? $"on screen, {rows} dash row(s) shown" : "off screen")}.");
    }

    /// <summary>The game's own escape menu: what it shows, as the player sees it. Looked at
    /// every half second while open, only changes are logged, and it stops at PauseLogLines.</summary>
    private static void WatchPauseMenu(float now)
    {
        if (_pause == null || _pauseLogged >= PauseLogLines) return;

        var open = _pause.IsOpen;
        if (open != _pauseOpen)
        {
            _pauseOpen = open;
            _pauseLogged++;
            ModLog.Info($"Escape menu {(open ? $"opened (time {now:0.0})" : "closed")}.");
            // The first look at the menu's contents waits 0.3 s after it opens; later looks are
            // 0.5 s apart.
            _nextPauseLook = now + 0.3f;
        }

        if (!open || now < _nextPauseLook) return;
        _nextPauseLook = now + 0.5f;

        var root = _pause.transform;
        var showing = new HashSet<string>();
        foreach (var rt in _pause.GetComponentsInChildren<RectTransform>(false))
        {
            // At most 150 paths per look; the rest are skipped.
            if (rt == null || showing.Count >= 150) continue;

            var path = RelPath(rt.transform, root, out var depth);
            if (depth == 0 || depth > 5) continue;
            // Faded out entirely by a canvas group above it.
            if (GroupAlpha(rt.transform) <= 0.01f) continue;

            showing.Add(path);
        }

        var added = showing.Where(x => !_pauseShowing.Contains(x)).OrderBy(x => x, StringComparer.Ordinal).ToList();
        var gone = _pauseShowing.Where(x => !showing.Contains(x)).OrderBy(x => x, StringComparer.Ordinal).ToList();
        _pauseShowing = showing;
        if (added.Count == 0 && gone.Count == 0) return;

        var note = new StringBuilder("Escape menu on screen now:");
        foreach (var w in added) note.Append("\n  + ").Append(w);
        foreach (var w in gone) note.Append("\n  - ").Append(w);
        // Each added or gone path counts as a line. The limit is checked only on entry, so one
        // pass can go past it.
        _pauseLogged += added.Count + gone.Count;
        ModLog.Info(note.ToString());
    }

    private static float GroupAlpha(Transform t)
    {
        var alpha = 1f;
        // Enabled canvas group alphas multiply up to the root: 0.5 under 0.5 gives 0.25.
        for (Transform? c = t; c != null; c = c.parent)
        {
            var group = c.GetComponent<CanvasGroup>();
            if (group != null && group.enabled) alpha *= group.alpha;
        }
        return alpha;
    }

    private static string Span(RectTransform rt)
    {
        var rect = rt.rect;
        var min = rt.TransformPoint(new Vector3(rect.x, rect.y, 0f));
        var max = rt.TransformPoint(new Vector3(rect.x + rect.width, rect.y + rect.height, 0f));
        return $"y {min.y:0}..{max.y:0} x {min.x:0}..{max.x:0} ({rect.width:0}x{rect.height:0})";
    }

    private static string Components(Transform t)
    {
        var names = new List<string>();
        foreach (var c in t.gameObject.GetComponents<Component>())
        {
            if (c == null) continue;
            names.Add(Il2CppNames.ClassName(Il2CppNames.ClassOf(c)));
        }
        return string.Join(", ", names);
    }

    private static string Path(Transform t)
    {
        var names = new List<string>();
        // Only the nearest 6 names are kept, so two deep objects can share a label.
        for (Transform? c = t; c != null && names.Count < 6; c = c.parent) names.Add(c.gameObject.name);
        names.Reverse();
        return string.Join("/", names);
    }

    private static string Describe(Transform parent)
    {
        return $"'{parent.gameObject.name}' [{Components(parent)}], {parent.childCount} children, {Size(parent)}";
    }

    private static string Size(Transform t)
    {
        var rt = t.TryCast<RectTransform>();
        return rt != null ? $"{rt.rect.width:0}x{rt.rect.height:0}" : "no RectTransform";
    }
}
