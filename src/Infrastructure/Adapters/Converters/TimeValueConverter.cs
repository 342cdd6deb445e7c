/*
 * Converts between a uint count of milliseconds and duration text such as T#1h2m3s4ms. Formatting
 * splits the count into days, hours, minutes, seconds and milliseconds and writes only the parts
 * that are not zero. Parsing captures each unit with a regex, splits every capture into digits and
 * unit, scales it to milliseconds and adds the results.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Converters;

public sealed class TimeValueConverter : IVariableValueConverter<uint>
{
    public string ConvertToString(uint value)
    {
        // Example: 3723004 gives 4 ms, 3 s, 2 m and 1 h, written as T#1h2m3s4ms; days take
        // whatever remains, with no further wrap.
        var milliseconds = value % 1000;
        value /= 1000;
        var seconds = value % 60;
        value /= 60;
        var minutes = value % 60;
        value /= 60;
        var hours = value % 24;
        var days = value / 24;

        var output = new StringBuilder("T#");
        if (days > 0)
        {
            output.Append(days).Append('d');
        }

        if (hours > 0)
        {
            output.Append(hours).Append('h');
        }

        if (minutes > 0)
        {
            output.Append(minutes).Append('m');
        }

        if (seconds > 0)
        {
            output.Append(seconds).Append('s');
        }

        // Zero has no part that is not zero, so it is written as T#0ms rather than a bare T#.
        if (milliseconds > 0 || (days + minutes + hours + seconds == 0))
        {
            output.Append(milliseconds).Append("ms");
        }

        return output.ToString();
    }

    public uint ConvertFromStringToUint(string value)
    {
        // Because the alternation repeats, each group keeps only its last capture, so a unit given
        // twice counts once, with its last value; ms is tried before m and s, so 5ms is not split.
        var groups = Regex
            .Match(value,
                "t#(?:([\\d]*ms)|([\\d]*s)|([\\d]*m)|([\\d]*h)|([\\d]*d))*",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline).Groups
            .Cast<Group>()
            .Skip(1)
            .ToArray();

        // This is also reached when T# is present but no unit follows it.
        if (groups.All(item => !item.Success))
        {
            throw new InvalidOperationException();
        }

        return groups.Where(item => item.Success).Aggregate(0u,
            (sum, group) => sum + ConvertValueToMs(
                new string(group.Value.TakeWhile(char.IsDigit).ToArray()),
                new string(group.Value.SkipWhile(char.IsDigit).ToArray())));
    }

    private static uint ConvertValueToMs(string value, string unit)
    {
        switch (unit.ToLowerInvariant())
        {
            case "d":
                return ConvertValue(value) * 24u * 60u * 60u * 1000u;
            case "h":
                return ConvertValue(value) * 60u * 60u * 1000u;
            case "m":
                return ConvertValue(value) * 60u * 1000u;
            case "s":
                return ConvertValue(value) * 1000u;
            case "ms":
                return ConvertValue(value);
            default:
                throw new NotSupportedException();
        }
    }

    private static uint ConvertValue(string value)
    {
        // A unit written with no digits, as in T#ms, ends here.
        if (value == string.Empty)
        {
            throw new InvalidOperationException();
        }

        return Convert.ToUInt32(value);
    }
}
