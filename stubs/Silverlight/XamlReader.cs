// Stand-in for Silverlight's XAML reader (XamlReader.Load and Application.LoadComponent), its
// ContentProperty attribute and its data binding.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Builds objects from XAML: the presentation and sdk namespaces name this library's types,
    /// clr-namespace prefixes those of loaded assemblies.
    /// </summary>
    public static class XamlReader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly Dictionary<string, Type> PresentationTypes = typeof(XamlReader).Assembly.GetExportedTypes()
            .Where(t => t.Namespace.StartsWith("System.Windows")).ToDictionary(t => t.Name);

        public static object Load(string xaml)
        {
            return Load(xaml, null);
        }

        internal static object Load(string xaml, object root)
        {
            return Load(XElement.Parse(xaml), root);
        }

        /// <summary>
        /// Reads element into root, or into a new object when root is null; event attributes
        /// bind to the root's methods, and bindings apply once every name is known.
        /// </summary>
        internal static object Load(XElement element, object root)
        {
            List<Action> bindings = new List<Action>();
            object result = Create(element, root, null, bindings);
            foreach (Action apply in bindings)
                apply();
            return result;
        }

        #region reading
        private static object Create(XElement element, object target, object root, List<Action> bindings)
        {
            target = target ?? Activator.CreateInstance(ResolveType(element.Name));
            root = root ?? target;
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name == X + "Class" || attribute.Name == X + "Key")
                    continue;
                if (attribute.Name == X + "Name")
                    SetName(target, root, attribute.Value);
                else
                    SetMember(target, root, element, attribute.Name, attribute.Value, bindings);
            }
            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot >= 0)
                {
                    PropertyInfo property = target.GetType().GetProperty(child.Name.LocalName.Substring(dot + 1));
                    foreach (XElement value in child.Elements())
                        Assign(target, property, Create(value, null, root, bindings), value);
                }
                else if (target is DataTemplate)
                    ((DataTemplate)target).Content = child;
                else
                {
                    ContentPropertyAttribute content = target.GetType().GetCustomAttribute<ContentPropertyAttribute>();
                    Assign(target, content == null ? null : target.GetType().GetProperty(content.Name), Create(child, null, root, bindings), child);
                }
            }
            return target;
        }

        /// <summary>
        /// Sets the property to value, or adds value to the collection or dictionary it holds
        /// (to target itself when there is no property), under the element's x:Key.
        /// </summary>
        private static void Assign(object target, PropertyInfo property, object value, XElement element)
        {
            if (property != null && property.CanWrite && property.PropertyType.IsInstanceOfType(value))
            {
                property.SetValue(target, value);
                return;
            }
            object collection = property == null ? target : property.GetValue(target);
            ResourceDictionary dictionary = collection as ResourceDictionary;
            if (dictionary != null)
                dictionary.Add((string)element.Attribute(X + "Key"), value);
            else
                ((IList)collection).Add(value);
        }

        private static void SetName(object target, object root, string name)
        {
            FrameworkElement element = target as FrameworkElement;
            FrameworkElement scope = root as FrameworkElement;
            if (element == null || scope == null)
                return;
            element.Name = name;
            if (scope.NameScope == null)
                scope.NameScope = new Dictionary<string, object>();
            scope.NameScope[name] = element;
        }

        /// <summary>
        /// An attribute: an attached property (Owner.Property, set through Owner.PropertyProperty),
        /// an event bound to the root's method, a {Binding}, or a property value converted from its
        /// text.
        /// </summary>
        private static void SetMember(object target, object root, XElement element, XName name, string value, List<Action> bindings)
        {
            Type type = target.GetType();
            int dot = name.LocalName.IndexOf('.');
            if (dot >= 0)
            {
                XNamespace ns = name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : name.Namespace;
                DependencyProperty attached = (DependencyProperty)ResolveType(ns + name.LocalName.Substring(0, dot)).GetField(name.LocalName.Substring(dot + 1) + "Property").GetValue(null);
                ((DependencyObject)target).SetValue(attached, Convert(value, attached.PropertyType));
                return;
            }
            // Event attributes are hooked to a method of the root, which for the public Load is
            // the new object itself; Silverlight's XamlReader.Load rejects XAML that contains
            // event attributes.
            EventInfo handler = type.GetEvent(name.LocalName);
            if (handler != null)
            {
                MethodInfo method = root.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, root, method));
                return;
            }
            PropertyInfo property = type.GetProperty(name.LocalName);
            if (!value.StartsWith("{Binding"))
            {
                property.SetValue(target, Convert(value, property.PropertyType));
                return;
            }
            Binding binding = new Binding();
            // Only ElementName is kept as a setting of its own, and every other part sets Path,
            // unlike Silverlight, whose binding markup also sets Mode, Converter and other
            // settings.
            foreach (string part in value.Substring(8).TrimEnd('}').Split(','))
            {
                string[] pair = part.Trim().Split('=');
                if (pair[0] == "ElementName")
                    binding.ElementName = pair[1];
                else if (pair[0] != "")
                    binding.Path = pair[pair.Length - 1];
            }
            FieldInfo field = type.GetField(name.LocalName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (field == null)
                property.SetValue(target, binding);
            else
                bindings.Add(() => ((FrameworkElement)target).SetBinding((DependencyProperty)field.GetValue(null), binding));
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type.IsPrimitive)
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            MethodInfo parse = type.GetMethod("Parse", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
            return parse.Invoke(null, new object[] { text });
        }

        /// <summary>
        /// A clr-namespace type, from the named assembly (full or short name) or any loaded one;
        /// else a type of this library.
        /// </summary>
        private static Type ResolveType(XName name)
        {
            Type type = null;
            if (name.NamespaceName.StartsWith("clr-namespace:"))
            {
                string[] parts = name.NamespaceName.Substring("clr-namespace:".Length).Split(new[] { ";assembly=" }, StringSplitOptions.None);
                IEnumerable<Assembly> assemblies = parts.Length == 1 ? AppDomain.CurrentDomain.GetAssemblies() : new[] { AssemblyPart.Loaded(parts[1].Split(',')[0].Trim()) };
                type = assemblies.Where(a => a != null).Select(a => a.GetType(parts[0] + "." + name.LocalName)).FirstOrDefault(t => t != null);
            }
            else
                PresentationTypes.TryGetValue(name.LocalName, out type);
            if (type == null)
                throw new XamlParseException("The type " + name + " was not found.");
            return type;
        }
        #endregion
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }
}

namespace System.Windows.Data
{
    /// <summary>
    /// Reads Path from the element named ElementName, or from the DataContext, and follows the
    /// source's changes when it is a DependencyObject.
    /// </summary>
    public class Binding
    {
        private DependencyObject _Observed;
        private Action<DependencyProperty> _Listener;

        public string Path { get; set; }
        public string ElementName { get; set; }

        /// <summary>
        /// Changes are followed only when the source is a DependencyObject, through its Changed
        /// event; Silverlight's Binding also follows sources that implement INotifyPropertyChanged.
        /// </summary>
        internal void Apply(FrameworkElement target, DependencyProperty property)
        {
            object source = ElementName == null ? target.DataContext : target.FindName(ElementName);
            DependencyObject observed = source as DependencyObject;
            if (observed != _Observed)
            {
                if (_Observed != null)
                    _Observed.Changed -= _Listener;
                _Listener = changed =>
                {
                    if (changed.Name == Path)
                        Apply(target, property);
                };
                if (observed != null)
                    observed.Changed += _Listener;
                _Observed = observed;
            }
            object value = Evaluate(source);
            target.SetValue(property, value != null && property.PropertyType == typeof(string) ? value.ToString() : value);
        }

        internal object Evaluate(object source)
        {
            if (source == null || string.IsNullOrEmpty(Path))
                return source;
            // Path names one property here; Silverlight also walks dotted and indexed paths, but
            // in this stub a path such as A.B finds no property and gives null.
            PropertyInfo property = source.GetType().GetProperty(Path);
            return property == null ? null : property.GetValue(source, null);
        }
    }
}
