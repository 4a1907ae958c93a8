/*
 * Installs a Helm chart from a tgz archive in the package's run directory. Execute reads the
 * config variable for the run directory and a namespace, and reads the run configuration for the
 * chart file, release name, flags and values files. It then picks one of eight helm install forms,
 * depending on whether a release name, a namespace and values files are present. The command line
 * goes to the cmd plugin as the command element of a new tree. Only a missing or empty tgz, a
 * failure to set the command, or an exception from the cmd plugin returns false; other failed
 * lookups are logged and that part is left out.
 */
using System;
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;


namespace Helm
{
    public class Install
    {
        /// <summary>
        ///  Builds the helm install command from the package configuration and runs it through the cmd plugin
        /// </summary>
        /// <param name="sandbox">sandbox of the running package</param>
        /// <param name="runConfiguration">run configuration of the plugin call</param>
        /// <returns>Bool from result</returns>

        public bool Execute(ISandbox sandbox, ITree runConfiguration)
        {

            string absWorkingPath = string.Empty;

            sandbox.GetLoggingManager().Debug1("plugin-helm", "Read variable config.");
            // The cast and the reads of config are outside any try, so an exception here leaves
            // Execute instead of returning false.
            var configTree = (ITree)sandbox.GetVariable("config");
            sandbox.GetLoggingManager().Debug3("plugin-helm", "Variable config " + configTree.Map);
            absWorkingPath = configTree.GetElement("runDir");

            sandbox.GetLoggingManager().Debug1("plugin-helm", "read variable absworkingpath " + absWorkingPath);

            // Get the path to helm chart tgz file
            var tgz = string.Empty;

            try
            {
                tgz = runConfiguration.GetElement("tgz");
            }
            catch (Exception)
            {
                sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get tgz from package.kosi");
                return false;
            }

            // The chart path joins the run directory and tgz with a slash: runDir "/pkg" and tgz
            // "chart.tgz" give /pkg/chart.tgz, passed through HelmLogic.Quote. It is built before
            // the empty check but used only once tgz is known to be non-empty.
            var chartFile = HelmLogic.Quote(absWorkingPath + "/" + tgz);
            if (string.IsNullOrEmpty(tgz))
            {
                sandbox.GetLoggingManager().Error("plugin-helm", "No chart tgz found.");
                return false;
            }


            // Determine the namespace to deploy to
            var crNamespace = string.Empty;
            try
            {
                // The config namespace is kept unless it is empty or exactly "default", in which
                // case a run configuration namespace replaces it. An exception here is logged, and
                // whatever value had been reached so far is used.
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
                sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get namespace from package.kosi.");
            }

            if (string.IsNullOrEmpty(crNamespace))
            {
                sandbox.GetLoggingManager().Debug1("plugin-helm", "Will use default namespace");
            }

            var deploymentName = string.Empty;

            try
            {
                // Here a missing release name is not fatal: deploymentName stays empty and the
                // command falls back to --generate-name.
                deploymentName = runConfiguration.GetElement("deploymentName");
            }
            catch (Exception)
            {
                sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get deploymentName from package.kosi. Helm-plugin default will generate a random name.");

            }

            var flags = string.Empty;

            try
            {
                if (runConfiguration.GetAllKeys().Contains("flags"))
                {

                    // Flags are appended unquoted, each followed by a space. If an entry throws,
                    // the flags added before it are kept.
                    foreach (dynamic flag in runConfiguration.GetList("flags"))
                    {
                        flags += flag.Value.ToString() + " ";
                    }
                }
            }
            catch (Exception)
            {
                sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get flags from package.kosi. Helm-plugin default are no flags.");
            }

            var yamlParams = string.Empty;

            try
            {
                if (runConfiguration.GetAllKeys().Contains("values"))
                {
                    // Each values entry becomes its own option relative to the run directory. For
                    // example, "a.yaml" and "b.yaml" give two --values options for /pkg/a.yaml and
                    // /pkg/b.yaml, each path passed through HelmLogic.Quote.
                    foreach (dynamic value in runConfiguration.GetList("values"))
                    {
                        yamlParams += "--values ";
                        yamlParams += HelmLogic.Quote(absWorkingPath + "/" + value.Value.ToString()) + " ";
                    }
                }
            }
            catch (Exception)
            {
                sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get values from package.kosi. Helm-plugin default are no values.");
            }

            if (string.IsNullOrEmpty(yamlParams))
            {
                sandbox.GetLoggingManager().Debug1("plugin-helm", "No values for helm chart found");
            }



            sandbox.GetLoggingManager().Debug1("plugin-helm", $"yaml-params: {tgz} --- {yamlParams} --- {crNamespace}");
            // Build the command to install the helm chart
            string commandString = string.Empty;
            // Every form keeps the same argument order: release name or --generate-name, then
            // --namespace, the chart file, flags and values files. For example, no name, namespace
            // "apps" and no values files takes the --generate-name branch with --namespace and
            // ends after the flags.
            if (string.IsNullOrEmpty(deploymentName))
            {
                if (!string.IsNullOrWhiteSpace(crNamespace))
                {
                    if (!string.IsNullOrEmpty(yamlParams))
                    {
                        commandString = $"helm install --generate-name --namespace {HelmLogic.Quote(crNamespace)} {chartFile} {flags} {yamlParams} ";
                    }
                    else
                    {
                        commandString = $"helm install --generate-name --namespace {HelmLogic.Quote(crNamespace)} {chartFile} {flags}";
                    }
                }
                else if (!string.IsNullOrEmpty(yamlParams))
                {
                    commandString = $"helm install --generate-name {chartFile} {flags} {yamlParams}";
                }
                else
                {
                    commandString = "helm install --generate-name " + chartFile + " " + flags;
                }
            }
            else
            {
                // A namespace of only whitespace counts as absent here, so it is dropped from the
                // command.
                if (!string.IsNullOrWhiteSpace(crNamespace))
                {
                    if (!string.IsNullOrEmpty(yamlParams))
                    {
                        commandString = $"helm install {HelmLogic.Quote(deploymentName)} --namespace {HelmLogic.Quote(crNamespace)} {chartFile} {flags} {yamlParams}";
                    }
                    else
                    {
                        commandString = $"helm install {HelmLogic.Quote(deploymentName)} --namespace {HelmLogic.Quote(crNamespace)} {chartFile} {flags}";
                    }

                }
                else if (!string.IsNullOrEmpty(yamlParams))
                {
                    commandString = $"helm install {HelmLogic.Quote(deploymentName)} {chartFile} {flags} {yamlParams}";
                }
                else
                {
                    commandString = $"helm install {HelmLogic.Quote(deploymentName)} {chartFile} {flags}";
                }



            }
            sandbox.GetLoggingManager().Debug1("plugin-helm", "commandString: " + commandString);

            var cmdFio = sandbox.NewFio();
            try
            {
                // Setting the element is guarded on its own, so a failure there returns false
                // before the cmd plugin is ever called.
                cmdFio.Tree.SetElement("command", commandString);
            }
            catch (Exception)
            {
                sandbox.GetLoggingManager().Error("plugin-helm", "failed to set command element");
                return false;
            }

            try
            {
                // Success means only that RunPlugin did not throw; the cmd plugin's tree is not
                // inspected afterwards.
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
