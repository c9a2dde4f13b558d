namespace SpellBrigadeDash.Core;

using System;

public static class ListFit
{
    /// <summary>The room N rows would take at the base spacing — i.e. the column the UI is designed for.</summary>
    public static float DesignedRoom(float rows, float rowHeight, float baseSpacing)
        => rows <= 0f ? 0f : rows * rowHeight + (rows - 1f) * baseSpacing;

    /// <summary>
    /// The spacing that makes <paramref name="count"/> rows (of <paramref name="rowsHeight"/> total) fit
    /// <paramref name="room"/>. If they fit at <paramref name="baseSpacing"/> it is untouched; otherwise the
    /// remainder is shared out, down to <paramref name="minSpacing"/>.
    /// </summary>
    public static float Spacing(float room, float rowsHeight, int count, float baseSpacing, float minSpacing)
    {
        // With fewer than two rows there is no gap to shrink. With no known room, the base spacing
        // stays.
        if (count < 2 || room <= 0f) return baseSpacing;
        if (rowsHeight + (baseSpacing * (count - 1)) <= room) return baseSpacing;
        // Example: 5 rows totalling 180 in a room of 200 gives a gap of 20 / 4 = 5.
        float spacing = (room - rowsHeight) / (count - 1);
        // A negative share is raised to minSpacing, so rows can still overflow the room.
        return Math.Max(minSpacing, Math.Min(baseSpacing, spacing));
    }
}
