// Stand-in for Silverlight's application model: the Application, the package it runs from
// (Deployment, AssemblyPart, resource streams), resource dictionaries and the message box.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Windows.Interop;
using System.Windows.Resources;

namespace System.Windows
{
    public class Application
    {
        private UIElement _RootVisual;

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
        }

        #region events
        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        #endregion

        #region properties
        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; set; }

        /// <summary>
        /// The element shown; setting it raises Loaded on its tree.
        /// </summary>
        public UIElement RootVisual
        {
            get { return _RootVisual; }
            set
            {
                _RootVisual = value;
                FrameworkElement root = value as FrameworkElement;
                if (root != null)
                    root.RaiseLoaded();
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Reads a file of the package, or a resource given as /Assembly;component/path, both
        /// matched without case; null when there is none.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = uriResource.OriginalString;
            int component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component < 0)
            {
                string file = Path.Combine(Deployment.Current.Host.Folder, path.TrimStart('/'));
                return File.Exists(file) ? new StreamResourceInfo(File.OpenRead(file)) : null;
            }
            string assemblyName = path.Substring(0, component).TrimStart('/');
            string resource = path.Substring(component + ";component/".Length);
            Assembly assembly = AssemblyPart.Loaded(assemblyName);
            string found = assembly == null ? null : assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, resource, StringComparison.OrdinalIgnoreCase));
            return found == null ? null : new StreamResourceInfo(assembly.GetManifestResourceStream(found));
        }

        /// <summary>
        /// Fills component from the XAML found at resourceLocator.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            using (StreamReader reader = new StreamReader(GetResourceStream(resourceLocator).Stream))
            {
                Markup.XamlReader.Load(reader.ReadToEnd(), component);
            }
        }

        internal void RaiseStartup()
        {
            if (Startup != null)
                Startup(this, new StartupEventArgs());
        }

        internal void RaiseExit()
        {
            if (Exit != null)
                Exit(this, EventArgs.Empty);
        }

        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            if (UnhandledException != null)
                UnhandledException(this, e);
        }
        #endregion
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex)
        {
            ExceptionObject = ex;
        }

        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// The running package: its assembly parts and the plug-in that runs it.
    /// </summary>
    public class Deployment : DependencyObject
    {
        internal Deployment(PluginHost host)
        {
            Host = host;
            Parts = new List<AssemblyPart>();
        }

        public static Deployment Current { get; internal set; }

        public List<AssemblyPart> Parts { get; private set; }

        internal PluginHost Host { get; private set; }
    }

    public class AssemblyPart
    {
        public string Source { get; set; }

        /// <summary>
        /// Returns the loaded assembly of the name that the bytes carry, else loads the bytes.
        /// </summary>
        public Assembly Load(Stream assemblyStream)
        {
            MemoryStream bytes = new MemoryStream();
            assemblyStream.CopyTo(bytes);
            string name;
            using (PEReader reader = new PEReader(new MemoryStream(bytes.ToArray())))
            {
                MetadataReader metadata = reader.GetMetadataReader();
                name = metadata.GetString(metadata.GetAssemblyDefinition().Name);
            }
            return Loaded(name) ?? Assembly.Load(bytes.ToArray());
        }

        /// <summary>
        /// The loaded assembly of that short name, matched without case, or null.
        /// </summary>
        internal static Assembly Loaded(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Keyed resources, with the dictionaries merged into it; setting Source loads that XAML.
    /// </summary>
    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> _Items = new Dictionary<object, object>();
        private Uri _Source;

        public ResourceDictionary()
        {
            MergedDictionaries = new List<ResourceDictionary>();
        }

        public List<ResourceDictionary> MergedDictionaries { get; private set; }

        public Uri Source
        {
            get { return _Source; }
            set
            {
                _Source = value;
                Application.LoadComponent(this, value);
            }
        }

        public object this[object key]
        {
            get { return _Items[key]; }
        }

        public void Add(object key, object value)
        {
            _Items.Add(key, value);
        }
    }

    public static class MessageBox
    {
        /// <summary>
        /// Shows the text through the plug-in.
        /// </summary>
        public static void Show(string messageBoxText)
        {
            Deployment.Current.Host.Messages.Add(messageBoxText);
            Console.WriteLine("MessageBox: " + messageBoxText);
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(IO.Stream stream)
        {
            Stream = stream;
        }

        public IO.Stream Stream { get; private set; }
    }
}
