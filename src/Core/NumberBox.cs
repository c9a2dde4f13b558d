/*
 * Boxes a float as float, int or double so callers get an object of the exact runtime type they
 * ask for; any other type throws ArgumentException.
 */
using System;

namespace SpellBrigadeDash.Core;

// Converts a float value into a boxed value of the requested number type
// (float, int or double).
public static class NumberBox
{
    public static object As(float value, Type type)
    {
        if (type == typeof(float)) return value;
        // The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
        if (type == typeof(int)) return (int)value;
        if (type == typeof(double)) return (double)value;
        throw new ArgumentException($"Not a supported number type: {type.Name}", nameof(type));
    }
}
