// Stand-in for Silverlight's element tree: UIElement and FrameworkElement with their parent,
// names, data context, bindings and Loaded event, the routed event types, the layout value types and
// data templates. No layout is computed: sizes are the ones set, positions the summed margins.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
        public bool IsHitTestVisible { get; set; }

        /// <summary>
        /// Offsets by the margins of this element and its parents up to visual.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Matrix offset = new Matrix();
            for (FrameworkElement element = this as FrameworkElement; element != null && element != visual; element = element.Parent as FrameworkElement)
            {
                offset.OffsetX += element.Margin.Left;
                offset.OffsetY += element.Margin.Top;
            }
            return new MatrixTransform { Matrix = offset };
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(string.Empty));

        #region fields
        private object _DataContext;
        private Dictionary<DependencyProperty, Binding> _Bindings;
        private bool _IsLoaded;

        /// <summary>
        /// The x:Name entries of the XAML whose root this element is.
        /// </summary>
        internal Dictionary<string, object> NameScope;
        #endregion

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
        }

        public event RoutedEventHandler Loaded;

        #region properties
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public double Width { get; set; }
        public double Height { get; set; }

        public double ActualWidth
        {
            get { return double.IsNaN(Width) ? 0 : Width; }
        }

        public double ActualHeight
        {
            get { return double.IsNaN(Height) ? 0 : Height; }
        }

        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public object Tag { get; set; }
        public DependencyObject Parent { get; private set; }

        /// <summary>
        /// The value set here, else the parent's; setting it updates the bindings below.
        /// </summary>
        public object DataContext
        {
            get { return _DataContext ?? (Parent is FrameworkElement ? ((FrameworkElement)Parent).DataContext : null); }
            set
            {
                _DataContext = value;
                RefreshBindings();
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Looks the name up in this element's name scope and then in each parent's.
        /// </summary>
        public object FindName(string name)
        {
            for (FrameworkElement element = this; element != null; element = element.Parent as FrameworkElement)
            {
                object found;
                if (element.NameScope != null && element.NameScope.TryGetValue(name, out found))
                    return found;
            }
            return null;
        }

        public void SetBinding(DependencyProperty dp, Binding binding)
        {
            if (_Bindings == null)
                _Bindings = new Dictionary<DependencyProperty, Binding>();
            _Bindings[dp] = binding;
            binding.Apply(this, dp);
        }

        /// <summary>
        /// The elements that VisualTreeHelper gives as this element's children.
        /// </summary>
        internal virtual IEnumerable<FrameworkElement> VisualChildren()
        {
            return Enumerable.Empty<FrameworkElement>();
        }

        /// <summary>
        /// Detaches old and attaches value as a child: its bindings update, and it is loaded when
        /// this element is.
        /// </summary>
        internal void Swap(object old, object value)
        {
            FrameworkElement gone = old as FrameworkElement;
            FrameworkElement child = value as FrameworkElement;
            if (gone != null && gone.Parent == this)
                gone.Parent = null;
            if (child == null)
                return;
            child.Parent = this;
            child.RefreshBindings();
            if (_IsLoaded)
                child.RaiseLoaded();
        }

        /// <summary>
        /// Raises Loaded, once, on this element and those below it.
        /// </summary>
        internal void RaiseLoaded()
        {
            if (_IsLoaded)
                return;
            _IsLoaded = true;
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
            foreach (FrameworkElement child in VisualChildren().ToList())
                child.RaiseLoaded();
        }

        internal void RefreshBindings()
        {
            if (_Bindings != null)
            {
                foreach (KeyValuePair<DependencyProperty, Binding> binding in _Bindings)
                    binding.Value.Apply(this, binding.Key);
            }
            foreach (FrameworkElement child in VisualChildren())
                child.RefreshBindings();
        }
        #endregion
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public enum TextWrapping { NoWrap, Wrap }

    /// <summary>
    /// Markup kept unread until each LoadContent.
    /// </summary>
    public class DataTemplate
    {
        internal XElement Content;

        public DependencyObject LoadContent()
        {
            return (DependencyObject)Markup.XamlReader.Load(Content, null);
        }
    }

    /// <summary>
    /// A template whose items come from ItemsSource, evaluated against each item, and are shown
    /// with ItemTemplate, or with this template when that is not set.
    /// </summary>
    public class HierarchicalDataTemplate : DataTemplate
    {
        public Binding ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
    }
}
