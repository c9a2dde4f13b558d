/*
 * Derives a dash card's icon file name from its enum name by putting an underscore before each
 * interior capital, lowering every letter and adding ".png".
 */
using System;
using System.Text;

namespace SpellBrigadeDash.Core;

// The asset half of a dash card: this is the only place the snake_case icon file name is
// derived. Kept free of Unity so the derivation is host-testable.
public static class CardArt
{
    // DashCardId.ExtraCharge -> "extra_charge.png".
    public static string IconFile(DashCardId card)
    {
        string id = card.ToString();
        var sb = new StringBuilder(id.Length + 8);
        for (int i = 0; i < id.Length; i++)
        {
            char ch = id[i];
            // The i > 0 check stops a leading capital from producing a leading underscore; e.g.
            // "BlazingDash" becomes "blazing_dash.png". Consecutive capitals would each get their
            // own underscore.
            if (char.IsUpper(ch) && i > 0)
            {
                sb.Append('_');
            }
            sb.Append(char.ToLowerInvariant(ch));
        }
        return sb.Append(".png").ToString();
    }
}
