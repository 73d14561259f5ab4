/*
 * Shows a tree of VisualStructure nodes for a root element and outlines the element chosen in the
 * tree with a translucent red border in a popup. After the control loads, a DispatcherTimer
 * rebuilds the node list. If the top node's TotalChildren matches what is displayed, the tree is
 * kept and polling slows to four seconds; otherwise the new list replaces it and polling returns
 * to one second. Changing VisualRoot or clicking refresh forces a replacement. The hasCompleted
 * flag blocks rebuilds before the control loads and while a rebuild is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace VisualTreeInspector
{
    public partial class Inspector : UserControl
    {
        public Inspector()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        #region Fields (5) 

        /// <summary>
        /// SelectedItem mirrors the tree's selection, including items that are not VisualStructure
        /// nodes.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Inspector), new PropertyMetadata(null));
        /// <summary>
        /// Every change of VisualRoot triggers a forced rebuild through OnVisualRootChanged.
        /// </summary>
        public static readonly DependencyProperty VisualRootProperty = DependencyProperty.Register("VisualRoot", typeof(DependencyObject), typeof(Inspector), new PropertyMetadata(null, OnVisualRootChanged));
        /// <summary>
        /// The popup is created on the first selection that resolves to a live element and is
        /// reused after that.
        /// </summary>
        private Popup fakeAdorner = null;
        /// <summary>
        /// This flag is false until OnLoaded and during each rebuild. RebuildVisualTreeMap returns
        /// at once while it is false.
        /// </summary>
        private bool hasCompleted;
        private DispatcherTimer timer;

        #endregion Fields 

        #region Properties (2) 

        /// <summary>
        /// Gets or sets the SelectedItem.
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets the VisualRoot.
        /// </summary>
        public DependencyObject VisualRoot
        {
            get { return (DependencyObject)GetValue(VisualRootProperty); }
            set { SetValue(VisualRootProperty, value); }
        }

        #endregion Properties 

        #region Methods (9) 

        // Private Methods (9) 

        private void CreateFakeAdorner()
        {
            if (fakeAdorner == null)
            {
                fakeAdorner = new Popup();
                // Turning off hit testing lets clicks pass through the outline to the application
                // underneath.
                fakeAdorner.IsHitTestVisible = false;
                fakeAdorner.Child = new Border()
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                    BorderBrush = new SolidColorBrush(Color.FromArgb(64, 255, 0, 0)),
                    BorderThickness = new Thickness(5)
                };
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            TreeV.SelectedItemChanged += OnSelectedItemChanged;
            hasCompleted = true;

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += timer_Tick;

            timer.Start();

            // Detaching the handler means a later Loaded event, for example after the control is
            // re-added to a tree, does not start another timer or attach the selection handler
            // twice.
            this.Loaded -= OnLoaded;
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            VisualStructure newVs = e.NewValue as VisualStructure;
            // SelectedItem is set before the type check, so selecting a non-VisualStructure item
            // still updates the property.
            SelectedItem = e.NewValue;
            if (newVs == null) return;
            int hashCode = newVs.HashCode;

            // The search starts from the application's root visual, not VisualRoot. If no element
            // has this hash code, the method returns early and the outline stays where it was.
            DependencyObject foundObj = InspectorHelpers.FindElementByHashCode(Application.Current.RootVisual, hashCode);
            if (foundObj == null) return;
            CreateFakeAdorner();

            FrameworkElement asElem = foundObj as FrameworkElement;
            // A match that is not a FrameworkElement has no size to outline, so any open outline
            // is closed.
            if (asElem == null)
            {
                if (fakeAdorner.IsOpen)
                    fakeAdorner.IsOpen = false;
                return;

            }

            // The outline is placed through the popup's Margin using the element's position
            // relative to the root visual. For example, an element at (120, 40) sized 200x30 gives
            // Margin (120,40,0,0) and a 200x30 border.
            Point position = InspectorHelpers.GetPositionAbsolute(asElem);
            double height = asElem.ActualHeight;
            double width = asElem.ActualWidth;

            Thickness t = new Thickness(position.X, position.Y, 0, 0);
            Border fakeAdornerChild = fakeAdorner.Child as Border;
            fakeAdornerChild.Width = width;
            fakeAdornerChild.Height = height;

            fakeAdorner.Margin = t;

            if (!fakeAdorner.IsOpen)
                fakeAdorner.IsOpen = true;
        }

        private void SetItemsSource(IEnumerable obj)
        {
            TreeV.ItemsSource = obj;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Ticks that arrive before loading finishes or during a rebuild are skipped.
            if (!hasCompleted)
                return;
            RebuildVisualTreeMap(false);
        }

        /// <summary>
        /// The property metadata needs a static callback, so this method forwards the change to the
        /// instance.
        /// </summary>
        private static void OnVisualRootChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as Inspector).OnVisualRootChanged(e);
        }

        private void OnVisualRootChanged(DependencyPropertyChangedEventArgs e)
        {
            RebuildVisualTreeMap(true);
        }

        private void RebuildVisualTreeMap(bool forceReloadOfTree)
        {
            if (!hasCompleted)
                return;

            try
            {
                // The flag is cleared for the whole rebuild, so any timer tick or other call in
                // the meantime returns early.
                hasCompleted = false;

                List<VisualStructure> asList = new List<VisualStructure>();
                VisualStructure iNode = null;
                // The node is built from VisualRoot when it is set and from this control's Parent
                // otherwise.
                if (VisualRoot != null)
                {
                    iNode = new VisualStructure(VisualRoot);
                }
                else if (Parent != null)
                {
                    iNode = new VisualStructure(Parent);
                }

                asList.Add(iNode);


                List<VisualStructure> itemSource = TreeV.ItemsSource as List<VisualStructure>;
                // Only an unforced rebuild compares counts. If the current top node reports 57
                // total children and the displayed one also has 57, the tree is treated as
                // unchanged, left as it is, and polling slows down.
                if (itemSource != null && !forceReloadOfTree)
                    if (itemSource.Count > 0)
                        if (itemSource[0].TotalChildren == iNode.TotalChildren)
                        {
                            timer.Interval = TimeSpan.FromSeconds(4);
                            return;
                        }
                // Any detected change, and every forced rebuild, sets polling back to one second.
                timer.Interval = TimeSpan.FromSeconds(1);


                // The new list is set as ItemsSource through the dispatcher queue, not inline.
                this.Dispatcher.BeginInvoke(new Action<IEnumerable>(SetItemsSource), asList);
            }
            catch (Exception)
            {
                // Do not try to update the tree if we fail.
            }
            finally
            {
                // The finally block sets the flag back on every exit path, including the early
                // return and a caught exception, so later ticks can rebuild again.
                hasCompleted = true;
            }
        }

        private void RefreshClicked(object sender, RoutedEventArgs e)
        {
            RebuildVisualTreeMap(true);
        }

        #endregion Methods 
    }
}
