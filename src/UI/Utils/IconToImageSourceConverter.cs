/*
 * Used as a WPF binding converter, it builds a bitmap from the icon's native handle. Conversion
 * back is refused with NotSupportedException.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Velretra.MireZo.UI.Utils
{
    /// <summary>
    /// Converts a System.Drawing.Icon into a WPF ImageSource. A null or non-icon value gives null.
    /// </summary>
    public class IconToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var icon = value as Icon;
            if (icon == null)
            {
                return null;
            }

            // Int32Rect.Empty takes the whole icon, and FromEmptyOptions keeps its native size. A
            // new bitmap is created on every call.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
