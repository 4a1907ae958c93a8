/*
 * Per-call facade that plugins reach through the version wrappers. Running, linting and variable
 * access are forwarded to the owning Manager, while file objects and the logger are provided
 * directly. Because it holds the manager, nested plugin calls reach the same plugin table and the
 * same variable store.
 */
using System.IO;
using File = Mivavia.Fio.File;
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;
using Microsoft.CSharp.RuntimeBinder;

namespace Mivavia.Taskrunner
{
    public class Sandbox
    {
        private readonly Manager manager;
        private Logging.Manager log;

        public Sandbox(Manager manager, Logging.Manager log)
        {
            this.manager = manager;
            this.log = log;
        }

        public T RunPlugin<T>(string name, ITree parameter)
        {
            // Will be called from plugins.
            return manager.RunPlugin<T>(name, parameter);
        }

        public void LintPlugin(string name, ITree parameter)
        {
            // Will be called from plugins.
            manager.LintPlugin(name, parameter);
        }

        public void SetVariable(string key, dynamic value)
        {
            manager.SetVariable(key, value);
        }

        /// <summary>
        /// Returns the manager's ITree typed as object.
        /// </summary>
        public object GetVariable(string key)
        {
            return manager.GetVariable(key);
        }

        #region IO
        public IFile NewFio()
        {
            return new File();
        }

        /// <summary>
        /// The new File is given this tree instance; no copy is made here.
        /// </summary>
        public IFile NewFio(ITree tree)
        {
            return new File() { Tree = tree };
        }
        #endregion

        public Logging.Manager GetLoggingManager()
        {
            return log;
        }
    }
}
