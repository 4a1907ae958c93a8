/*
 * Tells the host which plugin API versions exist and returns the V1 plugin for version 1; any
 * other version throws.
 */
namespace PluginTemplate;

using Mivavia.Taskrunner.Plugin.V1;

public class Info : IPluginInfo
{
    public object GetInstance(int version)
    {
        switch (version)
        {
            case 1:
                return new V1();
            default:
                throw new Exception("Plugin template APIVersion not supported: " + version);
        }
    }
    public IList<int> GetVersionInfo(IList<int> versionList)
    {
        versionList.Add(1);
        return versionList;
    }
}
