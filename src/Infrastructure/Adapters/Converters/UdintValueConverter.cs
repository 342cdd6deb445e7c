/*
 * Formats a uint as plain decimal digits using its default ToString.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters.Converters;

public sealed class UdintValueConverter : IVariableValueConverter<uint>
{
    public string ConvertToString(uint value) => value.ToString();
}
