/*
 * Exercises the dash bar in a sandboxed session, and the hex colour parser that reads its
 * configured colours. The first test is one timeline: key presses and engine runs advance a shared
 * clock. Each assertion reads segment colour, size, visibility or the frame's anchored position as
 * that clock stands, so moving or retiming a step changes what later steps see. The second test
 * calls FxAssets.ParseColor directly against a fallback colour.
 */
using SpellBrigadeDash.Fx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class BarTests
{
    /// <summary>
    /// Sums the red, green and blue differences; alpha is not compared. For example, pure green
    /// against (0.03, 0.97, 0.02) gives 0.08 and passes.
    /// </summary>
    static void Near(Color want, Color got) => Assert.True(Mathf.Abs(want.r - got.r) + Mathf.Abs(want.g - got.g) + Mathf.Abs(want.b - got.b) < 0.1f, $"{want} != {got}");

    [Fact]
    public void Bar_shows_slots_under_the_wizard_reddens_on_empty_press_flashes_fades_and_hides_when_paused_or_dead() => Sandbox.Run(() =>
    {
        // Each bar state gets its own pure colour so the Near checks can tell them apart, and two
        // charges refilling over 2 s make partial fills measurable.
        var level = Session.Start("[Debug]\nStartRunWithDash = true\n[Dash]\nCharges = 2\nRechargeSeconds = 2\n" +
            "[Bar]\nHideDelaySeconds = 0.5\nFillColor = #00FF00\nChargingColor = #0000FF\nFlashColor = #FFFF00\nEmptyPressColor = #FF0000\n");
        var bar = Resources.FindObjectsOfTypeAll<GameObject>().Single(g => g.name == "SpellBrigadeDash_Bar");
        Assert.False(bar.activeSelf); // full since the start: faded out
        var frame = bar.transform.Find("Frame").GetComponent<Image>();
        Image Seg(int i) => frame.transform.Find("Segment" + i).GetComponent<Image>();

        Session.Press(KeyCode.Space, 0.3f);
        Assert.True(bar.activeSelf);
        Near(Color.green, Seg(0).color);
        Near(Color.blue, Seg(1).color);
        // At 0.3 s into a 2 s recharge the spent segment is about 15% full, so its width must be
        // under half the full segment's.
        Assert.True(Seg(1).enabled && Seg(1).rectTransform.sizeDelta.x < Seg(0).rectTransform.sizeDelta.x * 0.5f);
        Vector3 Feet() => level.Camera.WorldToScreenPoint(level.Wizard.transform.position);
        Vector2 at = frame.rectTransform.anchoredPosition;
        Assert.Equal(Feet().x, at.x, 0.5f);
        // The frame sits on the wizard's screen point, 14 units lower.
        Assert.Equal(Feet().y - 14f, at.y, 0.5f);

        Session.Press(KeyCode.Space, 0.3f);
        Assert.False(Seg(1).enabled);
        Near(Color.blue, Seg(0).color);
        Session.Press(KeyCode.Space, 0.05f); // empty: red, shaken sideways
        Assert.True(Seg(0).color.r > 0.8f && Seg(0).color.b < 0.2f);
        Assert.True(Mathf.Abs(frame.rectTransform.anchoredPosition.x - Feet().x) > 1f);
        // After 0.4 s the shake has ended and the frame is back over the wizard.
        EngineHost.Run(0.4f);
        Assert.Equal(Feet().x, frame.rectTransform.anchoredPosition.x, 0.5f);

        bool flashed = false;
        // Waits up to 90 frames for the refill flash, seen as yellow (red and green both high);
        // 0.35 s later the segment is green again.
        for (int i = 0; i < 90 && !flashed; i++) { EngineHost.Frame(); flashed = Seg(0).color.r > 0.9f && Seg(0).color.g > 0.9f; }
        Assert.True(flashed);
        EngineHost.Run(0.35f);
        Near(Color.green, Seg(0).color);

        EngineHost.Run(2f); // full again: stays for HideDelaySeconds, then fades
        Assert.True(bar.activeSelf);
        EngineHost.Run(0.8f);
        Assert.False(bar.activeSelf);

        Session.Press(KeyCode.Space, 0.1f);
        Assert.True(bar.activeSelf);
        Assert.Equal(("SBD_Pill", Image.Type.Sliced), (Seg(0).sprite.name, Seg(0).type)); // Rounded
        // A changed sprite setting reaches the frame image after one frame.
        ModConfig.BarSpriteName.Value = "Spell_Icon";
        EngineHost.Frame();
        Assert.Equal("Spell_Icon", frame.sprite.name);
        // Opening the pause menu or turning the motor into a ghost hides the bar on the next
        // frame; closing the menu brings it back.
        level.PauseMenu.Open();
        EngineHost.Frame();
        Assert.False(bar.activeSelf);
        level.PauseMenu.Close();
        EngineHost.Frame();
        Assert.True(bar.activeSelf);
        level.Motor.isGhost = true; // dead
        EngineHost.Frame();
        Assert.False(bar.activeSelf);
    });

    [Fact]
    public void ParseColor_reads_rgb_and_rgba_hex_and_falls_back_on_bad_text() => Sandbox.Run(() =>
    {
        // The fallback's distinct alpha makes a fallback result unmistakable. Eight digits carry
        // alpha (80 hex is 128/255), and surrounding spaces and a missing # are accepted. Three or
        // seven digits, non-hex digits, inner spaces, colour names, null and empty all give the
        // fallback.
        var fb = new Color(0.1f, 0.2f, 0.3f, 0.4f);
        Assert.Equal(new Color(1f, 0f, 0f, 128 / 255f), FxAssets.ParseColor("#FF000080", fb));
        Assert.Equal(new Color(0f, 1f, 0f, 1f), FxAssets.ParseColor(" 00ff00 ", fb));
        Assert.Equal(new Color(0f, 0f, 1f, 1f), FxAssets.ParseColor("#0000FF", fb));
        foreach (var bad in new[] { null, "", "#FFF", "#FF0000F", "#GG0000", "#FF 000", "red" })
            Assert.Equal(fb, FxAssets.ParseColor(bad, fb));
    });
}
