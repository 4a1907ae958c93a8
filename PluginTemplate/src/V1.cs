/*
 * Implements the plugin for API version 1: reports name and version from the assembly, validates
 * step parameters against a JSON schema, and passes Run on to TemplateLogic.
 */
namespace PluginTemplate;

using System.Reflection;
using Newtonsoft.Json.Schema;
using Mivavia.Taskrunner.Plugin.V1;
using Mivavia.Fio;

public class V1 : IPlugin
{
    public string GetName()
    {
        return typeof(V1).Assembly.GetName().Name;
    }
    public string GetVersion()
    {
        // The null-forgiving operator assumes the assembly carries an informational version
        // attribute.
        return typeof(V1).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion;
    }
    public void Lint(ISandbox sandbox, ITree parameter)
    {
        // Accepts only an object with string tmpl and target, both required; any other key fails
        // validation.
        const string schema = """
            {
                'type': 'object',
                'properties': {
                    'tmpl': {
                        'type': 'string',
                    },
                    'target': {
                        'type': 'string',
                    },
                },
                'additionalProperties': false,
                'required': [
                   'tmpl',
                   'target', 
                ],
            }
            """;
        var jsonSchema = JSchema.Parse(schema);
        var paramJson = parameter.Map;
        // Every schema error is logged before one generic exception is thrown.
        if (!paramJson.IsValid(jsonSchema, out IList<string> errMessages))
        {
            foreach (var msg in errMessages)
            {
                sandbox.GetLoggingManager().Error("default", msg);
            }
            throw new Exception("Validation for Plugin template failed");
        }
    }

    public void Run(ISandbox sandbox, ITree parameter)
    { 
        
        // A new TemplateLogic per call keeps its JSON field from being shared across runs.
        var templateLogic = new TemplateLogic();
        templateLogic.Run(sandbox, parameter);
    }
}
