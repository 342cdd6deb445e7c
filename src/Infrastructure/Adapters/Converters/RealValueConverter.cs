/*
 * Formats a float using en-US culture, which gives a period as the decimal separator.
 */
using System.Globalization;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Converters;

public sealed class RealValueConverter : IVariableValueConverter<float>
{
    public string ConvertToString(float value) => value.ToString(new CultureInfo("en-US"));
}
