/*
 * Implements the V1 sandbox interface by forwarding each call to the Sandbox it wraps.
 */
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;

namespace Mivavia.Taskrunner
{
    public class SandboxV1Wrapper : ISandbox
    {
        private readonly Sandbox sandbox;

        public SandboxV1Wrapper(Sandbox sandbox)
        {
            this.sandbox = sandbox;
        }

        public object GetVariable(string name)
        {
            return sandbox.GetVariable(name);
        }

        public void SetVariable(string name, dynamic parameter)
        {
            sandbox.SetVariable(name, parameter);
        }

        public void RunPlugin(string name, ITree parameter)
        {
            // A V1 plugin can't receive a result, so the nested run is requested as NoResponse and
            // nothing is returned.
            sandbox.RunPlugin<NoResponse>(name, parameter);
        }

        public IFile NewFio()
        {
            return sandbox.NewFio();
        }

        public IFile NewFio(ITree tree)
        {
            return sandbox.NewFio(tree);
        }

        public Logging.Manager GetLoggingManager()
        {
            return sandbox.GetLoggingManager();
        }
    }
}
