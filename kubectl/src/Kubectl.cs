using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;
using System;
using System.Collections.Generic;
using System.Linq;

namespace kubectl;

using System.Diagnostics;

public class Kubectl
{
    readonly private string _channel = new V1().GetName();
    private readonly bool _stacktrace = false;

    public void Execute(ISandbox sandbox, ITree parameter)
    {

        var logger = sandbox.GetLoggingManager();
        var operation = "";
        var resource = "";
        var resourceName = "";
        String flags = "";
        String verb = "";
        String outputVar = "";
        String outputFile = "";
        bool sudo = false;
        string sudoPassword = "";
        string output = "";
        IList<string> keys = parameter.GetAllKeys();

        //If the optional sudo flag is present and is true, so set variable sudo    
        try
        {
            // Any key containing "sudo" matches, so a lone "sudoPassword" key also enters here; a
            // failed read only logs a warning and leaves sudo off.
            if (keys.FirstOrDefault(s => s.Contains("sudo")) != null)
            {
                sudo = parameter.GetElement("sudo");
                sudoPassword = parameter.GetElement("sudoPassword");
            }
        }
        catch (Exception)
        {
            logger.Warning(_channel, "Unable to read value of key 'sudo' or sudoPassword. Proceding without sudo privileges.",
                _stacktrace);

        }

        //The field "operation" is required. If not present, throw an exception.  
        try
        {
            operation = parameter.GetElement("operation");
        }
        catch
        {
            throw new ArgumentException("key 'operation' not found");
        }

        // The field "resource" is required. If not present, throw an exception.
        try
        {
            resource = parameter.GetElement("resource");
        }
        catch
        {
            throw new ArgumentException("key 'resource' not found");
        }

        // Optional fields stay empty when absent, which leaves extra spaces in the joined command;
        // SplitArguments drops them.
        if (keys.Contains("resourceName"))
            resourceName = parameter.GetElement("resourceName");

        if (keys.Contains("flags"))
            flags = parameter.GetElement("flags");

        if (keys.Contains("verb"))
            verb = parameter.GetElement("verb");

        if (keys.Contains("outputVar"))
            outputVar = parameter.GetElement("outputVar");

        if (keys.Contains("outputFile"))
            outputFile = parameter.GetElement("outputFile");

        //Build the command
        string execute = string.Join(" ", new string[] { "kubectl", operation, verb, resource, resourceName, flags });

        //Execute the kubectl command, and return the output of the console in the stadard output.
        try
        {
            // A non-zero exit code throws, so a failing kubectl fails the step.
            output = RunProcess(sandbox, execute, sudo, sudoPassword);
        }
        catch (Exception ex)
        {
            sandbox.GetLoggingManager().Error(_channel, "Error " + ex.Message, _stacktrace);
            throw;
        }

        //Save the output of the command to a variable, if it was requested.
        if (outputVar != string.Empty)
        {
            // The variable holds a tree with one element named like the variable itself, holding
            // the output.
            var variableDatatree = sandbox.NewFio().Tree;
            variableDatatree.SetElement(outputVar, output);
            sandbox.SetVariable(outputVar, variableDatatree);
        }


        //Save the output of the command to a file, if it was requested.
        if (!String.IsNullOrEmpty(outputFile))
        {
            try
            {

                // WriteAllText replaces any existing file at that path.
                System.IO.File.WriteAllText(outputFile, output);
                sandbox.GetLoggingManager().Info(_channel, "Command output saved to file: " + outputFile, _stacktrace);
            }
            catch (Exception ex)
            {
                sandbox.GetLoggingManager().Error(_channel, "Error could not save output to file " + outputFile + ": " + ex.Message, _stacktrace);
                throw;
            }

        }
    }

    private string RunProcess(ISandbox sandbox, string execute, bool sudo, string sudoPassword)
    {
        // Get the command name to be used in the log messages.
        String cmdName = execute.Split()[1];

        List<string> arguments = SplitArguments(execute);

        using Process process = new Process();


        if (sudo)
        {
            sandbox.GetLoggingManager().Info(_channel, "Executing with sudo privilegs", _stacktrace);
            // sudo -S reads the password from standard input, so input must be redirected before
            // Start and the password written right after it.
            process.StartInfo.FileName = "sudo";
            process.StartInfo.ArgumentList.Add("-S");
            foreach (string argument in arguments)
                process.StartInfo.ArgumentList.Add(argument);
            process.StartInfo.RedirectStandardInput = true;
        }

        else
        {
            sandbox.GetLoggingManager().Info(_channel, "Executing with non sudo privilegs", _stacktrace);
            // Without sudo the first word, always "kubectl", is the program to start.
            process.StartInfo.FileName = arguments[0];
            foreach (string argument in arguments.Skip(1))
                process.StartInfo.ArgumentList.Add(argument);
        }

        sandbox.GetLoggingManager().Debug1(_channel, "================== Start of kubectl " + cmdName + " ==================", _stacktrace);
        string output = "";

        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        // Each line keeps its line break, so the output is saved as printed; the null Data at
        // end of stream appends nothing.
        process.OutputDataReceived += new DataReceivedEventHandler((s, e) =>
        {
            if (e.Data != null) output += e.Data + "\n";
            Console.WriteLine(e.Data);
            return;
        });

        process.Start();
        if (sudo)
        {
            // Closing input after the password keeps sudo from waiting for more input.
            process.StandardInput.WriteLine(sudoPassword);
            process.StandardInput.Close();
        }
        process.BeginOutputReadLine();
        // WaitForExit with no timeout blocks until kubectl ends; with redirected output it also
        // waits for the output events to drain.
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new Exception("kubectl " + cmdName + " exited with code " + process.ExitCode);

        sandbox.GetLoggingManager().Debug1(_channel, "================== End of kubectl " + cmdName + " ==================", _stacktrace);
        return output;
    }

    // Splits a command line into words, honouring single quotes, double quotes and backslashes.
    private static List<string> SplitArguments(string command)
    {
        var args = new List<string>();
        var current = new System.Text.StringBuilder();
        bool inWord = false;
        char quote = '\0';
        // Inside double quotes a backslash escapes only a double quote or another backslash;
        // inside single quotes every character is literal. An unclosed quote runs to the end of
        // the string.
        for (int i = 0; i < command.Length; i++)
        {
            char c = command[i];
            if (quote != '\0')
            {
                if (c == quote)
                    quote = '\0';
                else if (c == '\\' && quote == '"' && i + 1 < command.Length && (command[i + 1] == '"' || command[i + 1] == '\\'))
                    current.Append(command[++i]);
                else
                    current.Append(c);
            }
            else if (c == '\'' || c == '"')
            {
                quote = c;
                // Setting inWord here lets an empty pair of quotes produce an empty argument.
                inWord = true;
            }
            else if (c == '\\' && i + 1 < command.Length)
            {
                current.Append(command[++i]);
                inWord = true;
            }
            else if (char.IsWhiteSpace(c))
            {
                if (inWord)
                {
                    args.Add(current.ToString());
                    current.Clear();
                    inWord = false;
                }
            }
            else
            {
                current.Append(c);
                inWord = true;
            }
        }
        if (inWord)
            args.Add(current.ToString());
        return args;
    }

}
