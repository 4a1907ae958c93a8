/*
 * Builds the Linux-only plugin body for a requested API version and reports version 1 as
 * supported.
 */
using System;
using Mivavia.Taskrunner.Plugin.V1;
using Mivavia.Taskrunner.Plugin.V1.OutputLib;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net.Http;
using System.Runtime.InteropServices;


namespace Sh {
    /// <summary>
    /// Metadata for the plugin
    /// </summary>
    public class Info : IPluginInfo 
    {
        /// <summary>
        /// The OS check comes first, so off Linux even version 1 throws.
        /// </summary>
        public object GetInstance(int version)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                throw new Exception("OS not Support yet. Please make sure you are using a Linux operating system.");
            // Any version but 1, e.g. 2, throws naming that number.
            return version switch
            {
                1 => new V1(),
                _ => throw new Exception("Plugin Print APIVersion not supported: " + version)
            };
        }
        public IList<int> GetVersionInfo(IList<int> versionList)
        {
            // Adds to the caller's list in place; existing entries stay.
            versionList.Add(1);
            return versionList;
        }
    }
}
