/*
 * Declares fetching a plugin instance by integer version, plus version-list information.
 */
using System.Collections.Generic;

namespace Mivavia.Taskrunner.Plugin.V1
{
    public interface IPluginInfo
    {
        dynamic GetInstance(int version);
        IList<int> GetVersionInfo(IList<int> versionList);
    }
}
