/*
 * Converts a string to a bool that is true only when the string has content, despite what the
 * class name suggests.
 */
using System.Globalization;

namespace VirtualCard.Helpers.Converters;

public class StringIsNullConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The cast throws InvalidCastException for non-string values; null and empty both give
        // false.
        return !string.IsNullOrEmpty((string)value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
