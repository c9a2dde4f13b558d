/*
 * Pure spacing math for a list of rows: how much room the stock layout needs, and what gap fits
 * the rows into a given room.
 */
using System;

namespace SpellBrigadeDash.Core;

// Spacing rule for the card list, shared by the live rows and the pure test:
// rows keep their intrinsic height; the gap between them is only ever
// reduced (never grown) and only when the rows would otherwise
// overflow the list.
public static class ListFit
{
    // The room the stock rows+spacing layout is designed for.
    public static float DesignedRoom(float rows, float rowHeight, float baseSpacing)
    {
        // E.g. 4 rows of height 100 with spacing 10 need 400 + 30 = 430.
        return rows <= 0f ? 0f : rows * rowHeight + (rows - 1f) * baseSpacing;
    }

    // Stock spacing while the rows fit the room; otherwise the gap that makes them fit,
    // never below minSpacing and never above baseSpacing.
    public static float Spacing(float room, float rowsHeight, int count, float baseSpacing, float minSpacing)
    {
        // With fewer than two rows there is no gap to adjust, and a room of zero or less means no
        // room is known.
        if (count < 2 || room <= 0f)
        {
            return baseSpacing;
        }
        if (rowsHeight + baseSpacing * (count - 1) <= room)
        {
            return baseSpacing; // designed layout fits: stock spacing
        }
        // E.g. room 400, rows 380 and count 5 give (400 - 380) / 4 = 5, within [min, base]; if the
        // rows alone overflow, the value goes negative and minSpacing wins.
        float fittedGap = (room - rowsHeight) / (count - 1);
        return Math.Max(minSpacing, Math.Min(baseSpacing, fittedGap));
    }
}
