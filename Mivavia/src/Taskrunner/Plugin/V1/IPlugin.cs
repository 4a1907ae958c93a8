/*
 * Declares a named, versioned plugin that runs or lints inside a sandbox.
 */
namespace Mivavia.Taskrunner.Plugin.V1
{
    public interface IPlugin
    {
        string GetName();
        string GetVersion();
        void Run(ISandbox sandbox, Fio.ITree parameter);
        void Lint(ISandbox sandbox, Fio.ITree parameter);
    }
}
