/*
 * Plugin entry point that names itself after its assembly and reports the assembly's informational
 * version. It validates the configuration tree against a JSON schema and dispatches on the command
 * key to Install, Upgrade or Delete. Run always calls Lint first, so a configuration with a key
 * outside the schema, or with no command, throws before any action object is created. Each action
 * signals failure by returning false from Execute, and Run turns that into an exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Schema;
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;

namespace Helm
{
    /// <summary>
    /// Helm Plugin main.
    /// </summary>
    public class V1 : IPlugin
    {
        /// <summary>
        /// Return plugin name. The plugin name is used to call a plugin.
        /// </summary>
        /// <returns>the plugin name</returns>
        public string GetName()
        {
            // The name is the assembly's simple name, so renaming the assembly changes the name
            // used to call this plugin.
            return typeof(V1).Assembly.GetName().Name;
        }

        /// <summary>
        /// Return plugin version.
        /// </summary>
        /// <returns>Plugin version</returns>
        public string GetVersion()
        {
            // The version comes from the assembly's AssemblyInformationalVersionAttribute, not
            // from its numeric assembly version.
            return typeof(V1).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
        }

        /// <summary>
        /// Lint the plugin configuration.
        /// </summary>
        /// <param name="sandbox">System instance to interact with the plugin</param>
        /// <param name="runConfiguration">Plugin configuration</param>
        public void Lint(ISandbox sandbox, ITree runConfiguration)
        {
            // Only command is required, and it must be install, delete or upgrade.
            // additionalProperties false rejects any key not listed here. The other keys are
            // optional at this level, so Upgrade still has to check that tgz and deploymentName
            // are present.
            var schema = JSchema.Parse(@"{
                'type': 'object',
                'properties': {
                    'command': {
                        'type': 'string',
                        'enum': [
                            'install',
                            'delete',
                            'upgrade',
                        ]
                    },
                    'tgz': {
                        'type': 'string'
                    },
                    'flags': {
                        'type': 'array'
                    },
                    'values': {
                        'type': 'array'
                    },
                    'namespace': {
                        'type': 'string'
                    },
                    'deploymentName': {
                        'type': 'string'
                    },
                },
                'additionalProperties': false,
                'required': [
                   'command'
                ]
            }");
            // Every validation message is logged under "default" before one exception is thrown,
            // so the log shows all schema errors at once.
            if (!runConfiguration.Map.IsValid(schema, out IList<string>? errorMessages))
            {
                foreach (var i in errorMessages)
                {
                    sandbox.GetLoggingManager().Error("default",$"{i}");
                }
                throw new System.Exception("Validation for Plugin helm failed");
            }
        }

        /// <summary>
        /// Run the plugin.
        /// </summary>
        /// <param name="sandbox">System instance to interact with the plugin system</param>
        /// <param name="parameter">Plugin configuration</param>
        public void Run(ISandbox sandbox, ITree parameter)
        {
            sandbox.GetLoggingManager().Debug3("default",$"run plugin {this.GetName()}, version {this.GetVersion()} with parameter: \n{parameter.Map}");
            // Lint throws on an invalid configuration, so none of the actions below run for it.
            this.Lint(sandbox, parameter);
            string action = string.Empty;
            // If reading command fails, the error is only logged and action stays empty, which
            // falls through to the default branch.
            try
            {
                action = parameter.GetElement("command");
            }
            catch (System.Exception)
            {
                sandbox.GetLoggingManager().Error("default", "Unable to read the value of command key.");
            }
           
            // Each case creates a fresh action object. A false result from Execute becomes an
            // exception, so the caller of Run sees the failure, while success is only logged at
            // Info level.
            switch (action)
            {
                case "install":
                    var install = new Install();
                    if (install.Execute(sandbox, parameter))
                    {
                        sandbox.GetLoggingManager().Info("default","Helm install successfully.");
                    }
                    else
                    {
                        throw new System.Exception("Helm install failed.");
                    }
                    break;
                case "upgrade":
                    var upgrade = new Upgrade();
                    if (upgrade.Execute(sandbox, parameter))
                    {
                        sandbox.GetLoggingManager().Info("default","Helm upgrade successfully.");
                    }
                    else
                    {
                        throw new System.Exception("Helm upgrade failed.");
                    }
                    break;
                case "delete":
                    var delete = new Delete();
                    if (delete.Execute(sandbox, parameter))
                    {
                        sandbox.GetLoggingManager().Info("default","Helm delete successfully.");
                    }
                    else
                    {
                        throw new System.Exception("Helm delete failed.");
                    }
                    break;
                // This branch is reached when action is empty or matches no case; it logs an error
                // but does not throw, so Run returns normally.
                default:
                    sandbox.GetLoggingManager().Error("default","Could not find command " + action);
                    break;
            }
        }
    }
}
