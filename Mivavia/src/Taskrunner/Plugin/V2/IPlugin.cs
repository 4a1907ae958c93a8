/*
 * Declares a plugin whose Run returns a caller-chosen type T and which can lint another plugin by
 * name.
 */
namespace Mivavia.Taskrunner.Plugin.V2
{
    public interface IPlugin
    {
        string GetName();
        string GetVersion();
        T Run<T>(ISandbox sandbox, Fio.ITree parameter);
        void Lint(ISandbox sandbox, Fio.ITree parameter);
        void LintPlugin(string name, Fio.ITree parameter);
    }
}
