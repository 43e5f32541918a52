/*
 * Maps a bool to the opposite visibility, and back again. A non-bool input shows the element, and
 * a non-Visibility value converts back to true.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EnvironmentManager.Converters;

/// <summary>
/// Converts boolean to Visibility with inverse logic (true = Collapsed, false = Visible)
/// </summary>
public sealed class InverseBoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool boolValue)
        {
            return boolValue ? Visibility.Collapsed : Visibility.Visible;
        }
        return Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Visibility visibility)
        {
            // Every state other than Visible, including Hidden, converts back to true.
            return visibility != Visibility.Visible;
        }
        return true;
    }
}
