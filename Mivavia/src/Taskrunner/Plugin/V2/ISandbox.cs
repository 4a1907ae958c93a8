/*
 * Declares the sandbox for these plugins, where RunPlugin returns a caller-chosen type T and a
 * named plugin can be linted.
 */
using System;

namespace Mivavia.Taskrunner.Plugin.V2
{
    public interface ISandbox
    {
        T RunPlugin<T>(string name, Fio.ITree parameter);
        void LintPlugin(string name, Fio.ITree parameter);

        void SetVariable(string name, Object parameter);
        /// <summary>
        /// Returns Object rather than dynamic, so callers must cast the result.
        /// </summary>
        Object GetVariable(string name);
        Fio.IFile NewFio();
        Fio.IFile NewFio(Fio.ITree tree);
        Logging.Manager GetLoggingManager();
    }
}
