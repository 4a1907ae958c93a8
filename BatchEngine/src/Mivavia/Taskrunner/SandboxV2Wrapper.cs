/*
 * Adapts a Sandbox to the plugin V2 ISandbox interface by forwarding each method, with its
 * arguments and result unchanged, to the wrapped instance.
 */
namespace Mivavia.Taskrunner
{
    public class SandboxV2Wrapper:Mivavia.Taskrunner.Plugin.V2.ISandbox
    {
        private readonly Sandbox sandbox;
        /// <summary>
        /// The sandbox is not checked here, so a null one makes every later call throw
        /// NullReferenceException.
        /// </summary>
        public SandboxV2Wrapper(Sandbox sandbox) {
            this.sandbox = sandbox;
        }
        public object GetVariable(string name)
        {
            return sandbox.GetVariable(name);
        }
        public void SetVariable(string name, object parameter)
        {
            sandbox.SetVariable(name, parameter);
        }
        public T RunPlugin<T>(string name, Fio.ITree parameter)
        {
            return sandbox.RunPlugin<T>(name, parameter);
        }
        public Fio.IFile NewFio()
        {
            return sandbox.NewFio();
        }

        public Fio.IFile NewFio(Fio.ITree tree)
        {
            return sandbox.NewFio(tree);
        }
        public Logging.Manager GetLoggingManager()
        {
            return sandbox.GetLoggingManager();
        }
        public void LintPlugin(string name, Fio.ITree parameter)
        {
            sandbox.LintPlugin(name, parameter);
        }
    }
}
