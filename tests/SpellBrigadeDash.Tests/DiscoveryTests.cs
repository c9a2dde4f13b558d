/*
 * Starts a session with the discovery report on and checks the enemy-health line logged at start.
 * It then waits for the delayed report file, inspects its numbered sections, and checks that the
 * hotkey rewrite needs the modifier held.
 */
using SpellBrigadeDash.Discovery;
using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class DiscoveryTests
{
    [Fact]
    public void Discovery_report_is_written_at_run_start_and_on_the_hotkey_with_every_section() => Sandbox.Run(() =>
    {
        Session.Start("[Discovery]\nEnabled = true\n[Debug]\nHookDelaySeconds = 0.5\nHotkeys = true\n");
        Assert.Contains("Enemy health now (for balancing Blazing Dash): 3: Goblin x2 max HP 100 (base 100); Slime x1 max HP 60 (base 60)", Session.Log);
        // The report file is still absent after 2.3 s and is present after 0.4 s more.
        EngineHost.Run(2.3f);
        Assert.False(File.Exists(DiscoveryReport.Path)); // due HookDelaySeconds + 3 s after the wizard spawned
        EngineHost.Run(0.4f);
        string report = File.ReadAllText(DiscoveryReport.Path);
        Assert.Contains("(reason: run started)", report);
        for (int i = 1; i <= 19; i++) Assert.Contains($"\n== {i}. ", report);
        // Slices from one numbered header to the next, so it only works for sections 1 to 18 while
        // section 19 exists.
        string Section(int n) { int a = report.IndexOf($"== {n}. "); return report[a..report.IndexOf($"== {n + 1}. ", a)]; }
        Assert.Contains("class PlayerHealthContainer : HealthContainer   [Assembly-CSharp]\n    void RemoveHealthOnOwner(float amount)", Section(6));
        Assert.Contains("  PlayerHealthContainer.TakeDamage(float) : void", Section(7));
        Assert.Contains("enum RarityType = { Common, Rare, Epic, Legendary }", Section(8));
        Assert.Contains("StoreItemDatabase x1: StoreItemDatabase", Section(14));
        Assert.Contains("class StoreManager : ", Section(18));
        Assert.Contains("    void ChooseShopItem(StoreItem item)", Section(18));
        Assert.Contains("Lava zone (LavaZone): a tick every 0.5 s", report);

        File.Delete(DiscoveryReport.Path);
        // Alpha1 alone must not write the report; with LeftControl held it writes again with the
        // hotkey reason.
        Session.Press(KeyCode.Alpha1);
        Assert.False(File.Exists(DiscoveryReport.Path)); // the modifier is not held
        EngineHost.KeyDown(KeyCode.LeftControl);
        Session.Press(KeyCode.Alpha1);
        Assert.Contains("(reason: hotkey)", File.ReadAllText(DiscoveryReport.Path));
    });
}
