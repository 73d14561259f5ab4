// Stand-in for Silverlight's controls (core and SDK): panels, text, content and items controls,
// tree view, tab control and popup. Each keeps its children in the element tree; none draws.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Controls keep their children only as tree elements, so that Loaded and bindings reach them,
    /// but they neither measure, arrange nor draw, and some of the checks and events of
    /// Silverlight's controls are absent.
    /// </summary>
    public enum Orientation { Vertical, Horizontal }

    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type) : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }

        /// <summary>
        /// Reads "Auto", "*", "2*" or a number of pixels, as XAML writes them.
        /// </summary>
        internal static GridLength Parse(string text)
        {
            if (text == "Auto")
                return new GridLength(1, GridUnitType.Auto);
            if (text.EndsWith("*"))
                return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture), GridUnitType.Pixel);
        }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    /// <summary>
    /// Children that take their owner as parent when added.
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement _Owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            _Owner = owner;
        }

        /// <summary>
        /// Unlike Silverlight, which throws when an element that already has a parent is added,
        /// this takes the element and re-parents it.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            _Owner.Swap(null, item);
        }

        protected override void RemoveItem(int index)
        {
            _Owner.Swap(this[index], null);
            base.RemoveItem(index);
        }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        protected Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<FrameworkElement> VisualChildren()
        {
            return Children.OfType<FrameworkElement>();
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Grid : Panel
    {
        /// <summary>
        /// Row, RowSpan and Column are plain properties here, registered without RegisterAttached
        /// and with no Grid.GetRow or Grid.SetRow accessors as Silverlight has, and there is no
        /// ColumnSpan.
        /// </summary>
        public static readonly DependencyProperty RowProperty = DependencyProperty.Register("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.Register("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.Register("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));

        public Grid()
        {
            ColumnDefinitions = new List<ColumnDefinition>();
            RowDefinitions = new List<RowDefinition>();
        }

        public List<ColumnDefinition> ColumnDefinitions { get; private set; }
        public List<RowDefinition> RowDefinitions { get; private set; }
    }

    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public TextWrapping TextWrapping { get; set; }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement _Child;

        public UIElement Child
        {
            get { return _Child; }
            set
            {
                Swap(_Child, value);
                _Child = value;
            }
        }

        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }

        internal override IEnumerable<FrameworkElement> VisualChildren()
        {
            return new object[] { _Child }.OfType<FrameworkElement>();
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : FrameworkElement
    {
        private object _Content;

        public object Content
        {
            get { return _Content; }
            set
            {
                Swap(_Content, value);
                _Content = value;
            }
        }

        internal override IEnumerable<FrameworkElement> VisualChildren()
        {
            // Content that is not an element has no visual child here, whereas Silverlight
            // presents it through the control's template.
            return new[] { _Content }.OfType<FrameworkElement>();
        }
    }

    public class UserControl : ContentControl
    {
    }

    /// <summary>
    /// A button whose IsEnabled follows its Command's CanExecute for CommandParameter.
    /// </summary>
    public class Button : ContentControl
    {
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(Button), new PropertyMetadata(null));
        private ICommand _Command;

        public Button()
        {
            IsEnabled = true;
        }

        public event RoutedEventHandler Click;

        #region properties
        /// <summary>
        /// IsEnabled here can only follow the Command, whereas Silverlight's Control.IsEnabled can
        /// be set publicly.
        /// </summary>
        public bool IsEnabled { get; private set; }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ICommand Command
        {
            get { return _Command; }
            set
            {
                if (_Command != null)
                    _Command.CanExecuteChanged -= OnCanExecuteChanged;
                _Command = value;
                if (_Command != null)
                    _Command.CanExecuteChanged += OnCanExecuteChanged;
                OnCanExecuteChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region methods
        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            IsEnabled = _Command == null || _Command.CanExecute(CommandParameter);
        }

        /// <summary>
        /// A click on an enabled button: the Click handlers, then the Command.
        /// </summary>
        internal void RaiseClick()
        {
            if (!IsEnabled)
                return;
            if (Click != null)
                Click(this, new RoutedEventArgs());
            if (_Command != null && _Command.CanExecute(CommandParameter))
                _Command.Execute(CommandParameter);
        }
        #endregion
    }

    /// <summary>
    /// Shows a container for each item of ItemsSource, or of Items when that is not set.
    /// </summary>
    [ContentProperty("Items")]
    public class ItemsControl : FrameworkElement
    {
        private readonly List<FrameworkElement> _Containers = new List<FrameworkElement>();
        private IEnumerable _ItemsSource;

        public ItemsControl()
        {
            Items = new ObservableCollection<object>();
            Items.CollectionChanged += (sender, e) => Generate();
        }

        #region properties
        public ObservableCollection<object> Items { get; private set; }
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return _ItemsSource; }
            set
            {
                // Silverlight throws when ItemsSource is set while Items holds entries, and it
                // follows collection changes of the source; here Items is ignored, and the
                // containers are rebuilt only when this property is set.
                _ItemsSource = value;
                Generate();
            }
        }
        #endregion

        #region methods
        private void Generate()
        {
            foreach (FrameworkElement container in _Containers)
                Swap(container, null);
            _Containers.Clear();
            foreach (object item in _ItemsSource ?? Items)
            {
                FrameworkElement container = MakeContainer(item);
                if (container == null)
                    continue;
                _Containers.Add(container);
                Swap(null, container);
            }
        }

        /// <summary>
        /// The element that shows item: here the item itself when it is an element.
        /// </summary>
        internal virtual FrameworkElement MakeContainer(object item)
        {
            // Items that are not elements get no container and are skipped, unlike Silverlight,
            // which wraps them in a ContentPresenter.
            return item as FrameworkElement;
        }

        internal override IEnumerable<FrameworkElement> VisualChildren()
        {
            return _Containers;
        }
        #endregion
    }

    /// <summary>
    /// There is no selection here, although Silverlight's TabControl has SelectedItem,
    /// SelectedIndex and SelectionChanged.
    /// </summary>
    public class TabControl : ItemsControl
    {
    }

    public class TabItem : ContentControl
    {
        private object _Header;

        public object Header
        {
            get { return _Header; }
            set
            {
                Swap(_Header, value);
                _Header = value;
            }
        }

        internal override IEnumerable<FrameworkElement> VisualChildren()
        {
            return new[] { _Header, Content }.OfType<FrameworkElement>();
        }
    }

    /// <summary>
    /// A tree whose items are shown in TreeViewItems made from ItemTemplate.
    /// </summary>
    public class TreeView : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(TreeView), new PropertyMetadata(null));
        private TreeViewItem _Selected;

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            private set { SetValue(SelectedItemProperty, value); }
        }

        internal override FrameworkElement MakeContainer(object item)
        {
            return TreeViewItem.For(item, ItemTemplate);
        }

        /// <summary>
        /// Makes container the selected one and raises SelectedItemChanged with its item.
        /// </summary>
        internal void Select(TreeViewItem container)
        {
            if (_Selected != null && _Selected != container)
                _Selected.IsSelected = false;
            _Selected = container;
            object old = SelectedItem;
            SelectedItem = container.Item;
            if (SelectedItemChanged != null)
                SelectedItemChanged(this, new RoutedPropertyChangedEventArgs<object>(old, container.Item));
        }
    }

    public class TreeViewItem : ItemsControl
    {
        private object _Header;
        private bool _IsSelected;

        /// <summary>
        /// The data item this container shows.
        /// </summary>
        internal object Item;

        #region properties
        public object Header
        {
            get { return _Header; }
            set
            {
                Swap(_Header, value);
                _Header = value;
            }
        }

        /// <summary>
        /// Selecting an item selects it in the tree that holds it.
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                FrameworkElement tree = this;
                while (tree != null && !(tree is TreeView))
                    tree = tree.Parent as FrameworkElement;
                if (value && tree != null)
                    ((TreeView)tree).Select(this);
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// The container of item: its header made from template, its children from the
        /// template's ItemsSource.
        /// </summary>
        internal static TreeViewItem For(object item, DataTemplate template)
        {
            TreeViewItem container = new TreeViewItem();
            container.Item = item;
            container.DataContext = item;
            container.Header = template == null ? item : template.LoadContent();
            HierarchicalDataTemplate hierarchy = template as HierarchicalDataTemplate;
            if (hierarchy != null)
            {
                container.ItemTemplate = hierarchy.ItemTemplate ?? hierarchy;
                if (hierarchy.ItemsSource != null)
                    container.ItemsSource = hierarchy.ItemsSource.Evaluate(item) as IEnumerable;
            }
            return container;
        }

        internal override FrameworkElement MakeContainer(object item)
        {
            return For(item, ItemTemplate);
        }

        internal override IEnumerable<FrameworkElement> VisualChildren()
        {
            return new[] { _Header }.OfType<FrameworkElement>().Concat(base.VisualChildren());
        }
        #endregion
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// Content shown above the page at Margin while IsOpen; the plug-in lists the open ones.
    /// </summary>
    public class Popup : FrameworkElement
    {
        private bool _IsOpen;

        public UIElement Child { get; set; }

        public bool IsOpen
        {
            get { return _IsOpen; }
            set
            {
                // Opened and Closed are never raised here, unlike Silverlight's Popup.
                _IsOpen = value;
                Deployment.Current.Host.Popups.Remove(this);
                if (value)
                    Deployment.Current.Host.Popups.Add(this);
            }
        }
    }
}
