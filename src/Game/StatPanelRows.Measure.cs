using System.Text;
using UnityEngine;

namespace SpellBrigadeDash.Game;

internal static partial class StatPanelRows
{
    // How long a panel stays on screen before it is measured, so its layout has settled.
    private const float MeasureDelaySeconds = 0.5f;

    /// <summary>Discovery only: once per panel, a moment after it comes on screen, log where the
    /// panel, its list and each of its rows (the game's and ours) sit on screen.</summary>
    private static void MeasureOnce(PanelRows panel, float now)
    {
        if (panel.Measured) return;
        if (!panel.Source.gameObject.activeInHierarchy || GroupAlpha(panel.Source.transform) <= 0.01f)
        {
            panel.ShownSince = -1f; // the moment starts again when it next shows
            return;
        }
        if (panel.ShownSince < 0f) panel.ShownSince = now;
        if (now - panel.ShownSince < MeasureDelaySeconds) return;
        panel.Measured = true;

        var self = panel.Source.transform.TryCast<RectTransform>();
        var note = new StringBuilder($"Stats panel '{panel.Name}' layout: panel {(self != null ? Span(self) : "no RectTransform")}");
        var box = panel.Box;
        if (box != null)
        {
            note.Append($"; list '{box.gameObject.name}' {Span(box)}");
            // At most 40 rows, each with its place in the list.
            for (var i = 0; i < box.childCount && i < 40; i++)
            {
                var rt = box.GetChild(i).TryCast<RectTransform>();
                if (rt == null) continue;
                var go = rt.gameObject;
                var dash = go.name.StartsWith(RowPrefix, StringComparison.Ordinal);
                note.Append($"\n    {i,2} {(dash ? "[DASH] " : "")}{go.name} [{(go.activeSelf ? "on" : "off")}] {Span(rt)}");
            }
        }
        ModLog.Info(note.ToString());
    }

    /// <summary>The path of <paramref name="t"/> below <paramref name="root"/> ("" for root itself),
    /// and how many levels below it sits. A t outside root gets its whole path.</summary>
    private static string RelPath(Transform t, Transform root, out int depth)
    {
        var names = new List<string>();
        for (Transform? c = t; c != null && c != root; c = c.parent) names.Add(c.gameObject.name);
        depth = names.Count;
        names.Reverse();
        return string.Join("/", names);
    }
}
