using Xunit;

namespace Tests
{
    /// <summary>
    /// Each plugin as a step of a batch run, loaded by batchengine from the plugin folder.
    /// </summary>
    public class PluginTests
    {
        private static string Batch(string steps, string apiversion = "v2") =>
            $"apiversion: mivavia/kubeops/batchengine/batch/{apiversion}\nname: p\ndescription: d\nversion: \"1\"\n{steps}";

        private static string Run(Cli cli, string steps)
        {
            cli.Write("batch.yaml", Batch("run:\n" + steps));
            return cli.Run("run");
        }

        [Fact]
        public void PrintLogsTheMessageThenEachListEntry()
        {
            var output = Run(new Cli(), "  - print: {message: hello, list: [{message: one}, {message: two}]}\n");
            Assert.Contains("hello\none\ntwo\n", output);
        }

        [Fact]
        public void TasklistRunsEachTaskInOrder()
        {
            var output = Run(new Cli(), "  - tasklist:\n      tasks:\n        - print: {message: first}\n        - print: {message: second}\n");
            Assert.Contains("first\nsecond\n", output);
        }

        [Fact]
        public void CmdHandsTheCommandToTheShellPluginOfShell()
        {
            var cli = new Cli("/bin/sh");
            Run(cli, "  - cmd: {command: 'echo $0 > shell.txt'}\n");
            Assert.Equal("sh", cli.Read("shell.txt").Trim());
            Assert.Contains("SHELL is not set", Run(new Cli(null), "  - cmd: {command: 'echo hi'}\n"));
        }

        [Fact]
        public void BashLogsTheCommandOutput()
        {
            Assert.Contains("bash 3", Run(new Cli(), "  - bash: {command: 'echo bash $((1+2))'}\n"));
        }

        [Fact]
        public void ShRunsACommandWithDoubleQuotesInTheWorkingFolder()
        {
            var cli = new Cli();
            var output = Run(cli, "  - sh: {command: 'echo \"hi from sh\" && pwd'}\n");
            Assert.Contains("hi from sh\n" + cli.Dir, output);
        }

        [Fact]
        public void ChmodSetsTheModeOfAFileAndOfAFolderRecursively()
        {
            var cli = new Cli();
            var file = cli.Write("f.txt", "");
            var inner = cli.Write("d/x.txt", "");
            Run(cli, "  - chmod: {path: f.txt, state: file, mode: '600'}\n  - chmod: {path: d, state: directory, mode: '700'}\n");
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, System.IO.File.GetUnixFileMode(file));
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute, System.IO.File.GetUnixFileMode(inner));
        }

        [Fact]
        public void EditFileAddsOverwritesAndDeletesYamlKeysAndTextLines()
        {
            var cli = new Cli();
            cli.Write("c.yaml", "a:\n  b: 1\n  c: keep\nlist:\n- x\n- y\n");
            cli.Write("n.txt", "l1\nl2\nl3\n");
            Run(cli, string.Concat(
                "  - editFile: {operation: add, fileType: yaml, filePath: c.yaml, key: a.new, value: added}\n",
                "  - editFile: {operation: overwrite, fileType: yaml, filePath: c.yaml, key: a.b, value: two}\n",
                "  - editFile: {operation: delete, fileType: yaml, filePath: c.yaml, key: a.c}\n",
                "  - editFile: {operation: delete, fileType: yaml, filePath: c.yaml, key: 'list.[0]'}\n",
                "  - editFile: {operation: add, fileType: text, filePath: n.txt, line: '1', value: first}\n",
                "  - editFile: {operation: overwrite, fileType: text, filePath: n.txt, line: '3', value: L2}\n",
                "  - editFile: {operation: delete, fileType: text, filePath: n.txt, line: '4'}\n"));
            Assert.Equal("a:\n  b: two\n  new: added\nlist:\n- y\n", cli.Read("c.yaml"));
            Assert.Equal("first\nl1\nL2\n", cli.Read("n.txt"));
        }

        [Fact]
        public void KubectlSavesTheOutputWithItsLineBreaks()
        {
            var cli = new Cli();
            Run(cli, "  - kubectl: {operation: create, resource: configmap, resourceName: demo, " +
                "flags: '--from-literal=a=b --dry-run=client -o yaml', outputFile: cm.yaml, outputVar: cm}\n");
            Assert.Contains("data:\n  a: b\nkind: ConfigMap\n", cli.Read("cm.yaml"));
        }

        [Fact]
        public void HelmBuildsInstallUpgradeAndUninstallCommands()
        {
            var cli = new Cli();
            var output = Run(cli, string.Concat(
                "  - helm: {command: install, tgz: c.tgz, namespace: ns, values: [v.yaml], flags: [--wait]}\n",
                "  - helm: {command: upgrade, tgz: c.tgz, deploymentName: web, values: ['my values.yaml']}\n",
                "  - helm: {command: install, tgz: c.tgz, deploymentName: web}\n",
                "  - helm: {command: upgrade, tgz: c.tgz, deploymentName: web}\n",
                "  - helm: {command: delete, deploymentName: web}\n"));
            Assert.Contains($"helm install --generate-name --namespace ns {cli.Dir}/c.tgz --wait --values {cli.Dir}/v.yaml", output);
            Assert.Contains($"helm install web {cli.Dir}/c.tgz", output);
            Assert.Contains($"helm upgrade web {cli.Dir}/c.tgz", output);
            Assert.Contains($"--values '{cli.Dir}/my values.yaml'", output);
            Assert.Contains("helm uninstall web", output);
        }

        [Fact]
        public void MergeAppendsTheNewestFilePerEntityIdAndBacksUp()
        {
            var cli = new Cli();
            cli.Write("main.xml", "<Entities>\n</Entities>");
            cli.Write("idp/a.xml", "<?xml version=\"1.0\"?>\r\n<E entityID=\"a\">\r\n<x/>\r\n</E>\r\n");
            cli.Write("idp/old.xml", "<E entityID=\"b\"><old/></E>");
            System.IO.File.SetCreationTime(Path.Combine(cli.Dir, "idp/old.xml"), DateTime.Now.AddDays(-1));
            Run(cli, "  - merge: {file1: main.xml, file2: idp, backupPath: bk/}\n");
            Assert.Equal("<Entities>\n</Entities>\n<E entityID=\"a\">\n  <x />\n</E>\n<E entityID=\"b\">\n  <old />\n</E>\n", cli.Read("main.xml"));
            Assert.Equal(cli.Read("main.xml"), cli.Read($"bk/backup_main.xml_{DateTime.Today:yyyy-MM-dd}"));

            Run(cli, $"  - merge: {{file1: {Path.Combine(cli.Dir, "main.xml")}, file2: idp/a.xml, backupPath: bk2}}\n");
            Assert.Equal(cli.Read("main.xml"), cli.Read($"bk2/backup_main.xml_{DateTime.Today:yyyy-MM-dd}"));
        }

        [Fact]
        public void TemplateRendersPackageAndValuesIntoTheRunFolder()
        {
            var cli = new Cli();
            cli.Write("values.yaml", "app: {name: demo}\n");
            cli.Write("t/v1.tmpl", "{{ values.app.name }} {{ package.includes.files[0].tmpl }}");
            cli.Write("batch.yaml", Batch("includes: {files: [{tmpl: t/v1.tmpl}]}\nimport: {files: [{tmpl: t/v1.tmpl}]}\n" +
                "run:\n  - template: {tmpl: v1.tmpl, target: out.txt}\n", "v1"));
            cli.Run("build");
            cli.Run("run", "-b", "p.batch", "-f", "values.yaml");
            Assert.Equal("demo v1.tmpl", System.IO.File.ReadAllText(Path.Combine(cli.RunDir, "out.txt")));

            cli.Write("t/v2.tmpl", "{{ values.app.name }} {{ package.includes.files.tmpl }}");
            cli.Write("batch.yaml", Batch("includes:\n  files: {tmpl: t/v2.tmpl}\nrun:\n  - template: {tmpl: t/v2.tmpl, target: out.txt}\n"));
            cli.Run("run", "-f", "values.yaml");
            Assert.Equal("demo t/v2.tmpl", cli.Read("out.txt"));
        }

        [Theory]
        [InlineData("bash: {command: 'exit 3'}")]
        [InlineData("sh: {command: 'echo \"no\"; exit 4'}")]
        [InlineData("chmod: {path: missing, state: file, mode: '600'}")]
        [InlineData("kubectl: {operation: get, resource: nosuchkind}")]
        [InlineData("kubectl: {operation: create, resource: configmap, resourceName: d, flags: '--dry-run=client', outputFile: no/cm.yaml}")]
        [InlineData("helm: {command: install}")]
        public void AFailingStepStopsTheRun(string step)
        {
            Assert.DoesNotContain("after", Run(new Cli(), $"  - {step}\n  - print: {{message: after}}\n"));
        }

        [Theory]
        [InlineData("cmd: {command: x, shell: bash}", true)]
        [InlineData("sh: {sudo: true}", true)]
        [InlineData("kubectl: {resource: pods}", true)]
        [InlineData("helm: {command: remove}", true)]
        [InlineData("editFile: {operation: add, fileType: yaml, filePath: c.yaml}", false)]
        [InlineData("merge: {file1: a.xml}", false)]
        [InlineData("template: {tmpl: a, target: b, extra: c}", false)]
        public void LintReportsPluginErrorsAndTheLintingPluginsStopTheirStep(string step, bool runLints)
        {
            var cli = new Cli();
            cli.Write("batch.yaml", Batch($"run:\n  - {step}\n  - print: {{message: after}}\n"));
            var name = step.Split(':')[0];
            Assert.Contains($"Validation for Plugin {name} failed", cli.Run("lint"));
            if (runLints) Assert.DoesNotContain("after", cli.Run("run"));
        }
    }
}
