/*
 * Validates text for a real value in four ordered checks, reporting the first that fails: allowed
 * characters, minus position, separator count, then parse and range.
 */
using System.Globalization;
using System.Linq;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Validation;

internal sealed class RealValueValidator : IValueValidator
{
    public ValidationResult Validate(string value) =>
        CheckByPermittedSymbols(value)
            .Or(CheckMinusLocation(value))
            .Or(CheckMoreOneSeparators(value))
            .Or(CheckValueRange(value));

    private static ValidationResult CheckByPermittedSymbols(string value)
    {
        // Except yields each offending character once, so 1a2a reports only a.
        var except = value.ToCharArray().Except(PermittedCharacters).ToList();
        if (except.Count > 0)
        {
            return new ValidationResult(string.Format(Properties.Resources.ValueContainsIncorrectCharacters,
                string.Join(", ", except)));
        }

        return ValidationResult.Success;
    }

    private static ValidationResult CheckMinusLocation(string value)
    {
        // A minus passes when absent or at index 0, or whenever an exponent letter is present, so
        // -1.5 and 1e-5 pass but 1-5 fails.
        if (value.LastIndexOf(Minus) <= 0 || value.IndexOf(Exp) >= 0 || value.IndexOf(ExpLower) >= 0)
        {
            return ValidationResult.Success;
        }

        return new ValidationResult(Properties.Resources.MinusMustBeAtFirst);
    }

    private static ValidationResult CheckMoreOneSeparators(string value)
    {
        // Dot and comma both count as decimal separators, so 1.2,3 fails.
        var count = value.ToCharArray().Count(item => item == Dot || item == Comma);
        if (count <= 1)
        {
            return ValidationResult.Success;
        }

        return new ValidationResult(Properties.Resources.DiscoverSomeSeparators);
    }

    private static ValidationResult CheckValueRange(string value)
    {
        // A comma is turned into a dot and parsed with the invariant culture, so 1,5 reads as 1.5.
        if (!float.TryParse(value.Replace(Comma, Dot), NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ||
            !(result <= float.MaxValue) || !(result >= float.MinValue))
        {
            return new ValidationResult(string.Format(Properties.Resources.ValueMustBeInRange, float.MinValue, float.MaxValue));
        }

        return ValidationResult.Success;
    }

    /// <summary>
    /// Besides digits and separators, signs, both exponent letters and the infinity sign pass the
    /// first check.
    /// </summary>
    private static readonly char[] PermittedCharacters = new []{'1', '2', '3', '4', '5', '6', '7', '8', '9', '0', Comma, Dot, Minus, '+', Exp, ExpLower, '∞'};

    private const char Minus = '-';

    private const char Exp = 'E';

    private const char ExpLower = 'e';

    private const char Dot = '.';

    private const char Comma = ',';
}
