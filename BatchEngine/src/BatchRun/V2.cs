/*
 * Runs a batch in order. For each entry of the "run" list, it calls the plugin named by the
 * entry's key and passes the value under that key as a fresh file-backed parameter tree.
 */
using System;
using System.Collections.Generic;
using Mivavia.Fio;
using Mivavia.Taskrunner;
using Mivavia.Taskrunner.Plugin.V2;
using Newtonsoft.Json.Linq;

namespace BatchRun
{
    public class V2 : IPlugin
    {
        /// <summary>
        /// Entry point just for plugins
        /// </summary>
        public void Lint(ISandbox sandbox, ITree parameter)
        {
        }

        public string GetVersion()
        {
            throw new NotImplementedException("Not implemented");
        }

        public string GetName()
        {
            return "batchrun";
        }

        public T Run<T>(ISandbox sandbox, ITree parameter)
        {
            sandbox.GetLoggingManager().Debug1("default", "Run " + this.GetName());

            IList<object> tasks;

            tasks = parameter.GetList("run");

            // Exceptions are not caught here, so the first failing task stops the remaining ones
            // and the error reaches the caller.
            for (int i = 0; i < tasks.Count; i++)
            {
                string taskname = "";
                ITree task = parameter.GetSubTree("run[" + i + "]");
                JObject o = JObject.FromObject(task.Map);

                // The last key of the entry's map is taken as the plugin name; an empty map leaves
                // it as "".
                foreach (var p in o)
                {
                    taskname = p.Key;
                }

                ITree taskparameter = task.GetSubTree(taskname);
                IFile pluginParameter = sandbox.NewFio(taskparameter);

                sandbox.GetLoggingManager().Debug1("default", this.GetName() + " try run " + taskname);
                sandbox.RunPlugin<NoResponse>(taskname, pluginParameter.Tree);
            }

            // NoResponse doesn't implement IConvertible, so ChangeType hands it back only when T
            // is exactly NoResponse; any other T throws InvalidCastException.
            return (T) Convert.ChangeType(new NoResponse(), typeof(T));
        }

        public void LintPlugin(string name, ITree parameter)
        {
            throw new NotImplementedException();
        }
    }
}
