using SpellBrigadeDash.Core;
using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class ChargeTests
{
    [Fact]
    public void Charges_locked_before_the_Dash_card_spent_refused_when_empty_and_refilled_one_at_a_time() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Dash]\nDistance = 1\nCharges = 2\nRechargeSeconds = 2\n");
        var t = level.Wizard.transform;
        // Each press: a tap, then 0.2 s of frames; the wizard faces +z.
        float PressZ() { Session.Press(KeyCode.Space, 0.2f); return t.position.z; }
        Assert.Equal(0f, PressZ(), 0.001f);       // locked
        DashSystem.Instance.ApplyCard(DashCardId.Dash);
        Assert.Equal(1f, PressZ(), 0.01f);
        Assert.Equal(2f, PressZ(), 0.01f);
        Assert.Equal(2f, PressZ(), 0.01f);        // empty
        EngineHost.Run(1.3f);
        Assert.Equal(2f, PressZ(), 0.01f);        // 1.9 s after the first dash: still empty
        EngineHost.Run(0.2f);
        Assert.Equal(3f, PressZ(), 0.01f);        // 2.3 s: one charge back
        Assert.Equal(3f, PressZ(), 0.01f);        // only one
        Assert.Contains("Dash locked until the Dash card is picked", Session.Log);
    });
}
