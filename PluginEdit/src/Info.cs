/*
 * Plugin entry point that advertises API version 1 and creates a V1 plugin object for it; any
 * other requested version throws.
 */
using System.Collections.Generic;
using Mivavia.Taskrunner.Plugin.V1;

namespace PluginEdit
{
    internal class Info : Mivavia.Taskrunner.Plugin.V1.IPluginInfo
    {
        public object GetInstance(int version)
        {
            V1 result;
            switch (version)
            {
                case 1:
                    result = new V1();
                    break;

                default:
                    throw new System.Exception($"Plugin editFile APIVersion not supported: {version}");
            }
            return result;
        }

        public IList<int> GetVersionInfo(IList<int> versionList)
        {
            // Adds to the caller's list and returns that same list instead of a new one.
            versionList.Add(1);
            return versionList;
        }
    }
}
