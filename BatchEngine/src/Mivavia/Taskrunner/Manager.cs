/*
 * Central plugin registry and runtime. On construction it loads the built-in plugins and then the
 * ones from the plugin directory into one table keyed by name. After that it runs or lints plugins
 * by name. Each call gets a new Sandbox bound to this manager. Plugins that start other plugins,
 * such as batch run and tasklist, therefore come back through here and share one variable store.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mivavia.Fio;
using Newtonsoft.Json.Linq;

namespace Mivavia.Taskrunner
{
    public class Manager
    {
        private Logging.Manager Log;
        /// <summary>
        /// Keyed by the name each plugin reports. Names must be unique across built-in and file
        /// plugins together.
        /// </summary>
        private readonly Dictionary<string, IPluginWrapper> plugins;

        private ITree internal_varstore;

        /// <summary>
        /// Synchronized locks this Manager only while the reference is read or replaced. Operations
        /// on the tree itself are not covered by that lock.
        /// </summary>
        private ITree varstore
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return this.internal_varstore; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.internal_varstore = value; }
        }

        public Manager(string absPluginPath)
        {
            Log = Logging.Manager.Instance;
            varstore = new Tree();
            plugins = new Dictionary<string, IPluginWrapper>();

            IPluginRetriever integratedPlugins = new IntegratedRetriever();
            IPluginRetriever filePlugins = new FileRetriever(absPluginPath);

            // Get "internal/integrated" Plugins
            IList<IPluginWrapper> iList = integratedPlugins.Load();

            // Get "fileloaded" Plugins
            IList<IPluginWrapper> fList = filePlugins.Load();

            // Load Plugins (internal and external ones)
            LoadPlugins(ref iList);
            // Built-ins are registered first, so a file plugin that reuses a built-in name is the
            // one reported as a duplicate, and construction throws.
            LoadPlugins(ref fList);
        }

        public ITree GetVariable(string key)
        {
            return varstore.GetSubTree(key);
        }

        /// <summary>
        /// The store is chosen by runtime type: an ITree becomes a subtree, an IList&lt;object&gt;
        /// becomes a list, and anything else becomes a single element. Generic lists are invariant,
        /// so a List&lt;string&gt; is not an IList&lt;object&gt; and goes to SetElement.
        /// </summary>
        public void SetVariable(string key, dynamic value)
        {
            if (value is ITree)
            {
                varstore.SetSubTree(key, (ITree) value);
            }
            else if (value is IList<object>)
            {
                varstore.SetList(key, (IList<object>) value);
            }
            else
            {
                varstore.SetElement(key, value);
            }
        }

        /// <summary>
        /// An unknown name throws before any sandbox is created. T is passed straight to the
        /// wrapper, which decides how the result is produced.
        /// </summary>
        public T RunPlugin<T>(string name, ITree parameter)
        {
            if (!plugins.ContainsKey(name))
            {
                throw new Exception("plugin not found [ " + name + " ]");
            }

            Sandbox sandbox = new Sandbox(this, Log);
            IPluginWrapper plugin = plugins.GetValueOrDefault(name);

            return plugin.Run<T>(sandbox, parameter);
        }

        public void LintPlugin(string name, ITree parameter)
        {
            if (!plugins.ContainsKey(name))
            {
                throw new Exception("plugin not found [ " + name + " ]");
            }

            Sandbox sandbox = new Sandbox(this, Log);
            IPluginWrapper plugin = plugins.GetValueOrDefault(name);

            plugin.Lint(sandbox, parameter);
        }

        /// <summary>
        /// Returns the live store itself, so changes the caller makes affect later plugin runs.
        /// </summary>
        public ITree GetVarstoreAll()
        {
            return varstore;
        }

        private void LoadPlugins(ref IList<IPluginWrapper> wrapperPlugins)
        {
            foreach (IPluginWrapper plugin in wrapperPlugins)
            {
                string name = plugin.GetName();

                // On a duplicate name, the wrapped type's full name is logged and construction
                // throws. The cast expects the wrapper to implement IPluginSupportInternal, as
                // both wrappers shown do.
                if (plugins.ContainsKey(name))
                {
                    // dirty but working
                    IPluginSupportInternal internalTypeSupport = (IPluginSupportInternal) plugin;
                    Type pluginType = internalTypeSupport.GetWrappedType();

                    Log.Error(Logging.Manager.channelDefault, "Plugin Fullname with Error : " + pluginType.FullName);

                    throw new Exception("doublicate plugin found with name [ " + name + " ]");
                }

                plugins.Add(name, plugin);
            }
        }
    }
}
