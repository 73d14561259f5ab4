/*
 * Tests that run the plugin host briefly and then check the main page and the crash handling
 * through named elements and the host's rendered screen text.
 */
using System;
using System.Windows.Controls;
using Xunit;

namespace AGBeltavikInjector.Tests
{
    public class StartTests : PluginTests
    {
        [Fact]
        public void StartupShowsTheMainPage()
        {
            // Runs for 100 ms so that startup finishes before anything is asserted.
            _Host.Run(TimeSpan.FromMilliseconds(100));

            Assert.Equal("Create", Create.Content);
            Assert.IsType<TreeView>(Page.FindName("treSnoopView"));
            Assert.NotNull(Tabs);
            Assert.IsType<VisualTreeInspector.Inspector>(Page.FindName("inspectorGadget"));
            Assert.Contains("Button btnCreate \"Create\"", _Host.Screen());
        }

        [Fact]
        public void AnErrorOnTheUIThreadShowsTheCrashPageAndTheRunGoesOn()
        {
            bool ranAfter = false;

            _Host.Dispatcher.BeginInvoke(() => { throw new InvalidOperationException("broken"); });
            // Queued after the throwing call, so it only runs if dispatching continues past the
            // error.
            _Host.Dispatcher.BeginInvoke(() => ranAfter = true);
            _Host.Run(TimeSpan.FromMilliseconds(100));

            CrashPage crash = Assert.IsType<CrashPage>(_Host.Application.RootVisual);
            Assert.Equal("broken", ((TextBlock)crash.FindName("txtError")).Text);
            Assert.True(ranAfter);
        }
    }
}
