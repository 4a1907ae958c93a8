/*
 * Isolated load context for a single plugin DLL. It resolves the plugin's managed and native
 * dependencies from the paths recorded for that plugin.
 */
using System;
using System.Reflection;
using System.Runtime.Loader;

namespace Mivavia.Taskrunner
{
    public class PluginLoadContext : AssemblyLoadContext
    {
        private AssemblyDependencyResolver _resolver;

        public PluginLoadContext(string pluginPath)
        {
            _resolver = new AssemblyDependencyResolver(pluginPath);
        }

        protected override Assembly Load(AssemblyName assemblyName)
        {
            string assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
            if (assemblyPath != null)
            {
                return LoadFromAssemblyPath(assemblyPath);
            }

            // Returning null defers to the default context, so any assembly the resolver doesn't
            // know, such as one the host already uses, is loaded from there.
            return null;
        }

        protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
        {
            string libraryPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
            if (libraryPath != null)
            {
                return LoadUnmanagedDllFromPath(libraryPath);
            }

            // IntPtr.Zero likewise lets the runtime's normal native library search take over.
            return IntPtr.Zero;
        }
    }
}
