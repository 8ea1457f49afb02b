// Stand-in for MAUI's run-time XAML loader: builds the element tree of an embedded XAML file onto its object.
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    /// <summary>
    /// Only recorded here, since this stub parses embedded XAML at run time whatever the option,
    /// where MAUI's Compile option builds the tree at build time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) : Attribute
    {
        public XamlCompilationOptions XamlCompilationOptions { get; } = xamlCompilationOptions;
    }

    /// <summary>Names the embedded XAML of a class, as the XAML build step writes it.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute(string resourceId, string path, Type type) : Attribute
    {
        public string ResourceId { get; } = resourceId;
        public string Path { get; } = path;
        public Type Type { get; } = type;
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var id = callingType.Assembly.GetCustomAttributes<XamlResourceIdAttribute>().First(a => a.Type == callingType);
            new XamlLoader(callingType, id.ResourceId).Load(view);
            return view;
        }
    }

    /// <summary>Turns XAML strings and bound values into the types of the properties they are set on.</summary>
    public static class XamlConvert
    {
        public static object To(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (value is Color color && type == typeof(Brush))
                return new SolidColorBrush(color);
            var text = value.ToString().Trim();
            var numbers = text.Contains(' ') && !text.StartsWith('#') ? [] : text.Split(',').Select(n => double.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text.Replace(",", ""), true);
            if (type == typeof(Color))
                return Color.Parse(text);
            if (type == typeof(Brush))
                return new SolidColorBrush(Color.Parse(text));
            if (type == typeof(ImageSource))
                return ImageSource.FromFile(text);
            if (type == typeof(Thickness))
                return numbers.Length switch { 1 => new Thickness(numbers[0]), 2 => new Thickness(numbers[0], numbers[1]), _ => new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]) };
            if (type == typeof(CornerRadius))
                return numbers.Length == 1 ? new CornerRadius(numbers[0]) : new CornerRadius(numbers[0], numbers[1], numbers[2], numbers[3]);
            if (type == typeof(Point))
                return new Point(numbers[0], numbers[1]);
            if (type == typeof(LayoutOptions))
                return typeof(LayoutOptions).GetField(text).GetValue(null);
            if (type == typeof(GridLength))
                return ToGridLength(text);
            if (type == typeof(RowDefinitionCollection))
            {
                var rows = new RowDefinitionCollection();
                rows.AddRange(text.Split(',').Select(t => new RowDefinition { Height = ToGridLength(t) }));
                return rows;
            }
            if (type == typeof(ColumnDefinitionCollection))
            {
                var columns = new ColumnDefinitionCollection();
                columns.AddRange(text.Split(',').Select(t => new ColumnDefinition { Width = ToGridLength(t) }));
                return columns;
            }
            // Any shape string becomes a RoundRectangle whose corners are the text after the first
            // space, or 0. So "Ellipse" gives a square-cornered rectangle and "RoundRectangle 8"
            // gives corners of 8, whereas MAUI's converter builds the shape that is named.
            if (type == typeof(Shape))
            {
                var parts = text.Split(' ', 2);
                return new RoundRectangle { CornerRadius = (CornerRadius)To(parts.Length > 1 ? parts[1] : "0", typeof(CornerRadius)) };
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        static GridLength ToGridLength(string text)
        {
            text = text.Trim();
            if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                return GridLength.Auto;
            if (text.EndsWith('*'))
                return new GridLength(text.Length == 1 ? 1 : double.Parse(text[..^1], CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
        }
    }

    sealed class XamlLoader(Type rootType, string resourceId)
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string MauiXmlns = "http://schemas.microsoft.com/dotnet/2021/maui";
        const string ToolkitXmlns = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";

        object root;
        readonly Dictionary<string, object> names = new();
        readonly List<Action> references = new();

        public void Load(object target)
        {
            root = target;
            using var stream = rootType.Assembly.GetManifestResourceStream(resourceId)
                ?? throw new InvalidOperationException($"No embedded XAML {resourceId}");
            Apply(target, XDocument.Load(stream).Root);
            foreach (var resolve in references)
                resolve();
            if (target is Element element)
                foreach (var (name, value) in names)
                    element.Names[name] = value;
        }

        object Create(XElement node, Element parent)
        {
            var type = ResolveType(node.Name, node);
            if (!node.HasElements && !string.IsNullOrWhiteSpace(node.Value) && type.GetCustomAttribute<ContentPropertyAttribute>() == null)
                return XamlConvert.To(node.Value, type);
            var value = Activator.CreateInstance(type);
            if (value is Element element && parent != null)
                element.Parent = parent;
            Apply(value, node);
            return value;
        }

        void Apply(object target, XElement node)
        {
            if (node.Attribute("Source") is { } source && target is ResourceDictionary dictionary)
            {
                var path = Path.Combine(Path.GetDirectoryName(resourceId), source.Value).Replace('\\', '/');
                new XamlLoader(rootType, path).Load(dictionary);
            }
            if (node.Attribute(X + "Name") is { } name)
                names[name.Value] = target;
            // Style goes first because this stub's Style setter overwrites properties. The
            // element's other attributes then replace those values, matching MAUI, where local
            // values win over the style.
            foreach (var attribute in node.Attributes().OrderBy(a => a.Name.LocalName != "Style"))
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace == X || attribute.Name.LocalName == "Source" && target is ResourceDictionary)
                    continue;
                SetMember(target, attribute.Name.LocalName, attribute.Value, node);
            }
            foreach (var child in node.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot > 0)
                {
                    var property = target.GetType().GetProperty(child.Name.LocalName[(dot + 1)..])
                        ?? throw new InvalidOperationException($"No property {child.Name.LocalName} on {target.GetType().Name}");
                    foreach (var item in child.Elements())
                        AddOrSet(target, property, item);
                }
                else
                {
                    var contentName = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
                    if (target is ResourceDictionary resources)
                        Add(resources, child, null);
                    else if (contentName == null)
                        throw new InvalidOperationException($"{target.GetType().Name} has no content property for {child.Name.LocalName}");
                    else
                        AddOrSet(target, target.GetType().GetProperty(contentName), child);
                }
            }
        }

        void AddOrSet(object target, PropertyInfo property, XElement node)
        {
            var current = property.GetValue(target);
            if (current is ResourceDictionary resources && node.Name.LocalName != nameof(ResourceDictionary))
            {
                Add(resources, node, target as Element);
                return;
            }
            var value = Create(node, target as Element);
            if (current is System.Collections.IList list && !property.PropertyType.IsInstanceOfType(value))
                list.Add(value);
            else
                property.SetValue(target, value);
        }

        void Add(ResourceDictionary resources, XElement node, Element parent)
        {
            var value = Create(node, parent);
            resources[(string)node.Attribute(X + "Key") ?? ((Style)value).TargetType.FullName] = value;
        }

        void SetMember(object target, string member, string text, XElement node)
        {
            var dot = member.IndexOf('.');
            if (dot > 0)
            {
                var owner = ResolveType(XName.Get(member[..dot], node.GetDefaultNamespace().NamespaceName), node);
                member = member[(dot + 1)..];
                if (owner.GetMethod("Set" + member, BindingFlags.Public | BindingFlags.Static) is { } setter)
                {
                    setter.Invoke(null, [target, XamlConvert.To(text, setter.GetParameters()[1].ParameterType)]);
                    return;
                }
            }
            var type = target.GetType();
            if (type.GetEvent(member) is { } evt)
            {
                var handler = FindMethod(rootType, text) ?? throw new InvalidOperationException($"No handler {text}");
                evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, root, handler));
                return;
            }
            var property = type.GetProperty(member) ?? throw new InvalidOperationException($"No property {member} on {type.Name}");
            if (target is Style && member == nameof(Style.TargetType))
            {
                property.SetValue(target, ResolveType(XName.Get(text, node.GetDefaultNamespace().NamespaceName), node));
                return;
            }
            if (!text.StartsWith('{'))
            {
                property.SetValue(target, XamlConvert.To(text, property.PropertyType));
                return;
            }
            var value = Extension(text, node, target);
            if (value is Binding binding)
                ((BindableObject)target).SetBinding(property, binding);
            else if (value is Reference reference)
                references.Add(() => property.SetValue(target, names[reference.Name]));
            else
                property.SetValue(target, XamlConvert.To(value, property.PropertyType));
        }

        sealed record Reference(string Name);

        /// <summary>{Binding}, {StaticResource}, {x:Static} and {x:Reference}, nested ones included.</summary>
        object Extension(string text, XElement node, object target)
        {
            text = text.Trim()[1..^1].Trim();
            var space = text.IndexOf(' ');
            var kind = space < 0 ? text : text[..space];
            var arguments = new List<string>();
            var depth = 0;
            var start = space < 0 ? text.Length : space + 1;
            for (var i = start; i <= text.Length; i++)
            {
                if (i == text.Length || text[i] == ',' && depth == 0)
                {
                    if (i > start)
                        arguments.Add(text[start..i].Trim());
                    start = i + 1;
                }
                else if (text[i] == '{')
                    depth++;
                else if (text[i] == '}')
                    depth--;
            }
            switch (kind)
            {
                case "Binding":
                    var binding = new Binding();
                    foreach (var argument in arguments)
                    {
                        var equals = argument.IndexOf('=');
                        if (equals < 0 || argument.StartsWith('{'))
                        {
                            binding.Path = argument;
                            continue;
                        }
                        var key = argument[..equals].Trim();
                        var value = argument[(equals + 1)..].Trim();
                        var property = typeof(Binding).GetProperty(key);
                        property.SetValue(binding, value.StartsWith('{') ? Extension(value, node, target) : XamlConvert.To(value, property.PropertyType));
                    }
                    return binding;
                case "StaticResource":
                    return FindResource(arguments[0], target as Element);
                case "x:Static":
                    var dot = arguments[0].LastIndexOf('.');
                    var prefixed = arguments[0][..dot].Split(':');
                    var owner = ResolveType(prefixed.Length == 2 ? node.GetNamespaceOfPrefix(prefixed[0]) + prefixed[1] : XName.Get(prefixed[0], node.GetDefaultNamespace().NamespaceName), node);
                    var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
                    var name = arguments[0][(dot + 1)..];
                    return owner.GetProperty(name, flags)?.GetValue(null) ?? owner.GetField(name, flags).GetValue(null);
                case "x:Reference":
                    return new Reference(arguments[0].Replace("Name=", "").Trim());
                // Other extensions, such as DynamicResource, x:Null, x:Type and OnPlatform, throw
                // here, though MAUI supports them.
                default:
                    throw new InvalidOperationException($"Unknown markup extension {kind}");
            }
        }

        static object FindResource(string key, Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                var resources = (e as VisualElement)?.Resources ?? (e as Application)?.Resources;
                if (resources != null && resources.TryGetValue(key, out var value))
                    return value;
            }
            if (Application.Current?.Resources.TryGetValue(key, out var global) == true)
                return global;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
                if (type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is { } method)
                    return method;
            return null;
        }

        static Type ResolveType(XName name, XElement node)
        {
            var xmlns = name.NamespaceName;
            string[] namespaces = xmlns switch
            {
                MauiXmlns => ["Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics"],
                ToolkitXmlns => ["CommunityToolkit.Maui.Converters", "CommunityToolkit.Maui.Behaviors"],
                _ when xmlns.StartsWith("clr-namespace:") => [xmlns["clr-namespace:".Length..].Split(';')[0]],
                _ => throw new InvalidOperationException($"Unknown xmlns {xmlns}"),
            };
            return AppDomain.CurrentDomain.GetAssemblies().Append(typeof(Color).Assembly)
                .SelectMany(a => namespaces.Select(n => a.GetType(n + "." + name.LocalName)))
                .FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException($"Unknown element {name.LocalName} ({xmlns})");
        }
    }
}
