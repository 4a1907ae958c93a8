/*
 * Advertises API version 2 for the lint plugin and creates its V2 instance on request; any other
 * version throws.
 */
using System;
using System.Collections.Generic;
using Mivavia.Taskrunner.Plugin.V1;

namespace BatchLint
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
            // Appends to the caller's own list and returns that same list, which the host relies
            // on when it casts the result back to List<int>.
            versionList.Add(2);
            return versionList;
        }
    }
}
