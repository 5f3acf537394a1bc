using System.Globalization;

namespace Padronizando.Helpers;

/// <summary>
/// User text in, numbers out. Users type "2,5" as often as "2.5", so both read alike; empty or
/// unreadable text gives the fallback.
/// </summary>
public static class FormatHelper
{
    public static double ToDouble(string text, double fallback)
    {
        return double.TryParse(text?.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
            ? value : fallback;
    }

    public static int ToInt(string text, int fallback)
    {
        return int.TryParse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)
            ? value : fallback;
    }

    public static double ValidateReal(string text, double fallback) => ToDouble(text, fallback);

    public static int ValidateInt(string text, int fallback) => ToInt(text, fallback);

    /// <summary>Two decimals, in the machine's culture, for the texts put in the drawing.</summary>
    public static string Format2(double value) => value.ToString("F2");

    /// <summary>A number for LISP: always a dot and never an exponent, whatever the machine's culture.</summary>
    public static string FormatInvariant(double value) => value.ToString("0.##########", CultureInfo.InvariantCulture);
}
