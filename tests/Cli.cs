/*
 * Write puts files into Dir, and Run starts batchengine.dll through dotnet with Dir as its working
 * folder. Read and RunDir let a test inspect what the run left behind. Plugins come from the
 * solution's plugins folder, and unpacked runs land in Home/workspace.
 */
using System.Diagnostics;

namespace Tests
{
    /// <summary>
    /// Starts the built batchengine as its own process, with HOME set to a new temporary folder
    /// that holds its config.yaml.
    /// </summary>
    public class Cli
    {
        /// <summary>
        /// Found once per test process by walking up from the build output to the folder that holds
        /// batchengine.sln.
        /// </summary>
        public static readonly string Root = FindRoot();
        public string Home { get; } = Directory.CreateTempSubdirectory("home").FullName;
        public string Workspace => Path.Combine(Home, "workspace");
        public string Dir { get; } = Directory.CreateTempSubdirectory("batch").FullName;
        public string Shell { get; }

        public Cli(string shell = "/bin/bash")
        {
            Directory.CreateDirectory(Path.Combine(Home, ".batchengine"));
            // The config points pluginpath at Root/plugins and workspacepath at Workspace.
            System.IO.File.WriteAllText(Path.Combine(Home, ".batchengine", "config.yaml"),
                $"apiversion: mivavia/batchengine/config/v1\nspec:\n  pluginpath: {Path.Combine(Root, "plugins")}\n" +
                $"  workspacepath: {Workspace}\n  logging: info\n");
            Shell = shell;
        }

        public string Write(string name, string text)
        {
            var path = Path.Combine(Dir, name);
            // Makes any parent folders, so names like "scripts/a.sh" work.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        public string Read(string name) => System.IO.File.ReadAllText(Path.Combine(Dir, name));

        /// <summary>
        /// The one folder a packaged run was unpacked into.
        /// </summary>
        public string RunDir => Directory.GetDirectories(Workspace, "run-*").Single();

        public string Run(params string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "batchengine.dll"));
            foreach (var arg in args) info.ArgumentList.Add(arg);
            info.Environment["HOME"] = Home;
            // A null shell removes SHELL from the child's environment, and the cmd plugin tests
            // rely on that.
            if (Shell == null) info.Environment.Remove("SHELL"); else info.Environment["SHELL"] = Shell;
            // Root/stubs goes first on PATH, so its commands are found before same-named ones
            // elsewhere.
            info.Environment["PATH"] = Path.Combine(Root, "stubs") + ":" + info.Environment["PATH"];
            using var process = Process.Start(info);
            // Stderr is read asynchronously while stdout is read to the end, so neither pipe can
            // fill up and block the child.
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // The result is all of stdout followed by all of stderr, not interleaved.
            return output + error.Result;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!System.IO.File.Exists(Path.Combine(dir.FullName, "batchengine.sln"))) dir = dir.Parent;
            return dir.FullName;
        }
    }
}
