using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Rain
{
    /// <summary>
    /// true → Visible, false → Collapsed; the other way round with Invert.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public bool Invert { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool shown = value is bool && (bool)value;
            return shown != Invert ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = value is Visibility && (Visibility)value == Visibility.Visible;
            return visible != Invert;
        }
    }
}
