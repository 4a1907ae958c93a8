/*
 * Declares what a plugin can reach from its host: other plugins by name, named variables, new file
 * objects and the logging manager.
 */
using System;

namespace Mivavia.Taskrunner.Plugin.V1
{
    public interface ISandbox
    {
        void RunPlugin(string name, Fio.ITree parameter);

        void SetVariable(string name, Object parameter);
        dynamic GetVariable(string name);
        Fio.IFile NewFio();
        Fio.IFile NewFio(Fio.ITree tree);
        Logging.Manager GetLoggingManager();
    }
}
