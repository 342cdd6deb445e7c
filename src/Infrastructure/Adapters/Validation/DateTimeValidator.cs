/*
 * Checks a date-and-time literal typed by the user: first for forbidden characters, then against
 * the DT# pattern, and finally by passing its parts to a converter.
 */
using System;
using System.Text.RegularExpressions;
using StParser.Parsers;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Validation;

internal sealed class DateTimeValidator : IValueValidator
{
    /// <summary>
    /// Both checks always run, but Or keeps the first failure.
    /// </summary>
    public ValidationResult Validate(string value) =>
        CheckByPermittedSymbols(value).Or(CheckByTimeFormat(value));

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
        // Year, month and day need 4, 2 and 2 digits, the hour 1 or 2, minutes and seconds 2; the
        // prefix matches in any case, as in DT#2000-01-01-0:00:00.
        const string pattern = @"^dt#([\d]{4})-([\d]{2})-([\d]{2})-([\d]{1,2}):([\d]{2}):([\d]{2})$";

        var result = Regex.Match(value, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        if (!result.Success)
        {
            return new ValidationResult(string.Format(Properties.Resources.ValueMustBeInFormat, CorrectValueFormat));
        }

        try
        {
            UnixDateTimeSince2000Converter.Instance.ConvertFrom(result.Groups[1].Value,
                result.Groups[2].Value, result.Groups[3].Value, result.Groups[4].Value,
                result.Groups[5].Value, result.Groups[6].Value);

            return ValidationResult.Success;
        }
        catch (Exception ex)
        {
            // Any converter error is reported with its own message instead of the format hint.
            return new ValidationResult(ex.Message);
        }
    }

    private readonly Regex _forbiddenCharactersRegex = new("[^0-9#TtDd\\-:]+");

    private const string CorrectValueFormat = "DT#2000-01-01-0:00:00";
}
