/*
 * Tracks run state across scene loads. A menu keeps cards and charges, while building a level
 * starts a new run that resets the cards to the unlocked Dash and refills charges.
 */
using System.Text.RegularExpressions;
using SpellBrigadeDash.Core;
using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

internal static class Mod
{
    /// <summary>
    /// Gathers DashSystem's status lines into one string for the assertions.
    /// </summary>
    public static string Status()
    {
        var sb = new System.Text.StringBuilder();
        DashSystem.Instance.AppendStatus(sb);
        return sb.ToString();
    }
}

public class RunTests
{
    [Fact]
    public void New_run_resets_cards_and_refills_charges_but_a_menu_does_not() => Sandbox.Run(() =>
    {
        Session.Start("[Debug]\nStartRunWithDash = true\n");
        Assert.Single(Regex.Matches(Session.Log, "New run"));
        Assert.Contains("Dash unlocked (Debug.StartRunWithDash)", Session.Log);
        DashSystem.Instance.ApplyCard(DashCardId.ExtraCharge);
        Session.Press(KeyCode.Space);
        Assert.Contains("Run upgrades: Dashx1, ExtraChargex1", Mod.Status());
        // ExtraCharge grows Max to 2 without filling the new slot, so Full is 1 and one press
        // leaves 0/2.
        Assert.Contains("Charges: 0/2", Mod.Status());

        StandInLevel.LoadMenu();
        EngineHost.Run(1f);
        Assert.Single(Regex.Matches(Session.Log, "New run"));
        Assert.Contains("Run upgrades: Dashx1, ExtraChargex1", Mod.Status());
        Assert.Contains("Charges: 0/2", Mod.Status());

        StandInLevel.Build();
        EngineHost.Run(1f);
        Assert.Equal(2, Regex.Matches(Session.Log, "New run").Count);
        Assert.Contains("Run upgrades: Dashx1   unlocked: True", Mod.Status());
        // The new run resets to Dash only, with its single slot full.
        Assert.Contains("Charges: 1/1", Mod.Status());
    });
}
