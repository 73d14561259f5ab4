using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using SilverlightSnoop;
using Xunit;

namespace AGBeltavikInjector.Tests
{
    /// <summary>
    /// The left tree, the Create button and the tabs it adds.
    /// </summary>
    public class CreateTests
    {
        private readonly PluginHost _Host = Plugin.Start();

        private MainPage Page
        {
            get { return (MainPage)_Host.Application.RootVisual; }
        }

        private Button Create
        {
            get { return (Button)Page.FindName("btnCreate"); }
        }

        private TabControl Tabs
        {
            get { return (TabControl)Page.FindName("tabCurrentXAPs"); }
        }

        /// <summary>
        /// Selects the tree node whose item has that name, as a user's click does.
        /// </summary>
        private void Select(string name)
        {
            Plugin.Find<TreeViewItem>(Page, i => name == (string)i.DataContext.GetType().GetProperty("Name").GetValue(i.DataContext)).IsSelected = true;
            _Host.Run(TimeSpan.FromMilliseconds(100));
        }

        /// <summary>
        /// Clicks Create and runs until a tab or a message is added and the command is free.
        /// </summary>
        private void ClickCreate()
        {
            int shown = Tabs.Items.Count + _Host.Messages.Count;
            _Host.Click(Create);
            _Host.RunUntil(() => Tabs.Items.Count + _Host.Messages.Count > shown && Create.IsEnabled);
        }

        [Fact]
        public void TheTreeListsTheApplicationItsAssembliesAndTheirTypes()
        {
            List<string> shown = _Host.Screen().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("TextBlock")).ToList();

            Assert.Equal("TextBlock \"Current Application\"", shown[0]);
            Xap xap = SilverlightXapLoader.LoadXAP(null, null);
            foreach (XapAssembly assembly in xap.Assemblies)
                Assert.Contains("TextBlock \"" + assembly.Name + "\"", shown);
            Assert.Equal(new[] { "AGBeltavikInjector", "Silverlight", "AGBeltavikInjector.Tests" }, xap.Assemblies.Select(a => a.Assembly.GetName().Name));
            foreach (string type in new[] { "AGBeltavikInjector.AppHost", "AGBeltavikInjector.CrashPage", "SilverlightSnoop.MainPage", "VisualTreeInspector.Inspector" })
                Assert.Contains("TextBlock \"" + type + "\"", shown);
        }

        [Fact]
        public void CreateMakesTheSelectedTypeInANewTab()
        {
            Assert.False(Create.IsEnabled);
            Select("AGBeltavikInjector.CrashPage");
            Assert.True(Create.IsEnabled);
            ClickCreate();
            Select("SilverlightSnoop.MainPage");
            ClickCreate();

            TabItem[] tabs = Tabs.Items.Cast<TabItem>().ToArray();
            Assert.Equal(2, tabs.Length);
            Assert.Equal("AGBeltavikInjector.AppHost", ((TextBlock)((StackPanel)tabs[0].Header).Children[0]).Text);
            Assert.IsType<CrashPage>(Assert.IsType<AppHost>(tabs[0].Content).Content);
            Assert.IsType<MainPage>(Assert.IsType<AppHost>(tabs[1].Content).Content);
            Select("Current Application");
            Assert.False(Create.IsEnabled);
        }

        [Fact]
        public void CloseRemovesItsOwnTab()
        {
            Select("AGBeltavikInjector.AppHost");
            ClickCreate();
            ClickCreate();
            TabItem first = (TabItem)Tabs.Items[0];

            _Host.Click((Button)((StackPanel)first.Header).Children[1]);

            Assert.Single(Tabs.Items);
            Assert.DoesNotContain(first, Tabs.Items);
        }

        [Fact]
        public void ATypeThatCannotBeMadeShowsEveryExceptionAndAddsNoTab()
        {
            Select("AGBeltavikInjector.Tests.Throwing");
            ClickCreate();
            Select("System.Windows.Controls.Panel");
            ClickCreate();

            Assert.Empty(Tabs.Items);
            Assert.StartsWith("Could not create an instance of AGBeltavikInjector.Tests.Throwing.", _Host.Messages[0]);
            Assert.Contains("Exception: Exception has been thrown by the target of an invocation.", _Host.Messages[0]);
            Assert.Contains("Exception: not made", _Host.Messages[0]);
            Assert.StartsWith("Could not create an instance of System.Windows.Controls.Panel.", _Host.Messages[1]);
        }

        [Fact]
        public void AppResourcesAreMergedInlineFirstAndOnce()
        {
            Select("AGBeltavikInjector.Tests.Sample");
            ClickCreate();
            ClickCreate();

            List<ResourceDictionary> merged = Application.Current.Resources.MergedDictionaries;
            Assert.Equal(2, merged.Count);
            Assert.IsType<Resource>(merged[0]["inline"]);
            Assert.IsType<Resource>(merged[1]["merged"]);
            Assert.Equal(2, Tabs.Items.Count);
        }

        [Fact]
        public void DelegateCommandRefusesASecondRunWhileBusy()
        {
            ManualResetEventSlim release = new ManualResetEventSlim();
            DelegateCommand command = new DelegateCommand(p => release.Wait());

            command.Execute(null);
            Assert.False(command.CanExecute(null));
            release.Set();
            _Host.RunUntil(() => command.CanExecute(null));
            Assert.True(command.CanExecute(null));
        }
    }
}
