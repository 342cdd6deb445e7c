/*
 * Checks one user-entered string and returns a ValidationResult.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters.Validation
{
    public interface IValueValidator
    {
        ValidationResult Validate(string value);
    }
}
