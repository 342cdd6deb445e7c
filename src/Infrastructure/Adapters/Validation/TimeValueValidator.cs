/*
 * Validates a TIME literal such as T#1h30m in three steps: forbidden characters, the T# pattern
 * with units in day, hour, minute, second, millisecond order, then a value check that sums every
 * part in milliseconds and requires the total to fit in an unsigned 32-bit number.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Validation;

internal sealed class TimeValueValidator : IValueValidator
{
    public ValidationResult Validate(string value) =>
        CheckByPermittedSymbols(value).Or(CheckByTimeFormat(value)).Or(CheckByTimeValue(value));

    private ValidationResult CheckByPermittedSymbols(string value)
    {
        if (_forbiddenCharactersRegex.IsMatch(value))
        {
            return new ValidationResult(string.Format(Properties.Resources.ValueMustBeInFormat, CorrectValueFormat));
        }

        return ValidationResult.Success;
    }

    private static ValidationResult CheckByTimeFormat(string value)
    {
        const string pattern = @"^T#(?:(\d+d)?(\d+h)?(\d+m)?(\d+s)?(\d+ms)?)$";

        // Groups includes the whole-match group, so the result is non-empty exactly when the
        // pattern matched; T# alone passes.
        var result =
            from Group @group in Regex.Match(value, pattern,
                    RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline)
                .Groups
            where @group.Success
            select @group;

        if (!result.Any())
        {
            return new ValidationResult(string.Format(Properties.Resources.ValueMustBeInFormat, CorrectValueFormat));
        }

        return ValidationResult.Success;
    }

    private static ValidationResult CheckByTimeValue(string value)
    {
        // Unanchored, and ms is tried before s and m, so 15ms is read as one milliseconds part
        // rather than 15m followed by a digitless s.
        const string pattern = @"t#(?:([\d]*ms)|([\d]*s)|([\d]*m)|([\d]*h)|([\d]*d))*";
        // Skip(1) drops the whole-match group, leaving one group per unit.
        var result = Regex.Match(value, pattern,
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline)
            .Groups.Cast<Group>().Skip(1).ToArray();

        // If no unit group captured anything, as for T#, the value is rejected here.
        if (result.All(item => !item.Success))
        {
            return new ValidationResult(string.Format(Properties.Resources.ValueMustBeInFormat, CorrectValueFormat));
        }

        var groups = result.Where(item => item.Success);
        long valueAsMs = 0;
        foreach (var group in groups)
        {
            // Leading digits are the quantity and the rest the unit: 15ms gives 15 and ms.
            var valueQuantity = new string(group.Value.TakeWhile(char.IsDigit).ToArray());
            var valueUnit = new string(group.Value.SkipWhile(char.IsDigit).ToArray());

            // A unit with no digits, which the pattern allows, is rejected.
            if (valueQuantity.Equals(string.Empty))
            {
                return new ValidationResult(
                    string.Format(Properties.Resources.ValueMustBeInFormat, CorrectValueFormat));
            }
            
            // Each quantity must fit in a uint, so 4294967296s fails before conversion.
            if (!uint.TryParse(valueQuantity, out var uintQuantity))
            {
                return new ValidationResult(
                    string.Format(Properties.Resources.ValueMustBeInRange, 0, uint.MaxValue));
            }

            if (!TryConvertValueToMs(uintQuantity, valueUnit, out var quantityAsMs))
            {
                return new ValidationResult(string.Format(Properties.Resources.ValueMustBeInFormat, CorrectValueFormat));
            }
                
            valueAsMs += quantityAsMs;
        }

        // T#1h30m sums to 3,600,000 + 1,800,000 = 5,400,000 ms and passes; T#50d is 4,320,000,000
        // ms, above 4,294,967,295, and fails.
        if (valueAsMs > uint.MaxValue)
        {
            return new ValidationResult(string.Format(Properties.Resources.ValueMustBeInRange, 0, uint.MaxValue));
        }

        return ValidationResult.Success;
    }
    
    /// <summary>
    /// Works in long, so even the largest uint number of days, about 3.7e17 ms, fits without
    /// overflow.
    /// </summary>
    private static bool TryConvertValueToMs(long value, string unit, out long valueAsMs)
    {
        (valueAsMs, var result) = unit.ToLowerInvariant() switch
        {
            "d" => (value * 24 * 60 * 60 * 1000, true),
            "h" => (value * 60 * 60 * 1000, true),
            "m" => (value * 60 * 1000, true),
            "s" => (value * 1000, true),
            "ms" => (value, true),
            _ => (0, false)
        };

        return result;
    }

    private readonly Regex _forbiddenCharactersRegex = new("[^0-9#TtDdHhMmSs]+");

    private const string CorrectValueFormat = "T#0d0h0m0s0ms";
}
