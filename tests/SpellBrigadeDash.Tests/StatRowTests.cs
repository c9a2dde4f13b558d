/*
 * Tests the dash rows added to the pause menu's stats list. The integrated test checks the order
 * of the rows, which of them are shown, their text, their icon and the list spacing as cards are
 * applied. The other two tests call DashStatRows.Build and ListFit directly with fixed numbers.
 */
using SpellBrigadeDash.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class StatRowTests
{
    [Fact]
    public void Stats_panel_gets_dash_rows_that_follow_the_cards_and_fit_the_list() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Discovery]\nEnabled = true\n");
        var list = level.StatsPanel.GetComponentInChildren<VerticalLayoutGroup>(true);
        var names = Enumerable.Range(0, list.transform.childCount).Select(i => list.transform.GetChild(i).name).ToList();
        // The five dash rows follow Stat_Armor, the sixth child. Rows() skips the first six
        // children and reads only the active dash rows' texts.
        Assert.Equal(new[] { "Stat_Armor", "SBD_DashRow_charges", "SBD_DashRow_recharge", "SBD_DashRow_distance", "SBD_DashRow_cost", "SBD_DashRow_blazing" }, names.Skip(5));
        string Rows() => string.Join(", ", names.Skip(6).Select(n => list.transform.Find(n)).Where(r => r.gameObject.activeSelf)
            .Select(r => string.Join(" ", r.GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.text))));
        Assert.Equal("", Rows());                          // hidden while the dash is locked
        // With no dash row shown, the stock gap of 6 is kept.
        Assert.Equal(6f, list.spacing);

        DashSystem.Instance.ApplyCard(DashCardId.Dash);
        EngineHost.Run(0.3f);
        // With only Dash applied, four rows show the base values and the Blazing Dash row stays
        // hidden.
        Assert.Equal("Dash Charges 1, Dash Recharge 15s, Dash Distance 3, Dash HP Cost 5%", Rows());
        Assert.Equal(24f / 9f, list.spacing, 2);           // 10 rows of 36 in 384: the gap shrinks
        Assert.Equal("SBD_ExtraCharge", list.transform.Find("SBD_DashRow_charges/Icon").GetComponent<Image>().sprite.name);

        DashSystem.Instance.ApplyCard(DashCardId.LongStride);
        DashSystem.Instance.ApplyCard(DashCardId.BlazingDash);
        level.PauseMenu.Open();
        EngineHost.Run(1f);
        // Long Stride raises the distance from 3 to 3.9, and Blazing Dash makes the fifth row
        // visible.
        Assert.Equal("Dash Charges 1, Dash Recharge 15s, Dash Distance 3.9, Dash HP Cost 5%, Blazing Dash On", Rows());
        // 11 rows of 36 need 396 in 384, and 384 minus 396 is -12, spread over 10 gaps, which
        // gives -1.2.
        Assert.Equal(-1.2f, list.spacing, 2);
        var log = Session.Log;
        Assert.Contains("Stats panel 'PauseMenu/MenuPanel/StatsPanel' layout: panel y ", log);
        Assert.Contains("[DASH] SBD_DashRow_blazing [on]", log);
        Assert.Contains("Escape menu opened", log);
        Assert.Contains("\n  + MenuPanel/StatsPanel/StatList/SBD_DashRow_cost\n", log);
    });

    [Fact]
    public void DashStatRows_show_the_tuned_values_in_any_culture_once_unlocked()
    {
        var b = new DashBaseStats();
        var p = new DashProgress();
        p.Apply(DashCardId.QuickRecovery);
        // A card applied while the dash is locked leaves every row hidden.
        Assert.All(DashStatRows.Build(b, p), r => Assert.False(r.Visible));
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new("de-DE");
        try
        {
            p.Apply(DashCardId.Dash);
            p.Apply(DashCardId.QuickRecovery);
            var rows = DashStatRows.Build(b, p);
            Assert.Equal(DashStatRows.Keys, rows.Select(r => r.Key));
            // Under de-DE the value still reads "1.3s" with a dot, so the formatting does not
            // follow the current culture.
            Assert.Equal("2|1.3s|3|5%", string.Join("|", rows.Take(4).Select(r => r.Value)));
            Assert.False(rows[4].Visible);
            p.Apply(DashCardId.EtherealStep);
            p.Apply(DashCardId.BlazingDash);
            rows = DashStatRows.Build(b, p);
            // After Ethereal Step the HP cost row reads "None", and Blazing Dash shows its row.
            Assert.Equal(("None", true), (rows[3].Value, rows[4].Visible));
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void ListFit_shrinks_the_gap_only_when_rows_overflow_and_not_below_the_floor()
    {
        // 430 equals 4 rows of 100 plus 3 gaps of 10; zero rows need no room.
        Assert.Equal(430f, ListFit.DesignedRoom(4f, 100f, 10f));
        Assert.Equal(0f, ListFit.DesignedRoom(0f, 100f, 10f));
        // 216 plus 5 gaps of 6 is 246, which fits in 384.
        Assert.Equal(6f, ListFit.Spacing(384f, 216f, 6, 6f, -7f));  // fits: stock gap
        Assert.Equal(6f, ListFit.Spacing(384f, 500f, 1, 6f, -7f));  // one row: no gap to fit
        Assert.Equal(6f, ListFit.Spacing(0f, 500f, 9, 6f, -7f));    // room unknown
        // 400 minus 380 leaves 20 for 4 gaps, so the gap becomes 5.
        Assert.Equal(5f, ListFit.Spacing(400f, 380f, 5, 10f, 0f));
        // (384 − 500) / 10 = −11.6 is below the floor, so the floor of −7 is used.
        Assert.Equal(-7f, ListFit.Spacing(384f, 500f, 11, 6f, -7f)); // the floor
    }
}
