using System;
using System.Collections.Generic;
using Mivavia.Taskrunner.Plugin.V1;

namespace Helm
{
    public class Info : IPluginInfo
    {
        /// <summary>
        /// Get method gets the instance object of the plugin and return it as an object
        /// </summary>
        /// <param name="version">version to get</param>
        /// <returns>object</returns>
        public object GetInstance(int version)
        {
            switch (version)
            {
                case 1:
                    return new V1();
                default:
                    throw new Exception($"Plugin Template not supported version: {version}");
            }
        }
        /// <summary>
        /// Gets the versions that are currently supported by the plugin
        /// </summary>
        /// <param name="versionList">list the supported versions are added to</param>
        /// <returns>list of versions</returns>
        public IList<int> GetVersionInfo(IList<int> versionList)
        {
            versionList.Add(1);
            return versionList;
        }
    }
}
