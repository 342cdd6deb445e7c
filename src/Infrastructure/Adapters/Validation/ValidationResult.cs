/*
 * Result of a value check carrying success and a message; Or chains checks, keeping the first
 * failure.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters.Validation;

public class ValidationResult
{
    private ValidationResult(bool result, string message = "")
    {
        IsSuccessful = result;
        Message = message;
    }

    /// <summary>
    /// IsSuccessful stays false, so a result made from a message is always a failure.
    /// </summary>
    public ValidationResult(string message)
    {
        Message = message;
    }

    public bool IsSuccessful { get; }

    public string Message { get; }

    public static ValidationResult Success { get; } = new(true, "");

    public ValidationResult Or(ValidationResult result)
    {
        if (!IsSuccessful) return this;
        return result.IsSuccessful ? this : result;
    }
}
