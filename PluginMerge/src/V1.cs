using System;
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;
using Newtonsoft.Json.Schema;

namespace PluginMerge
{
    /// <summary>
    /// Plugin implementation of the api v1.
    ///
    /// The context of this class's methods is this plugin container. It only gets created once!
    /// So if you want stable other resources pragmatically you need to implement that by yourself.
    /// </summary>
    public class V1 : IPlugin
    {
        public string GetName()
        {
            return "merge";
        }

        public string GetVersion()
        {
            return "1.4.0";
        }


        /// <summary>
        /// This is to lint your provided parameters. If you do not want to lint then simply leave this method out.
        /// You can return false or throw an exception the effect is the same. The execution gets aborted.
        /// </summary>
        /// <param name="sandbox">this plugin is executed in</param>
        /// <param name="parameter">tree for reading.</param>
        public void Lint(ISandbox sandbox, ITree parameter)
        {
            // The three required string parameters are file1, file2 and backupPath; any other key
            // fails validation.
            var schema = JSchema.Parse(@"{
                'type': 'object',
                'properties': {
                    'file1': { 'type' : 'string' },
                    'file2': { 'type' : 'string' },
                    'backupPath': { 'type' : 'string' }
                },
                'additionalProperties': false,
                'required': ['file1', 'file2', 'backupPath']
            }");
            // Each schema error is logged on its own before the exception stops execution.
            if (!parameter.Map.IsValid(schema, out System.Collections.Generic.IList<string> errorlist))
            {
                foreach (var item in errorlist)
                {
                    sandbox.GetLoggingManager().Error(GetName(), item);
                }
                throw new Exception("Validation for Plugin " + GetName() + " failed");
            }
        }

        /// <summary>
        /// Plugin function to execute.
        /// </summary>
        /// <param name="sandbox">between Plugin and internal Loop logic</param>
        /// <param name="parameter">for execution</param>
        public void Run(ISandbox sandbox, ITree parameter)
        {
            Merge m = new Merge();
            m.Run(sandbox, parameter);
        }
    }
}
