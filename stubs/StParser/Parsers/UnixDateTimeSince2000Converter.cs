// Stand-in for the ST parser library: converts the parts of a DT literal into seconds since 2000-01-01.
using System.Globalization;

namespace StParser.Parsers;

/// <summary>
/// Converts date and time parts (as in DT#2000-01-02-1:01:01) into seconds since 2000-01-01 00:00:00,
/// Gregorian calendar, no time zone. Out-of-range parts throw ArgumentOutOfRangeException (a bad number FormatException) whose Message is one readable sentence.
/// </summary>
public sealed class UnixDateTimeSince2000Converter
{
    public static UnixDateTimeSince2000Converter Instance { get; } = new();

    public uint ConvertFrom(string year, string month, string day, string hour, string minute, string second)
    {
        var y = Parse(year, "year");
        var mo = Parse(month, "month");
        var d = Parse(day, "day");
        var h = Parse(hour, "hour");
        var mi = Parse(minute, "minute");
        var s = Parse(second, "second");

        if (y < 2000) throw new ArgumentOutOfRangeException(null, "The year must be 2000 or later.");
        if (y > 2136) throw new ArgumentOutOfRangeException(null, "The date must not be later than 2136-02-07-6:28:15.");
        if (mo is < 1 or > 12) throw new ArgumentOutOfRangeException(null, "The month must be from 1 to 12.");
        var daysInMonth = DateTime.DaysInMonth((int)y, (int)mo);
        if (d < 1 || d > daysInMonth) throw new ArgumentOutOfRangeException(null, $"The day must be from 1 to {daysInMonth} in that month.");
        if (h > 23) throw new ArgumentOutOfRangeException(null, "The hour must be from 0 to 23.");
        if (mi > 59) throw new ArgumentOutOfRangeException(null, "The minutes must be from 0 to 59.");
        if (s > 59) throw new ArgumentOutOfRangeException(null, "The seconds must be from 0 to 59.");

        var days = (new DateTime((int)y, (int)mo, (int)d) - new DateTime(2000, 1, 1)).Days;
        var total = days * 86400L + h * 3600L + mi * 60L + s;
        if (total > uint.MaxValue)
        {
            throw new ArgumentOutOfRangeException(null, "The date must not be later than 2136-02-07-6:28:15.");
        }

        return (uint)total;
    }

    private static long Parse(string text, string part)
    {
        if (!long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var value))
        {
            throw new FormatException($"The {part} '{text}' is not a number.");
        }

        return value;
    }
}
