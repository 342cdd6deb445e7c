// Stand-in for the ST parser library: reads the values of ST literals.
using System.Globalization;
using System.Text.RegularExpressions;

namespace StParser.Parsers;

/// <summary>
/// Reads literal texts into the value formats of the language: UDINT uint, REAL float, BOOL bool,
/// TIME uint milliseconds, DT uint seconds since 2000-01-01. Each method returns null and an error
/// message when the text is not a valid literal.
/// </summary>
public static class LiteralParser
{
    private static readonly Regex TimePart = new(@"\G(\d+)(ms|d|h|m|s)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private static readonly Regex DateTimeBody = new(@"^(\d{4})-(\d{1,2})-(\d{1,2})-(\d{1,2}):(\d{1,2}):(\d{1,2})$", RegexOptions.CultureInvariant);

    public static uint? ParseInteger(string text, out string? error)
    {
        error = null;
        var clean = text.Replace("_", string.Empty);
        var hashIndex = clean.IndexOf('#');
        try
        {
            if (hashIndex < 0)
            {
                return uint.Parse(clean, NumberStyles.None, CultureInfo.InvariantCulture);
            }

            var radix = int.Parse(clean[..hashIndex], CultureInfo.InvariantCulture);
            if (radix is not (2 or 8 or 16))
            {
                error = $"The base {radix} is not supported; use 2, 8 or 16";
                return null;
            }

            return Convert.ToUInt32(clean[(hashIndex + 1)..], radix);
        }
        catch (OverflowException)
        {
            error = $"The number {text} is larger than {uint.MaxValue}";
        }
        catch (Exception e) when (e is FormatException or ArgumentException)
        {
            error = $"'{text}' is not a valid number";
        }

        return null;
    }

    public static float? ParseReal(string text, out string? error)
    {
        error = null;
        if (float.TryParse(text.Replace("_", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
            && float.IsFinite(value))
        {
            return value;
        }

        error = $"'{text}' is not a valid REAL number";
        return null;
    }

    /// <summary>T#1d2h3m4s5ms or TIME#... into milliseconds.</summary>
    public static uint? ParseTime(string text, out string? error)
    {
        error = null;
        var body = text[(text.IndexOf('#') + 1)..].Replace("_", string.Empty);
        if (body.Length == 0)
        {
            error = "The TIME literal has no value, e.g. T#1s";
            return null;
        }

        long total = 0;
        var position = 0;
        while (position < body.Length)
        {
            var match = TimePart.Match(body, position);
            if (!match.Success)
            {
                error = $"'{text}' is not a valid TIME literal; use the form T#1d2h3m4s5ms";
                return null;
            }

            var amount = long.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            var unit = match.Groups[2].Value.ToLowerInvariant();
            total += amount * unit switch
            {
                "d" => 86_400_000L,
                "h" => 3_600_000L,
                "m" => 60_000L,
                "s" => 1_000L,
                _ => 1L
            };
            if (total > uint.MaxValue)
            {
                error = $"The TIME literal {text} is longer than {uint.MaxValue} ms";
                return null;
            }

            position += match.Length;
        }

        return (uint)total;
    }

    /// <summary>DT#2000-01-02-1:01:01 or DATE_AND_TIME#... into seconds since 2000-01-01.</summary>
    public static uint? ParseDateTime(string text, out string? error)
    {
        error = null;
        var match = DateTimeBody.Match(text[(text.IndexOf('#') + 1)..]);
        if (!match.Success)
        {
            error = $"'{text}' is not a valid DT literal; use the form DT#2000-01-02-1:01:01";
            return null;
        }

        try
        {
            return UnixDateTimeSince2000Converter.Instance.ConvertFrom(match.Groups[1].Value, match.Groups[2].Value,
                match.Groups[3].Value, match.Groups[4].Value, match.Groups[5].Value, match.Groups[6].Value);
        }
        catch (Exception e) when (e is ArgumentException or FormatException)
        {
            error = $"'{text}': {FirstSentence(e.Message)}";
            return null;
        }
    }

    /// <summary>The text of a TIME value in milliseconds, e.g. T#1d2h3m4s5ms (zero parts left out; T#0ms for 0).</summary>
    public static string FormatTime(uint milliseconds)
    {
        if (milliseconds == 0) return "T#0ms";
        var parts = new (uint Size, string Unit)[] { (86_400_000, "d"), (3_600_000, "h"), (60_000, "m"), (1_000, "s"), (1, "ms") };
        var text = "T#";
        foreach (var (size, unit) in parts)
        {
            var amount = milliseconds / size;
            milliseconds %= size;
            if (amount > 0) text += amount.ToString(CultureInfo.InvariantCulture) + unit;
        }

        return text;
    }

    /// <summary>The text of a DT value in seconds since 2000-01-01, e.g. DT#2000-01-02-1:01:01.</summary>
    public static string FormatDateTime(uint seconds)
    {
        var date = new DateTime(2000, 1, 1).AddSeconds(seconds);
        return string.Create(CultureInfo.InvariantCulture, $"DT#{date:yyyy-MM-dd}-{date.Hour}:{date:mm}:{date:ss}");
    }

    /// <summary>The text of a REAL value that always reads back as REAL, e.g. 2.0 or 0.5.</summary>
    public static string FormatReal(float value)
    {
        var text = value.ToString("R", CultureInfo.InvariantCulture);
        return text.Contains('.') || text.Contains('E') || text.Contains("Infinity") || text.Contains("NaN") ? text : text + ".0";
    }

    private static string FirstSentence(string message)
    {
        var cut = message.IndexOf(" (Parameter", StringComparison.Ordinal);
        return (cut >= 0 ? message[..cut] : message).Split(Environment.NewLine)[0];
    }
}
