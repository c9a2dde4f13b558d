namespace SpellBrigadeDash.Controls;

using UnityEngine;

/// <summary>
/// An input source: the Unity Input System, or the legacy UnityEngine.Input.
/// </summary>
internal interface IInputBackend
{
    string Name { get; }

    /// <summary>
    /// True only on the frame the press lands, not while held.
    /// </summary>
    bool DashPressed();

    /// <summary>
    /// Unnormalized: keyboard diagonals reach length √2.
    /// </summary>
    Vector2 Move();

    /// <summary>True on the frame the bound debug key goes down, with its modifier if one is set.</summary>
    bool DebugPressed(DebugKey key);
}

/// <summary>The dash-debug hotkeys.</summary>
internal enum DebugKey { Report, ToggleDash, ExtraCharge, QuickRecovery, LongStride, BlazingDash, EtherealStep }
