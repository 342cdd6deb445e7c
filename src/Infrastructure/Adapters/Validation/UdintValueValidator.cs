/*
 * Accepts only text made of decimal digits whose value fits in an unsigned 32-bit integer.
 */
using System.Linq;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Validation;

internal sealed class UdintValueValidator : IValueValidator
{
    public ValidationResult Validate(string value) =>
        CheckByPermittedSymbols(value).Or(CheckValueRange(value));

    private static ValidationResult CheckByPermittedSymbols(string value)
    {
        // Each disallowed character is listed once; a minus sign counts as one.
        var except = value.ToCharArray().Except(PermittedCharacters).ToList();
        if (except.Count > 0)
        {
            return new ValidationResult(string.Format(Properties.Resources.ValueContainsIncorrectCharacters,
                string.Join(", ", except)));
        }

        return ValidationResult.Success;
    }

    private static ValidationResult CheckValueRange(string value)
    {
        // An empty string passes the character check but fails here, as does 4294967296.
        if (!uint.TryParse(value, out var result))
        {
            return new ValidationResult(string.Format(Properties.Resources.ValueMustBeInRange, uint.MinValue, uint.MaxValue));
        }

        return ValidationResult.Success;
    }

    private static readonly char[] PermittedCharacters = new []{'1', '2', '3', '4', '5', '6', '7', '8', '9', '0'};
}
