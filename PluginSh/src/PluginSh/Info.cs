/*
 * Reports which plugin API versions this sh plugin offers and builds the matching implementation;
 * version 1, returning V1, is the only one.
 */
namespace PluginSh;
using Mivavia.Taskrunner.Plugin.V1;

#pragma warning disable CA1822, IDE0060
public class Info : IPluginInfo {
    public object GetInstance(int version) {
        switch (version) {
            case 1: return new V1();
            default: throw new Exception("Plugin sh APIVersion not supported: " + version);
        }
    }

    public IList<int> GetVersionInfo(IList<int> versionList) {
        versionList.Add(1);
        return versionList;
    }
}
