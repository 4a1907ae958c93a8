/*
 * Validates a batch without running it. For each entry of the "run" list it takes the entry's key
 * as a plugin name and asks the sandbox to lint that plugin with the value under the key. Every
 * failure is logged. The result is true only if no lint call threw.
 */
using System;
using System.Collections.Generic;
using Mivavia.Fio;
using Mivavia.Taskrunner;
using Mivavia.Taskrunner.Plugin.V2;
using Newtonsoft.Json.Linq;

namespace BatchLint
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
            return "batchlint";
        }

        public T Run<T>(ISandbox sandbox, ITree parameter)
        {
            sandbox.GetLoggingManager().Debug1("default", "Run " + this.GetName());

            // Stays true until any task's lint throws. A failure doesn't stop the loop, so every
            // task is still checked and logged.
            bool allClear = true;
            IList<object> tasks;

            tasks = parameter.GetList("run");

            for (int i = 0; i < tasks.Count; i++)
            {
                string taskname = "";
                ITree task = parameter.GetSubTree("run[" + i + "]");
                JObject o = JObject.FromObject(task.Map);

                // Each entry is expected to be a one-key map such as {"batchrun": {...}}. The loop
                // keeps the last key it sees, so with several keys only the last one counts. An
                // empty map leaves the name as "".
                foreach (var p in o)
                {
                    taskname = p.Key;
                }

                ITree taskparameter = task.GetSubTree(taskname);
                IFile pluginParameter = sandbox.NewFio(taskparameter);

                sandbox.GetLoggingManager().Debug1("default", this.GetName() + " try lint " + taskname);

                try
                {
                    sandbox.LintPlugin(taskname, pluginParameter.Tree);
                }
                catch (Exception e)
                {
                    // This compares exact types, so only NotImplementedException itself gets the
                    // "no validation" message, not a subclass of it.
                    if (e.GetType() == typeof(NotImplementedException))
                    {
                        sandbox.GetLoggingManager().Error("default", "Plugin " + taskname + " has no validation functionality.");
                    }
                    else
                    {
                        sandbox.GetLoggingManager().Error("default", "Error while validating plugin " + taskname + ": " + e.Message);
                    }
                    allClear = false;
                }
            }

            // The bool is boxed and then unboxed as T, so callers must ask for bool or object; any
            // other T throws InvalidCastException.
            return (T)Convert.ChangeType(allClear, typeof(bool));
        }

        public void LintPlugin(string name, ITree parameter)
        {
            throw new NotImplementedException();
        }
    }
}
