// Stand-in for MAUI's BindableObject and Element: property change notification, inherited BindingContext,
// bindings with converters (two-way for Entry.Text and CheckBox.IsChecked), attached values, names, commands.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls;

public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

public interface IValueConverter
{
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
}

public abstract class BindingBase
{
    public BindingMode Mode { get; set; }
}

public class Binding : BindingBase
{
    public string Path { get; set; } = ".";
    public IValueConverter Converter { get; set; }
    public object ConverterParameter { get; set; }
    public object Source { get; set; }
}

public class BindableObject : INotifyPropertyChanged
{
    object bindingContext;
    bool bindingContextSet;
    readonly List<BindingExpression> bindings = new();
    internal readonly Dictionary<string, object> Attached = new();

    public event PropertyChangedEventHandler PropertyChanged;

    public IDispatcher Dispatcher => Microsoft.Maui.Dispatching.Dispatcher.Main;

    public object BindingContext
    {
        get => bindingContext;
        set
        {
            bindingContextSet = true;
            ChangeBindingContext(value);
        }
    }

    internal void InheritBindingContext(object value)
    {
        if (!bindingContextSet)
            ChangeBindingContext(value);
    }

    void ChangeBindingContext(object value)
    {
        if (ReferenceEquals(bindingContext, value))
            return;
        bindingContext = value;
        foreach (var binding in bindings)
            binding.Attach();
        OnBindingContextChanged();
    }

    protected virtual void OnBindingContextChanged() => OnPropertyChanged(nameof(BindingContext));

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    private protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    internal void SetBinding(PropertyInfo property, Binding binding)
    {
        var expression = new BindingExpression(this, property, binding);
        bindings.Add(expression);
        expression.Attach();
    }

    sealed class BindingExpression(BindableObject target, PropertyInfo property, Binding binding)
    {
        INotifyPropertyChanged source;
        PropertyInfo sourceProperty;
        /// <summary>
        /// OneTime and OneWayToSource behave as OneWay in this stub, so source changes still reach
        /// the target. In MAUI, OneTime ignores such changes and OneWayToSource only writes the
        /// target back to the source.
        /// </summary>
        bool twoWay = binding.Mode == BindingMode.TwoWay || binding.Mode == BindingMode.Default
            && (target is Entry && property.Name == nameof(Entry.Text) || target is CheckBox && property.Name == nameof(CheckBox.IsChecked));

        public void Attach()
        {
            if (source != null)
                source.PropertyChanged -= SourceChanged;
            var context = binding.Source ?? target.BindingContext;
            if (context == null)
                return;
            // Path is looked up as a single property name on the context. A dotted or indexed path
            // therefore finds nothing, and the binding then passes the context itself, whereas
            // MAUI follows such paths.
            sourceProperty = binding.Path == "." ? null : context.GetType().GetProperty(binding.Path);
            source = context as INotifyPropertyChanged;
            if (source != null)
                source.PropertyChanged += SourceChanged;
            if (twoWay)
            {
                target.PropertyChanged -= TargetChanged;
                target.PropertyChanged += TargetChanged;
            }
            Apply(context);
        }

        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sourceProperty != null && e.PropertyName == sourceProperty.Name)
                Apply(sender);
        }

        void TargetChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == property.Name && sourceProperty?.CanWrite == true)
            {
                var context = binding.Source ?? target.BindingContext;
                // Converter.ConvertBack is not called on the way back, unlike MAUI; the raw target
                // value is only converted to the source property's type.
                sourceProperty.SetValue(context, XamlConvert.To(property.GetValue(target), sourceProperty.PropertyType));
            }
        }

        void Apply(object context)
        {
            var value = sourceProperty == null ? context : sourceProperty.GetValue(context);
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, property.PropertyType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            property.SetValue(target, XamlConvert.To(value, property.PropertyType));
        }
    }
}

public class Element : BindableObject
{
    Element parent;
    internal readonly Dictionary<string, object> Names = new();
    internal readonly List<Element> LogicalChildren = new();

    public Element Parent
    {
        get => parent;
        set
        {
            parent?.LogicalChildren.Remove(this);
            parent = value;
            parent?.LogicalChildren.Add(this);
            InheritBindingContext(parent?.BindingContext);
            OnPropertyChanged();
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        foreach (var child in LogicalChildren.ToArray())
            child.InheritBindingContext(BindingContext);
    }

    public object FindByName(string name) => Names.TryGetValue(name, out var element) ? element : null;

    private protected void SetChild<T>(ref T field, T value, [CallerMemberName] string propertyName = null) where T : Element
    {
        if (field != null)
            field.Parent = null;
        if (Set(ref field, value, propertyName) && value != null)
            value.Parent = this;
    }
}

public static class NameScopeExtensions
{
    public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
}

/// <summary>A list whose items get the owner as parent, as MAUI's children and gesture lists do.</summary>
public class ElementCollection<T>(Element owner) : Collection<T>
{
    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        if (item is Element element)
            element.Parent = owner;
    }

    protected override void RemoveItem(int index)
    {
        if (this[index] is Element element)
            element.Parent = null;
        base.RemoveItem(index);
    }
}

public class Command : ICommand
{
    readonly Action<object> execute;
    readonly Func<object, bool> canExecute;

    public Command(Action execute) : this(_ => execute()) { }

    public Command(Action<object> execute, Func<object, bool> canExecute = null)
    {
        this.execute = execute;
        this.canExecute = canExecute;
    }

    /// <summary>
    /// Never raised in this stub, which has no ChangeCanExecute method as MAUI's Command does.
    /// </summary>
    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;

    public void Execute(object parameter)
    {
        if (CanExecute(parameter))
            execute(parameter);
    }
}

/// <summary>Ignores a parameter of another type, as MAUI's does.</summary>
public sealed class Command<T>(Action<T> execute)
    : Command(o => execute((T)o), o => o is T || o == null && default(T) == null)
{
}
