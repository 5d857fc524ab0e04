/*
 * Finds plugin DLLs under a directory, creates an instance of each type that can be assigned to
 * IPlugin, and registers the classes and methods of those plugins with SystemObjectManager.
 * PluginManager is a singleton created on first use. It keeps a name-keyed dictionary of Plugin
 * wrappers. LoadPlugins fills that dictionary and then calls SetSystemObjectTypes, which stores
 * the registration results back into each Plugin's lists. The Description properties of both types
 * build readable reports from this state, so object and method entries appear only after
 * LoadPlugins has succeeded.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using cssys;

namespace dorritia
{
    /// <summary>
    /// Wraps one IPlugin instance together with the system object types and method groups
    /// registered from it. Both lists start empty and are filled by
    /// PluginManager.SetSystemObjectTypes.
    /// </summary>
    public class Plugin
    {
        public IPlugin IPlugin
        {
            get;
            private set;
        }
        /// <summary>
        /// Holds only the non-null results of SystemObjectManager.AddClass. SystemMethods below
        /// likewise holds only the non-null results of AddMethods.
        /// </summary>
        public List<SystemObjectType> SystemObjectTypes { internal set; get; } = new List<SystemObjectType>();
        public List<SystemMethods> SystemMethods { internal set; get; } = new List<SystemMethods>();

        /// <summary>
        /// Internal, so wrappers are created only inside this assembly, for example by LoadPlugins.
        /// </summary>
        internal Plugin(IPlugin plugin)
        {
            IPlugin = plugin;
        }

        public string Description
        {
            get
            {
                // Writes the header lines from the IPlugin metadata, then one Description per
                // registered object type and one per method group.
                System.Text.StringBuilder builder = new System.Text.StringBuilder();

                builder.AppendLine($"<< Plugin name : {IPlugin.Name} >>");
                builder.AppendLine($"Version : {IPlugin.Version}");
                builder.AppendLine($"The author : {IPlugin.Author}");
                builder.AppendLine($"The description : {IPlugin.Description}");
                builder.AppendLine("( The plugin objects )");
                foreach (var so in SystemObjectTypes)
                {
                    builder.AppendLine(so.Description);
                }
                builder.Append("( The plugin methods )\n");
                foreach (var sm in SystemMethods)
                {
                    builder.AppendLine(sm.Description);
                }
                return builder.ToString();
            }
        }
        /// <summary>
        /// Returns the default object text, not Description.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
    }

    public class PluginManager
    {
        /// <summary>
        /// Null until the first read of Manager, which creates the instance.
        /// </summary>
        static PluginManager? _self;

        /// <summary>
        /// Starts as the module directory and is replaced by the path passed to LoadPlugins.
        /// </summary>
        string _baseDir;
        public static PluginManager Manager
        {
            get
            {
                if (_self == null)
                {
                    _self = new PluginManager();
                }
                return _self;
            }
        }
        /// <summary>
        /// Keyed by IPlugin.Name. When two plugin types report the same name, the first one loaded
        /// is kept and later ones are ignored.
        /// </summary>
        Dictionary<string, Plugin> _plugins = new Dictionary<string, Plugin>();

        /// <summary>
        /// Protected, so instances come from the Manager property or from subclasses.
        /// </summary>
        protected PluginManager()
        {
            _baseDir = cssys.StringUtil.GetModuleDir();
        }

        public string BaseDir
        {
            get { return _baseDir; }
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public Plugin? this[string name]
        {
            get
            {
                if (_plugins.ContainsKey(name))
                {
                    return _plugins[name];
                }
                return null;
            }
        }

        public string Description
        {
            get
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();

                foreach (var i in _plugins)
                {
                    builder.AppendLine("-------------------------");
                    builder.AppendLine(i.Value.Description);
                }
                // The closing separator is written only after at least one plugin block, so an
                // empty manager prints just the count line.
                if (_plugins.Count > 0)
                {
                    builder.AppendLine("-------------------------");
                }

                // The plural suffix gives "1 plugin." for one plugin and "0 plugins." or "3
                // plugins." otherwise.
                string s = _plugins.Count == 1 ? "" : "s";
                builder.AppendLine($"{_plugins.Count} plugin{s}.");
                return builder.ToString();
            }
        }

        public Dictionary<string, Plugin> Plugins
        {
            get { return _plugins; }
        }

        /// <summary>
        /// Searh Plugin directory and load *.dll.
        /// </summary>
        /// <param name="pluginsBasedir"></param>
        /// <returns>If plugin dir is not found, returns Error reason. If load is successed, returns null.</returns>
        public string? LoadPlugins(string pluginsBasedir)
        {
            // Overwritten before the search, so BaseDir reports the requested path even when
            // loading fails.
            this._baseDir = pluginsBasedir;
            try
            {
                // Every branch of the callback returns Continue, so the search visits all entries.
                // A null result from FindFirstFile is treated as "directory not found".
                var first = cssys.FileUtil.FindFirstFile(_baseDir, false, false, (path, kind) =>
                {
                    if (path.Extension == "dll")
                    {
                        // A DLL named dorritia.dll is skipped and never scanned for plugin types.
                        if (path.Name == "dorritia.dll")
                        {
                            return cssys.FindFirstFileReturn.Continue;
                        }

                        // A null result means the DLL could not be loaded as an assembly, and the
                        // file is passed over.
                        cssys.SAssembly? sa = cssys.SAssembly.LoadFromDLL(path.Path);
                        if (sa != null)
                        {
                            // A ReflectionTypeLoadException abandons the remaining types of this
                            // DLL only. The search continues with the next file.
                            try {
                                var pluginTypes = sa.EnumSTypes()
                                                    .Where(x => typeof(IPlugin).IsAssignableFrom(x.RefType))
                                                    .ToArray();

                                foreach (cssys.SType st in pluginTypes)
                                {
                                    // When the created object is not an IPlugin, the cast gives
                                    // null and the type is skipped.
                                    var plg = (st.CreateInstance() as IPlugin);
                                    if (plg != null)
                                    {
                                        string name = plg.Name;
                                        if (!_plugins.ContainsKey(name))
                                        {
                                            _plugins.Add(name, new Plugin(plg));
                                        }
                                    }
                                }
                            }catch(ReflectionTypeLoadException){
                            }
                        }
                    }
                    return cssys.FindFirstFileReturn.Continue;
                });
                // Classes and methods are registered only after the directory search has finished.
                if (first != null)
                {
                    this.SetSystemObjectTypes();
                    return null;
                }
                else
                {
                    return "The drive plugin directory '" + _baseDir + "' is not found.";
                }
            }
            catch (System.IO.IOException)
            {
                // An IOException raised during the search is reported with the same message as a
                // missing directory.
                return "The drive plugin directory '" + _baseDir + "' is not found.";
            }
        }
        /// <summary>
        /// For each loaded plugin, passes every class type to AddClass and every method type to
        /// AddMethods, and keeps the non-null results in that plugin's lists. A null ClassTypes or
        /// MethodTypes collection is skipped.
        /// </summary>
        protected void SetSystemObjectTypes()
        {
            // The flag is set to false before any registration and is not restored afterwards.
            SystemObjectManager.IsRecursiveAddingClasses = false;
            foreach (var plugin in _plugins)
            {
                var classTypes = plugin.Value.IPlugin.ClassTypes;
                if (classTypes != null)
                {
                    foreach (var w in classTypes)
                    {
                        var types = SystemObjectManager.AddClass(w, null);
                        if (types!=null) {
                            plugin.Value.SystemObjectTypes.Add(types);
                        }
                    }
                }
                var methods = plugin.Value.IPlugin.MethodTypes;
                if (methods != null)
                {
                    foreach (var w in methods)
                    {
                        var types = SystemObjectManager.AddMethods(w);
                        if (types!=null) {
                            plugin.Value.SystemMethods.Add(types);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gives the full report for all loaded plugins.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }
    }
}
