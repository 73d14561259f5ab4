/*
 * Models the running application's assemblies for browsing. Xap loads each deployment part as an
 * assembly and wraps every loaded assembly in an XapAssembly. XapAssemblyType wraps a single type.
 * Its GetNewTypeInstance merges its assembly's pending application-level resource dictionaries
 * into the application resources, then returns an AppHost that contains a new instance of the
 * type. SilverlightXapLoader returns a Xap of the current application.
 */
using System;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Resources;
using System.Windows.Browser;

namespace SilverlightSnoop
{
    /// <summary>
    /// Represents the individual type of an assembly.
    /// Mostly useful for the Name propety.
    /// </summary>
    public class XapAssemblyType
    {
        #region fields
        private XapAssembly _XapAsm;
        private Type _Type;
        #endregion
        #region properties
        public Type Type
        {
            get { return _Type; }
        }
        public string Name
        {
            // Name is the type's full name including its namespace. MainPage uses it as the tab
            // header text.
            get { return Type.FullName; }
        }
        #endregion
        #region ctor
        public XapAssemblyType(Type type, XapAssembly asm)
        {
            _XapAsm = asm;
            _Type = type;
        }
        #endregion
        #region methods
        /// <summary>
        /// Returns a new instance of this type that was found in an assembly.
        /// </summary>
        /// <returns></returns>
        public UIElement GetNewTypeInstance()
        {
            AGBeltavikInjector.AppHost apps = new AGBeltavikInjector.AppHost();

            // The dictionaries are merged before Boot, so they are already in the application
            // resources when the new instance's constructor runs.
            foreach (ResourceDictionary dict in _XapAsm.MergedAppLevelDictionaries)
            {
                Application.Current.Resources.MergedDictionaries.Add(dict);
            }
            // The list is cleared after merging, so creating more instances from the same assembly
            // adds no duplicate dictionaries.
            _XapAsm.MergedAppLevelDictionaries.Clear();

            // Boot uses the type's parameterless constructor. If that constructor throws, the
            // exception reaches the caller, where CreateTypeDelegateCommand reports it.
            apps.Boot(Type);
            // The host is returned instead of the instance, so even a non-UIElement type produces
            // something that can be placed in a tab.
            return apps;
        }

        #endregion
    }
    /// <summary>
    /// A dead simple wrapper around a XAP file.
    /// </summary>
    public class Xap
    {
        #region ctor
        public Xap()
        {
            Assemblies = new List<XapAssembly>();
            LoadedAssemblies = new List<Assembly>();

            // Each part is read again from the package by its Source URI and loaded as a new
            // assembly. Parts with no resource stream, or whose load returns null, are skipped
            // without an error.
            foreach (AssemblyPart asmPart in Deployment.Current.Parts)
            {
                
                StreamResourceInfo asmStream = Application.GetResourceStream(new Uri(asmPart.Source, UriKind.RelativeOrAbsolute));
                if (asmStream == null)
                {
                    //Current XAP failing to cache assemblies
                    continue;
                }
                Assembly asm = new AssemblyPart().Load(asmStream.Stream);
                // The stream is closed as soon as the assembly has been loaded from it.
                asmStream.Stream.Close();
                if (asm == null)
                {
                    continue;
                }
                LoadedAssemblies.Add(asm);
            }

            // Wrapping starts only after every load has finished, and each XapAssembly gets this
            // Xap as its owner.
            foreach (Assembly asmB in LoadedAssemblies)
            {
                Assemblies.Add(new XapAssembly(asmB, this));
            }
            
            Name = "Current Application";
        }
        #endregion
        #region properties
        public string Name
        {
            get;
            set;
        }
        public string Uri
        {
            get;
            set;
        }
        public string AssemblyManifest
        {
            get;
            set;
        }
        public Stream LoadedXAP
        {
            get;
            private set;
        }
        public List<XapAssembly> Assemblies
        {
            get;
            set;
        }
        public List<Assembly> LoadedAssemblies
        {
            get;
            set;
        }
        #endregion
    }
    public static class SilverlightXapLoader
    {
        #region methods
        public static Xap LoadXAP(Stream stream, string uri)
        {
            Xap newXap = new Xap();
            return newXap;
        }

        #endregion
    }
}
