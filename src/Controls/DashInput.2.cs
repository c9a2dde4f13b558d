namespace SpellBrigadeDash.Controls;

using System;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Reads dash and movement input, preferring the Unity Input System and falling back to the legacy
/// Unity Input Manager. The backend is chosen once, on the first poll.
/// </summary>
internal sealed class DashInput
{
    private IInputBackend? _backend;
    private bool _triedInit;
    public string BackendName => _backend?.Name ?? "none";

    /// <summary>True on the frame the dash key goes down (from whichever backend is live).</summary>
    public bool DashPressed { get; private set; }

    /// <summary>Current movement intent: WASD / gamepad stick, combined.</summary>
    public Vector2 Move { get; private set; }

    public void Poll()
    {
        // Creation is attempted once. If both backends fail, dash input stays off for the rest of
        // the session.
        if (!_triedInit)
        {
            _triedInit = true;
            ModLog.Step("input: creating backend");
            // Legacy input is tried only when the Input System backend returns null.
            _backend = TryInputSystem() ?? TryLegacy();
            ModLog.Info("Input backend: " + BackendName);
        }

        if (_backend == null)
        {
            DashPressed = false;
            Move = Vector2.zero;
            return;
        }

        // A backend that throws reports no press and no movement for that frame. The error is
        // logged through a 30-second throttle instead of every frame.
        try
        {
            DashPressed = _backend.DashPressed();
            Move = _backend.Move();
        }
        catch (Exception e)
        {
            ModLog.ErrorThrottled("input", e, Time.unscaledTime, 30f);
            DashPressed = false;
            Move = Vector2.zero;
        }
    }

    /// <summary>True on the frame a dash-debug hotkey goes down and the modifier, if any, is held.</summary>
    public bool DebugPressed(DebugKey key)
    {
        // "== true" turns a missing backend into false.
        try { return _backend?.DebugPressed(key) == true; }
        catch { return false; }
    }

    /// <summary>
    /// Kept out of line so a failure to load the Input System backend's types is raised inside this
    /// try, not while Poll is compiled.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IInputBackend? TryInputSystem()
    {
        try
        {
            return InputSystemBackend.Create();
        }
        catch (Exception e)
        {
            ModLog.Info($"New Input System not usable ({e.GetType().Name}: {e.Message}); trying legacy input.");
            return null;
        }
    }

    /// <summary>
    /// Kept out of line for the same reason as TryInputSystem.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IInputBackend? TryLegacy()
    {
        try
        {
            return LegacyInputBackend.Create();
        }
        catch (Exception e)
        {
            ModLog.Error("No usable input backend: " + e.Message + ". Dash disabled.");
            return null;
        }
    }
}
