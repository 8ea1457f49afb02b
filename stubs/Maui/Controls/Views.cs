// Stand-in for MAUI's views and layouts: an in-memory element tree that renders nothing. The host reads it
// (text, visibility, opacity) and acts on it (SendTapped, SendClicked, SendCompleted...), as a user would.
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class VisualElement : Element
{
    double opacity = 1, scale = 1, translationX, translationY, widthRequest = -1, heightRequest = -1;
    bool isVisible = true, isEnabled = true, inputTransparent, isFocused;
    Color backgroundColor;
    Brush background;
    Style style;

    public VisualElement()
    {
        Behaviors = new ElementCollection<Behavior>(this);
    }

    public double Opacity { get => opacity; set => Set(ref opacity, value); }
    public double Scale { get => scale; set => Set(ref scale, value); }
    public double TranslationX { get => translationX; set => Set(ref translationX, value); }
    public double TranslationY { get => translationY; set => Set(ref translationY, value); }
    public double WidthRequest { get => widthRequest; set => Set(ref widthRequest, value); }
    public double HeightRequest { get => heightRequest; set => Set(ref heightRequest, value); }
    /// <summary>
    /// Width and Height stay -1 in this stub, which is the value MAUI reports only before the first
    /// layout; MAUI then updates them to the laid-out size.
    /// </summary>
    public double Width => -1;
    public double Height => -1;
    public bool IsVisible { get => isVisible; set => Set(ref isVisible, value); }
    public bool IsEnabled { get => isEnabled; set => Set(ref isEnabled, value); }
    public bool InputTransparent { get => inputTransparent; set => Set(ref inputTransparent, value); }
    public bool IsFocused { get => isFocused; private set => Set(ref isFocused, value); }
    public Color BackgroundColor { get => backgroundColor; set => Set(ref backgroundColor, value); }
    public Brush Background { get => background; set => Set(ref background, value); }
    public Shadow Shadow { get; set; }
    public IList<Behavior> Behaviors { get; }
    public ResourceDictionary Resources { get; set; } = new();

    /// <summary>
    /// The style's setters are copied onto the properties once, when the style is assigned, and
    /// they overwrite values set before. In MAUI, values set on the element itself keep precedence
    /// over the style's.
    /// </summary>
    public Style Style
    {
        get => style;
        set
        {
            style = value;
            foreach (var setter in value?.Setters ?? [])
            {
                var property = GetType().GetProperty(setter.Property);
                property.SetValue(this, Xaml.XamlConvert.To(setter.Value, property.PropertyType));
            }
        }
    }

    public bool Focus() => IsFocused = IsEnabled;

    protected virtual void OnSizeAllocated(double width, double height) { }
}

public class View : VisualElement, IView
{
    Thickness margin;
    LayoutOptions horizontalOptions = LayoutOptions.Fill, verticalOptions = LayoutOptions.Fill;

    public View()
    {
        GestureRecognizers = new ElementCollection<IGestureRecognizer>(this);
    }

    public Thickness Margin { get => margin; set => Set(ref margin, value); }
    public LayoutOptions HorizontalOptions { get => horizontalOptions; set => Set(ref horizontalOptions, value); }
    public LayoutOptions VerticalOptions { get => verticalOptions; set => Set(ref verticalOptions, value); }
    public IList<IGestureRecognizer> GestureRecognizers { get; }

    /// <summary>The host's tap on this view: its tap recognizers run their commands and raise Tapped.</summary>
    public void SendTapped()
    {
        foreach (var tap in GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
        {
            if (tap.Command?.CanExecute(tap.CommandParameter) == true)
                tap.Command.Execute(tap.CommandParameter);
            tap.SendTapped(this);
        }
    }
}

public interface IGestureRecognizer { }

public class TapGestureRecognizer : Element, IGestureRecognizer
{
    ICommand command;

    public ICommand Command { get => command; set => Set(ref command, value); }
    public object CommandParameter { get; set; }

    public event EventHandler<TappedEventArgs> Tapped;

    internal void SendTapped(View sender) => Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
}

public class Behavior : Element { }

[ContentProperty(nameof(Children))]
public abstract class Layout : View
{
    Thickness padding;

    protected Layout()
    {
        Children = new ElementCollection<IView>(this);
    }

    public IList<IView> Children { get; }
    public Thickness Padding { get => padding; set => Set(ref padding, value); }
    public bool IgnoreSafeArea { get; set; }
}

public class Grid : Layout
{
    public RowDefinitionCollection RowDefinitions { get; set; } = new();
    public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new();
    public double RowSpacing { get; set; }
    public double ColumnSpacing { get; set; }

    public static void SetRow(BindableObject view, int value) => view.Attached["Grid.Row"] = value;
    public static void SetColumn(BindableObject view, int value) => view.Attached["Grid.Column"] = value;
    public static void SetRowSpan(BindableObject view, int value) => view.Attached["Grid.RowSpan"] = value;
    public static void SetColumnSpan(BindableObject view, int value) => view.Attached["Grid.ColumnSpan"] = value;
}

public class StackBase : Layout
{
    public double Spacing { get; set; }
}

public class StackLayout : StackBase { }

public class VerticalStackLayout : StackBase { }

public class HorizontalStackLayout : StackBase { }

[ContentProperty(nameof(Content))]
public class ContentView : View
{
    View content;

    public View Content { get => content; set => SetChild(ref content, value); }
    public Thickness Padding { get; set; }
}

[ContentProperty(nameof(Content))]
public class Border : View
{
    View content;
    Brush stroke;

    public View Content { get => content; set => SetChild(ref content, value); }
    public Thickness Padding { get; set; }
    public Brush Stroke { get => stroke; set => Set(ref stroke, value); }
    public double StrokeThickness { get; set; } = 1;
    public Shape StrokeShape { get; set; }
}

public class Label : View
{
    string text;
    Color textColor;
    FormattedString formattedText;

    public string Text { get => text; set => Set(ref text, value); }
    public Color TextColor { get => textColor; set => Set(ref textColor, value); }
    public double FontSize { get; set; } = 14;
    public string FontFamily { get; set; }
    public FontAttributes FontAttributes { get; set; }
    public TextAlignment HorizontalTextAlignment { get; set; }
    public TextAlignment VerticalTextAlignment { get; set; }
    public FormattedString FormattedText { get => formattedText; set => SetChild(ref formattedText, value); }
}

[ContentProperty(nameof(Spans))]
public class FormattedString : Element
{
    public FormattedString()
    {
        Spans = new ElementCollection<Span>(this);
    }

    public IList<Span> Spans { get; }

    public override string ToString() => string.Concat(Spans.Select(s => s.Text));
}

public class Span : Element
{
    string text;

    public string Text { get => text; set => Set(ref text, value); }
    public Color TextColor { get; set; }
    public FontAttributes FontAttributes { get; set; }
}

public class Entry : View
{
    string text = string.Empty;
    bool isPassword;
    Color textColor;

    public string Text
    {
        get => text;
        set
        {
            var old = text;
            if (Set(ref text, value))
                TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
        }
    }

    public string Placeholder { get; set; }
    public Color PlaceholderColor { get; set; }
    public bool IsPassword { get => isPassword; set => Set(ref isPassword, value); }
    public Color TextColor { get => textColor; set => Set(ref textColor, value); }
    public double FontSize { get; set; } = 14;
    public TextAlignment VerticalTextAlignment { get; set; }
    public ReturnType ReturnType { get; set; }
    public ICommand ReturnCommand { get; set; }
    public object ReturnCommandParameter { get; set; }

    public event EventHandler<TextChangedEventArgs> TextChanged;
    public event EventHandler Completed;

    /// <summary>The host's return key on this entry.</summary>
    public void SendCompleted()
    {
        Completed?.Invoke(this, EventArgs.Empty);
        if (ReturnCommand?.CanExecute(ReturnCommandParameter) == true)
            ReturnCommand.Execute(ReturnCommandParameter);
    }
}

public class Button : View
{
    string text;
    Color textColor, borderColor;

    public string Text { get => text; set => Set(ref text, value); }
    public Color TextColor { get => textColor; set => Set(ref textColor, value); }
    public Color BorderColor { get => borderColor; set => Set(ref borderColor, value); }
    public double BorderWidth { get; set; }
    public int CornerRadius { get; set; }
    public FontAttributes FontAttributes { get; set; }
    public ICommand Command { get; set; }
    public object CommandParameter { get; set; }

    /// <summary>
    /// These events and Command fire from the Send methods even when IsEnabled is false, whereas a
    /// disabled MAUI button raises no clicks.
    /// </summary>
    public event EventHandler Clicked;
    public event EventHandler Pressed;
    public event EventHandler Released;

    public void SendPressed() => Pressed?.Invoke(this, EventArgs.Empty);

    /// <summary>The finger leaves the button: Released, then Clicked and the command.</summary>
    public void SendReleased()
    {
        Released?.Invoke(this, EventArgs.Empty);
        Clicked?.Invoke(this, EventArgs.Empty);
        if (Command?.CanExecute(CommandParameter) == true)
            Command.Execute(CommandParameter);
    }

    public void SendClicked()
    {
        SendPressed();
        SendReleased();
    }
}

/// <summary>
/// ImageButton derives from Button here, so it also gets Text, TextColor and FontAttributes. MAUI's
/// ImageButton derives from View and has none of them.
/// </summary>
public class ImageButton : Button
{
    ImageSource source;

    public Thickness Padding { get; set; }

    public ImageSource Source { get => source; set => Set(ref source, value); }
    public Aspect Aspect { get; set; }
}

public class CheckBox : View
{
    bool isChecked;

    public bool IsChecked
    {
        get => isChecked;
        set
        {
            if (Set(ref isChecked, value))
                CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value));
        }
    }

    public Color Color { get; set; }

    public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
}

public class Image : View
{
    ImageSource source;

    public ImageSource Source { get => source; set => Set(ref source, value); }
    public Aspect Aspect { get; set; }
}

public class ImageSource : Element
{
    public string File { get; init; }

    public static ImageSource FromFile(string file) => new() { File = file };

    public static implicit operator ImageSource(string source) => FromFile(source);

    public override string ToString() => File;
}

public class ActivityIndicator : View
{
    public bool IsRunning { get; set; }
    public Color Color { get; set; }
}

/// <summary>Animations end at once at their end value, on the main thread.</summary>
public static class ViewExtensions
{
    public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) =>
        Animate(() => view.Opacity = opacity);

    public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null) =>
        Animate(() =>
        {
            view.TranslationX = x;
            view.TranslationY = y;
        });

    /// <summary>
    /// Completes with true as soon as the value is set. MAUI's FadeTo and TranslateTo run for
    /// length milliseconds along easing and complete with false unless they are cancelled.
    /// </summary>
    static async Task<bool> Animate(Action apply)
    {
        await ApplicationModel.MainThread.InvokeOnMainThreadAsync(apply);
        return true;
    }
}
