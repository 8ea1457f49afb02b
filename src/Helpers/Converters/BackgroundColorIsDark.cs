/*
 * Picks a contrasting text color for a color string: near-black when ColorHelper.IsDarkColor
 * returns false, white when it returns true.
 */
using System.Globalization;

namespace VirtualCard.Helpers.Converters;

public class IsBackgroundDarkConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The value goes through ToString before the check, so any bound object is accepted, but a
        // null value throws.
        return !ColorHelper.IsDarkColor(value.ToString()!)
            ? Color.FromArgb("#1A1A1A")
            : Colors.White;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
