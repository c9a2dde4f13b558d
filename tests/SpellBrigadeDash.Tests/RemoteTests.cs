using System.Numerics;
using SpellBrigadeDash.Core;
using Xunit;
using V3 = UnityEngine.Vector3;

namespace SpellBrigadeDash.Tests;

public class RemoteTests
{
    [Fact]
    public void Remote_fast_move_is_detected_once_with_afterimages_and_iframes() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Multiplayer]\nRemoteIFrames = true\n[Debug]\nHookDelaySeconds = 0.5\nStartRunWithDash = true\n",
            remote: true, WizardBody.Rigidbody2D);
        var health = level.Remote.HealthContainer;
        health.TakeDamage(10f);
        Assert.Equal(90f, health.CurrentHealth);

        // 12 frames at the dash speed (3 units in 0.12 s), straight up the screen.
        for (int i = 0; i < 12; i++) { level.Remote.transform.position += V3.up * (25f / 60f); UnityEngine.EngineHost.Frame(); }
        health.TakeDamage(10f);
        Assert.Equal(90f, health.CurrentHealth);
        Assert.Contains("other players' detected 1", Mod.Status());
        var ghosts = UnityEngine.Object.FindObjectsOfType<UnityEngine.SpriteRenderer>().Where(r => r.transform.parent?.name == "SBD_Afterimage").ToList();
        Assert.NotEmpty(ghosts);
        Assert.All(ghosts, g => Assert.Equal(-4f, g.transform.position.x, 0.01f));

        UnityEngine.EngineHost.Run(0.5f);
        health.TakeDamage(10f);
        Assert.Equal(80f, health.CurrentHealth);
        Assert.Contains("other players' detected 1", Mod.Status());

        Session.Press(UnityEngine.KeyCode.Space);
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(Session.Log, "Co-op: .* own mod protects them while dashing"));
    });

    [Fact]
    public void RemoteDashDetector_loses_an_edge_inside_the_cooldown_and_forgets_pruned_players()
    {
        var d = new RemoteDashDetector { Cooldown = 0.5f };   // 15 u/s over 0.1 s
        bool At(float t, float x) => d.Observe(1, new Vector3(x, 0f, 0f), t);
        Assert.False(At(0f, 0f));
        Assert.False(At(0.04f, 2f));   // under half a window of history
        Assert.True(At(0.05f, 2f));    // 40 u/s
        Assert.False(At(0.3f, 2.5f));  // slowed down
        Assert.False(At(0.45f, 5f));   // fast again inside the cooldown: lost
        Assert.False(At(0.6f, 8.5f));  // and stays lost while fast
        Assert.False(At(0.9f, 8.5f));
        Assert.True(At(1.05f, 11f));   // slow, then fast past the cooldown
        d.Prune(10f, 5f);
        Assert.False(At(10f, 11f));    // a forgotten player starts over
        Assert.True(At(10.05f, 13f));
    }
}
