/*
 * Runs one session in which a dash, five cards and a second pair of dashes check travel, charge
 * use, the tuning line in the log and the HP cost.
 */
using SpellBrigadeDash.Core;
using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class CardEffectTests
{
    [Fact]
    public void Cards_change_charges_recharge_distance_fire_and_hp_cost() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Dash]\nRechargeSeconds = 1\n[Debug]\nStartRunWithDash = true\n");
        var wizard = level.Wizard.transform;
        EngineHost.KeyDown(KeyCode.A);
        Session.Press(KeyCode.Space, 0.3f);
        Session.Press(KeyCode.Space, 0.3f);                 // one charge: refused
        EngineHost.KeyUp(KeyCode.A);
        // Base distance 3, with the second press refused, leaves the wizard at x = -3.
        Assert.Equal(-3f, wizard.position.x, 2);
        Assert.Equal(95f, level.Health.CurrentHealth);      // 5% of max HP

        foreach (var card in new[] { DashCardId.ExtraCharge, DashCardId.QuickRecovery, DashCardId.LongStride, DashCardId.BlazingDash, DashCardId.EtherealStep })
            DashSystem.Instance.ApplyCard(card);
        // The logged line shows the cards took effect: a second charge, a recharge cut from 1 s to
        // 0.8 s, and distance 3 stretched to 3.9.
        Assert.Contains("Charges 2, recharge 0.80s, distance 3.90.", Session.Log);
        EngineHost.Run(2f);
        EngineHost.KeyDown(KeyCode.S);
        Session.Press(KeyCode.Space, 0.3f);
        Assert.Equal(-3.9f, wizard.position.z, 2);
        Assert.Contains(FMODUnity.RuntimeManager.Played, p => p.Path == StandInLevel.FireCastEvent);
        Session.Press(KeyCode.Space, 0.3f);                 // the second charge
        // Two dashes of 3.9 south pass z = -6.
        Assert.True(wizard.position.z < -6f);
        Assert.Equal(95f, level.Health.CurrentHealth);      // Ethereal Step: no cost
    });
}
