/*
 * Main page of the snoop tool. It binds a tree to a single Xap built from the running
 * application's own assemblies and wires the Create button to a lazily built
 * CreateTypeDelegateCommand. Each element that command creates is placed in a new tab whose header
 * holds the type name and a small close button. Tree selection changes make the command raise
 * CanExecuteChanged again, so the button's enabled state follows the selection.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace SilverlightSnoop
{
    public partial class MainPage : UserControl
    {
        #region inserted tabs
        /// <summary>
        /// Created objects that are not FrameworkElements are ignored. For the rest, a tab is built
        /// whose content is the created host.
        /// </summary>
        private void OnObjectCreated(object sender, object e)
        {
            FrameworkElement elem = e as FrameworkElement;
            if (elem == null)
                return;

            TabItem tab = new TabItem();
            Button close = new Button();
            close.Height = 8;
            close.Width = 8;
            close.Margin = new Thickness(4);
            close.Click += OnCloseButtonClicked;

            // The close button keeps a reference to its own tab in Tag, so the shared click
            // handler knows which tab to remove.
            close.Tag = tab;

            TextBlock label = new TextBlock();
            // The object passed in is the hosting control, so the label shows the type picked in
            // the tree, which the Create button was given.
            label.Text = (treSnoopView.SelectedItem as XapAssemblyType).Name;
            label.HorizontalAlignment = HorizontalAlignment.Left;
            label.VerticalAlignment = VerticalAlignment.Top;

            StackPanel panel = new StackPanel();
            panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            panel.Children.Add(label);
            panel.Children.Add(close);
            tab.Header = panel;
            tab.Content = elem;
            tabCurrentXAPs.Items.Add(tab);
        }

        /// <summary>
        /// The handler is detached and Tag is cleared, so the button no longer holds the removed
        /// tab or this page.
        /// </summary>
        private void OnCloseButtonClicked(object sender, RoutedEventArgs e)
        {
            (sender as Button).Click -= OnCloseButtonClicked;
            tabCurrentXAPs.Items.Remove((sender as Button).Tag);
            (sender as Button).Tag = null;
        }
        #endregion
        #region commands
        private CreateTypeDelegateCommand _CreateTypeCommand;
        public DelegateCommand CreateTypeCommand
        {
            get
            {
                // The command is built on first access so the ObjectCreated subscription is made
                // exactly once. The constructor's button binding and the selection handler both go
                // through this getter.
                if (_CreateTypeCommand == null)
                {
                    _CreateTypeCommand = new CreateTypeDelegateCommand();
                    _CreateTypeCommand.ObjectCreated += OnObjectCreated;
                }
                return _CreateTypeCommand;
            }
        }
        
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // This is queued on the dispatcher, so bound controls query CanExecute again for the
            // newly selected item.
            CreateTypeCommand.UpdateCanExecute();
        }
        #endregion
        public MainPage()
        {
            InitializeComponent();

            // The tree shows one root node, which stands for the current application.
            _Xaps.Add(new Xap());
            treSnoopView.SelectedItemChanged += OnSelectedItemChanged;
            treSnoopView.ItemsSource = _Xaps;

            // The command is set in code after InitializeComponent, so btnCreate already exists at
            // this point.
            this.btnCreate.Command = CreateTypeCommand;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        #region msft code 

        private void OnOpenWindowClosed(object sender, EventArgs e)
        {
        }

        private void OnOpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {


        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// The collection is initialized at its declaration, so it exists before the constructor
        /// adds the Xap to it.
        /// </summary>
        private ObservableCollection<Xap> _Xaps = new ObservableCollection<Xap>();
    }
}
