/*
 * Checks the HP cost of a dash through HealthBridge: percentage spending, the floor that leaves 1
 * HP, the fallback when the configured member is missing, and Ethereal Step removing the cost.
 */
using SpellBrigadeDash.Core;
using SpellBrigadeDash.Game;
using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class HealthCostTests
{
    [Fact]
    public void Dash_costs_HealthCostPercent_never_the_last_HP_and_nothing_after_Ethereal_Step() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Debug]\nStartRunWithDash = true\n[Dash]\nHealthCostPercent = 5\nRechargeSeconds = 0\n");
        var hp = level.Health;
        // Resets HP and position before each press, so every dash starts from a known value and
        // from the origin.
        float Dash(float before) { (hp.CurrentHealth, level.Wizard.transform.position) = (before, Vector3.zero); Session.Press(KeyCode.Space); return hp.CurrentHealth; }
        Assert.Equal(95f, Dash(100f));
        Assert.Contains("PlayerHealthContainer.CurrentHealth = 95 of PlayerHealthContainer.MaxHealth = 100", HealthBridge.Status);
        Assert.Equal(1f, Dash(3f));
        Assert.Equal(1f, Dash(1f));

        ModConfig.HealthMembers.Value = "NoSuchMember";
        // With no matching member the HP stays at 50, yet the dash still runs.
        Assert.Equal(50f, Dash(50f));
        Assert.NotEqual(Vector3.zero, level.Wizard.transform.position); // the dash ran
        Assert.StartsWith("no writable current-HP member found", HealthBridge.Status);

        ModConfig.HealthMembers.Value = "CurrentHealth";
        DashSystem.Instance.ApplyCard(DashCardId.EtherealStep);
        Assert.Equal(50f, Dash(50f));
        Assert.Contains("= 50 of", HealthBridge.Status);
    });
}
