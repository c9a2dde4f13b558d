/*
 * Covers invulnerability around dashes. Hits on the local wizard are skipped during a dash and its
 * grace, and remote players are covered only when RemoteIFrames is on. It also covers the
 * damage-method hooks and their config parsing, and SafeMode, under which nothing is patched.
 */
using SpellBrigadeDash.Discovery;
using SpellBrigadeDash.Game;
using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class IFrameTests
{
    [Fact]
    public void IFrames_skip_the_wizards_damage_during_a_dash_and_its_grace_only() => Sandbox.Run(() =>
    {
        // HealthCostPercent = 0 keeps the dash from changing HP, so every change comes from
        // TakeDamage.
        var level = Session.Start("[Debug]\nStartRunWithDash = true\nHookDelaySeconds = 0\n[Dash]\nHealthCostPercent = 0\nIFrameGraceSeconds = 0.3\n");
        level.Health.TakeDamage(10f);
        Assert.Equal(90f, level.Health.CurrentHealth);

        Session.Press(KeyCode.Space, 0.05f); // dashing
        level.Health.TakeDamage(10f);
        // 0.05 + 0.3 = 0.35 s after the press, which is inside the 0.12 s dash plus 0.3 s grace =
        // 0.42 s.
        EngineHost.Run(0.3f); // landed, in the grace
        level.Health.TakeDamage(10f);
        Assert.Equal(90f, level.Health.CurrentHealth);
        Assert.Equal(2, Invulnerability.BlockedHits);
        // Now at 0.45 s, past 0.42 s, so this hit lands and takes HP from 90 to 80.
        EngineHost.Run(0.1f); // dash 0.12 + grace 0.3 are over
        level.Health.TakeDamage(10f);
        Assert.Equal(80f, level.Health.CurrentHealth);
        var me = DashSystem.Instance.Locator.Local;
        Invulnerability.Grant(me, 1f);
        // A grant never shortens the current window: after 0.5 s the 1 s grant still blocks.
        Invulnerability.Grant(me, 0.1f); // a shorter grant keeps the longer window
        EngineHost.Run(0.5f);
        level.Health.TakeDamage(10f);
        Assert.Equal(80f, level.Health.CurrentHealth);

        DiscoveryReport.Write(DashSystem.Instance, "test");
        string report = File.ReadAllText(DiscoveryReport.Path);
        // Two hits were blocked by the dash and one by the manual grant.
        Assert.Contains("Hits cancelled by i-frames so far: 3", report);
        Assert.Contains("  + PlayerHealthContainer.TakeDamage(Single) : Void", report);
    });

    [Fact]
    public void IFrames_cover_another_player_only_with_RemoteIFrames_after_their_dash() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Debug]\nStartRunWithDash = true\nHookDelaySeconds = 0\n[Multiplayer]\nRemoteIFrames = true\n", remote: true);
        var other = level.Remote.HealthContainer;
        Session.Press(KeyCode.Space, 0.05f); // our dash covers only us
        other.TakeDamage(10f);
        Assert.Equal(90f, other.CurrentHealth);

        // Six frames moving 0.4 units each, fast enough for the detector to count a dash.
        void Dash() { for (int i = 0; i < 6; i++) { level.Remote.transform.position += Vector3.right * 0.4f; EngineHost.Frame(); } }
        Dash();
        other.TakeDamage(10f);
        Assert.Equal(90f, other.CurrentHealth);
        EngineHost.Run(1f);
        // Detection still counts the second burst, but without RemoteIFrames the hit lands.
        ModConfig.RemoteIFrames.Value = false;
        Dash();
        other.TakeDamage(10f);
        Assert.Equal(80f, other.CurrentHealth);
        Assert.Contains("other players' detected 2", Mod.Status()); // both moves were seen as dashes
    });

    [Fact]
    public void DamageHooks_auto_hook_damage_names_and_skip_bad_entries_and_methods_without_native_code() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Debug]\nStartRunWithDash = true\nHookDelaySeconds = 0\n[Dash]\nHealthCostPercent = 0\n" +
            "[GameHooks]\nAutoDamageHooks = true\nDamageMethods = Nonsense;NoSuchType:Hit;PlayerMotor:Nope;HealthContainer:Lower\n");
        // Only the automatically found TakeDamage is patched. Malformed or unknown entries are
        // logged and skipped, and a method without native code is listed as failed.
        Assert.Equal(new[] { "PlayerHealthContainer.TakeDamage(Single) : Void" }, DamageHooks.PatchedNames);
        Assert.Contains("HealthContainer.Lower(Single) : Void  [skipped: no native code]", DamageHooks.FailedNames);
        foreach (var w in new[] { "'Nonsense' should look like Type:Method", "type 'NoSuchType' not found", "method 'PlayerMotor:Nope' not found" })
            Assert.Contains(w, Session.Log);
        Session.Press(KeyCode.Space, 0.05f);
        level.Health.TakeDamage(10f);
        Assert.Equal(100f, level.Health.CurrentHealth);
    });

    [Fact]
    public void SafeMode_installs_no_patch_and_damage_lands_during_a_dash() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Debug]\nStartRunWithDash = true\nHookDelaySeconds = 0\nSafeMode = true\n[Dash]\nHealthCostPercent = 0\n");
        Session.Press(KeyCode.Space, 0.05f);
        level.Health.TakeDamage(10f);
        Assert.Equal(90f, level.Health.CurrentHealth);
        Assert.Empty(DamageHooks.PatchedNames);
        // Harmony has no patch info for TakeDamage, so nothing was installed.
        Assert.Null(HarmonyLib.Harmony.GetPatchInfo(typeof(PlayerHealthContainer).GetMethod("TakeDamage")));
    });
}
