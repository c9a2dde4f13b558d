/*
 * Tests how DashSystem.Instance.Locator finds the local wizard. With a remote player present it
 * follows GameplayPlayer's owner flag, and with PlayerComponent = auto it scores components by
 * name. It also checks that the motor's isGhost flag blocks a dash.
 */
using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class WizardTests
{
    [Fact]
    public void Wizard_found_through_GameplayPlayer_local_flag_picks_it_and_the_body_is_not_the_spell_icon() => Sandbox.Run(() =>
    {
        var level = Session.Start(remote: true);
        var loc = DashSystem.Instance.Locator;
        // The spell icon is the bigger sprite: only its place under the spells canvas keeps it out.
        Assert.Contains("Local wizard: 'Wizard' via GameplayPlayer (GameplayPlayer.IsOwner = True), mode Rigidbody3D, radius 0.30, body 'Body', 1 other player(s).", Session.Log);
        // Pointers are compared so the check is about the same native object.
        Assert.Equal(level.Body.Pointer, loc.Local.MainRenderer.Pointer);
        Assert.Equal(level.Remote.gameObject.Pointer, Assert.Single(loc.Remotes).RootPtr);

        // The flag decides, not the order or the screen centre: hand the local flag to the other wizard.
        StandInLevel.SetOwner(level.Wizard.gameObject, 1);
        StandInLevel.SetOwner(level.Remote.gameObject, 0);
        loc.ForceSearch();
        EngineHost.Frame();
        Assert.Equal(level.Remote.gameObject.Pointer, loc.Local.RootPtr);
        Assert.Equal(level.Wizard.gameObject.Pointer, Assert.Single(loc.Remotes).RootPtr);
        Assert.Contains("Local wizard: 'Wizard (Remote)' via GameplayPlayer (GameplayPlayer.IsOwner = True)", Session.Log);
    });

    [Fact]
    public void Wizard_found_by_name_scoring_with_auto() => Sandbox.Run(() =>
    {
        var level = Session.Start("[GameHooks]\nPlayerComponent = auto\n");
        var loc = DashSystem.Instance.Locator;
        Assert.Equal(level.Wizard.gameObject.Pointer, loc.Local.RootPtr);
        // PlayerMotor heads LastCandidates with a score of 22, while GameplayPlayer is also
        // listed.
        Assert.StartsWith("PlayerMotor (score 22,", loc.LastCandidates[0]);
        Assert.Contains(loc.LastCandidates, c => c.StartsWith("GameplayPlayer (score"));
        Assert.Contains("Local wizard: 'Wizard' via PlayerMotor", Session.Log);
    });

    [Fact]
    public void Dead_flag_stops_the_dash() => Sandbox.Run(() =>
    {
        // Two charges let the second press dash whatever the blocked first press did to the count.
        var level = Session.Start("[Dash]\nCharges = 2\n[Debug]\nStartRunWithDash = true\n");
        level.Motor.isGhost = true;
        Session.Press(KeyCode.Space);
        // With isGhost set, the press does not move the wizard.
        Assert.Equal(Vector3.zero, level.Wizard.transform.position);
        level.Motor.isGhost = false;
        Session.Press(KeyCode.Space);
        // Once the flag is cleared, the dash moves the wizard 3 units along z.
        Assert.Equal(3f, level.Wizard.transform.position.z, 0.01f);
    });
}
