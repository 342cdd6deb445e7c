/*
 * WPF binding converter that picks a cell background from a VariableValueState. A value that is
 * not a state gets white, and Default and PartiallyFixed are also white. Fixed is light blue,
 * ChangedByUser is light orange and Incorrect is light red.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Converters;

public class VariableElementBackgroundConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not VariableValueState state)
        {
            return new SolidColorBrush(Color.FromRgb(255, 255, 255));
        }

        var color = state switch
        {
            VariableValueState.Default => Color.FromRgb(255, 255, 255),
            VariableValueState.Fixed => Color.FromRgb(197, 221, 255),
            VariableValueState.PartiallyFixed => Color.FromRgb(255, 255, 255),
            VariableValueState.ChangedByUser => Color.FromRgb(254, 218, 184),
            VariableValueState.Incorrect => Color.FromRgb(255, 155, 155),
            _ => throw new ArgumentOutOfRangeException()
        };
        return new SolidColorBrush(color);
    }

    /// <summary>
    /// The conversion is one-way only; binding back through this converter throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
