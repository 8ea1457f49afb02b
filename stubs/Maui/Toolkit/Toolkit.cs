// Stand-in for CommunityToolkit.Maui: the converter, status bar behavior, colour extension and builder call the app uses.
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum StatusBarStyle { Default, LightContent, DarkContent }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ColorConversionExtensions
    {
        /// <summary>Dark when the colour's perceived brightness is under the middle.</summary>
        public static bool IsDarkForTheEye(this Color color) =>
            color.Red * 0.299 + color.Green * 0.587 + color.Blue * 0.114 < 0.5;
    }
}

namespace CommunityToolkit.Maui.Converters
{
    public class IsStringNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            !string.IsNullOrEmpty(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    /// <summary>
    /// Only holds its values, whereas the toolkit's behavior applies this colour and style to the
    /// platform status bar.
    /// </summary>
    public class StatusBarBehavior : Behavior
    {
        public Color StatusBarColor { get; set; }
        public Core.StatusBarStyle StatusBarStyle { get; set; }
    }
}
