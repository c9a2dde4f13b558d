/*
 * Polls dash, movement and debug keys through one backend chosen lazily. The first Poll tries the
 * Input System and then the legacy backend, and that choice is never retried. If both fail, every
 * poll reports no press and no movement. DashPressed and Move are only refreshed by Poll, so they
 * hold the values from the most recent call.
 */
using System;
using System.Runtime.CompilerServices;
using SpellBrigadeDash.Core;
using UnityEngine;

namespace SpellBrigadeDash.Controls;

// Picks the input backend once, on the first poll. The Input System path is the primary
// implementation; the legacy path is loaded only when that fails.
internal sealed class DashInput
{
    private IInputBackend? _backend;
    private bool _triedInit;

    public string BackendName => _backend?.Name ?? "none";

    // Whether dash was pressed, as of the last poll.
    public bool DashPressed { get; private set; }

    // Last polled movement direction.
    public Vector2 Move { get; private set; }

    public void Poll()
    {
        if (!_triedInit)
        {
            // Set before trying, so a failed creation is not repeated on later polls.
            _triedInit = true;
            ModLog.Step("input: creating backend");
            // Input System first; the legacy backend is never referenced unless
            // TryInputSystem fails.
            _backend = TryInputSystem() ?? TryLegacy();
            ModLog.Info($"Input backend: {BackendName}");
        }
        if (_backend == null)
        {
            DashPressed = false;
            Move = Vector2.zero;
            return;
        }
        try
        {
            DashPressed = _backend.DashPressed();
            Move = _backend.Move();
        }
        catch (Exception e)
        {
            // A backend that throws stays selected; the error goes through ModLog.ErrorThrottled
            // on the unscaled clock, and both outputs reset so a failure never leaves a stale
            // press.
            ModLog.ErrorThrottled("input", e, Time.unscaledTime, 30f);
            DashPressed = false;
            Move = Vector2.zero;
        }
    }

    /// <summary>
    /// Queries the backend directly rather than the Poll snapshot, and returns false before the
    /// first Poll, with no backend, or on any exception.
    /// </summary>
    public bool DebugPressed(DebugKey key)
    {
        try
        {
            return _backend != null && _backend.DebugPressed(key);
        }
        catch
        {
            return false;
        }
    }

    // Not inlined, so a backend's types are only touched when its method actually runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IInputBackend? TryInputSystem()
    {
        try
        {
            return InputSystemBackend.Create();
        }
        catch (Exception e)
        {
            // Logged only as info, because the legacy backend is tried next.
            ModLog.Info($"New Input System not usable ({e.GetType().Name}: {e.Message}); trying legacy input.");
            return null;
        }
    }

    /// <summary>
    /// This method only runs when TryInputSystem returned null.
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
            // Logged as an error because no backend remains, so the dash gets no input.
            ModLog.Error($"No usable input backend: {e.Message}. Dash disabled.");
            return null;
        }
    }
}
