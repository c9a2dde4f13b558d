using UnityEngine.SceneManagement;

namespace SpellBrigadeDash.Game;

/// <summary>
/// Tells runs apart for DashSystem.CheckRun: a run is going while the active scene holds the game's
/// wizard (a GameplayPlayer). Every scene load gets a new handle, so a restarted run gets a new key.
/// </summary>
internal static class GameRun
{
    public static string Status { get; private set; } = "not read yet";

    /// <summary>"scene#handle" during a run, null otherwise (menus, loading).</summary>
    public static string? Key()
    {
        Scene s = SceneManager.GetActiveScene();
        if (UnityFind.All(typeof(GameplayPlayer)).Count == 0)
        {
            Status = $"no run: scene '{s.name}' has no GameplayPlayer";
            return null;
        }
        Status = $"scene '{s.name}' (handle {s.handle}) with a GameplayPlayer";
        return s.name + "#" + s.handle;
    }
}
