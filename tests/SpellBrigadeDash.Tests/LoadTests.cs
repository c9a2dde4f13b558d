/*
 * Loads the plug-in from an old config to check section writing and version migration. It then
 * loads the plug-in again without a clean exit to check the crash report.
 */
using Xunit;

namespace SpellBrigadeDash.Tests;

public class LoadTests
{
    [Fact]
    public void Load_writes_every_section_migrates_an_old_config_and_reports_a_crash() => Sandbox.Run(() =>
    {
        Session.Load("[Dash]\nRechargeSeconds = 12\n\n[Internal]\nConfigVersion = 5\n", current: false);
        string cfg = File.ReadAllText(Session.ConfigPath);
        foreach (var section in new[] { "Dash", "Controls", "Bar", "Effects", "Sound", "Upgrades", "Multiplayer", "GameHooks", "Discovery", "Debug", "Internal" })
            Assert.Contains($"[{section}]", cfg);
        // The migration replaces the old 12 s recharge with 15 s and raises ConfigVersion from 5
        // to 10.
        Assert.Equal(15f, ModConfig.RechargeSeconds.Value);
        Assert.Equal(10, ModConfig.ConfigVersion.Value);
        Assert.Contains("ConfigVersion = 10", cfg);

        // The session ends without its clean exit: the next start names its last STEP.
        ModLog.Step("frame: dashing into the wall");
        // Loading again without a clean exit reports the recorded step.
        BepInEx.Unity.IL2CPP.StandInChainloader.LoadPlugin<Plugin>(Session.Root);
        Assert.Equal("frame: dashing into the wall", ModLog.PreviousCrashStep);
        Assert.Contains("its last step was: frame: dashing into the wall", Session.Log);
    });
}
