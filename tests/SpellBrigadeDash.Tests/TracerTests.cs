/*
 * Tests MethodTracer, which [Discovery] TraceLevelUpMethods turns on. It patches StoreManager
 * methods, counts calls under readable signatures and lists the methods it refuses. It keeps a
 * skip file, so a method that a session died inside is left out at the next start. The first test
 * spans two sandboxes that share one BepInEx folder through the SBD_TRACER_ROOT variable. The
 * second test checks that with tracing off no Harmony patch exists, and that TraceMaxMethods caps
 * the traced methods with shop methods first.
 */
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using SpellBrigadeDash.Game;
using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class TracerTests
{
    const string Config = "[Discovery]\nTraceLevelUpMethods = true\n[Debug]\nHookDelaySeconds = 0.5\n";

    [Fact]
    public void Tracer_counts_shop_calls_lists_refused_ones_and_skips_a_crashed_method_next_start()
    {
        Sandbox.Run(() =>
        {
            var level = Session.Start(Config);
            level.Shop.OpenShop(StoreType.LevelUp);
            level.Shop.ChooseShopItem(level.Shop.itemsCurrentlyInStore[0]);
            // Opening the shop and choosing one item calls each of these five methods exactly
            // once.
            foreach (var m in new[] { "OpenShop(StoreType)", "GenerateItems()", "RefreshShopPanel()", "ChooseShopItem(StoreItem)", "CloseShop()" })
                Assert.Equal(1, MethodTracer.Calls["StoreManager." + m]);
            // IsApplicable is refused, with a reason starting "[tiny function", and is not traced.
            Assert.StartsWith("StoreManager.IsApplicable(StoreItem)  [tiny function", Assert.Single(MethodTracer.Failed));
            Assert.DoesNotContain("StoreManager.IsApplicable(StoreItem)", MethodTracer.Traced);
            Assert.Equal("Dictionary<string, List<int[]>>", MethodTracer.Pretty(typeof(Dictionary<string, List<int[]>>)));
            Assert.Equal("ref float", MethodTracer.Pretty(typeof(float).MakeByRefType()));
            // The session dies here, inside the last traced call: its STEP line is the log's last.
            Assert.EndsWith("STEP  trace call: StoreManager.CloseShop()", Session.Log.TrimEnd());
            // The second sandbox loads the plug-in over this same folder instead of creating a
            // fresh one through Session.Load.
            Environment.SetEnvironmentVariable("SBD_TRACER_ROOT", Session.Root);
        });
        Sandbox.Run(() =>
        {
            // Because the folder is reused, the skip file written during the first session is read
            // at this start.
            StandInChainloader.LoadPlugin<Plugin>(Environment.GetEnvironmentVariable("SBD_TRACER_ROOT"));
            var level = StandInLevel.Build();
            EngineHost.Run(1f);
            // Only CloseShop is skipped, because the first session's log ended inside that call.
            Assert.Equal("StoreManager.CloseShop()", Assert.Single(MethodTracer.Skipped));
            Assert.Contains("StoreManager.CloseShop()", File.ReadAllLines(MethodTracer.SkipFilePath));
            Assert.Contains("StoreManager.OpenShop(StoreType)", MethodTracer.Traced);
            Assert.DoesNotContain("StoreManager.CloseShop()", MethodTracer.Traced);
            level.Shop.CloseShop();
            // A skipped method is left unpatched, so calling it adds no count.
            Assert.False(MethodTracer.Calls.ContainsKey("StoreManager.CloseShop()"));
        });
    }

    [Fact]
    public void Tracer_off_patches_nothing_and_on_stops_at_TraceMaxMethods_shop_first()
    {
        Sandbox.Run(() =>
        {
            var level = Session.Start("[Debug]\nHookDelaySeconds = 0.5\n");
            level.Shop.OpenShop(StoreType.LevelUp);
            Assert.Empty(MethodTracer.Traced);
            Assert.Empty(MethodTracer.Calls);
            // No Harmony patch is present on OpenShop.
            Assert.Null(Harmony.GetPatchInfo(typeof(StoreManager).GetMethod(nameof(StoreManager.OpenShop))));
        });
        Sandbox.Run(() =>
        {
            Session.Start("[Discovery]\nTraceLevelUpMethods = true\nTraceMaxMethods = 3\n[Debug]\nHookDelaySeconds = 0.5\n");
            Assert.Equal(3, MethodTracer.Traced.Count);
            // With a cap of 3, all three traced methods are StoreManager ones.
            Assert.All(MethodTracer.Traced, t => Assert.StartsWith("StoreManager.", t));
        });
    }
}
