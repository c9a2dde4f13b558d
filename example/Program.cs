// The host's part, and no more: points the loader at a folder, loads the plug-in, lets the stand-in
// game build its level and runs a few seconds of frames with a dash press, then shuts down. The
// mod's log, config and files stay in that folder (default: example/run).
using BepInEx.Unity.IL2CPP;
using SpellBrigadeDash;
using UnityEngine;

string root = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("example", "run"));
string cfg = Path.Combine(root, "config", Plugin.Guid + ".cfg");
if (!File.Exists(cfg))
{
    // The player's own settings: the dash starts unlocked, so the press below dashes.
    Directory.CreateDirectory(Path.GetDirectoryName(cfg)!);
    File.WriteAllText(cfg, "[Debug]\nStartRunWithDash = true\n\n[Internal]\nConfigVersion = 10\n");
}

StandInChainloader.LoadPlugin<Plugin>(root);
var level = StandInLevel.Build();
EngineHost.Run(1f);
Vector3 before = level.Wizard.transform.position;
EngineHost.KeyDown(KeyCode.W);
EngineHost.Tap(KeyCode.Space);
EngineHost.Run(0.5f);
EngineHost.KeyUp(KeyCode.W);
EngineHost.Run(3f);
Console.WriteLine($"Wizard moved from {before} to {level.Wizard.transform.position}; HP {level.Health.CurrentHealth}/{level.Health.MaxHealth}.");
EngineHost.Quit();
Console.WriteLine($"Log, config and files: {root}");
