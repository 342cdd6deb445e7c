using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Jalmenex.STEditor.WpfExtensions;

/// <summary>
/// Turns a GDI image (System.Drawing) into a frozen WPF bitmap; any other value, null included,
/// gives null.
/// </summary>
public class BitmapToImageSourceConverter : IValueConverter
{
    public static BitmapToImageSourceConverter Instance { get; } = new();

    /// <summary>
    /// Target type, parameter and culture are not used, so callers may pass null for them.
    /// </summary>
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        if (value is not Image image)
        {
            return null;
        }

        using var stream = new MemoryStream();
        image.Save(stream, ImageFormat.Png);
        stream.Position = 0;

        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        // The pixels are read at once, so the stream can be closed when this method returns.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = stream;
        bitmap.EndInit();
        bitmap.Freeze();
        return bitmap;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
