/*
 * Renders a Scriban template file into a target file for one task step. Run reads the merged
 * values and the template settings from the sandbox's config variable and serializes them as JSON
 * with package and values keys. BuildScriptObject turns that JSON into nested ScriptObjects, and
 * the template text read from disk is rendered against them. The template apiversion decides what
 * goes under package: the whole template tree for other strings, or only the includes subtree for
 * the v1 and v2 strings.
 */
namespace PluginTemplate;

using System;
using System.IO;
using File = System.IO.File;
using System.Dynamic;
using Newtonsoft.Json;
using Scriban;
using Scriban.Runtime;
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;
using System.Text;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// /// KAE template plugin logic implementation.
/// </summary>
public class TemplateLogic
{
    /// <summary>
    /// Holds the serialized model for the current Run call; each branch sets it before reading it
    /// back, so no value carries over between calls.
    /// </summary>
    private string inputJsonString;
    public void Run(ISandbox sandbox, ITree parameter)
    { 
        sandbox.GetLoggingManager().Debug3("default", "run template plugin");
        ITree config = sandbox.GetVariable("config");
        ITree fio = config.GetSubTree("mergedFioFiles");
        sandbox.GetLoggingManager().Debug3("default", $"mergedFioFiles: {fio.Map}");
        ITree template = config.GetSubTree("_template");
        sandbox.GetLoggingManager().Debug3("default", $"tmpTemplate.yaml: {template.Map}");
        // tmpl names the template file, resolved below against the working directory or its
        // parent.
        string tmplateFileString = parameter.GetElement("tmpl").ToString();
        sandbox.GetLoggingManager().Debug3("default", "runDir : " + (string)config.GetElement("runDir"));
        string targetString = parameter.GetElement("target").ToString();
        // Only a leading slash counts as absolute; anything else is placed under runDir, e.g.
        // target out.yaml with runDir /work gives /work/out.yaml on Linux.
        if (!targetString.StartsWith('/'))
            targetString = config.GetElement("runDir") + Path.DirectorySeparatorChar + targetString;
        sandbox.GetLoggingManager().Debug3("default", "targetPath: " + targetString);
        sandbox.GetLoggingManager().Debug3("default", "ApiVersion : " + (string)template.GetElement("apiversion").Value);
        // Stays an empty tree unless a v1 or v2 template has an includes key, so package.includes
        // may be empty.
        ITree includeTree = new Tree();
        if (String.Equals((string)template.GetElement("apiversion").Value, "mivavia/kubeops/batchengine/plugin/template/v2"))
        {
            // Any key containing includes lets the branch fetch the subtree named exactly
            // includes.
            var include = template.GetAllKeys().FirstOrDefault(s => s.Contains("includes"));
            if (include != null)
            {
                includeTree = template.GetSubTree("includes");
                sandbox.GetLoggingManager().Debug3("default", $"template.yaml after includes: {template.Map}");
            }
        }
        else if (String.Equals((string)template.GetElement("apiversion").Value, "mivavia/kubeops/batchengine/plugin/template/v1"))
        {
            var include = template.GetAllKeys().FirstOrDefault(s => s.Contains("includes"));
            if (include != null)
            {
                includeTree = template.GetSubTree("includes");
                sandbox.GetLoggingManager().Debug3("default", $"template.yaml after includes: {template.Map}");
            }
        }
        else
        {
            // Every other apiversion string takes this path: the whole template tree becomes
            // package, and rendering finishes here without reaching the shared code below.
            IFile outFio = sandbox.NewFio();
            outFio.Tree.SetSubTree("package",template);
            outFio.Tree.SetSubTree("values",fio);
            var json = outFio.Writer.Serialize("json");
            inputJsonString = Encoding.UTF8.GetString(json);
            string templateString = string.Empty;
            // Path.Combine returns tmplateFileString unchanged when it is rooted; otherwise the
            // working directory is tried first and then its parent.
            string templatePath = System.IO.Path.Combine(Directory.GetCurrentDirectory(),tmplateFileString);
            string parentTemplatePath = System.IO.Path.Combine(Directory.GetCurrentDirectory(), "..", tmplateFileString);
            if (File.Exists(templatePath))
            {
                sandbox.GetLoggingManager().Debug1("default", "reading " + templatePath);
                templateString = File.ReadAllText(templatePath);
            }
            else if (File.Exists(parentTemplatePath))
            {                        
                sandbox.GetLoggingManager().Debug1("default", "reading " + parentTemplatePath);
                templateString = File.ReadAllText(parentTemplatePath);
            }
            else
            {
                // A missing template stops the step before the target is written.
                throw new FileNotFoundException("template engine : " + tmplateFileString + " not found");
            }
            var templateParser = Template.Parse(templateString);
            sandbox.GetLoggingManager().Debug1("default", "render template");

            // The JSON round trip turns the FIO tree into ExpandoObjects, which BuildScriptObject
            // converts so Scriban can reach package and values as globals.
            var scriptObjectFromJsonString = BuildScriptObject(JsonConvert.DeserializeObject<ExpandoObject>(inputJsonString));
            // LoopLimit and RecursiveLimit make rendering fail on templates that loop or recurse
            // past these bounds; the relaxed flags let lookups on missing or null members yield
            // null instead of errors.
            var context = new TemplateContext()
            {
                LoopLimit = 100000,
                RecursiveLimit = 1000,
                EnableRelaxedFunctionAccess = true,
                EnableRelaxedIndexerAccess = true,
                EnableRelaxedMemberAccess = true,
                EnableRelaxedTargetAccess = true
            };
            // Import copies the top-level keys, package and values, into the global scope.
            context.CurrentGlobal.Import(scriptObjectFromJsonString);
            sandbox.GetLoggingManager().Debug1("default", $"inputJsonString : {scriptObjectFromJsonString}");
            var templateResult = templateParser.Render(context);
            sandbox.GetLoggingManager().Debug1("default", "templateResult : " + templateResult);
            sandbox.GetLoggingManager().Info("default", "template write to " + targetString);
            // Writes UTF-8 without a byte order mark, replacing any existing file at the target.
            File.WriteAllBytes(targetString, Encoding.UTF8.GetBytes(templateResult));
            // Keeps the includes-only path below from running for this template.
            return;
        }
        // Shared path for the v1 and v2 apiversion strings: package holds only includes, unlike
        // the branch above.
        try
        {
            IFile outFio = sandbox.NewFio();
            var outTree = new Tree();
            outTree.SetSubTree("includes", includeTree);
            outFio.Tree.SetSubTree("package", outTree);
            outFio.Tree.SetSubTree("values", fio);
            var json = outFio.Writer.Serialize("json");
            inputJsonString = Encoding.UTF8.GetString(json);
        }
        catch (Exception e)
        {
            // Failures are logged and rethrown as a plain Exception carrying only the message, so
            // the original exception type and stack trace are not passed on.
            sandbox.GetLoggingManager().Error("default", e.Message);
            throw new Exception(e.Message);
        }

        string tmplString = string.Empty;
        try
        {
            // Same lookup order as the branch above, working directory then its parent, built by
            // string concatenation instead of Path.Combine.
            if (File.Exists(Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + tmplateFileString))
            {
                sandbox.GetLoggingManager().Debug1("default", "reading " + Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + tmplateFileString);
                tmplString = File.ReadAllText(Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + tmplateFileString);
            }
            else if (File.Exists(Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + tmplateFileString))
            {                
                sandbox.GetLoggingManager().Debug1("default", "reading " + Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + tmplateFileString);
                tmplString = File.ReadAllText(Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + tmplateFileString);
            }
            else
            {
                // Thrown inside the try, so this too is logged and rewrapped as a plain Exception.
                throw new FileNotFoundException("tempplate engine : " + tmplateFileString + " not found");
            }
        }
        catch (Exception e)
        {
            sandbox.GetLoggingManager().Error("default", e.Message);
            throw new Exception(e.Message);
        }
        var tmpl = Template.Parse(tmplString);
        sandbox.GetLoggingManager().Debug1("default", "render template");

        var scriptObject = BuildScriptObject(JsonConvert.DeserializeObject<ExpandoObject>(inputJsonString));
        var tmplContext = new TemplateContext()
        {
            LoopLimit = 100000,
            RecursiveLimit = 1000,
            EnableRelaxedFunctionAccess = true,
            EnableRelaxedIndexerAccess = true,
            EnableRelaxedMemberAccess = true,
            EnableRelaxedTargetAccess = true
        };
        tmplContext.CurrentGlobal.Import(scriptObject);
        sandbox.GetLoggingManager().Debug1("default", $"inputJsonString : {scriptObject}");
        var tmplResult = tmpl.Render(tmplContext);
        sandbox.GetLoggingManager().Info("default", "template write to " + targetString);
        File.WriteAllBytes(targetString, Encoding.UTF8.GetBytes(tmplResult));
       
    }

    /// <summary>
    /// Recursively copies an ExpandoObject into a ScriptObject; values that are not ExpandoObjects,
    /// such as lists from JSON arrays, are added unchanged, so objects inside a list stay
    /// ExpandoObjects.
    /// </summary>
    private static ScriptObject BuildScriptObject(ExpandoObject expando)
    {
        // Initialize ScriptObject with expando to convert its values and populate the object
        var expandoObject = expando as IDictionary<String, object>;

        var obj = new ScriptObject();

        foreach (var item in expandoObject)
        {
            // Handle nested ExpandoObjects
            if (item.Value is ExpandoObject nestedExpando)
            {
                obj.Add(item.Key, BuildScriptObject(nestedExpando));
            }
            else
            {
                obj.Add(item.Key, item.Value);
            }
        }
         
        return obj;
    }
}
