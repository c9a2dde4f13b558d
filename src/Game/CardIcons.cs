using System.IO;
using SpellBrigadeDash.Core;
using UnityEngine;

namespace SpellBrigadeDash.Game;

/// <summary>The dash cards' art: a PNG per card beside the plug-in, named by CardArt.IconFile.
/// Each is loaded once; a missing or unreadable file gives null (callers fall back).</summary>
internal static class CardIcons
{
    private static readonly Dictionary<DashCardId, Sprite?> Loaded = new();

    public static Sprite? For(DashCardId card)
    {
        // A missing file stays null for good; a sprite the engine destroyed (scene unload) is loaded again.
        if (Loaded.TryGetValue(card, out var known) && (known is null || known != null)) return known;
        Sprite? sprite = null;
        var file = Path.Combine(Path.GetDirectoryName(typeof(CardIcons).Assembly.Location) ?? "", CardArt.IconFile(card));
        try
        {
            if (File.Exists(file))
            {
                var tex = new Texture2D(2, 2);
                if (ImageConversion.LoadImage(tex, File.ReadAllBytes(file)))
                {
                    sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
                    sprite.name = "SBD_" + card;
                }
                else ModLog.WarnOnce("icon-" + card, $"Card art {file} is not a PNG the game can read.");
            }
            else ModLog.InfoOnce("icon-" + card, $"Card art {file} not found; the card borrows a game icon.");
        }
        catch (Exception e) { ModLog.WarnOnce("icon-" + card, $"Card art {file} failed to load: {e.Message}"); }
        Loaded[card] = sprite;
        return sprite;
    }
}
