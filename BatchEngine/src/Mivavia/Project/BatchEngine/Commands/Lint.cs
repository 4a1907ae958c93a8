/*
 * Defines the "lint" subcommand. It opens the given YAML file and passes it to Action.Lint, using
 * the same plugin path and workspace setup as build.
 */
using System.CommandLine;
using System.CommandLine.Invocation;
using System.IO;
using File = System.IO.File;
using Mivavia.Fio;
using Mivavia.Workspace;

namespace Mivavia.Project.BatchEngine.Commands
{

	public class Lint : ICommand
    {
        public Command Command { get; set; }
        public Lint(BatchEngine batchEngine)
        {
            var cmd = new Command("lint", "")
            {
                new Option<string>(
                    new []{"-f", "--file"},
                    getDefaultValue: () => "batch.yaml",
                    description: "YAML file")
                {
                    // This name must match the handler's file parameter for CommandHandler.Create
                    // to bind the value.
                    Name="file",
                    AllowMultipleArgumentsPerToken=true,
                    IsRequired=false
                }
            };
            Command = cmd;
            // No try/catch wraps this handler, so an unreadable file or a lint exception
            // propagates to the command-line pipeline instead of being logged.
            Command.Handler = CommandHandler.Create<string>((file) =>
            {
                var batchfile = File.OpenRead(file);

                var builder = new Action(batchEngine.config.PluginPath, new Manager(batchEngine.config.WorkspacePath), new Tree());
                builder.Lint(batchfile);
            });

        }
    }
}
