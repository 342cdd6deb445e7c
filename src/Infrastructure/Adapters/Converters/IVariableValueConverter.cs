/*
 * Formats a value type as display text; the interface is contravariant in T.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters.Converters
{
    public interface IVariableValueConverter<in T> where T : struct
    {
        string ConvertToString(T value);
    }
}
