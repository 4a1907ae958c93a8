/*
 * Plugin named "chmod" whose Run calls Lint, which is empty, then hands the sandbox and parameter
 * tree unchanged to ChmodLogic, which builds the chmod command and runs it.
 */
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;
using System;

namespace Chmod
{
    public class V1 : IPlugin
    {
        public string GetName()
        {
            return "chmod";
        }
        public string GetVersion()
        {
            throw new NotSupportedException();
        }
        public void Lint(ISandbox sandbox, ITree parameter)
        {

        }

        public void Run(ISandbox sandbox, ITree parameter)
        {
            Lint(sandbox, parameter);
            ChmodLogic logic = new ChmodLogic();
            logic.Run(sandbox, parameter);
        }
    }
}
