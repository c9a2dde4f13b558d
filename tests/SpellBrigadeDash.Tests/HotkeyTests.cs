/*
 * Presses debug hotkeys with and without LeftControl held and reads the run state back through
 * Mod.Status, under both the default and the legacy input backend.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class HotkeyTests
{
    [Fact]
    public void Debug_hotkeys_toggle_the_dash_and_apply_each_card_only_with_the_modifier() => Sandbox.Run(() =>
    {
        Session.Start("[Debug]\nHotkeys = true\n");
        Session.Press(KeyCode.Alpha2);
        Session.Press(KeyCode.Alpha3);
        // Without the modifier, neither the toggle nor a card key changes anything.
        Assert.Contains("Run upgrades: (none)   unlocked: False", Mod.Status());

        EngineHost.KeyDown(KeyCode.LeftControl);
        Session.Press(KeyCode.Alpha2);
        Assert.Contains("[debug] Dash unlocked.", Session.Log);
        // Alpha3 to Alpha7 apply the five cards in the order listed below, and each is logged
        // exactly once.
        for (var k = KeyCode.Alpha3; k <= KeyCode.Alpha7; k++) Session.Press(k);
        foreach (var card in new[] { "+1 Dash Charge (Legendary)", "Quick Recovery (Epic)", "Long Stride (Epic)", "Blazing Dash (Legendary)", "Ethereal Step (Legendary)" })
            Assert.Single(Regex.Matches(Session.Log, Regex.Escape($"[cards] {card} applied")));
        Assert.Contains("Run upgrades: Dashx1, ExtraChargex1, QuickRecoveryx1, LongStridex1, BlazingDashx1, EtherealStepx1   unlocked: True", Mod.Status());
        // A second Ctrl+Alpha2 locks the dash again and drops the Dash entry, but the other cards
        // stay.
        Session.Press(KeyCode.Alpha2);
        Assert.Contains("[debug] Dash locked.", Session.Log);
        Assert.Contains("unlocked: False", Mod.Status());

        EngineHost.KeyUp(KeyCode.LeftControl);
        Session.Press(KeyCode.Alpha2);
        Session.Press(KeyCode.Alpha3);
        // With the modifier released, the card list and the lock are exactly as they were.
        Assert.Contains("Run upgrades: ExtraChargex1, QuickRecoveryx1, LongStridex1, BlazingDashx1, EtherealStepx1   unlocked: False", Mod.Status());
        Assert.DoesNotContain("Enemy health now", Session.Log); // Discovery.Enabled is off
    });

    [Fact]
    public void Debug_hotkeys_work_through_the_legacy_input_backend() => Sandbox.Run(() =>
    {
        // Empty keyboard and gamepad bindings select the legacy backend.
        Session.Start("[Controls]\nKeyboardBinding = \nGamepadBinding = \n[Debug]\nHotkeys = true\n");
        Assert.Contains("Input backend: Legacy", Mod.Status());
        Session.Press(KeyCode.Alpha2);
        Assert.Contains("unlocked: False", Mod.Status());
        EngineHost.KeyDown(KeyCode.LeftControl);
        Session.Press(KeyCode.Alpha2);
        Session.Press(KeyCode.Alpha7);
        Assert.Contains("Run upgrades: Dashx1, EtherealStepx1   unlocked: True", Mod.Status());
    });
}
