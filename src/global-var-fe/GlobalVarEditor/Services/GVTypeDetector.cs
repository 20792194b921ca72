/*
 * Guesses a type from text by trying bool, then integer, then floating point in invariant culture,
 * falling back to String.
 */
using System.Globalization;
using GlobalVarEditor.Models;

namespace GlobalVarEditor.Services;

public static class GVTypeDetector
{
    public static GVType Detect(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return GVType.String;

        if (bool.TryParse(value, out _))
            return GVType.Bool;

        // Example: "42" gives Int, "3000000000" gives Long, and "1.5" or "1e3" fall through to
        // Double because Integer style accepts no point or exponent.
        if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l))
        {
            return l is >= int.MinValue and <= int.MaxValue
                ? GVType.Int
                : GVType.Long;
        }

        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            return GVType.Double;

        return GVType.String;
    }
}
