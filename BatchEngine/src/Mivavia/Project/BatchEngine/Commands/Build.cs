/*
 * Defines the "build" subcommand. Its handler opens the batch YAML file and creates an Action
 * wired to the configured plugin path and a workspace Manager. It then calls Build on that Action
 * and logs progress and any failure.
 */
using System;
using System.CommandLine;
using System.CommandLine.Invocation;
using System.IO;
using File = System.IO.File;
using Mivavia.Fio;
using Mivavia.Workspace;

namespace Mivavia.Project.BatchEngine.Commands
{

    public class Build: ICommand
    {
        public Command Command { get; set; }
        public Build(BatchEngine batchEngine)
        {
            var cmd = new Command("build", "")
            {
                new Option<string>(
                    new []{"-b", "--file"},
                    getDefaultValue: () => "batch.yaml",
                    description: "YAML file")
                {
                    // The name "batch" lets CommandHandler.Create bind this option's value to the
                    // handler's batch parameter. With no flag given, the value is "batch.yaml",
                    // resolved against the current directory.
                    Name="batch",
                    AllowMultipleArgumentsPerToken=true,
                    IsRequired=false
                }
            };
            Command = cmd;
            Command.Handler = CommandHandler.Create<string>((batch) =>
            {
                try
                {
                    batchEngine.Log.Info("default", String.Join(" ", new string[] { "Start BatchEngine Build." }));
                    var batchfile = File.OpenRead(batch);
                    batchEngine.Log.Debug1("default", String.Join(" ", new string[] { "Read batchfile ", batchfile.Name }));
                    var builder = new Action(batchEngine.config.PluginPath, new Manager(batchEngine.config.WorkspacePath), new Tree());
                    batchEngine.Log.Info("default", String.Join(" ", new string[] { "Start BatchEngine Build Process." }));
                    builder.Build(batchfile);
                }
                catch (Exception error)
                {
                    // Only the exception message is logged, and the handler completes without
                    // rethrowing.
                    batchEngine.Log.Error("default", String.Join(" ", new string[] { "Error: ", error.Message }));
                }
            });

        }
    }
}
