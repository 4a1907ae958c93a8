/*
 * Runs each entry of the "tasks" list in order. For each one it calls the plugin named by the
 * entry's key through the V1 sandbox, passing the value under that key as its parameters.
 * Exceptions are not caught, so a failing task stops the rest.
 */
using System;
using System.Collections.Generic;
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;
using Newtonsoft.Json.Linq;

namespace Tasklist
{
    public class V1 : IPlugin
    {
        /// <summary>
        /// Entry point just for plugins
        /// </summary>
        public void Lint(ISandbox sandbox, ITree parameter)
        {
        }

        public void Run(ISandbox sandbox, ITree parameter)
        {
            sandbox.GetLoggingManager().Debug1("default", "Run " + this.GetName());

            IList<object> tasks;

            tasks = parameter.GetList("tasks");

            for (int i = 0; i < tasks.Count; i++)
            {
                string taskname = "";
                ITree task = parameter.GetSubTree("tasks[" + i + "]");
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
                sandbox.RunPlugin(taskname, pluginParameter.Tree);
            }
        }

        public string GetVersion()
        {
            throw new NotImplementedException("Not implemented");
        }

        public string GetName()
        {
            return "tasklist";
        }
    }
}
