/*
 * Builds and runs a helm upgrade command line from the plugin's run configuration and the
 * sandbox's config variable. Execute takes the run directory and a preferred namespace from
 * config. It takes the chart archive, a fallback namespace, the release name, flags and values
 * files from the run configuration. File paths are joined onto the run directory, and one of four
 * command shapes is chosen depending on whether a namespace and values files are present. The
 * finished string goes to the cmd plugin. A failure to read the chart, namespace, release name or
 * values, or an exception from cmd, is logged and returned as false; a failure reading flags is
 * only logged.
 */
using System;
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;

namespace Helm
{
    /// <summary>
    /// Upgrade container
    /// </summary>
    public class Upgrade
    {
        /// <summary>
        /// Execute an upgrade.
        /// </summary>
        /// <param name="sandbox">System instance to interact with the plugin system</param>
        /// <param name="runConfiguration">Plugin configuration</param>
        /// <returns></returns>
        public bool Execute(ISandbox sandbox, ITree runConfiguration)
        {
            string absolutePath = string.Empty;
            sandbox.GetLoggingManager().Debug1("plugin-helm","Read variable config.");
            // The cast sits outside any try block, so a config variable that is not an ITree
            // throws out of Execute instead of returning false.
            ITree varConfig = (ITree)sandbox.GetVariable("config");
            sandbox.GetLoggingManager().Debug3("plugin-helm","Variable config " + varConfig.Map);
            // runDir is the base directory for both the chart archive and every values file,
            // joined with a forward slash.
            absolutePath = varConfig.GetElement("runDir");
            
            sandbox.GetLoggingManager().Debug1("plugin-helm","read variable absworkingpath " + absolutePath);
            
            //get tgz
            string tgz = string.Empty;
            try
            {
                tgz = runConfiguration.GetElement("tgz");
            }
            catch (Exception)
            {
                sandbox.GetLoggingManager().Error("plugin-helm","Failed to get tgz from package.kosi");
                return false;
            }

            // An empty tgz value is rejected the same way as a missing key, because without a
            // chart there is nothing to upgrade.
            if (string.IsNullOrEmpty(tgz))
            {
                sandbox.GetLoggingManager().Error("plugin-helm","No chart tgz found.");
                return false;
            }
            
            //get namespace
            string kubenamespace = string.Empty;
            try
            {
                // The namespace from config wins unless it is empty or literally "default", in
                // which case the run configuration's namespace is used if present. For example,
                // config "default" with a run configuration namespace "web" gives "web"; config
                // "default" with no run configuration namespace keeps "default".
                if (varConfig.GetAllKeys().Contains("namespace"))
                {
                    kubenamespace = varConfig.GetElement("namespace");
                }

                if (string.IsNullOrEmpty(kubenamespace) || kubenamespace.Equals("default"))
                {
                    if (runConfiguration.GetAllKeys().Contains("namespace"))
                    {
                        kubenamespace = runConfiguration.GetElement("namespace");
                    }
                }
            }
            catch (Exception)
            {
                sandbox.GetLoggingManager().Error("plugin-helm","Failed to get namespace from package.kosi");
                return false;
            }
            // An empty namespace is not an error; the command is then built without a --namespace
            // option.
            if (string.IsNullOrEmpty(kubenamespace))
            {
                sandbox.GetLoggingManager().Debug1("plugin-helm","Will use default namespace");
            }
            //get deployment Name
            string deploymentName = string.Empty;
            try
            {
                deploymentName = runConfiguration.GetElement("deploymentName");
            }
            catch (Exception)
            {
                sandbox.GetLoggingManager().Error("plugin-helm","Failed to get deploymentName from package.yaml");
                return false;
            }
           
            //get flags
            string flag = string.Empty;
            // A failure here is only logged, and flag keeps whatever was appended before it. Flags
            // ["--wait", "--atomic"] give "--wait --atomic ", each followed by a space.
            try
            {
                if (runConfiguration.GetAllKeys().Contains("flags"))
                {
                    foreach (var p in runConfiguration.GetList("flags"))
                    {
                        flag += p.Value.ToString() + " ";
                    }
                }
            }
            catch (Exception)
            {
                sandbox.GetLoggingManager().Error("plugin-helm","Failed to get flags from package.kosi");
            }
            
            //get values
            string yamlValuesParam = string.Empty;
            try
            {
                if (runConfiguration.GetAllKeys().Contains("values"))
                {
                    // Each entry becomes its own --values option. Values ["a.yaml", "b.yaml"] with
                    // runDir "/r" give "--values " + Quote("/r/a.yaml") + " --values " +
                    // Quote("/r/b.yaml") + " ".
                    foreach (var p in runConfiguration.GetList("values"))
                    {
                        yamlValuesParam += "--values ";
                        yamlValuesParam = yamlValuesParam + HelmLogic.Quote(absolutePath + "/" + p.Value.ToString()) + " ";
                    }
                }
            }
            catch (Exception)
            {
                sandbox.GetLoggingManager().Error("plugin-helm","Failed to get values from package.kosi");
                return false;
            }
            if (string.IsNullOrEmpty(yamlValuesParam))
            {
                sandbox.GetLoggingManager().Debug1("plugin-helm","No values for helm chart found");
            }
            sandbox.GetLoggingManager().Debug1("plugin-helm",$"yaml-params: {tgz} --- {yamlValuesParam} --- {kubenamespace}");
            
            //create upgrade command
            string chartName = HelmLogic.Quote(absolutePath + "/" + tgz);
            string commandString = string.Empty;
            // This test uses IsNullOrWhiteSpace, while the earlier log test used IsNullOrEmpty. A
            // namespace of only spaces therefore skips the log message but still leaves
            // --namespace out.
            if (!string.IsNullOrWhiteSpace(kubenamespace))
            {
                if (!string.IsNullOrEmpty(yamlValuesParam))
                {
                    commandString =
                        $"helm upgrade {HelmLogic.Quote(deploymentName)} --namespace {HelmLogic.Quote(kubenamespace)} {chartName} {flag} {yamlValuesParam}";
                }
                else
                {
                    commandString = $"helm upgrade {HelmLogic.Quote(deploymentName)} --namespace {HelmLogic.Quote(kubenamespace)} {chartName} {flag}";
                }
            }
            else if (!string.IsNullOrEmpty(yamlValuesParam))
            {
                commandString = $"helm upgrade {HelmLogic.Quote(deploymentName)} {chartName} {flag} {yamlValuesParam}";
            }
            else
            {
                commandString = $"helm upgrade {HelmLogic.Quote(deploymentName)} {chartName} {flag}";
            }
            sandbox.GetLoggingManager().Debug1("plugin-helm", "commandString: " + commandString);
            IFile commandParameter = sandbox.NewFio();
            // The cmd plugin receives only this tree, with the whole command line stored under the
            // command key.
            commandParameter.Tree.SetElement("command", commandString);
            //call cmd plugin
            try
            {
                // Any exception from the cmd plugin is logged with its message and reported as
                // false; reaching the end of Execute returns true.
                sandbox.RunPlugin("cmd", commandParameter.Tree);
            }
            catch (Exception e)
            {
                sandbox.GetLoggingManager().Error("plugin-helm","call cmd plugin error: " + e.Message);
                return false;
            }
            return true;
        }
    }
}
