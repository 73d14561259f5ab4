/*
 * Exercises the left tree of loaded assemblies and types, the Create button, the tabs it adds, the
 * message shown when a type cannot be made, the app resources merged on creation and
 * DelegateCommand's busy state. Each test starts from the host and page that the PluginTests
 * constructor brings up, and acts through Select and ClickCreate, which run the dispatcher after
 * each action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SilverlightSnoop;
using Xunit;

namespace AGBeltavikInjector.Tests
{
    /// <summary>
    /// The left tree, the Create button and the tabs it adds.
    /// </summary>
    public class CreateTests : PluginTests
    {
        [Fact]
        public void TheTreeListsTheApplicationItsAssembliesAndTheirTypes()
        {
            string[] screen = _Host.Screen().Split('\n');
            // Screen indents two spaces per visual level, and the line starts with the type name,
            // so the index of the first 'T' is twice the TextBlock's depth; a TextBlock at depth 5
            // gives 10.
            Func<string, int> depth = text => screen.Single(l => l.EndsWith("TextBlock \"" + text + "\"")).IndexOf('T');
            Xap xap = SilverlightXapLoader.LoadXAP(null, null);

            // The expected order is the order of the parts that PluginTests passes to PluginHost.
            Assert.Equal(new[] { "AGBeltavikInjector", "Silverlight", "AGBeltavikInjector.Tests" }, xap.Assemblies.Select(a => a.Assembly.GetName().Name));
            foreach (XapAssembly assembly in xap.Assemblies)
                Assert.Equal(depth("Current Application") + 2, depth(assembly.Name));
            foreach (string type in new[] { "AGBeltavikInjector.AppHost", "AGBeltavikInjector.CrashPage", "SilverlightSnoop.MainPage", "VisualTreeInspector.Inspector" })
                Assert.Equal(depth("Current Application") + 4, depth(type));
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
            // A tab's header is a StackPanel whose first child shows the type's full name; its
            // content is an AppHost holding the new instance.
            Assert.Equal("AGBeltavikInjector.CrashPage", ((TextBlock)((StackPanel)tabs[0].Header).Children[0]).Text);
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

            // The header's second child is the tab's own close button.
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
            // The message holds every exception in the chain: the reflection wrapper's text and
            // then the constructor's own message.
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
            // Creating twice still leaves two merged dictionaries, with the inline one first, so
            // the resources are merged only once.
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

            // Execute returns while the action is still blocked in Wait, so the action cannot run
            // on this thread; CanExecute stays false until it ends.
            command.Execute(null);
            Assert.False(command.CanExecute(null));
            release.Set();
            RunUntil(() => command.CanExecute(null));
            Assert.True(command.CanExecute(null));
        }
    }
}
