using  Mivavia.Logging;
using System;
using System.Dynamic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using YamlDotNet.Serialization;


namespace Mivavia.Fio
{
    public class Writer : IWriter
    {
        private readonly ITree tree;
        private Manager log;

        public Writer(ITree tree)
        {
            this.tree = tree;
            this.log = Manager.Instance;
            log.AddChannel("fio");
            log.AddChannelObserver("fio",new DefaultObserverStdout());

        }

        /// <summary>
        /// Serialize the tree into the format specified
        /// </summary>
        /// <param name="tree"> tree containing information</param> 
        /// <param name="format"> format of output file string</param> 
        /// <returns>byte array containing the tree serialized in yaml/json</returns>
        public byte[] Serialize(ITree tree, string format)
        {
            // Both formats start from compact JSON text of the tree. YAML output is produced by
            // going through an ExpandoObject.
            var treeString=JsonConvert.SerializeObject(tree.Map);
            
            if (format.ToLower().Equals("yaml"))
            {
                // ExpandoObjectConverter turns objects into nested dictionaries that YamlDotNet
                // can write as mappings.
                var converter = new ExpandoObjectConverter();
                dynamic dynamicObj;

                try
                {
                    log.Debug3("fio", $"[Deserialization] Generated object from tree: {treeString}", false);
                    // Deserializing to ExpandoObject needs an object root, so a tree whose root is
                    // a list fails here.
                    dynamicObj = JsonConvert.DeserializeObject<ExpandoObject>(treeString, converter);
                }

                catch (Exception e) when (e is JsonSerializationException or InvalidCastException)
                {
                    log.Error("fio", $"[DeserializationError] Couldn't generate object from tree: {treeString}", false);
                    // Only the message is kept. The exception type and stack trace are lost.
                    throw new Exception(e.Message);
                }
                // Strings that would read back as a number, boolean or null are written quoted.
                var serializer = new SerializerBuilder().WithQuotingNecessaryStrings().Build();
                string yaml = serializer.Serialize(dynamicObj);
                return Encoding.UTF8.GetBytes(yaml);

            }
            
            else if(format.ToLower().Equals("json"))
            {
                // Serializes the map a second time instead of reusing treeString, then indents the
                // result.
                var json = JsonConvert.SerializeObject(tree.Map);
                return Encoding.UTF8.GetBytes(JsonPrettify(json));

            }
            else // format not yaml or json
            {
                // Format names are matched without regard to case, and only "yaml" and "json" are
                // accepted.
                log.Error("fio", $"[FormatError] Format is not supported: {format}" +
                                       $"\nValid file formats are [yaml,json]",false);
                throw new Exception();

            }
        }

        /// <summary>
        /// Serialize the tree into the format specified
        /// </summary>
        ///  <param name="format"> format of output file string</param> 
        /// <returns>byte array containing the tree serialized in yaml/json</returns>
        public byte[] Serialize(string format)
        {
            return Serialize(tree,format);
        }

        /// <summary>
        /// Serialize the tree into yaml by default
        /// </summary>
        /// <param name="tree"> tree to serialize</param>
        /// <returns>byte array containing the tree serialized</returns>
        public byte[] Serialize(ITree tree)
        {
            // YAML is the default for every overload that takes no format.
            return Serialize(tree, "yaml");
        }

        /// <summary>
        /// Serialize the tree into yaml by default
        /// </summary>
        /// <returns>byte array containing the tree serialized</returns>
        public byte[] Serialize()
        {
            return Serialize(tree, "yaml");
        }

        /// <summary>
        /// Write tree to target, serializing with format
        /// </summary>
        /// <param name="target"> Name of fle to write output to</param>
        /// <param name="tree"> tree to serialize</param>
        /// <param name="format"> format of output file string</param>
        public void Write(string target,ITree tree, string format)
        {
            var bytes=Serialize(tree,format);
            // Overwrites the target file if it exists. Serialization runs first, so a failure
            // leaves the file as it was.
            System.IO.File.WriteAllBytes(target,bytes);
        }
        
        /// <summary>
        /// Write current tree  to target, serializing with format
        /// </summary>
        /// <param name="target"> Name of fle to write output to</param>
        /// <param name="format"> format of output file string</param>
        public void Write(string target, string format)
        {
            Write(target,tree, format);
        }

        /// <summary>
        /// Write  tree to target, serializing with yaml
        /// </summary>
        /// <param name="target"> Name of fle to write output to</param>
        /// <param name="tree"> tree to serialize</param>
        public void Write(string target, ITree tree)
        {
            Write(target,tree, "yaml");
        }

        /// <summary>
        /// Write current tree to target, serializing with yaml
        /// </summary>
        /// <param name="target"> Name of fle to write output to</param>
        public void Write(string target)
        {
            Write(target, tree, "yaml");
        }

        /// <summary>
        /// convert a json to a prettified json string
        /// </summary>
        /// <param  name="json">inputjson as string</param>
        private static string JsonPrettify(string json)
        {
            using (var stringReader = new StringReader(json))
            using (var stringWriter = new StringWriter())
            {
                var jsonReader = new JsonTextReader(stringReader);
                var jsonWriter = new JsonTextWriter(stringWriter) { Formatting = Formatting.Indented };
                // WriteToken copies the whole token read from the reader, writing it out indented.
                jsonWriter.WriteToken(jsonReader);
                return stringWriter.ToString();
            }
        }
    }
}
