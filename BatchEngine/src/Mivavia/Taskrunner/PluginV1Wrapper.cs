/*
 * Adapts a V1 plugin to the host's common wrapper interface. Each call hands the plugin a new V1
 * facade over the real sandbox.
 */
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;
using System;

namespace Mivavia.Taskrunner
{
    public class PluginV1Wrapper : IPluginWrapper, IPluginSupportInternal
    {
        private IPlugin plugin;

        public PluginV1Wrapper(IPlugin plugin)
        {
            this.plugin = plugin;
        }

        public string GetVersion()
        {
            return plugin.GetVersion();
        }

        public string GetName()
        {
            return plugin.GetName();
        }

        public T Run<T>(Sandbox sandbox, ITree parameter)
        {
            var sandboxWrapper = new SandboxV1Wrapper(sandbox);
            plugin.Run(sandboxWrapper, parameter);
            // A V1 Run returns nothing, so a NoResponse is returned instead. ChangeType passes it
            // through only when T is NoResponse and throws InvalidCastException otherwise.
            return (T) Convert.ChangeType(new NoResponse(), typeof(T));
        }

        public Type GetWrappedType()
        {
            // Reports the wrapped plugin's concrete type, which the manager logs when it finds a
            // duplicate name.
            return plugin.GetType();
        }

        public void Lint(Sandbox sandbox, ITree parameter)
        {
            var sandboxWrapper = new SandboxV1Wrapper(sandbox);
            plugin.Lint(sandboxWrapper, parameter);
        }
    }
}
