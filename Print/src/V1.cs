/*
 * Print plugin for API version 1. It answers to the step name "print" and runs a step by calling
 * its own Lint, then PrintLogic with the same sandbox and parameters.
 */
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;
using System;

namespace Print
{
    public class V1 : IPlugin
    {
        public string GetName()
        {
            return "print";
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
            PrintLogic logic = new PrintLogic();
            logic.Run(sandbox, parameter);
        }
    }
}
