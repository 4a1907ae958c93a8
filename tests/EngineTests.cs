/*
 * Exercises the taskrunner's plugin lookup and the batch file validator directly, without starting
 * a process.
 */
using System.Text;
using Mivavia.Fio;
using Validator = Mivavia.Project.BatchEngine.Formats.Validator;
using Mivavia.Taskrunner;
using Xunit;

namespace Tests
{
    public class EngineTests
    {
        [Fact]
        public void TaskrunnerNamesTheUnknownPluginForRunAndLint()
        {
            // The manager gets a fresh empty folder. Both calls must fail with the plugin name
            // shown in brackets.
            var manager = new Manager(Directory.CreateTempSubdirectory().FullName);
            Assert.Contains("[ nope ]", Assert.ThrowsAny<Exception>(() => manager.RunPlugin<NoResponse>("nope", new Tree())).Message);
            Assert.Contains("[ nope ]", Assert.ThrowsAny<Exception>(() => manager.LintPlugin("nope", new Tree())).Message);
        }

        [Theory]
        [InlineData("batch/v1", "name: n\ndescription: d\nversion: '1'\nincludes: {files: [{a: a.sh}]}\nrun: []\n")]
        [InlineData("batch/v2", "name: n\ndescription: d\nversion: '1'\nincludes: {files: {a: a.sh}}\nrun: []\n")]
        [InlineData("plugin/template/v1", "includes: {files: [{a: a.sh}]}\n")]
        [InlineData("plugin/template/v2", "includes: {files: {a: a.sh}}\n")]
        public void EachApiversionsSchemaAcceptsItsFormAndRejectsUnknownKeys(string apiversion, string body)
        {
            // Builds an IFile holding the parsed text, which is what Validator.Validate checks.
            IFile Description(string text)
            {
                var file = new Mivavia.Fio.File();
                file.Reader.Read(Encoding.UTF8.GetBytes(text));
                return file;
            }
            // The apiversion line picks the schema, and each body uses the includes form its
            // version expects.
            var good = $"apiversion: mivavia/kubeops/batchengine/{apiversion}\n{body}";
            Assert.True(Validator.Validate(Description(good)));
            // Any extra top-level key fails, and so does an apiversion no schema is known for,
            // such as batch/v9.
            Assert.False(Validator.Validate(Description(good + "bogus: 1\n")));
            Assert.False(Validator.Validate(Description(good.Replace(apiversion, "batch/v9"))));
        }
    }
}
