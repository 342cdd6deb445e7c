/*
 * Formats a boolean as the uppercase literal TRUE or FALSE.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters.Converters;

public sealed class BooleanValueConverter : IVariableValueConverter<bool>
{
    public string ConvertToString(bool value) => value ? "TRUE" : "FALSE";
}
