using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Linq;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using Mivavia.Logging;

namespace Mivavia.Fio
{
    public class Reader : IReader
    {
        ITree tree;
        Logging.Manager log;

        public Reader(ITree tree)
        {
            this.tree = tree;
            log = Logging.Manager.Instance;
            // Every Reader repeats this setup; the channel is created once and later stdout
            // observers are dropped by name, so the fio channel keeps one.
            log.AddChannel("fio");
            log.AddChannelObserver("fio", new Logging.DefaultObserverStdout());
        }

        public string[] SupportedFormats => new string[] { "json", "yaml" };

        public ITree Read(string source)
        {
            byte[] shittyUTF8;
            try
            {

                // FileNotFoundException derives from IOException, so its handler must come first
                // to be reached.
                shittyUTF8 = System.IO.File.ReadAllBytes(source);
                log.Debug1("fio", "Reading bytes from file: " + Path.GetFileName(source));
            }
            catch (System.IO.FileNotFoundException ex)
            {
                log.Error("fio", "File " + source + " not found!");
                throw new FileNotFoundException();
            }
            catch (System.IO.IOException ex)
            {
                log.Error("fio", "Encountered an I/O error while loading file " + source);
                throw new IOException();
            }
            var removeBOM = CheckAndRemoveByteOrderMark(shittyUTF8);

            // Bare {{ }} placeholders are not valid JSON, and in YAML a leading brace starts a
            // flow mapping, so they are quoted before parsing.
            var bytes = ProcessTemplateValue(removeBOM);

            return Read(bytes);

        }

        public static byte[] CheckAndRemoveByteOrderMark(byte[] bytes)
        {
            byte[] returnValue;
            // EF BB BF is the UTF-8 byte order mark; the length check guards the three index
            // reads. A file of exactly those three bytes becomes empty.
            if (bytes.Length > 2 && bytes[0] == 0xef && bytes[1] == 0xbb && bytes[2] == 0xbf)
            {
                returnValue = bytes.Skip(3).ToArray<byte>();
            }
            else
            {
                returnValue = bytes;
            }
            return returnValue;
        }

        /// <summary>
        /// JSON is tried first; anything else is parsed as YAML, re-emitted as JSON and parsed
        /// again, so both formats end in the same tree.
        /// </summary>
        public ITree Read(byte[] bytes)
        {
            // Check first, if it is a valid json...
            ITree validJson = TryRead(bytes);

            if (validJson != null)
            {
                // No conversion needed, the file is already in json...
                tree = validJson;
                return validJson;
            }
            //else try it as a yaml string..

            var deserializer = new DeserializerBuilder()
            .WithAttemptingUnquotedStringTypeDeserialization()
                    .Build();

            object yamlObject;
            // First validate that the input is a valid yaml!
            try
            {
                // Unquoted scalars are turned into numbers or booleans where possible instead of
                // staying strings, so the re-emitted JSON keeps those types.
                yamlObject = deserializer.Deserialize<object>(System.Text.Encoding.UTF8.GetString(bytes));
                log.Debug1("fio", $"[Deserialization] Generated object from file bytes");
                log.Debug3("fio", "[Deserialization] " + Encoding.UTF8.GetString(bytes));
            }
            catch (YamlException ex)
            {
                log.Error("fio", $"[DeserializationError] Could not convert file to object: " + Encoding.UTF8.GetString(bytes));
                throw new YamlException(ex.Message);
            }

            // JSON-compatible output is what lets TryRead parse the YAML result.
            var serializer =
                new SerializerBuilder()
                .JsonCompatible()
                .Build();

            var jsonWriter = new StringWriter();
            serializer.Serialize(jsonWriter, yamlObject);
            var jsonString = jsonWriter.ToString();

            var retVal = TryRead(System.Text.Encoding.UTF8.GetBytes(jsonString));

            if (retVal != null)
            {
                tree = retVal;
                return retVal;
            }
            else
            {

                log.Error("fio", $"[DeserializationError] Could not convert file to object: " + jsonString);
                throw new Exception();
            }

        }

        /// <summary>
        /// Tries a top-level object, then an array; returns null only when both fail. On success it
        /// writes into this reader's tree and returns that same instance. Exceptions other than the
        /// three filtered types propagate.
        /// </summary>
        private ITree TryRead(byte[] bytes)
        {
            JObject obj = null;
            try
            {
                obj = JsonConvert.DeserializeObject<JObject>(Encoding.Default.GetString(bytes));

                tree.Map = obj;
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is JsonReaderException || ex is JsonSerializationException)
            {
                // invalid cast exception should not happen at all!
                // Since manifest can have an array at the top we also try to encode the JArray too...
                try
                {
                    JArray jArray = JsonConvert.DeserializeObject<JArray>(System.Text.Encoding.Default.GetString(bytes));
                    tree.Map = jArray;
                    return tree;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return tree; // Will be returned if the json dit not throw an invalid cast exception.
        }

        public ITree Read(string source, string format)
        {

            // The format is only checked, not used: both values take the same auto-detecting path.
            if (format.Equals("json") || format.Equals("yaml"))
            {
                return Read(source);
            }
            else
            {
                log.Error("fio", $"[FormatError] Format is not supported: " + source);
                throw new Exception("Format is not supported. Valid formats are [yaml, json]");
            }
        }

        public ITree Read(byte[] bytes, string format)
        {
            if (format.Equals("json") || format.Equals("yaml"))
            {
                return Read(bytes);
            }
            else
            {
                log.Error("fio", $"[FormatError] Format is not supported: " + Encoding.UTF8.GetString(bytes));

                throw new Exception("File format is not supported. Valid file formats are [yaml, json]");
            }

        }

        /// <summary>
        /// If a quoted marker appears anywhere, the whole input is returned unchanged. Otherwise
        /// every {{ ... }} placeholder is wrapped, so tag: {{ v }} becomes tag: "{{ v }}"; braces
        /// of nested objects, as in {"a":{"b":1}}, stay as they are.
        /// </summary>
        public static byte[] ProcessTemplateValue(byte[] byteInput)
        {
            var testString = Encoding.UTF8.GetString(byteInput);
            if (testString.Contains("\"{{") || (testString.Contains("}}\""))) // Template is already encoded
            {
                // This path still decodes and re-encodes, so invalid UTF-8 sequences come back as
                // replacement characters.
                return Encoding.UTF8.GetBytes(testString);
            }
            else
            {
                var result = System.Text.RegularExpressions.Regex.Replace(testString, "{{.*?}}", "\"$0\"");
                return Encoding.UTF8.GetBytes(result);
            }
        }
    }
}
