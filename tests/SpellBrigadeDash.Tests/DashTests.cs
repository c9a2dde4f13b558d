using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class DashTests
{
    private static void Near(float x, float y, float z, Vector3 at) =>
        Assert.True(Vector3.Distance(new Vector3(x, y, z), at) < 0.02f, $"wizard at {at.x:0.000} {at.y:0.000} {at.z:0.000}");

    // A tap of Space with a movement key held.
    private static void Dash(KeyCode held)
    {
        EngineHost.KeyDown(held);
        Session.Press(KeyCode.Space);
        EngineHost.KeyUp(held);
    }

    [Fact]
    public void Dash_moves_Distance_along_facing_then_camera_relative_input_and_buffers_a_press_near_its_end() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Dash]\nCharges = 5\nDuration = 0.2\n[Debug]\nStartRunWithDash = true\n");
        var t = level.Wizard.transform;
        t.rotation = Quaternion.Euler(0f, 180f, 0f);
        Session.Press(KeyCode.Space);
        Near(0f, 0f, -3f, t.position);

        // The camera looks along -x: W is -x, D is +z.
        level.Camera.transform.rotation = Quaternion.Euler(55f, -90f, 0f);
        Dash(KeyCode.W);
        Near(-3f, 0f, -3f, t.position);

        // A press too early in a dash is dropped; one in its last InputBufferSeconds follows it.
        EngineHost.KeyDown(KeyCode.D);
        EngineHost.Tap(KeyCode.Space);
        EngineHost.Frame();
        Session.Press(KeyCode.Space);
        Near(-3f, 0f, 0f, t.position);
        EngineHost.Tap(KeyCode.Space);
        EngineHost.Run(8 / 60f);
        Session.Press(KeyCode.Space);
        Near(-3f, 0f, 6f, t.position);
    });

    [Fact]
    public void Dash_in_2D_on_legacy_input_moves_on_xy_and_stops_at_a_wall_through_CircleCast() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Controls]\nKeyboardBinding =\nGamepadBinding =\n[Dash]\nCharges = 2\n[Debug]\nStartRunWithDash = true\n", body: WizardBody.Rigidbody2D);
        Assert.Contains("Input backend: Legacy", Session.Log);
        var t = level.Wizard.transform;
        Dash(KeyCode.W);
        Near(0f, 3f, 0f, t.position);
        // The wall's face is at x = 2; the body's radius is 0.3.
        Dash(KeyCode.D);
        Assert.InRange(t.position.x, 1.6f, 1.75f);
        Assert.Equal(3f, t.position.y, 0.01f);
    });

    [Fact]
    public void Dash_stops_at_a_wall_and_the_map_edge_and_crosses_enemies_only_with_PassThroughEnemies() => Sandbox.Run(() =>
    {
        // No BlockingLayers: the collision matrix's layers block, enemies among them.
        var level = Session.Start("[Dash]\nCharges = 4\nBlockingLayers =\nPassThroughEnemies = true\n[Debug]\nStartRunWithDash = true\n");
        var t = level.Wizard.transform;
        Dash(KeyCode.W);   // through the goblin at z = 1.5
        Near(0f, 0f, 3f, t.position);
        Dash(KeyCode.D);   // the wall's face is at x = 2
        Assert.InRange(t.position.x, 1.6f, 1.75f);
        t.position = new Vector3(-6.5f, 0f, 3f);
        Dash(KeyCode.A);   // the walkable area ends at x = -8
        Assert.InRange(t.position.x, -8f, -7.9f);

        ModConfig.PassThroughEnemies.Value = false;
        DashSystem.Instance.Locator.Local.CachedMask = null;
        t.position = Vector3.zero;
        Dash(KeyCode.W);   // the goblin's front is at z = 1.1
        Assert.InRange(t.position.z, 0.7f, 0.85f);
    });
}
