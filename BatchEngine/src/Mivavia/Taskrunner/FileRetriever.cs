/*
 * Discovers external plugins. Each .dll directly in the plugin directory is loaded into its own
 * PluginLoadContext, and its first creatable type implementing IPluginInfo is instantiated. The
 * lowest API version that type reports decides whether the plugin is wrapped as V1 or V2. Any
 * failure throws and aborts the whole load, for example a DLL without such a type or an
 * unsupported version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mivavia.Taskrunner.Plugin.V1;
using Mivavia.Taskrunner.Plugin.V2;
using Microsoft.CSharp.RuntimeBinder;

namespace Mivavia.Taskrunner
{
    public class FileRetriever : IPluginRetriever
    {
        private string pluginDirectory;
        private Logging.Manager Log;

        public FileRetriever(string absPath)
        {
            this.pluginDirectory = absPath;
            this.Log = Logging.Manager.Instance;
        }

        public IList<IPluginWrapper> Load()
        { 
            IList<IPluginWrapper> list = new List<IPluginWrapper>();

            // Only the top level is searched; .dll files in subfolders are not picked up.
            string[] paths = Directory.GetFiles(this.pluginDirectory, "*.dll");
            foreach (var path in paths)
            {
                Assembly assembly = LoadPlugin(path);
                IPluginInfo pluginInfo = CreatePlugin(assembly);

                IList<int> apiVersions = new List<int>();
                // The cast depends on GetVersionInfo returning the same List<int> it was given, as
                // the Info classes shown do.
                List<int> apiVersionsRet = (List<int>) pluginInfo.GetVersionInfo(apiVersions);

                // An ascending sort puts the lowest version first: [2, 1] becomes [1, 2], so
                // version 1 is chosen. An empty list makes the [0] index below throw.
                if (apiVersionsRet.Count > 1)
                {
                    apiVersionsRet.Sort(delegate (int x, int y)
                    {
                        return x.CompareTo(y);
                    });
                }

                switch (apiVersionsRet[0])
                {
                    case 1:
                        // The instance returned for the chosen version must implement the
                        // interface of that version.
                        Plugin.V1.IPlugin pluginV1 = pluginInfo.GetInstance(apiVersionsRet[0]);
                        list.Add(new PluginV1Wrapper(pluginV1));
                        break;
                    case 2:
                        Plugin.V2.IPlugin pluginV2 = pluginInfo.GetInstance(apiVersionsRet[0]);
                        list.Add(new PluginV2Wrapper(pluginV2));
                        break;
                    default:
                        throw new Exception("APIVersion not supported: " + apiVersionsRet[0]);
                }
            }

            return list;
        }

        private Assembly LoadPlugin(string pluginPath)
        {
            Log.Debug1(Logging.Manager.channelDefault, "Load Plugin from: \"" + pluginPath + "\"");

            // A fresh context per DLL lets each plugin resolve its dependencies from the
            // dependency file next to its own path.
            PluginLoadContext loadContext = new PluginLoadContext(pluginPath);
            // Loading by simple name, the file name without ".dll", goes through the context's
            // Load override, which maps the name back to this plugin's path.
            return loadContext.LoadFromAssemblyName(new AssemblyName(Path.GetFileNameWithoutExtension(pluginPath)));
        }

        private IPluginInfo CreatePlugin(Assembly assembly)
        {
            // The first creatable match is returned. If none is found, the error lists every type
            // name in the assembly.
            foreach (Type type in assembly.GetTypes())
            {
                if (typeof(IPluginInfo).IsAssignableFrom(type))
                {
                    IPluginInfo result = Activator.CreateInstance(type) as IPluginInfo;
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            string availableTypes = string.Join(",", assembly.GetTypes().Select(t => t.FullName));
            throw new ApplicationException(
                string.Format("Can't find any type which implements ICommand in {0}.\n", assembly) +
                $"Available types: {availableTypes}");
        }
    }
}
