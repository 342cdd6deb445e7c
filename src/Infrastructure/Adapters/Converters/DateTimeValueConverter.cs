/*
 * Converts between a uint count of seconds and text in the DT#year-month-day-hour:minute:second
 * layout. ConvertToString splits the count into time of day and whole days, then walks those days
 * forward from the start of 2000, first year by year and then month by month, and formats the
 * result. ConvertFromStringToUint finds the same layout with a regex and hands its six captured
 * parts to UnixDateTimeSince2000Converter.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using StParser.Parsers;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Converters;

public sealed class DateTimeValueConverter : IVariableValueConverter<uint>
{
    /// <summary>
    /// Exactly the length of a full value such as DT#2000-01-02-12:01:01, and used only as the
    /// builder's starting capacity.
    /// </summary>
    private const int MaxStringLength = 22;

    public string ConvertToString(uint value)
    {
        // Example: 90061 gives 1 second, 1 minute, 1 hour and 1 day, which is later written as
        // DT#2000-01-02-1:01:01.
        var seconds = value % 60;
        value /= 60;
        var minutes = value % 60;
        value /= 60;
        var hours = value % 24;
        var days = value / 24;

        var year = CalculateYear(ref days);
        var month = CalculateMonth(year, ref days);
        var day = days + 1;

        return FormatValue(year, month, day, hours, minutes, seconds);
    }

    private static int CalculateYear(ref uint days)
    {
        var year = 2000;
        while (true)
        {
            var daysInYear = (uint)(DateTime.IsLeapYear(year) ? 366 : 365);
            // Leaves days as the zero-based day within the returned year.
            if (days < daysInYear)
            {
                break;
            }

            days -= daysInYear;
            year++;
        }

        return year;
    }

    private static int CalculateMonth(int year, ref uint days)
    {
        var febraryDays = (uint)(DateTime.IsLeapYear(year) ? 29 : 28);
        uint[] daysInMonth =
        {
            31, febraryDays, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31
        };
        var month = 0;
        while (true)
        {
            var daysInMonthValue = daysInMonth[month];
            // This cannot run past December: after CalculateYear, the remaining days are fewer
            // than the days in that year, which is the sum of this table.
            if (days < daysInMonthValue)
            {
                break;
            }

            days -= daysInMonthValue;
            month++;
        }

        return month + 1;
    }

    private static string FormatValue(int year, int month, uint day, uint hours, uint minutes, uint seconds)
    {
        var stringBuilder = new StringBuilder(MaxStringLength);
        stringBuilder.Append("DT#");
        stringBuilder.Append(year).Append('-');
        stringBuilder.AppendFormat("{0:D2}", month).Append('-');
        stringBuilder.AppendFormat("{0:D2}", day).Append('-');
        // Hours are not zero-padded, unlike the other fields.
        stringBuilder.Append(hours).Append(':');
        stringBuilder.AppendFormat("{0:D2}", minutes).Append(':');
        stringBuilder.AppendFormat("{0:D2}", seconds);
        return stringBuilder.ToString();
    }

    // Format : DT#2012-05-26-15:01:10
    public uint ConvertFromStringToUint(string value)
    {
        // The match ignores case and is unanchored, so a match inside longer text is accepted;
        // hours take one or two digits, and every other field takes a fixed count.
        var matchResult = Regex.Match(value,
            "dt#([\\d]{4})-([\\d]{2})-([\\d]{2})-([\\d]{1,2}):([\\d]{2}):([\\d]{2})",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        if (!matchResult.Success)
        {
            throw new InvalidOperationException();
        }

        return UnixDateTimeSince2000Converter.Instance.ConvertFrom(matchResult.Groups[1].Value,
            matchResult.Groups[2].Value, matchResult.Groups[3].Value, matchResult.Groups[4].Value,
            matchResult.Groups[5].Value, matchResult.Groups[6].Value);
    }
}
