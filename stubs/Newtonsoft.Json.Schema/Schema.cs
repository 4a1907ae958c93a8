// Stand-in for the Newtonsoft.Json.Schema package, which is not to be had here. It holds only the
// members this project calls and hands the validation on to the JsonSchema.Net package.
using System.Collections.Generic;
using System.Text.Json;
using Json.Schema;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    /// <summary>
    /// A parsed JSON schema.
    /// </summary>
    public class JSchema
    {
        internal global::Json.Schema.JsonSchema Schema { get; private set; }

        // Keywords the dialect does not know are ignored, as the package ignores them.
        private static readonly BuildOptions Options = new BuildOptions
        {
            Dialect = Dialect.Draft202012.With(new IKeywordHandler[0], allowUnknownKeywords: true)
        };

        /// <summary>
        /// Reads the lenient schema text the files write (single quotes, trailing commas) and
        /// builds the schema from its strict JSON form.
        /// </summary>
        public static JSchema Parse(string json)
        {
            var strict = JToken.Parse(json).ToString(Formatting.None);
            return new JSchema { Schema = global::Json.Schema.JsonSchema.FromText(strict, Options) };
        }
    }

    public static class SchemaExtensions
    {
        public static bool IsValid(this JToken source, JSchema schema)
        {
            return IsValid(source, schema, out _);
        }

        /// <summary>
        /// Validates the token and gives one message per failed check, with the path of the
        /// value it failed on.
        /// </summary>
        public static bool IsValid(this JToken source, JSchema schema, out IList<string> errorMessages)
        {
            using var document = JsonDocument.Parse(source.ToString(Formatting.None));
            var results = schema.Schema.Evaluate(document.RootElement, new EvaluationOptions { OutputFormat = OutputFormat.List });
            errorMessages = new List<string>();
            foreach (var detail in results.Details)
            {
                if (detail.Errors == null) continue;
                foreach (var error in detail.Errors)
                {
                    errorMessages.Add($"{error.Value} Path '{detail.InstanceLocation}', schema '{detail.EvaluationPath}'.");
                }
            }
            return results.IsValid;
        }
    }

    /// <summary>
    /// Licence registration. This stand-in accepts no key and registers nothing, so validation
    /// always runs as for an unlicensed user.
    /// </summary>
    public static class License
    {
        public static void RegisterLicense(string license)
        {
        }
    }
}
