/*
 * Reports which plugin API versions this package supports and returns the matching plugin object.
 * Only version 1 is offered, and it is served by V1.
 */
using Mivavia.Taskrunner.Plugin.V1;
using System;
using System.Collections.Generic;

namespace PluginMerge
{
    public class Info :IPluginInfo
    {
        public object GetInstance(int version)
        {
            return version switch
            {
                1 => new V1(),
                _ => throw new Exception("Plugin Loop APIVersion not supported: " + version)
            };
        }

        /// <summary>
        /// Appends 1 to the caller's list and returns that same list, so several providers can add
        /// to it in turn.
        /// </summary>
        public IList<int> GetVersionInfo(IList<int> versionList)
        {
            versionList.Add(1);
            return versionList;
        }
    }
}
