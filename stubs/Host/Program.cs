// Stand-in for the browser page that hosts the Silverlight plug-in: runs the application package
// (by default the folder the application is built into) for the seconds given, prints the screen
// and ends. Usage: Host [seconds] [package folder]
using System;
using System.Globalization;
using System.Windows.Interop;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 3;
            PluginHost plugin = new PluginHost(args.Length > 1 ? args[1] : AppContext.BaseDirectory);
            plugin.Start();
            plugin.Run(TimeSpan.FromSeconds(seconds));
            Console.Write(plugin.Screen());
            plugin.Exit();
        }
    }
}
