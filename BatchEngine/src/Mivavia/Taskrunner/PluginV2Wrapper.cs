/*
 * Adapts a V2 plugin to the common wrapper interface, wrapping the sandbox in a new V2 facade on
 * each call.
 */
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V2;
using System;

namespace Mivavia.Taskrunner
{
    public class PluginV2Wrapper : IPluginWrapper, IPluginSupportInternal
    {
        private IPlugin plugin;

        public PluginV2Wrapper(IPlugin plugin)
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
            var sandboxWrapper = new SandboxV2Wrapper(sandbox);
            // Unlike the V1 wrapper, this returns the plugin's own typed result unchanged. T must
            // therefore be a type the plugin supports, for example bool for the lint plugin.
            return plugin.Run<T>(sandboxWrapper, parameter);
        }

        public Type GetWrappedType()
        {
            return plugin.GetType();
        }

        public void Lint(Sandbox sandbox, ITree parameter)
        {
            var sandboxWrapper = new SandboxV2Wrapper(sandbox);
            plugin.Lint(sandboxWrapper, parameter);
        }
    }
}
