/*
 * Picks the border brush for a variable element from its VariableValueState, for one-way WPF
 * bindings. Each known state maps to a fixed colour, and every call creates a new brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Converters
{
    class VariableElementBorderBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a VariableValueState, null included, gets a fixed fallback brush
            // instead of an error.
            if (value is not VariableValueState state)
            {
                return new SolidColorBrush(Color.FromRgb(0x0, 0x0, 0x0));
            }

            Color color;
            switch(state)
            {
                case VariableValueState.Default:
                    color = Color.FromRgb(0xAC, 0xAC, 0xAC);
                    break;
                case VariableValueState.Fixed:
                    color = Color.FromRgb(0x14, 0x36, 0xD6);
                    break;
                // PartiallyFixed uses the same colour as Fixed, so the two states look alike.
                case VariableValueState.PartiallyFixed:
                    color = Color.FromRgb(0x14, 0x36, 0xD6);
                    break;
                case VariableValueState.ChangedByUser:
                    color = Color.FromRgb(0xFF, 0x45, 0x00);
                    break;
                case VariableValueState.Incorrect:
                    color = Color.FromRgb(0xFF, 0x00, 0x00);
                    break;
                default:
                    // A numeric state value outside the listed members throws.
                    throw new ArgumentOutOfRangeException();
            }
            return new SolidColorBrush(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting a brush back to a state is not supported.
            throw new NotSupportedException();
        }
    }
}
