/*
 * WPF binding converter between a value and text: null shows as empty text, and text that does not
 * parse as a uint comes back as uint.MaxValue.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Converters;

internal class UdintValueToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value?.ToString()) ?? string.Empty;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => uint.TryParse(value.ToString(), out var result) ? result : uint.MaxValue;
}
