/*
 * Scans a loaded assembly for its Application subclass and its FrameworkElement types, then
 * rebuilds the app-level resources declared in its app.xaml. The constructor walks the types,
 * wraps each element type in an XapAssemblyType, and then calls the builder. The builder reads
 * app.xaml as text and rewrites its namespace mappings against the assemblies loaded by the owning
 * Xap. It then parses the Application.Resources body as a standalone ResourceDictionary. The
 * resulting list holds that parsed dictionary first, then one dictionary for each
 * Source-referencing ResourceDictionary element found after Application.Resources opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;

namespace SilverlightSnoop {
    public class XapAssembly {
        /// <summary>
        /// Owning package; its LoadedAssemblies are searched when a namespace mapping in app.xaml
        /// names no assembly.
        /// </summary>
        internal Xap _Xap;
        public string Name {
        	get{
        		return Assembly.FullName;
        	}
        }
        public System.Reflection.Assembly Assembly {
            get;
            private set;
        }

        private List<XapAssemblyType> _Types;
        public List<XapAssemblyType> Types {
            get {
                return _Types;
            }
        }

        public XapAssembly(System.Reflection.Assembly assembly, Xap xap) {
            _Xap = xap;
            _Types = new List<XapAssemblyType>();
            Assembly = assembly;
            // Every type is checked against Application before the filter below, so the bootstrap
            // class is recorded even though it is not wrapped as an element type.
            foreach (Type type in assembly.GetTypes()) {
            	if(type.IsSubclassOf(typeof(System.Windows.Application)))
            		bootStrapApp = type;
                if (!type.IsSubclassOf(typeof(System.Windows.FrameworkElement)))
                    continue;
                Types.Add(new XapAssemblyType(type, this));
            }
            // Needs _Xap already set, since the builder searches its loaded assemblies.
            BuildApplicationResourceDictionaryPaths();
        }
		/// <summary>
		/// Filled by BuildApplicationResourceDictionaryPaths and left empty when the assembly has
		/// no app.xaml resource.
		/// </summary>
		List<System.Windows.ResourceDictionary> _MergedAppLevelDictionaries=new List<System.Windows.ResourceDictionary>();
		public List<System.Windows.ResourceDictionary> MergedAppLevelDictionaries{
			get{
				return _MergedAppLevelDictionaries;
			}
		}
        /// <summary>
        /// Set by the constructor to the last Application subclass GetTypes returns, or left null
        /// if there is none.
        /// </summary>
        internal Type bootStrapApp  =  null;
        void BuildApplicationResourceDictionaryPaths() {
            _MergedAppLevelDictionaries.Clear();
            // Keeps the simple name before the first comma, e.g. "MyApp, Culture=..." gives
            // "MyApp", for the path "/MyApp;component/app.xaml".
            string assemblyname = this.Assembly.ToString().Substring(0, this.Assembly.ToString().IndexOf(','));
            Uri appXamlUri = new Uri(String.Format("/{0};component/app.xaml", assemblyname), UriKind.Relative);
            var appXaml = Application.GetResourceStream(appXamlUri);
            // With no app.xaml resource in this assembly, the dictionary list stays empty.
            if (appXaml == null)
                return;
            var appXamlStream = appXaml.Stream;
            // The whole file is held as a string because later steps cut it with string searches,
            // while the XmlReader over the same text only locates elements.
            StreamReader str = new StreamReader(appXamlStream);
            string appXamlContent = str.ReadToEnd();
            str.Close();
            str.Dispose();
            var appXamlReader = XmlReader.Create(new StringReader(appXamlContent));
            List<string> namespacesForNewRD = new List<string>();
            // Matches prefixed xmlns declarations only, so the default xmlns is not matched, and
            // the x mapping is skipped because the wrapper built below already declares it.
            Regex RESOURCEDICTIONARY_NAMESPACE_NODE = new Regex(@"xmlns:([a-zA-Z]|[0-9])*\s?=\s?"".*""");
            foreach (Match match in RESOURCEDICTIONARY_NAMESPACE_NODE.Matches(appXamlContent)) {
                if (match.Value.Contains("http://schemas.microsoft.com/winfx/2006/xaml"))
                    continue;
                string namespaceMatch = match.Value;
                // Example: xmlns:local="clr-namespace:MyApp.Styles" loses its quotes and splits on
                // "=" into "xmlns:local" and "clr-namespace:MyApp.Styles", giving key "local:" and
                // namespace "MyApp.Styles". The first "local:" in the text, say
                // "local:BoolConverter", then yields type name "MyApp.Styles.BoolConverter".
                if (!namespaceMatch.Contains("assembly=")) {
                    string[] nsAndAssembly = namespaceMatch.Replace("\"", "").Split(new string[] { "=" }, StringSplitOptions.None);
                    string key = nsAndAssembly[0].Split(':')[1] + ":";
                    string ns = nsAndAssembly[1].Split(':')[1];
                    int found = appXamlContent.IndexOf(key);
                    if (found == -1)
                        continue;
                    int valueStart = appXamlContent.IndexOf(key, found);
                    if (valueStart == -1)
                        continue;
                    Match nxtNS = Regex.Match(appXamlContent.Substring(valueStart), String.Format("{0}[a-zA-Z0-9]*", key));
                    if (nxtNS == null || nxtNS.Groups.Count == 0)
                        continue;
                    string typeName = ns + "." + nxtNS.Value.Substring(key.Length);
                    // The first loaded assembly defining that sample type names the mapping: the
                    // closing quote is dropped, and ";assembly=" plus the full name and a quote
                    // are appended. A mapping with no matching type is left out of the wrapper.
                    foreach (System.Reflection.Assembly loadedAssembly in _Xap.LoadedAssemblies) {
                        Type foundType = loadedAssembly.GetType(typeName);
                        if (foundType != null) {
                            namespaceMatch = namespaceMatch.Remove(namespaceMatch.Length - 1);
                            namespaceMatch = namespaceMatch + ";assembly=" + loadedAssembly.FullName + @"""";
                            namespacesForNewRD.Add(namespaceMatch);
                            break;
                        }
                    }
                }
                else
                    namespacesForNewRD.Add(namespaceMatch);
            }
            // Nodes before Application.Resources are passed over; once that element is found, the
            // inner loop reads to the end of the document, so the resource branch runs at most
            // once.
            while (appXamlReader.Read()) {
                if (appXamlReader.IsStartElement("ResourceDictionary"))
                    continue;
                else if (appXamlReader.IsStartElement("Application.Resources")) {
                    string appResourcesKey = "<Application.Resources>";
                    string appResourcesStop = "</Application.Resources>";
                    // The body is cut from the raw text between the literal open and close tags,
                    // so it includes everything between them, nested merged dictionaries too.
                    int getStart = appXamlContent.IndexOf(appResourcesKey);
                    string resourceDictionaryText = appXamlContent.Substring(getStart + appResourcesKey.Length);
                    resourceDictionaryText = resourceDictionaryText.Remove(resourceDictionaryText.IndexOf(appResourcesStop));
                    // The wrapper redeclares the default and x namespaces plus each collected
                    // mapping, so the cut-out body can be parsed on its own.
                    String outerResourceText = @"<ResourceDictionary xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""";
                    foreach (string ns in namespacesForNewRD) {
                        outerResourceText += "\n" + ns;
                    }
                    outerResourceText += ">";
                    string outerResourceTextEnd = "</ResourceDictionary>";
                    while (appXamlReader.Read()) {
                        // Each later ResourceDictionary with a Source value becomes a fresh
                        // dictionary whose Source is that relative URI; one without a readable
                        // Source value is skipped.
                        if (appXamlReader.IsStartElement("ResourceDictionary")) {
                            appXamlReader.MoveToAttribute("Source");
                            if (!appXamlReader.ReadAttributeValue())
                                continue;
                            ResourceDictionary dictionaryToMerge = new ResourceDictionary();
                            Uri pathUri = new Uri(appXamlReader.Value, UriKind.Relative);
                            dictionaryToMerge.Source = pathUri;
                            _MergedAppLevelDictionaries.Add(dictionaryToMerge);
                        }
                    }
                    // The MergedDictionaries block is cut out because its sources were already
                    // collected above; the bare ResourceDictionary tags are removed next, so the
                    // remaining resources sit directly inside the wrapper.
                    int mergedStart = resourceDictionaryText.IndexOf("<ResourceDictionary.MergedDictionaries>");
                    string mergedEndKey = "</ResourceDictionary.MergedDictionaries>";
                    int mergedEnd = resourceDictionaryText.IndexOf(mergedEndKey) + mergedEndKey.Length;
                    if (mergedStart != -1 && mergedEnd != -1)
                        resourceDictionaryText = resourceDictionaryText.Remove(mergedStart, mergedEnd - mergedStart);
                    resourceDictionaryText = resourceDictionaryText.Replace("<ResourceDictionary>", "");
                    resourceDictionaryText = resourceDictionaryText.Replace("</ResourceDictionary>", "");
                    // Strips d: attributes whose values hold only word characters, spaces, dots
                    // and commas, since the wrapper declares no d prefix unless a mapping for it
                    // was kept above.
                    resourceDictionaryText = Regex.Replace(resourceDictionaryText, "d:[a-zA-Z0-9]*=\"[\\w\\s\\.\\,]*\"", string.Empty);
                    ResourceDictionary AppResourceDictionaryRoot = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(
                        outerResourceText + resourceDictionaryText + outerResourceTextEnd );
                    // The parsed app dictionary goes first, ahead of the Source dictionaries added
                    // while reading.
                    _MergedAppLevelDictionaries.Insert(0, AppResourceDictionaryRoot);
                }
            }
        }
    }
}
