/*
 * Plugin entry point for the print step. It reports the plugin API versions it serves and hands
 * out the matching plugin object, but only on Linux.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;
using Mivavia.Taskrunner.Plugin.V1;

namespace Print
{
    public class Info: IPluginInfo
    {
        public object GetInstance(int version)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                throw new Exception("OS not Support yet. Please make sure you are using a Linux operating system.");
            }
            return version switch
            {
                1 => new V1(),
                _ => throw new Exception("Plugin Print APIVersion not supported: " + version)
            };
        }
        /// <summary>
        /// Adds 1 to the caller's list in place and returns that same list object.
        /// </summary>
        public IList<int> GetVersionInfo(IList<int> versionList)
        {
            versionList.Add(1);
            return versionList;
        }
    }
}
