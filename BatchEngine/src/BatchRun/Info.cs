/*
 * Advertises API version 2 for the batch-run plugin and creates its V2 instance; any other version
 * throws.
 */
using System;
using System.Collections.Generic;
using Mivavia.Taskrunner.Plugin.V1;

namespace BatchRun
{
    public class Info : IPluginInfo
    {
        public object GetInstance(int version)
        {
            return version switch
            {
                2 => new V2(),
                _ => throw new Exception("Plugin Tasklist not supported: " + version)
            };
        }

        public IList<int> GetVersionInfo(IList<int> versionList)
        {
            // Returns the caller's own list so the host can cast it back to List<int>.
            versionList.Add(2);
            return versionList;
        }
    }
}
