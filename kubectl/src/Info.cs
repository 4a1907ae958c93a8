/*
 * Reports plugin API version 1 as supported and returns a V1 instance for it; any other version
 * throws.
 */
using Mivavia.Taskrunner.Plugin.V1;

namespace kubectl;

public class Info : IPluginInfo
{
  public object GetInstance(int version)
  {
    return version switch
    {
      1 => new V1(),
      _ => throw new Exception("Plugin kubectl APIVersion not supported: " + version)
    };
  }

  public IList<int> GetVersionInfo(IList<int> versionList)
  {
    versionList.Add(1);
    return versionList;
  }
}
