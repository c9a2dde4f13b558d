namespace SpellBrigadeDash.Core;

using System;

public static class NumberBox
{
    /// <summary>Converts a number to the given numeric type.</summary>
    public static object As(float value, Type type)
    {
        // Each branch boxes exactly the requested type. A boxed float can't be unboxed as int or
        // double.
        if (type == typeof(float)) return value;
        // Truncates toward zero: 2.7 becomes 2 and -2.7 becomes -2.
        if (type == typeof(int)) return (int)value;
        if (type == typeof(double)) return (double)value;
        throw new ArgumentException("Not a supported number type: " + type.Name, nameof(type));
    }
}
