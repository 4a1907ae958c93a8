/*
 * Supplies the built-in lint, run and tasklist plugins without touching the file system. Each one
 * is wrapped by the lowest API version its Info class reports, the same rule used for file-loaded
 * plugins. The fixed order here is the order in which they are registered with the manager.
 */
using System;
using System.Collections.Generic;
using Mivavia.Taskrunner.Plugin.V1;
using Mivavia.Taskrunner.Plugin.V2;
using Microsoft.CSharp.RuntimeBinder;

namespace Mivavia.Taskrunner
{
    public class IntegratedRetriever : IPluginRetriever
    {
        public IntegratedRetriever()
        {
        }

        public IList<IPluginWrapper> Load()
        {
            IList<IPluginWrapper> list = new List<IPluginWrapper>();

            list = LoadPlugin(list, new BatchLint.Info());
            list = LoadPlugin(list, new BatchRun.Info());
            list = LoadPlugin(list, new Tasklist.Info());

            return list;
        }

        private static IList<IPluginWrapper> LoadPlugin(IList<IPluginWrapper> list, IPluginInfo pluginInfo)
        {
            // Get API Version from Plugin:
            IList<int> apiVersions = new List<int>();
            // The cast relies on the Info class returning the same list it was given.
            List<int> apiVersionsRet = (List<int>)pluginInfo.GetVersionInfo(apiVersions);

            if (apiVersionsRet.Count > 1)
            {
                apiVersionsRet.Sort(delegate (int x, int y)
                {
                    return x.CompareTo(y);
                });
            }

            // After the sort the lowest version wins. With the Info classes shown, lint and run
            // become V2 wrappers and tasklist becomes a V1 wrapper.
            switch (apiVersionsRet[0])
            {
                case 1: list.Add(new PluginV1Wrapper(pluginInfo.GetInstance(apiVersionsRet[0]))); break;
                case 2: list.Add(new PluginV2Wrapper(pluginInfo.GetInstance(apiVersionsRet[0]))); break;
                default:
                    throw new Exception("APIVersion not supported: " + apiVersionsRet[0]);
            }

            return list;
        }
    }
}
