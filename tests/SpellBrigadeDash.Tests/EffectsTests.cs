/*
 * Drives dashes in a session and inspects the objects under the SpellBrigadeDash_FX root and the
 * level's own particle systems. It checks that each effect switch in ModConfig takes effect on the
 * next dash.
 */
using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class EffectsTests
{
    [Fact]
    public void Dash_spawns_its_effects_and_plays_the_games_burst_once_and_speed_lines_until_it_ends() => Sandbox.Run(() =>
    {
        // RechargeSeconds = 0 keeps a charge for every press. Each press is followed by 0.05 s of
        // frames, so the dash is still running when checked.
        var level = Session.Start("[Debug]\nStartRunWithDash = true\n[Dash]\nRechargeSeconds = 0\n");
        Session.Press(KeyCode.Space, 0.05f);
        var root = GameObject.Find("SpellBrigadeDash_FX").transform;
        var sprites = root.GetComponentsInChildren<SpriteRenderer>().Select(r => r.sprite.name).ToList();
        foreach (var s in new[] { "SBD_SoftCircle", "SBD_Sparkle", "SBD_Streak" }) Assert.Contains(s, sprites);
        // The afterimage mesh has the same vertex count as the body's skinned mesh, so it is built
        // from that body.
        Assert.Equal(level.Body.GetComponent<SkinnedMeshRenderer>().sharedMesh.vertexCount, root.Find("SBD_Afterimage").GetComponentInChildren<MeshFilter>().sharedMesh.vertexCount);
        var lines = root.Find("SBD_GameSpeedLines").GetComponent<ParticleSystem>();
        Assert.True(lines.isPlaying);
        Assert.Equal(1, level.TeleportBurst.playCount);
        // After 0.2 s the dash is over: the speed lines stop and the burst count stays at 1, so
        // the burst fires once per dash rather than once per frame.
        EngineHost.Run(0.2f);
        Assert.False(lines.isPlaying);
        Assert.Equal(1, level.TeleportBurst.playCount);

        ModConfig.GameTeleportBurst.Value = false;
        Session.Press(KeyCode.Space, 0.05f);
        Assert.Equal(1, level.TeleportBurst.playCount);
        Assert.True(lines.isPlaying);
        ModConfig.GameSpeedLines.Value = false;
        EngineHost.Run(0.2f);
        Session.Press(KeyCode.Space, 0.05f);
        Assert.False(lines.isPlaying || level.SpeedLines.isPlaying);
    });

    [Fact]
    public void GameFx_finds_a_burst_elsewhere_in_the_scene_and_reports_missing_speed_lines() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Debug]\nStartRunWithDash = true\n");
        // Moving the burst out of the wizard's hierarchy and away from it checks the scene-wide
        // search and the move onto the wizard at the origin.
        level.TeleportBurst.transform.SetParent(null);
        level.TeleportBurst.transform.position = new Vector3(5f, 0f, 5f);
        UnityEngine.Object.DestroyImmediate(level.SpeedLines.gameObject);
        Session.Press(KeyCode.Space, 0.05f);
        Assert.Equal(1, level.TeleportBurst.playCount);
        Assert.Equal(Vector3.zero, level.TeleportBurst.transform.position); // moved to the wizard
        Assert.Equal("teleport burst: 'TeleportBurst' from the scene; speed lines: none found (no 'SpeedLines' particle system)", SpellBrigadeDash.Game.GameFx.Status);
        Assert.NotEqual(Vector3.zero, level.Wizard.transform.position);
    });
}
