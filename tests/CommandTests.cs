/*
 * Checks the build, lint and run commands through a real batchengine process. Each test uses its
 * own Cli with a fresh HOME and working folder.
 */
using System.Formats.Tar;
using System.IO.Compression;
using Xunit;

namespace Tests
{
    public class CommandTests
    {
        /// <summary>
        /// The two headers differ only in apiversion. Below, v1 gives includes.files as a list of
        /// maps and v2 gives it as a single map.
        /// </summary>
        private const string V1Batch = "apiversion: mivavia/kubeops/batchengine/batch/v1\nname: demo\ndescription: d\nversion: \"1\"\n";
        private const string V2Batch = "apiversion: mivavia/kubeops/batchengine/batch/v2\nname: demo\ndescription: d\nversion: \"1\"\n";

        [Fact]
        public void BuildPacksTheBatchAndItsIncludeFiles()
        {
            var cli = new Cli();
            cli.Write("scripts/a.sh", "echo a");
            cli.Write("batch.yaml", V1Batch + "includes:\n  files:\n    - a: scripts/a.sh\nrun:\n  - print:\n      message: hi\n");
            cli.Run("build");

            using var tar = new TarReader(new GZipStream(System.IO.File.OpenRead(Path.Combine(cli.Dir, "demo.batch")), CompressionMode.Decompress));
            var names = new List<string>();
            for (var entry = tar.GetNextEntry(); entry != null; entry = tar.GetNextEntry()) names.Add(entry.Name);
            // Entries are named by their source path, not by their include key, and batch.yaml is
            // written last. The order is checked exactly.
            Assert.Equal(new[] { "scripts/a.sh", "batch.yaml" }, names);
        }

        [Fact]
        public void LintReportsSchemaErrorsAndMissingIncludeFiles()
        {
            var cli = new Cli();
            // An unknown top-level key such as bogus fails the schema.
            cli.Write("batch.yaml", V1Batch + "bogus: 1\nrun: []\n");
            Assert.Contains("File is not valid", cli.Run("lint"));

            cli.Write("batch.yaml", V1Batch + "includes:\n  files:\n    - a: gone.sh\nrun: []\n");
            // -f names the file to lint. Without it, lint uses the batch.yaml in the working
            // folder.
            Assert.Contains("File: gone.sh is missing.", cli.Run("lint", "-f", "batch.yaml"));

            cli.Write("batch.yaml", V2Batch + "includes:\n  files:\n    a: gone.sh\nrun: []\n");
            Assert.Contains("File: gone.sh is missing.", cli.Run("lint"));
        }

        [Fact]
        public void RunUnpacksAPackageAndRunsItsSteps()
        {
            var cli = new Cli();
            cli.Write("a.txt", "from the package");
            cli.Write("batch.yaml", V2Batch + "includes:\n  files:\n    a: a.txt\nrun:\n  - bash:\n      command: cat a.txt > out.txt\n");
            // build names the package after the batch name, giving demo.batch. run -b unpacks it
            // into a single run-* folder under the workspace, and the bash step writes out.txt
            // there.
            cli.Run("build");
            cli.Run("run", "-b", "demo.batch");

            Assert.Equal("from the package", System.IO.File.ReadAllText(Path.Combine(cli.RunDir, "out.txt")));
        }
    }
}
