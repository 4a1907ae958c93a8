using Mivavia.Fio;

namespace Mivavia.Taskrunner
{

    /// <summary>
    /// Wrapper to the plugins
    /// </summary>
    public interface IPluginWrapper
    {
        /// <summary>
        /// Runs the plugin in from theworkspace actual directory, with the paramter treefile 
        /// </summary>
        /// <typeparam name="T">Retured Object from the Plugin</typeparam>
        /// <param name="parameter">Parameter for the plugin</param>
        /// <returns>Returns an Object from the Plugin</returns>
        T Run<T>(Sandbox sandbox, ITree parameter);

        /// <summary>
        /// Lints the plugin in from theworkspace actual directory, with the paramter treefile 
        /// </summary>
        /// <param name="parameter">Parameter for the plugin</param>
        void Lint(Sandbox sandbox, ITree parameter);

        /// <summary>
        /// Get the Name of the Plugin from the Attributes
        /// </summary>
        /// <returns>Returns the Name</returns>
        string GetName();

        /// <summary>
        /// Get the Version of the Plugin from the Attributes
        /// </summary>
        /// <returns>Returns the Version</returns>
        string GetVersion();
    }
}
