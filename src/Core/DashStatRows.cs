/*
 * Builds the stat panel rows from base stats and progress. Each derived value is formatted as
 * invariant-culture text and paired with a card icon. Every row stays hidden until the dash is
 * unlocked. Keys lists the row keys in the same order Build returns them.
 */
using System.Collections.Generic;
using System.Globalization;

namespace SpellBrigadeDash.Core;

public sealed class DashStatRow
{
    public DashStatRow(string key, DashCardId icon, string title, string value, bool visible)
    {
        Key = key;
        Icon = icon;
        Title = title;
        Value = value;
        Visible = visible;
    }

    public string Key { get; }
    public DashCardId Icon { get; }
    public string Title { get; }
    public string Value { get; }
    public bool Visible { get; }
}

public static class DashStatRows
{
    public static readonly IReadOnlyList<string> Keys = new[]
    {
        "charges", "recharge", "distance", "cost", "blazing"
    };

    public static IReadOnlyList<DashStatRow> Build(DashBaseStats b, DashProgress p)
    {
        bool unlocked = p.Unlocked;
        // Computed once so the value and the None choice agree; 0.05 shows as "5%", and 0, as when
        // Ethereal Step is held, shows "None".
        float cost = DashTuning.HealthCostFraction(b, p);
        return new[]
        {
            new DashStatRow("charges", DashCardId.ExtraCharge, "Dash Charges",
                DashTuning.MaxCharges(b, p).ToString(CultureInfo.InvariantCulture), unlocked),
            new DashStatRow("recharge", DashCardId.QuickRecovery, "Dash Recharge",
                Number(DashTuning.RechargeSeconds(b, p)) + "s", unlocked),
            new DashStatRow("distance", DashCardId.LongStride, "Dash Distance",
                Number(DashTuning.Distance(b, p)), unlocked),
            new DashStatRow("cost", DashCardId.EtherealStep, "Dash HP Cost",
                cost > 0f ? Number(cost * 100f) + "%" : "None", unlocked),
            new DashStatRow("blazing", DashCardId.BlazingDash, "Blazing Dash",
                "On", unlocked && DashTuning.Blazing(p)),
        };
    }

    private static string Number(float value)
    {
        // "0.#" keeps at most one decimal and drops a trailing zero: 1.6 stays "1.6" and 3.0
        // becomes "3".
        return value.ToString("0.#", CultureInfo.InvariantCulture);
    }
}
