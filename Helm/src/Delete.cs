/*
 * Uninstalls a Helm release. It reads the package's config variable and the call's run
 * configuration, picks a namespace, a release name and extra flags, builds one helm uninstall
 * command line and passes it to the cmd plugin as the command element of a new tree. A missing
 * deploymentName or an exception from the cmd plugin makes Execute return false. A failed
 * namespace or flags lookup is only logged.
 */
using System;
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;


namespace Helm
{
    public class Delete
    {
        /// <summary>
        ///  Builds the helm uninstall command from the package configuration and runs it through the cmd plugin
        /// </summary>
        /// <param name="sandbox">sandbox of the running package</param>
        /// <param name="runConfiguration">run configuration of the plugin call</param>
        /// <returns>Bool from result</returns>
        public bool Execute(ISandbox sandbox, ITree runConfiguration)
        {
            // Start running
            string absWorkingPath = string.Empty;

            sandbox.GetLoggingManager().Debug1("plugin-helm", "Read variable config.");
            // The cast and the reads of config are outside any try, so an exception from them
            // leaves Execute instead of producing false.
            var configTree = (ITree)sandbox.GetVariable("config");
            sandbox.GetLoggingManager().Debug3("plugin-helm", "Variable config " + configTree.Map);
            absWorkingPath = configTree.GetElement("runDir");

            sandbox.GetLoggingManager().Debug1("plugin-helm", "read variable absworkingpath " + absWorkingPath);

            // Determine the namespace to deploy to
            var crNamespace = string.Empty;
            try
            {
                // The config namespace is kept unless it is empty or exactly "default"; in that
                // case a run configuration namespace replaces it. For example, config "default"
                // with run "apps" gives "apps", while with no run key "default" stays and is still
                // passed as --namespace default.
                if (configTree.GetAllKeys().Contains("namespace"))
                {
                    crNamespace = configTree.GetElement("namespace");
                }

                if (string.IsNullOrEmpty(crNamespace) || crNamespace.Equals("default"))
                {
                    if (runConfiguration.GetAllKeys().Contains("namespace"))
                    {
                        crNamespace = runConfiguration.GetElement("namespace");
                    }
                }
            }
            catch (Exception)
            {
                sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get namespace from package.kosi");
            }

            if (string.IsNullOrEmpty(crNamespace))
            {
                sandbox.GetLoggingManager().Debug1("plugin-helm", "Will use default namespace");
            }

            var deploymentName = string.Empty;

            try
            {
                // Without a release name there is nothing to uninstall, so a failed lookup ends
                // the call with false.
                deploymentName = runConfiguration.GetElement("deploymentName");
            }
            catch (Exception)
            {
                sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get deploymentName from package.kosi");
                return false;
            }

            var flags = string.Empty;

            try
            {
                if (runConfiguration.GetAllKeys().Contains("flags"))
                {

                    // Each entry's Value is appended unquoted with a trailing space, so "--wait"
                    // and "--debug" give "--wait --debug ". If an entry throws, the flags appended
                    // before it are kept.
                    foreach (dynamic flag in runConfiguration.GetList("flags"))
                    {
                        flags += flag.Value.ToString() + " ";
                    }
                }
            }
            catch (Exception)
            {
                sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get flags from package.kosi");
            }


            // Build the command to uninstall the helm chart
            string commandString = string.Empty;
            // A namespace of only whitespace is left out of the command, even though no
            // default-namespace message was logged for it.
            if (!string.IsNullOrWhiteSpace(crNamespace))
            {
                commandString = $"helm uninstall {HelmLogic.Quote(deploymentName)} --namespace {HelmLogic.Quote(crNamespace)} {flags} ";
            }
            else
            {
                commandString = "helm uninstall " + HelmLogic.Quote(deploymentName) + " " + flags;
            }
            sandbox.GetLoggingManager().Debug1("plugin-helm", "commandString: " + commandString);

            var cmdFio = sandbox.NewFio();
            cmdFio.Tree.SetElement("command", commandString);
            try
            {
                // Only an exception counts as failure; nothing the cmd plugin records in its tree
                // is checked before returning true.
                sandbox.RunPlugin("cmd", cmdFio.Tree);
            }
            catch (Exception ex)
            {
                sandbox.GetLoggingManager().Error("plugin-helm", "call cmd plugin error: " + ex.Message);
                return false;
            }

            return true;
        }


    }



}
