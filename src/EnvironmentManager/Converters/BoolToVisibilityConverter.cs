/*
 * Maps a bool to Visible or Collapsed for bindings, and back again. A non-bool value converts to
 * Collapsed, and a non-Visibility value converts back to false.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EnvironmentManager.Converters;

/// <summary>
/// Converts boolean to Visibility (true = Visible, false = Collapsed)
/// </summary>
public sealed class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool boolValue)
        {
            return boolValue ? Visibility.Visible : Visibility.Collapsed;
        }
        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Visibility visibility)
        {
            // Hidden converts back to false, just as Collapsed does.
            return visibility == Visibility.Visible;
        }
        return false;
    }
}
