/*
 * Runs a shell command taken from a task parameter tree, optionally through sudo, and logs its
 * output through the sandbox's logging manager. Run logs the parameters with sudoPassword masked,
 * validates them with Lint against a JSON schema, reads the command and sudo settings, and hands
 * the final command line to RunCommand. RunCommand wraps the command for cmd or sh depending on
 * the OS, splits it into program and arguments, starts the process and collects its output. Run
 * stores the sandbox and sudo password in fields that RunCommand reads, so RunCommand relies on
 * Run having set tmpSandbox first.
 */
namespace PluginSh;

using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;

#pragma warning disable CA1822, IDE0060
public class V1 : IPlugin {
    /// <summary>
    /// Channel for the messages Run and Lint write; RunCommand and the output lines in Run use
    /// their own channel names.
    /// </summary>
    private readonly string _channel="default";
    private ISandbox tmpSandbox;
    /// <summary>
    /// Set only when sudo is requested; RunCommand hands it to the child process as SUDO_PASSWORD,
    /// which the echo prefix built in Run reads.
    /// </summary>
    private string sudoPasswordForProcess;
    public string GetName() {
        return typeof(V1).Assembly.GetName().Name;

    }

    public string GetVersion() {
        return typeof(V1).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
    }



    public void Lint(ISandbox sandbox, ITree parameter) {
        // Only command, sudo and sudoPassword are allowed; command is required, and sudo may be a
        // string or a boolean.
        JSchema schema = JSchema.Parse(@"{
                'type': 'object',
                'properties': {
                    'command': {
                        'type': 'string'
                    },
                    'sudo': {
                        'oneOf':[
                           {'type': 'string'},
                           {'type': 'boolean'}
                        ]
                    },
                    'sudoPassword': {
                        'type': 'string'
                    }
                },
                'additionalProperties': false,
                'required': [
                    'command',
                ]
            }"
        );
        JToken json = parameter.Map;
        bool valid = json.IsValid(schema, out IList<string> messages);
        if (!valid) {
            foreach (string s in messages) {
                sandbox.GetLoggingManager().Error(_channel, s, false);
            }

            throw new Exception("Validation for Plugin sh failed");
        }
    }
    public void Run(ISandbox sandbox, ITree parameter) {
        object loggedParameter = parameter.Map;
        // Masking a deep clone keeps sudoPassword out of the debug line below while the parameter
        // used later keeps its value.
        if (parameter.Map is JObject mapObject && mapObject["sudoPassword"] != null) {
            JObject maskedParameter = (JObject)mapObject.DeepClone();
            maskedParameter["sudoPassword"] = "***";
            loggedParameter = maskedParameter;
        }
        sandbox.GetLoggingManager().Debug1(_channel, $"run plugin {GetName()}, version {GetVersion()} with parameter: \n{loggedParameter}", false);
        tmpSandbox=sandbox;
        Lint(sandbox, parameter);
        bool sudo=false;
        string sudoPassword="";
        // Any exception here is swallowed; if reading sudo succeeds but sudoPassword throws, sudo
        // stays set with an empty password.
        try {
            sudo = parameter.GetElement("sudo");
            sudoPassword = parameter.GetElement("sudoPassword");
        }
        catch (Exception) {}
        
        string command = (string)parameter.GetElement("command");
        if(sudo) {
            sandbox.GetLoggingManager().Info(_channel, "Executing with sudo privilegs", false);
            sudoPasswordForProcess = sudoPassword;
            // Example: ls becomes echo $SUDO_PASSWORD | sudo -S ls; sudo -S reads the password
            // from standard input, and the shell that RunCommand wraps the command in expands the
            // variable.
            command = "echo $SUDO_PASSWORD | sudo -S " + command;
        }

        // When standard output was empty, stdout holds standard error, so the error log shows the
        // process's error text.
        if (!RunCommand(command, Directory.GetCurrentDirectory(), out string stdout)) {
            sandbox.GetLoggingManager().Error("plugin-bash", stdout, false);
            throw new Exception("Bash command can not be executed.");
        }
        sandbox.GetLoggingManager().Info( "plugin-bash", stdout, false);
    }

    /// <summary>
    /// Returns true only for exit code 0; with wait false the process is not awaited, returnCode
    /// stays 0 and the result is true.
    /// </summary>
    public bool RunCommand(string command, string workingDirectory, out string stdout, bool useShell = true, bool wait = true) {
        bool success = false;
        StringBuilder stdoutStringBuilder = new StringBuilder();
        StringBuilder stdoutErrorStringBuilder = new StringBuilder();
        stdout=string.Empty;
        
        if (useShell) {
            // if os windows
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                command = "cmd /c " + command;
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) {
                // Both quote kinds together are refused with false, because the command gets
                // wrapped in double quotes for sh -c below.
                if (command.Contains('"') && command.Contains('\'')) {
                    tmpSandbox.GetLoggingManager().Error("RunCommand", "Command contains quotes and double quotes! can not mix within shell!", false);
                    return success;
                }
                if (command.Contains('"')) {
                    // Example: echo "hi" becomes sh -c "echo \"hi\"", which the Arguments
                    // string below gives to sh as one argument.
                    command = "sh -c \"" + command.Replace("\"", "\\\"") + "\"";
                } else {
                    command = "sh -c \"" + command + "\"";
                }
            }
        }


        string args = string.Empty;
        // Example: sh -c "echo hi" gives FileName sh and Arguments " -c "echo hi"", keeping the
        // leading space.
        if (command.Contains(' ')) {
            int indexOfFirstSpace = command.IndexOf(' ');
            args = command.Substring(indexOfFirstSpace);
            command = command.Substring(0, indexOfFirstSpace);
        }

        tmpSandbox.GetLoggingManager().Debug2("RunCommand", "Command: " + command, false);
        tmpSandbox.GetLoggingManager().Debug2("RunCommand", "Args: " + args, false);
        ProcessStartInfo startInfo = new ProcessStartInfo();
        // Output redirection and the Environment entry below only take effect with UseShellExecute
        // set to false.
        startInfo.UseShellExecute = false;
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = true;
        startInfo.WorkingDirectory = workingDirectory;
        startInfo.FileName = command;
        startInfo.Arguments = args;
        if (sudoPasswordForProcess != null) {
            startInfo.Environment["SUDO_PASSWORD"] = sudoPasswordForProcess;
        }
        
        // start process
        using (Process process = new Process() { StartInfo = startInfo }) {
            int returnCode = 0;
            process.OutputDataReceived += (sender, data) => {
                if (data.Data != null) {
                    tmpSandbox.GetLoggingManager().Debug2("RunCommand", data.Data, false);
                    stdoutStringBuilder.Append(data.Data);
                    stdoutStringBuilder.Append("\n");
                }
            };
            process.ErrorDataReceived += (sender, data) => {
                if (data.Data != null) {
                    tmpSandbox.GetLoggingManager().Debug2("RunCommand", data.Data, false);
                    stdoutErrorStringBuilder.Append(data.Data);
                    stdoutErrorStringBuilder.Append("\n");
                }
            };
            process.Start();
            if (wait) {
                // Reading starts after Start and before WaitForExit, so the handlers fill the
                // builders while the process runs.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
                returnCode = process.ExitCode;
            }
            if (returnCode == 0) {
                success = true;
                tmpSandbox.GetLoggingManager().Debug2("RunCommand", $"Result: {success}, Returncode: {returnCode})", false);
            } else {
                tmpSandbox.GetLoggingManager().Debug2("RunCommand", $"Result: {success}, Returncode: {returnCode})", false);
            }
        }
        stdout = stdoutStringBuilder.ToString();
        // Standard error is returned only when standard output produced nothing.
        if (string.IsNullOrEmpty(stdout)) {
            stdout = stdoutErrorStringBuilder.ToString();
        }
        tmpSandbox.GetLoggingManager().Debug2("RunCommand", "stdout:" + stdout, false);

        return success;
    }
}
