/*
 * Advertises API version 1 for the tasklist plugin and creates its V1 instance; any other version
 * throws.
 */
using System;
using System.Collections.Generic;
using Mivavia.Taskrunner.Plugin.V1;

namespace Tasklist
{
    public class Info : IPluginInfo
    {
        public object GetInstance(int version)
        {
            return version switch
            {
                1 => new V1(),

                _ => throw new Exception("Plugin Tasklist not supported: " + version)
            };
        }

        public IList<int> GetVersionInfo(IList<int> versionList)
        {
            // Returns the caller's own list so the host can cast it back to List<int>.
            versionList.Add(1);
            return versionList;
        }
    }
}
