/*
 * Turns a parameter tree into a helm install, upgrade or uninstall command line and passes it to
 * the "cmd" plugin through the sandbox. Run stores absworkingpath from the sandbox "config"
 * variable in a field, and install and upgrade build chart and values paths from it, so Run must
 * come before them. Each command method reads its inputs and logs and returns when a read fails.
 * It then rejects inputs with IsSafeArgument and wraps each piece in Quote before joining the
 * command. The namespace comes from config unless that is empty or "default", in which case the
 * parameter's namespace is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Newtonsoft.Json;
using Newtonsoft.Json.Schema;

namespace Helm
{
  /// <summary>
  /// Instance state is only absworkingpath, which each Run call overwrites before dispatching.
  /// </summary>
  internal class HelmLogic
  {
    /// <summary>
    /// Written by Run on every call; install and upgrade prefix the chart tgz and every values file
    /// with it and a "/". Delete does not read it.
    /// </summary>
    private string absworkingpath;
    /// <summary>
    /// Used here only in Run's first debug message; the constructor sets it to "helm".
    /// </summary>
    public string Name
    {
      get;
      set;
    }
    
    public HelmLogic()
    {
      this.Name = "helm";
    }
    
    /// <summary>
    /// Reads the working path from the sandbox "config" variable, then dispatches on the
    /// parameter's "command" element. An unknown command and a failing cmd plugin call throw.
    /// Other failures inside install, upgrade and delete are logged and the method returns.
    /// </summary>
    public void Run(Mivavia.Taskrunner.Plugin.V1.ISandbox sandbox, Mivavia.Fio.ITree parameter)
    {
      sandbox.GetLoggingManager().Debug1("plugin-helm", "Run " + Name, false);

      sandbox.GetLoggingManager().Debug1("plugin-helm", "read config", false);
      // The cast is outside any try, so a config variable that is not an ITree throws
      // InvalidCastException straight to the caller.
      Mivavia.Fio.ITree config = (Mivavia.Fio.ITree)sandbox.GetVariable("config");

      sandbox.GetLoggingManager().Debug1("plugin-helm", "read variable config", false);
      // Stored before the switch so the command methods can read it from the field instead of
      // reading config again.
      absworkingpath= (string)config.GetElement("absworkingpath");

      sandbox.GetLoggingManager().Debug1("plugin-helm", "read variable absworkingpath " + absworkingpath, false);
      // The string match is exact and case-sensitive, so "Install" or a null command falls to the
      // default branch.
      switch((string)parameter.GetElement("command"))
      {
        case "install": 
              sandbox.GetLoggingManager().Debug1("plugin-helm", "Will use install command", false);
              install(sandbox, parameter);
              break;
              
        case "delete":
              sandbox.GetLoggingManager().Debug1("plugin-helm", "Will use delete command" , false);
              delete(sandbox, parameter);
              break;
              
        case "upgrade":
              sandbox.GetLoggingManager().Debug1("plugin-helm", "Will use upgrade command" , false);
              upgrade(sandbox, parameter);
              break;
              
        default:
              sandbox.GetLoggingManager().Debug1("plugin-helm", "wrong command parameter." , false);
              // An unknown or missing command propagates to the caller, as does a failing cmd
              // plugin call. Every other problem only ends in a logged error.
              throw new ArgumentException("wrong command parameter.");
      }
    }
    
    /// <summary>
    /// Returns true for null. Otherwise the value is rejected if it contains any of the listed
    /// shell-significant characters or a line break. Spaces are not in the list; Quote keeps a
    /// value with spaces one helm argument.
    /// </summary>
    private static bool IsSafeArgument(string value)
    {
      // Null passes because callers check emptiness on their own afterwards; install and delete
      // rely on that order.
      return value == null || value.IndexOfAny(new[] { ';', '&', '|', '`', '$', '<', '>', '\n', '\r', '"', '\'' }) < 0;
    }
    
    /// <summary>
    /// Wraps the value in single quotes for the shell, so it reaches helm as one argument; an
    /// embedded quote becomes '\'', e.g. it's becomes 'it'\''s'.
    /// </summary>
    internal static string Quote(string value)
    {
      // A null value gives "''", because concatenating a null string yields nothing between the
      // two quotes.
      return "'" + value?.Replace("'", "'\\''") + "'";
    }
    
    /// <summary>
    /// Reads tgz, namespace, deploymentName and the optional values list, validates them, then
    /// builds one of eight helm install forms. An empty tgz only logs an error and returns without
    /// calling cmd.
    /// </summary>
    private void install(Mivavia.Taskrunner.Plugin.V1.ISandbox sandbox, Mivavia.Fio.ITree parameter)
    {
      string chartTgz = String.Empty;
      try
      {
        chartTgz = (string)parameter.GetElement("tgz");
      }
      catch (Exception e)
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get tgz from package.yaml", false);
        return;
      }
      
      string kubenamespace = String.Empty;
      try
      {
        Mivavia.Fio.ITree config = (Mivavia.Fio.ITree)sandbox.GetVariable("config");
        if (config.GetAllKeys().Contains("namespace"))
        {
          // Config's namespace is read first and takes priority over the parameter's.
          kubenamespace = config.GetElement("namespace");
        }
        // Example: config "prod" and parameter "apps" gives "prod"; config "default" and parameter
        // "apps" gives "apps"; config "default" with no parameter key keeps "default" and passes
        // it explicitly.
        if (String.IsNullOrEmpty(kubenamespace) || kubenamespace.Equals("default"))
        {
          if (parameter.GetAllKeys().Contains("namespace"))
          {
            kubenamespace = (string)parameter.GetElement("namespace");
          }
        }
      }
      catch (Exception e)
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get namespace from package.yaml", false);
        return;
      }
      // Empty here means neither tree supplied a namespace, so the command later omits --namespace
      // entirely.
      if (String.IsNullOrEmpty(kubenamespace))
      {
        sandbox.GetLoggingManager().Debug1("plugin-helm", "Will use default namespace", false);
      }
      
      string deploymentName = String.Empty;
      try
      {
        deploymentName = (string)parameter.GetElement("deploymentName");
      }
      catch (Exception e)
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get deploymentName from package.yaml", false);
        return;
      }
      
      string values = String.Empty;
      string quotedValues = String.Empty;
      try
      {
        // Two strings are built in parallel: values stays unquoted for the debug log and the
        // character check, while quotedValues is the form put into the command.
        IList<string> keys = parameter.GetAllKeys();
        if (keys.Contains("values"))
        {
          IList<object> tree = parameter.GetList("values");
          // Each list item is dynamic and must expose Value; an item without it throws a binder
          // exception, which the catch below turns into a logged return.
          foreach (dynamic item in tree)
          {
            values += " --values ";
            values += absworkingpath + "/";
            values += item.Value.ToString();
            // Example: absworkingpath "/w" with items "a.yaml" and "b.yaml" gives " --values
            // '/w/a.yaml' --values '/w/b.yaml'", with a leading space so it appends directly after
            // the chart.
            quotedValues += " --values " + Quote(absworkingpath + "/" + item.Value.ToString());
          }
        }
      }
      catch (Exception e)
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get values from package.yaml", false);
        return;
      }
      
      if (String.IsNullOrEmpty(values))
      {
        sandbox.GetLoggingManager().Debug1("plugin-helm", "No values for helm chart found", false);
      }
      
      sandbox.GetLoggingManager().Debug1("plugin-helm", "yaml-params: " + chartTgz + " --- " + values + " --- " + kubenamespace, false);
      
      // Checking the unquoted values string also covers each file name and the working path that
      // precedes it inside it.
      if (!IsSafeArgument(absworkingpath) || !IsSafeArgument(chartTgz) || !IsSafeArgument(kubenamespace) || !IsSafeArgument(deploymentName) || !IsSafeArgument(values))
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Invalid characters in parameters.", false);
        return;
      }
      
      // Built before the empty check; when chartTgz is empty this result is never used.
      string tgz = Quote(absworkingpath + "/" + chartTgz);
      
      string commandString = string.Empty;
      if (String.IsNullOrEmpty(chartTgz))
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "No chart tgz found.", false);
      }
      else
      {
        // An empty deploymentName selects --generate-name so helm picks the release name. A
        // namespace adds --create-namespace so a missing namespace does not fail the install.
        if (String.IsNullOrEmpty(deploymentName))
        {
          if (!String.IsNullOrEmpty(kubenamespace))
          {
            if (!String.IsNullOrEmpty(values))
            {
              commandString = "helm install --generate-name --namespace " + Quote(kubenamespace) + " --create-namespace " + tgz + quotedValues;
            }
            else
            {
              commandString = "helm install --generate-name --namespace " + Quote(kubenamespace) + " --create-namespace " + tgz;
            }
          }
          else
          {
            if (!String.IsNullOrEmpty(values))
            {
              commandString = "helm install --generate-name " + tgz + quotedValues;
            }
            else
            {
              commandString = "helm install --generate-name " + tgz;
            }
          }
        }
        else
        {
          if (!String.IsNullOrEmpty(kubenamespace))
          {
            if (!String.IsNullOrEmpty(values))
            {
              // Example: deploymentName "web", namespace "apps", chart "/w/c.tgz", one values file
              // gives "helm install 'web' --namespace 'apps' --create-namespace '/w/c.tgz'
              // --values '/w/v.yaml'".
              commandString = "helm install " + Quote(deploymentName)  + " --namespace " + Quote(kubenamespace) + " --create-namespace " + tgz + quotedValues;
            }
            else
            {
              commandString = "helm install " + Quote(deploymentName)  + " --namespace " + Quote(kubenamespace) + " --create-namespace " + tgz;
            }
          }
          else
          {
            if (!String.IsNullOrEmpty(values))
            {
              commandString = "helm install " + Quote(deploymentName)  + " " + tgz + quotedValues;
            }
            else
            {
              commandString = "helm install " + Quote(deploymentName)  + " " + tgz;
            }
          }
        }
        
        sandbox.GetLoggingManager().Debug1("plugin-helm", "commandString: " + commandString, false);
        
        // A fresh tree holding only "command" is what the cmd plugin receives; nothing else from
        // this plugin's parameter is passed on.
        Mivavia.Fio.IFile cmdparameter = sandbox.NewFio();
        try
        {
          cmdparameter.Tree.SetElement("command", commandString);
        }
        catch (Exception e)
        {
          sandbox.GetLoggingManager().Error("plugin-helm", "failed to set command element", false);
          return;
        }
        
        // Errors from the cmd plugin are logged with their message and rethrown, so the caller
        // sees helm fail.
        try {
          sandbox.RunPlugin("cmd", cmdparameter.Tree);
        }
        catch(Exception e) {
          sandbox.GetLoggingManager().Error("plugin-helm", "call cmd plugin error: " + e.Message , false);
          throw;
        }
      }
    }
    
    
    /// <summary>
    /// Same input reading and checks as install, but an upgrade needs an existing release name, so
    /// there is no --generate-name form and no --create-namespace flag.
    /// </summary>
    private void upgrade(Mivavia.Taskrunner.Plugin.V1.ISandbox sandbox, Mivavia.Fio.ITree parameter)
    {
      string chartTgz = String.Empty;
      try
      {
        chartTgz = (string)parameter.GetElement("tgz");
      }
      catch (Exception e)
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get tgz from package.yaml", false);
        return;
      }
      
      string kubenamespace = String.Empty;
      try
      {
        Mivavia.Fio.ITree config = (Mivavia.Fio.ITree)sandbox.GetVariable("config");
        if (config.GetAllKeys().Contains("namespace"))
        {
          kubenamespace = config.GetElement("namespace");
        }
        if (String.IsNullOrEmpty(kubenamespace) || kubenamespace.Equals("default"))
        {
          if (parameter.GetAllKeys().Contains("namespace"))
          {
            kubenamespace = (string)parameter.GetElement("namespace");
          }
        }
      }
      catch (Exception e)
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get namespace from package.yaml", false);
        return;
      }
      
      string deploymentName = String.Empty;
      try
      {
        deploymentName = (string)parameter.GetElement("deploymentName");
      }
      catch (Exception e)
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get deploymentName from package.yaml", false);
        return;
      }
      
      string values = String.Empty;
      string quotedValues = String.Empty;
      try
      {
        IList<string> keys = parameter.GetAllKeys();
        if (keys.Contains("values"))
        {
          IList<object> tree = parameter.GetList("values");
          foreach (dynamic item in tree)
          {
            values += " --values ";
            values += absworkingpath + "/";
            values += item.Value.ToString();
            quotedValues += " --values " + Quote(absworkingpath + "/" + item.Value.ToString());
          }
        }
      }
      catch (Exception e)
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get values from package.yaml", false);
        return;
      }
      
      if (String.IsNullOrEmpty(values))
      {
        sandbox.GetLoggingManager().Debug1("plugin-helm", "No values for helm chart found", false);
      }
      
      sandbox.GetLoggingManager().Debug1("plugin-helm", "yaml-params: " + chartTgz + " --- " + values + " --- " + kubenamespace, false);
      
      if (!IsSafeArgument(absworkingpath) || !IsSafeArgument(chartTgz) || !IsSafeArgument(kubenamespace) || !IsSafeArgument(deploymentName) || !IsSafeArgument(values))
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Invalid characters in parameters.", false);
        return;
      }
      
      // A missing chart or release name only logs an error; the method returns normally and Run
      // reports no failure.
      if (String.IsNullOrEmpty(chartTgz))
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "No chart tgz found.", false);
      }
      else if (String.IsNullOrEmpty(deploymentName))
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "No deploymentName found.", false);
      }
      else
      {
      
        // Quoted only after both required inputs are known to be present.
        string tgz = Quote(absworkingpath + "/" + chartTgz);
        
        string commandString = string.Empty;
        // IsNullOrWhiteSpace here, unlike install's IsNullOrEmpty, means a namespace of spaces
        // drops the --namespace flag instead of passing it.
        if (!String.IsNullOrWhiteSpace(kubenamespace))
        {
          if (!String.IsNullOrEmpty(values))
          {
            // Example: deploymentName "web", namespace "apps", chart "/w/c.tgz" and no values
            // gives "helm upgrade 'web' --namespace 'apps' '/w/c.tgz'".
            commandString = "helm upgrade " + Quote(deploymentName) + " --namespace " + Quote(kubenamespace)  + " " + tgz + quotedValues;
          }
          else
          {
            commandString = "helm upgrade " + Quote(deploymentName) + " --namespace " + Quote(kubenamespace)  + " " + tgz;
          }
        }
        else
        {
          if (!String.IsNullOrEmpty(values))
          {
            commandString = "helm upgrade " + Quote(deploymentName) + " " + tgz + quotedValues;
          }
          else
          {
            commandString = "helm upgrade " + Quote(deploymentName) + " " + tgz;
          }
        }
        
        sandbox.GetLoggingManager().Debug1("plugin-helm", "commandString: " + commandString, false);
        
        Mivavia.Fio.IFile cmdparameter = sandbox.NewFio();
        // Unlike in install, SetElement is not wrapped here, so a failure while setting the
        // command reaches Run's caller as an exception.
        cmdparameter.Tree.SetElement("command", commandString);
        
        try {
          sandbox.RunPlugin("cmd", cmdparameter.Tree);
        }
        catch(Exception e) {
          sandbox.GetLoggingManager().Error("plugin-helm", "call cmd plugin error: " + e.Message , false);
          throw;
        }
      }
    }
    
    /// <summary>
    /// Uninstalls by release name and namespace only. It still reads tgz, so a failing read of that
    /// element ends the method with a logged error.
    /// </summary>
    private void delete(Mivavia.Taskrunner.Plugin.V1.ISandbox sandbox, Mivavia.Fio.ITree parameter)
    {
      string chartTgz = String.Empty;
      try
      {
        chartTgz = (string)parameter.GetElement("tgz");
      }
      catch (Exception e)
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get tgz from package.yaml", false);
        return;
      }
      
      string kubenamespace = String.Empty;
      try
      {
        Mivavia.Fio.ITree config = (Mivavia.Fio.ITree)sandbox.GetVariable("config");
        if (config.GetAllKeys().Contains("namespace"))
        {
          kubenamespace = config.GetElement("namespace");
        }
        if (String.IsNullOrEmpty(kubenamespace) || kubenamespace.Equals("default"))
        {
          if (parameter.GetAllKeys().Contains("namespace"))
          {
            kubenamespace = (string)parameter.GetElement("namespace");
          }
        }
      }
      catch (Exception e)
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get namespace from package.yaml", false);
        return;
      }
      
      string deploymentName = String.Empty;
      try
      {
        deploymentName = (string)parameter.GetElement("deploymentName");
      }
      catch (Exception e)
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get deploymentName from package.yaml", false);
        return;
      }
      
      // The message only records that no namespace was found; the release is then uninstalled
      // without a --namespace flag.
      if (String.IsNullOrEmpty(kubenamespace))
      {
        sandbox.GetLoggingManager().Debug1("plugin-helm", "Will use default namespace", false);
      }
      
      // Only these two inputs go into the uninstall command, so the working path and chart are not
      // checked here.
      if (!IsSafeArgument(kubenamespace) || !IsSafeArgument(deploymentName))
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Invalid characters in parameters.", false);
        return;
      }
      
      // An empty name logs the same message as a failed read and returns without calling cmd.
      if (String.IsNullOrEmpty(deploymentName))
      {
        sandbox.GetLoggingManager().Error("plugin-helm", "Failed to get deploymentName from package.yaml", false);
      }
      else
      {
        string commandString = string.Empty;
        if (!String.IsNullOrWhiteSpace(kubenamespace))
        {
          // Example: "web" in namespace "apps" gives "helm uninstall 'web' --namespace 'apps' "
          // with a trailing space, which the shell ignores.
          commandString = "helm uninstall " + Quote(deploymentName) + " --namespace " + Quote(kubenamespace) + " ";
        }
        else
        {
          commandString = "helm uninstall " + Quote(deploymentName);
        }
        
        sandbox.GetLoggingManager().Debug1("plugin-helm", "commandString: " + commandString, false);
        
        Mivavia.Fio.IFile cmdparameter = sandbox.NewFio();
        // As in upgrade, this SetElement call is outside any try, so its failure propagates to
        // Run's caller.
        cmdparameter.Tree.SetElement("command", commandString);
        try {
          // Errors from cmd are logged and rethrown, matching install and upgrade, so a failed
          // uninstall reaches Run's caller.
          sandbox.RunPlugin("cmd", cmdparameter.Tree);
        }
        catch(Exception e) {
          sandbox.GetLoggingManager().Error("plugin-helm", "call cmd plugin error: " + e.Message , false);
          throw;
        }
      }
    }
  }
}
