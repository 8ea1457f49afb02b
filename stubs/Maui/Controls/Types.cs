// Stand-in for MAUI's value types, enums, brushes, shapes, styles and resources used by the app's code and XAML.
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
    public interface IView { }

    public enum TextAlignment { Start, Center, End, Justify }

    public enum ReturnType { Default, Done, Go, Next, Search, Send }

    public enum Aspect { AspectFit, AspectFill, Fill, Center }

    public enum GridUnitType { Absolute, Star, Auto }

    public readonly record struct GridLength(double Value, GridUnitType GridUnitType)
    {
        public static GridLength Auto { get; } = new(1, GridUnitType.Auto);
        public static GridLength Star { get; } = new(1, GridUnitType.Star);
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
    }

    public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public static implicit operator Thickness(double uniformSize) => new(uniformSize);
    }

    public readonly record struct CornerRadius(double TopLeft, double TopRight, double BottomLeft, double BottomRight)
    {
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
    }

    /// <summary>
    /// Linear and CubicOut are bare instances with no curve behind them, while MAUI's Easing wraps
    /// a function from progress to eased value.
    /// </summary>
    public class Easing
    {
        public static readonly Easing Linear = new();
        public static readonly Easing CubicOut = new();
    }
}

namespace Microsoft.Maui.Controls
{
    public enum FontAttributes { None, Bold, Italic }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public readonly record struct LayoutOptions(LayoutAlignment Alignment, bool Expands)
    {
        public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions CenterAndExpand = new(LayoutAlignment.Center, true);
        public static readonly LayoutOptions FillAndExpand = new(LayoutAlignment.Fill, true);
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public class RowDefinitionCollection : List<RowDefinition> { }

    public class ColumnDefinitionCollection : List<ColumnDefinition> { }

    public abstract class Brush : Element
    {
        public static implicit operator Brush(Color color) => new SolidColorBrush(color);
    }

    public class SolidColorBrush(Color color) : Brush
    {
        public Color Color { get; set; } = color;
    }

    public class GradientStop : Element
    {
        public Color Color { get; set; }
        public float Offset { get; set; }
    }

    public class GradientStopCollection : ObservableCollection<GradientStop> { }

    public class LinearGradientBrush : Brush
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; } = new(1, 1);
        public GradientStopCollection GradientStops { get; set; } = new();
    }

    public class Shadow : Element
    {
        public Brush Brush { get; set; }
        public Point Offset { get; set; }
        public float Radius { get; set; }
        public float Opacity { get; set; }
    }

    public class Setter
    {
        /// <summary>The name of the target type's property.</summary>
        public string Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty(nameof(Setters))]
    public class Style
    {
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
        public IList<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        /// <summary>
        /// This method hides the Dictionary method rather than overriding it, so only calls made
        /// through a ResourceDictionary reference reach merged dictionaries. The indexer and calls
        /// through IDictionary see only this dictionary's own keys, whereas MAUI's indexer also
        /// searches merged dictionaries.
        /// </summary>
        public new bool TryGetValue(string key, out object value)
        {
            if (base.TryGetValue(key, out value))
                return true;
            foreach (var merged in MergedDictionaries)
                if (merged.TryGetValue(key, out value))
                    return true;
            return false;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }

    public class CheckedChangedEventArgs(bool value) : EventArgs
    {
        public bool Value { get; } = value;
    }

    public class TappedEventArgs(object parameter) : EventArgs
    {
        public object Parameter { get; } = parameter;
    }

    public class TextChangedEventArgs(string oldTextValue, string newTextValue) : EventArgs
    {
        public string OldTextValue { get; } = oldTextValue;
        public string NewTextValue { get; } = newTextValue;
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    public abstract class Shape : View { }

    public class RoundRectangle : Shape
    {
        public CornerRadius CornerRadius { get; set; }
    }
}
