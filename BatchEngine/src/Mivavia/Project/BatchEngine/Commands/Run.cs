/*
 * Defines the "run" subcommand. The handler opens the main batch file plus any extra files given
 * with -f, and hands them with the current working directory to Action.Run. It then closes the
 * extra streams, and errors are logged by message only.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.CommandLine.Invocation;
using System.IO;
using File = System.IO.File;
using Mivavia.Fio;
using Mivavia.Workspace;

namespace Mivavia.Project.BatchEngine.Commands
{
     public class Run :ICommand
    {
        public Command Command { get; set; }
        public Run(BatchEngine batchEngine)
        {
            var cmd = new Command("run", "")
            {
                new Option<string>(
                    new []{"-b", "--file"},
                    getDefaultValue: () => "batch.yaml",
                    description: "YAML file")
                {
                    Name="batch",
                    AllowMultipleArgumentsPerToken=true,
                    IsRequired=false
                },
                new Option<string[]>(
                    new []{"-f"},
                    description: "YAML File")
                {
                    // AllowMultipleArgumentsPerToken lets one flag take several paths, so "-f
                    // a.yaml b.yaml" yields files = ["a.yaml", "b.yaml"]. The name "files" binds
                    // the value to the handler parameter.
                    Name="files",
                    AllowMultipleArgumentsPerToken=true,
                    IsRequired=false
                }
            };
            Command = cmd;
            Command.Handler = CommandHandler.Create<string, string[]>((batch, files) =>
            {
                try
                {
                    batchEngine.Log.Info("default", String.Join(" ", new string[] { "Start BatchEngine Run." }));
                    // The using declaration disposes the batch stream when the try block exits,
                    // whether Run succeeds or throws.
                    using var batchfile = File.OpenRead(batch);
                    batchEngine.Log.Debug1("default", String.Join(" ", new string[] { "Read batchfile ", batchfile.Name }));
                    var builder = new Action(batchEngine.config.PluginPath, new Manager(batchEngine.config.WorkspacePath), new Tree());

                    var list=new List<FileStream>();

                    // files is null when -f is not given, so the list stays empty and Run receives
                    // zero extra streams.
                    if (files!=null && files.Length != 0)
                    {
                        foreach (var path in files)
                        {
                            list.Add(File.OpenRead(path));
                        }
                    }
                  
                    batchEngine.Log.Debug1("default", String.Join(" ", new string[] { "Run files list with count:", list.Count.ToString() }));
                    batchEngine.Log.Info("default", String.Join(" ", new string[] { "Start BatchEngine Process." }));
                    
                    // Run gets the process's current working directory, not the directory of the
                    // batch file.
                    builder.Run(batchfile,list, Directory.GetCurrentDirectory());
                    // The extra streams are opened here and closed only after Run returns.
                    foreach (var stream in list) stream.Dispose();
                }
                catch (Exception error)
                {
                    batchEngine.Log.Error("default", String.Join(" ", new string[] { "Error: ", error.Message }));
                }
            });

        }
    }
}
