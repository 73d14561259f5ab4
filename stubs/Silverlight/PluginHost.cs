// Stand-in for the Silverlight browser plug-in: loads the application package from a folder, starts
// the application, runs its dispatcher and timers, routes clicks, shows message boxes, sends the
// errors of the UI thread to Application.UnhandledException, and "draws" the screen as text.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace System.Windows.Interop
{
    public class PluginHost
    {
        /// <summary>
        /// The entry point, as the package's AppManifest names it.
        /// </summary>
        public const string EntryPointAssembly = "AGBeltavikInjector";
        public const string EntryPointType = "AGBeltavikInjector.App";

        private readonly Deployment _Deployment;

        /// <summary>
        /// A package in folder whose parts are the given file names, or else the folder's .dll
        /// files but the host program's own.
        /// </summary>
        public PluginHost(string folder, params string[] parts)
        {
            Folder = folder;
            Dispatcher = new Dispatcher();
            Messages = new List<string>();
            Popups = new List<Popup>();
            _Deployment = new Deployment(this);
            if (parts.Length == 0)
            {
                string own = Path.GetFileName(Assembly.GetEntryAssembly().Location);
                parts = Directory.GetFiles(folder, "*.dll").Select(Path.GetFileName).Where(f => f != own).OrderBy(f => f).ToArray();
            }
            foreach (string part in parts)
                _Deployment.Parts.Add(new AssemblyPart { Source = part });
        }

        #region properties
        public string Folder { get; private set; }
        public Dispatcher Dispatcher { get; private set; }
        public Application Application { get; private set; }

        /// <summary>
        /// The text of each message box shown.
        /// </summary>
        public List<string> Messages { get; private set; }

        internal List<Popup> Popups { get; private set; }
        #endregion

        #region methods
        /// <summary>
        /// Makes the entry point's Application and raises Startup, on this thread, the UI thread.
        /// </summary>
        public void Start()
        {
            Deployment.Current = _Deployment;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher));
            Assembly entry = Assembly.LoadFrom(Path.Combine(Folder, EntryPointAssembly + ".dll"));
            Application = (Application)Activator.CreateInstance(entry.GetType(EntryPointType));
            Guard(Application.RaiseStartup);
        }

        /// <summary>
        /// Runs the queued operations and the due timers on this thread for the time given.
        /// </summary>
        public void Run(TimeSpan time)
        {
            DateTime end = DateTime.UtcNow + time;
            while (true)
            {
                for (Action operation = Dispatcher.Next(); operation != null; operation = Dispatcher.Next())
                    Guard(operation);
                foreach (DispatcherTimer timer in Dispatcher.Timers.ToList())
                {
                    if (timer.Due > DateTime.UtcNow)
                        continue;
                    Guard(timer.RaiseTick);
                    timer.Due = DateTime.UtcNow + timer.Interval;
                }
                DateTime next = Dispatcher.Timers.Select(t => t.Due).Concat(new[] { end }).Min();
                if (DateTime.UtcNow >= end)
                    return;
                Dispatcher.Signal.WaitOne(next > DateTime.UtcNow ? next - DateTime.UtcNow : TimeSpan.Zero);
            }
        }

        /// <summary>
        /// A click on button, as the user gives it.
        /// </summary>
        public void Click(Button button)
        {
            Guard(button.RaiseClick);
        }

        public void Exit()
        {
            Guard(Application.RaiseExit);
        }

        /// <summary>
        /// The screen: a line per element of the visual tree, then each open popup.
        /// </summary>
        public string Screen()
        {
            StringBuilder screen = new StringBuilder();
            Draw(screen, Application.RootVisual as FrameworkElement, 0);
            foreach (Popup popup in Popups)
            {
                screen.AppendFormat(CultureInfo.InvariantCulture, "Popup at {0},{1}", popup.Margin.Left, popup.Margin.Top).AppendLine();
                Draw(screen, popup.Child as FrameworkElement, 1);
            }
            return screen.ToString();
        }

        /// <summary>
        /// An element's line: its type, x:Name, the text it shows and the size set on it.
        /// </summary>
        private static void Draw(StringBuilder screen, FrameworkElement element, int depth)
        {
            if (element == null)
                return;
            ContentControl control = element as ContentControl;
            object shown = element is TextBlock ? ((TextBlock)element).Text : control != null && !(control.Content is UIElement) ? control.Content : null;
            screen.Append(' ', depth * 2).Append(element.GetType().Name);
            if (!string.IsNullOrEmpty(element.Name))
                screen.Append(' ').Append(element.Name);
            if (shown != null)
                screen.Append(" \"").Append(shown).Append('"');
            if (!double.IsNaN(element.Width))
                screen.AppendFormat(CultureInfo.InvariantCulture, " [{0}x{1}]", element.Width, element.Height);
            screen.AppendLine();
            foreach (FrameworkElement child in element.VisualChildren())
                Draw(screen, child, depth + 1);
        }

        /// <summary>
        /// Runs action on the UI thread; its error goes to Application.UnhandledException and
        /// stops the run unless a handler sets Handled.
        /// </summary>
        private void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(error);
                Application.RaiseUnhandledException(args);
                if (!args.Handled)
                    ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
        #endregion
    }
}
