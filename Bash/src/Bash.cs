/*
 * Runs a command string from the task parameters through /bin/bash -c, logs its standard output
 * and error, and throws when the exit code is nonzero. With sudo set, the command is prefixed with
 * "sudo -S" and the password is written to its standard input. Info allows only Linux and returns
 * V1 for API version 1. V1.Run calls Lint, which does nothing, then hands the work to a new
 * BashLogic.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;
namespace Bash;

class BashLogic {
    public string Name { get; set;}
    public BashLogic() {
        this.Name = "bash";
    }

    public void Run(ISandbox sandbox, ITree parameter) {

        Boolean sudo = false;
        string sudoPassword = "";

        // Both lookups share one try. If reading "sudo" throws, the password is not read either.
        // If only the password lookup fails, sudo keeps its value and the password stays empty.
        try
        {
            sudo = parameter.GetElement("sudo");
            sudoPassword = parameter.GetElement("sudoPassword");
        }
        catch (Exception)
        {
                                    
        }
        
        System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo {
                    FileName = "/bin/bash",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                };
        var loggingManager = sandbox.GetLoggingManager();
        // With -c, bash runs the next argument as a script, so the whole command goes in as one
        // ArgumentList entry.
        startInfo.ArgumentList.Add("-c");



        string command = (string)parameter.GetElement("command");
        loggingManager.Debug3("info","command : "+ command, false);
        if (sudo) {
            sandbox.GetLoggingManager().Info("plugin-bash", "Executing with sudo privilegs", false);
            startInfo.RedirectStandardInput = true;
            // For example, a command of "ls /root" becomes the bash script "sudo -S ls /root". The
            // -S flag makes sudo read its password from standard input.
            startInfo.ArgumentList.Add("sudo -S "+command);
        }
        else
        {
            sandbox.GetLoggingManager().Info("plugin-bash", "Executing with non sudo privilegs", false);
            startInfo.ArgumentList.Add(command);
        }

        using (System.Diagnostics.Process process = new System.Diagnostics.Process()) {
            process.StartInfo = startInfo;
            process.Start();
            if (sudo) {
                // Closing input right after the password gives sudo and the command end-of-file
                // instead of a wait for more input.
                process.StandardInput.WriteLine(sudoPassword);
                process.StandardInput.Close();
            }
            // Stderr is read asynchronously while stdout is read to its end, so neither pipe can
            // fill up and block the child process.
            var stdErrorTask = process.StandardError.ReadToEndAsync();

            // Capture the standard output
            string stdOutput = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            
            sandbox.GetLoggingManager().Info("RunCommand", stdOutput, false);

            // Capture the standard error (if any)
            string stdError = stdErrorTask.Result;
            if (!string.IsNullOrEmpty(stdError)) {
                sandbox.GetLoggingManager().Info("RunCommand", stdError, false);
            }
            // Both streams have already been logged before a failing exit code is turned into an
            // exception.
            if (process.ExitCode != 0) {
                throw new Exception("bash command exited with code " + process.ExitCode);
            }
        }

        return;
    }
}

public class Info : IPluginInfo
{
    public object GetInstance(int version)
    {
        if (!OperatingSystem.IsLinux())
        {
            throw new Exception("OS not Support yet. Please make sure you are using a Linux operating system.");
        }

        if (version == 1)
            return new V1();

        throw new Exception("Plugin Print APIVersion not supported: " + version);
    }

    public IList<int> GetVersionInfo(IList<int> versionList)
    {
        // Appends 1 to the caller's list and returns that same list, not a copy.
        versionList.Add(1);
        return versionList;
    }
}

public class V1 : IPlugin {
    public string GetName() {
        return "bash";
    }

    public string GetVersion() {
        return typeof(V1).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
    }

    public void Lint(ISandbox sandbox, ITree parameter) {
    }
    /// <summary>
    /// Any exception from the run is written to the console and rethrown, so the host sees the
    /// step fail.
    /// </summary>
    public void Run(ISandbox sandbox, ITree parameter) {
        this.Lint(sandbox, parameter);
        try
        {
            var bashLogic = new BashLogic();
            bashLogic.Run(sandbox, parameter);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }
}
