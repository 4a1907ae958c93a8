/*
 * Covers the Fio file layer. Reader turns YAML or JSON bytes or files into a tree, and Tree reads
 * and edits it by dotted path. Writer turns a tree back into bytes, and Validator checks it
 * against named JSON schemas.
 */
using System.Text;
using Mivavia.Fio;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Xunit;

namespace Tests
{
    public class FioTests
    {
        private static ITree Read(string text) => new Mivavia.Fio.File().Reader.Read(Encoding.UTF8.GetBytes(text));

        [Fact]
        public void ReaderDropsTheByteOrderMarkAndReadsYamlJsonAndLists()
        {
            // The UTF-8 byte order mark EF BB BF is cut off, and bytes without it pass unchanged.
            Assert.Equal(new byte[] { 0x61 }, Reader.CheckAndRemoveByteOrderMark(new byte[] { 0xef, 0xbb, 0xbf, 0x61 }));
            Assert.Equal(new byte[] { 0x61, 0x62 }, Reader.CheckAndRemoveByteOrderMark(new byte[] { 0x61, 0x62 }));

            var yaml = Read("a:\n  b: 1\n  c: [x, true]\n");
            var json = Read("{\"a\": {\"b\": 1, \"c\": [\"x\", true]}}");
            // The same data in YAML and in JSON gives equal maps, and a top-level list gives a
            // JArray.
            Assert.True(JToken.DeepEquals(yaml.Map, json.Map));
            Assert.True(JToken.DeepEquals(new JArray("x", "y"), Read("- x\n- y\n").Map));
        }

        [Fact]
        public void ReaderQuotesUnquotedPlaceholdersAndRejectsUnknownFormats()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "v.yaml");
            System.IO.File.WriteAllText(path, "a: {{ v }}\n");
            // Reading from a path quotes a bare {{ v }} placeholder before parsing, so it comes
            // back as that string.
            Assert.Equal("{{ v }}", (string)new Mivavia.Fio.File().Reader.Read(path).GetElement("a"));
            System.IO.File.WriteAllText(path, "{\"a\":{\"b\":1}}");
            Assert.Equal(1, (int)new Mivavia.Fio.File().Reader.Read(path).GetElement("a.b"));

            var quoted = Encoding.UTF8.GetBytes("a: \"{{ v }}\"\nb: {{ w }}\n");
            // Bytes that already hold a quoted placeholder come back byte for byte, including the
            // bare placeholder on the b line.
            Assert.Equal(quoted, Reader.ProcessTemplateValue(quoted));

            Assert.ThrowsAny<Exception>(() => new Mivavia.Fio.File().Reader.Read(quoted, "xml"));
        }

        [Fact]
        public void TreeGetsAndSetsDottedPathsAndListIndexes()
        {
            var tree = Read("{\"a\": {\"b\": 1}, \"l\": [1, 2]}");
            tree.SetElement("a.c", "new");
            // "l.[0]" and "l[1]" both index the list. Index 5 on a two-item list appends, so l
            // goes from [1,2] to [7,2], then [7,2,9], then [7,8,9].
            tree.SetElement("l.[0]", 7);
            tree.SetElement("l.[5]", 9);
            tree.SetElement("l[1]", 8);
            Assert.Equal("new", (string)tree.GetElement("a.c"));
            Assert.Equal(1, (int)tree.GetElement(new[] { "a", "b" }));
            Assert.True(JToken.DeepEquals(new JArray(7, 8, 9), tree.GetElement("l")));
            Assert.Throws<InvalidOperationException>(() => tree.GetList("a.b"));
        }

        [Fact]
        public void TreeFlattensKeysExpandsSubTreeListsAndMergesTrees()
        {
            // Keys are flattened to dotted leaf paths, and a list counts as a leaf. A top-level
            // list of objects yields the keys of its items.
            Assert.Equal(new[] { "a.b", "a.c" }, Read("{\"a\": {\"b\": 1, \"c\": [1, 2]}}").GetAllKeys());
            Assert.Equal(new[] { "a", "b" }, Read("[{\"a\": 1}, {\"b\": 2}]").GetAllKeys());

            var items = Read("{\"items\": [{\"x\": {\"n\": 1}}, {\"x\": {\"n\": 2}}]}").GetSubTreeList("items.x");
            // The items are sorted by key first because only the set of sub-trees is checked, not
            // their order.
            Assert.Equal(new[] { 1, 2 }, items.OrderBy(i => i.Key).Select(i => (int)i.Value.GetElement("n")));

            var merged = Read("{\"a\": 1, \"l\": [1, 2, 3]}");
            // Trees merge in order and later ones win: a goes 1, then 2, then 3. The list [9]
            // replaces only index 0 of [1, 2, 3].
            merged.MergeTrees(new List<ITree> { Read("{\"a\": 2, \"l\": [9]}"), Read("{\"a\": 3}") });
            Assert.True(JToken.DeepEquals(JObject.Parse("{\"a\": 3, \"l\": [9, 2, 3]}"), merged.Map));
        }

        [Theory]
        [InlineData("yaml")]
        [InlineData("json")]
        public void WriterOutputReadsBackToTheSameTree(string format)
        {
            // The strings "2" and "true" must stay strings after writing and reading back in
            // either format.
            var tree = Read("{\"s\": \"2\", \"b\": \"true\", \"n\": 2, \"m\": {\"l\": [1, \"x\"]}}");
            var bytes = new Mivavia.Fio.File().Writer.Serialize(tree, format);
            Assert.True(JToken.DeepEquals(tree.Map, new Mivavia.Fio.File().Reader.Read(bytes, format).Map));
        }

        [Fact]
        public void WriterRejectsUnknownFormats()
        {
            Assert.ThrowsAny<Exception>(() => new Mivavia.Fio.File().Writer.Serialize(Read("{\"a\": 1}"), "xml"));
        }

        [Fact]
        public void ValidatorChecksTheNamedSchemaOrTheOneTheSchemaKeyNames()
        {
            var file = new Mivavia.Fio.File();
            file.Reader.Read(Encoding.UTF8.GetBytes("kind: strict\nname: x\n"));
            // Schemas are registered by name, and JSchema.Parse accepts single-quoted JSON.
            file.Validator.SetSchemata(new Dictionary<string, JSchema>
            {
                { "strict", JSchema.Parse("{'type': 'object', 'required': ['name'], 'additionalProperties': {'type': 'string'}}") },
                { "numbers", JSchema.Parse("{'type': 'object', 'additionalProperties': {'type': 'number'}}") }
            });
            Assert.True(file.Validator.Validate("strict"));
            // Both values are strings, so the numbers schema fails.
            Assert.False(file.Validator.Validate("numbers"));

            // With SchemaKey set, the schema used is the one named by that key's value, here kind:
            // strict. A missing key fails validation.
            file.Validator.SchemaKey = "kind";
            Assert.True(file.Validator.Validate());
            file.Validator.SchemaKey = "missing";
            Assert.False(file.Validator.Validate());
        }
    }
}
