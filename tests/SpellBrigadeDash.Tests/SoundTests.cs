using SpellBrigadeDash.Game;
using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class SoundTests
{
    [Fact]
    public void Dash_sound_plays_the_hinted_FMOD_event_at_the_feet() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Debug]\nStartRunWithDash = true\nHookDelaySeconds = 0\n");
        // Taken before the press, because the event is expected at the position the dash starts
        // from.
        var feet = level.Wizard.transform.position;
        Session.Press(KeyCode.Space);
        // Amb_Wind_Dash_Loop also holds "dash", but loops and ambience are never picked.
        Assert.Equal((StandInLevel.DashEvent, feet), Assert.Single(FMODUnity.RuntimeManager.Played));
        Assert.StartsWith($"FMOD: auto-picked FMOD event '{StandInLevel.DashEvent}'", DashSystem.Instance.Sound.Status);
    });

    [Fact]
    public void Dash_sound_plays_the_configured_FMOD_event() => Sandbox.Run(() =>
    {
        Session.Start("[Debug]\nStartRunWithDash = true\n[Sound]\nFmodEvent = event:/UI/SFX_UI_Click\n");
        Session.Press(KeyCode.Space);
        Assert.Equal("event:/UI/SFX_UI_Click", Assert.Single(FMODUnity.RuntimeManager.Played).Path);
    });

    [Fact]
    public void Dash_sound_goes_silent_after_a_missing_FMOD_event_fails() => Sandbox.Run(() =>
    {
        // RechargeSeconds = 0 lets the second press dash again, so it shows whether a failed event
        // is tried a second time.
        Session.Start("[Debug]\nStartRunWithDash = true\n[Dash]\nRechargeSeconds = 0\n[Sound]\nFmodEvent = event:/Nope\n");
        Session.Press(KeyCode.Space);
        Session.Press(KeyCode.Space);
        Assert.Empty(FMODUnity.RuntimeManager.Played);
        Assert.Equal("FMOD: playing 'event:/Nope' failed: [FMOD] Event not found: event:/Nope", DashSystem.Instance.Sound.Status);
        // Exactly one failure line in the log, and nothing played: after the first failure the
        // sound stays silent without throwing.
        Assert.Single(Session.Log.Split('\n'), l => l.Contains("Dash sound: playing 'event:/Nope' failed"));
        Assert.Empty(EngineHost.Exceptions);
    });

    [Fact]
    public void Dash_sound_falls_back_to_a_short_dash_AudioClip_without_FMOD() => Sandbox.Run(() =>
    {
        Session.Start("[Debug]\nStartRunWithDash = true\n[Sound]\nVolume = 0.5\n");
        Session.Press(KeyCode.Space);
        Assert.False(FmodSound.Available);
        var played = UnityEngine.Object.FindObjectsOfType<AudioSource>().SelectMany(s => s.StandInPlayed).ToList();
        // The configured Volume of 0.5 arrives as the clip's volume scale.
        Assert.Equal(("SFX_Player_Dash_Whoosh", 0.5f), Assert.Single(played.Select(p => (p.Clip.name, p.VolumeScale))));
    }, withoutFmod: true);

    [Fact]
    public void Fallback_clip_is_the_exact_ClipName_else_a_short_hinted_clip_never_a_long_one()
    {
        Sandbox.Run(() =>
        {
            // ClipName matches regardless of case: "sfx_fire_cast" selects 'SFX_Fire_Cast'.
            Session.Start("[Debug]\nStartRunWithDash = true\n[Sound]\nClipName = sfx_fire_cast\n");
            Session.Press(KeyCode.Space);
            Assert.StartsWith("using 'SFX_Fire_Cast' (0.60s)", DashSystem.Instance.Sound.Status);
        }, withoutFmod: true);
        Sandbox.Run(() =>
        {
            Session.Start("[Debug]\nStartRunWithDash = true\n[Sound]\nClipNameHints = battle,click\n");
            Session.Press(KeyCode.Space);
            // Of the clips the hints can match, the status names the 0.10s click clip and not one
            // found through "battle".
            Assert.Equal("using 'SFX_UI_Click' (0.10s) via mixer 'SFX'", DashSystem.Instance.Sound.Status);
        }, withoutFmod: true);
    }
}
