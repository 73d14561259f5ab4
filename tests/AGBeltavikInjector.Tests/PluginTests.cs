using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using SilverlightSnoop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AGBeltavikInjector.Tests
{
    /// <summary>
    /// Starts the application through the plug-in, on the package of the test folder, and acts on
    /// its main page as a user does.
    /// </summary>
    public abstract class PluginTests
    {
        protected readonly PluginHost _Host = new PluginHost(AppContext.BaseDirectory, "AGBeltavikInjector.dll", "Silverlight.dll", "AGBeltavikInjector.Tests.dll");

        protected PluginTests()
        {
            _Host.Start();
        }

        protected MainPage Page
        {
            get { return (MainPage)_Host.Application.RootVisual; }
        }

        protected Button Create
        {
            get { return (Button)Page.FindName("btnCreate"); }
        }

        protected TabControl Tabs
        {
            get { return (TabControl)Page.FindName("tabCurrentXAPs"); }
        }

        /// <summary>
        /// Runs the plug-in until done holds, five seconds at most.
        /// </summary>
        protected void RunUntil(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                _Host.Run(TimeSpan.FromMilliseconds(50));
        }

        /// <summary>
        /// Selects the node of the left tree whose item has that name.
        /// </summary>
        protected void Select(string name)
        {
            Find<TreeViewItem>(Page, i => name == (string)i.DataContext.GetType().GetProperty("Name").GetValue(i.DataContext)).IsSelected = true;
            _Host.Run(TimeSpan.FromMilliseconds(100));
        }

        /// <summary>
        /// Clicks Create and runs until a tab or a message is added and the command is free.
        /// </summary>
        protected void ClickCreate()
        {
            int shown = Tabs.Items.Count + _Host.Messages.Count;
            _Host.Click(Create);
            RunUntil(() => Tabs.Items.Count + _Host.Messages.Count > shown && Create.IsEnabled);
        }

        /// <summary>
        /// The first element under root, root included, of type T that matches.
        /// </summary>
        protected static T Find<T>(DependencyObject root, Func<T, bool> match) where T : DependencyObject
        {
            T found = root as T;
            if (found != null && match(found))
                return found;
            return Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(root))
                .Select(i => Find(VisualTreeHelper.GetChild(root, i), match)).FirstOrDefault(e => e != null);
        }
    }
}
