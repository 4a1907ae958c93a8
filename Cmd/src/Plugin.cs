/*
 * Implements a task-runner plugin named "cmd" that checks its parameters against a JSON schema and
 * then hands them to another plugin named after the user's shell. Info is the entry point: it
 * rejects non-Linux hosts, reports API version 1 and builds V1 for that version. V1.Run lints
 * first, so bad parameters stop before any shell plugin runs, then delegates through the sandbox.
 */
using Mivavia.Fio;
using LoggingManager = Mivavia.Logging.Manager;
using Mivavia.Taskrunner.Plugin.V1;
using Newtonsoft.Json.Schema;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Cmd
{
    public class Info : IPluginInfo
    {
        public object GetInstance(int version)
        {
            // The platform check comes before the version check, so on a non-Linux host even
            // version 1 throws.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                throw new Exception("OS not Support yet. Please make sure you are using a Linux operating system.");
            }
            if (version == 1)
            {
                return new V1();
            }
            else
            {
                throw new Exception("Plugin Print APIVersion not supported: " + version);
            }
        }

        /// <summary>
        /// Appends to the caller's list and returns that same list, so calling it twice adds 1
        /// twice.
        /// </summary>
        public IList<int> GetVersionInfo(IList<int> versionList)
        {
            versionList.Add(1);
            return versionList;
        }
    }

    public class V1 : IPlugin
    {
        public string GetName()
        {
            return "cmd";
        }

        public string GetVersion()
        {
            return "0.2.0";
        }

        public void Lint(ISandbox sandbox, ITree parameter)
        {
            // Only "command" is required; "sudo" may be a boolean or the strings "true"/"false",
            // so {"command":"ls","sudo":"yes"} fails, and any key outside these three is rejected.
            JSchema schema = JSchema.Parse(@"{
                'type': 'object',
                'properties': {
                    'command': {
                        'type': 'string'
                    },
                    'sudo': {
                        'oneOf':[
                            {
                                'type': 'string',
                                'enum': [
                                    'true',
                                    'false'
                                ]
                            },
                            {
                                'type': 'boolean'
                            }
                        ]
                    },
                    'sudoPassword': {
                        'type': 'string'
                    }
                },
                'additionalProperties': false,
                'required': [
                   'command'
                ]
            }");
            IList<string> validationEvents;
            // Every validation message is logged before a single exception reports the failure.
            if (!parameter.Map.IsValid(schema, out validationEvents))
            {
                foreach (var s in validationEvents)
                {
                    sandbox.GetLoggingManager().Error("default", s);
                }
                throw new Exception("Validation for Plugin " + GetName() + " failed");
            }
        }

        public void Run(ISandbox sandbox, ITree parameter)
        {
            // Run validates on its own, so a caller that skips Lint still cannot pass invalid
            // parameters on.
            Lint(sandbox, parameter);

            sandbox.GetLoggingManager().Info(LoggingManager.channelDefault, "run cmd plugin");
            // The plugin name is the last path segment of SHELL, so "/bin/bash" becomes "bash" and
            // the command goes to the "bash" plugin; an unset SHELL is reported as such.
            var shellPath = (Environment.GetEnvironmentVariable("SHELL") ?? throw new Exception("SHELL is not set, so no shell plugin can be chosen")).Split('/');
            // A SHELL value with no slash, such as "zsh", is used whole as the plugin name.
            var shell = shellPath[shellPath.Length - 1];
            try
            {
                sandbox.GetLoggingManager().Info(LoggingManager.channelDefault, "use plugin " + shell + " if available");
                // Any failure from the shell plugin is logged and rethrown, so the step fails.
                sandbox.RunPlugin(shell, parameter);
            }
            catch (Exception e)
            {
                sandbox.GetLoggingManager().Error(LoggingManager.channelDefault, "plugin cmd : " + e.Message);
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }
    }
}
