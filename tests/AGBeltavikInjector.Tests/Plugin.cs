using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AGBeltavikInjector.Tests
{
    /// <summary>
    /// Starts the application through the plug-in, on the package of the test folder.
    /// </summary>
    internal static class Plugin
    {
        public static PluginHost Start()
        {
            PluginHost host = new PluginHost(AppContext.BaseDirectory, "AGBeltavikInjector.dll", "Silverlight.dll", "AGBeltavikInjector.Tests.dll");
            host.Start();
            return host;
        }

        /// <summary>
        /// Runs the plug-in until done holds, five seconds at most.
        /// </summary>
        public static void RunUntil(this PluginHost host, Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                host.Run(TimeSpan.FromMilliseconds(50));
        }

        /// <summary>
        /// The first element under root, root included, of type T that matches.
        /// </summary>
        public static T Find<T>(DependencyObject root, Func<T, bool> match) where T : DependencyObject
        {
            T found = root as T;
            if (found != null && match(found))
                return found;
            return Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(root))
                .Select(i => Find(VisualTreeHelper.GetChild(root, i), match)).FirstOrDefault(e => e != null);
        }
    }
}
