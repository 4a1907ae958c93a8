using System.Collections.Generic;

namespace Mivavia.Taskrunner
{

    /// <summary>
    /// Interface to retrieve plugins
    /// </summary>
    public interface IPluginRetriever
    {
        /// <summary>
        /// Returns every plugin the retriever can find, each behind an IPluginWrapper.
        /// </summary>
        IList<IPluginWrapper> Load();
    }


}
