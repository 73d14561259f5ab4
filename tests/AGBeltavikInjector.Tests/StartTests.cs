using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using SilverlightSnoop;
using Xunit;

namespace AGBeltavikInjector.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartupShowsTheMainPage()
        {
            PluginHost host = Plugin.Start();
            host.Run(TimeSpan.FromMilliseconds(100));

            MainPage page = Assert.IsType<MainPage>(host.Application.RootVisual);
            Assert.Equal("Create", Assert.IsType<Button>(page.FindName("btnCreate")).Content);
            Assert.IsType<TreeView>(page.FindName("treSnoopView"));
            Assert.IsType<TabControl>(page.FindName("tabCurrentXAPs"));
            Assert.IsType<VisualTreeInspector.Inspector>(page.FindName("inspectorGadget"));
            Assert.Contains("Button btnCreate \"Create\"", host.Screen());
        }
    }
}
