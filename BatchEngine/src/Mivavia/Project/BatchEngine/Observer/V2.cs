/*
 * Handles build, lint and run requests for batch files of the v2 batch version and leaves other
 * versions unfinished for another observer. Build checks the include files, rewrites their paths
 * into an import section of the loaded file, writes that file to a temporary _batch.yaml and
 * archives it with the includes as name.batch. Lint logs missing include files and runs the
 * batchlint plugin. Run builds a v2 plugin template from includes or, failing that, from import,
 * stores it in the taskrunner's config variable, and runs batchlint then batchrun when the file
 * has a run section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mivavia.Archive;
using Mivavia.Fio;
using Mivavia.Logging;
using Mivavia.Project.BatchEngine.Data;
using Mivavia.Project.BatchEngine.Formats;
using Mivavia.Taskrunner;
using Manager = Mivavia.Logging.Manager;
using Validator = Mivavia.Project.BatchEngine.Formats.Validator;

namespace Mivavia.Project.BatchEngine.Observer
{
    internal class V2 : IObserver<BuildData>, IObserver<LintData>, IObserver<RunData>
    {

        /// <summary>
        /// Its CopyFile receives each imported source path during run.
        /// </summary>
        private Assistance asc = new Assistance();

        public Manager Log = Manager.Instance;

        public void OnNext(BuildData value)
        {

            if (value.APIVersion != Definition.BATCH_V2)
            {
                Log.Debug1("default", "Ignore file .. invalide format");
                return;
            }

            if (!Validator.Validate(value.FIOFile))
            {
                Log.Error("default", "File is not valid");
                value.Finish();
                return;
            }
            Log.Debug1("default", "Use " + Definition.BATCH_V2 + " ");
            ITree outputImport = new Tree();
            Dictionary<string, string> fileList = new Dictionary<string, string>();
            if (value.FIOFile.Tree.GetAllKeys().FirstOrDefault(s => s.Contains("includes")) != null)
            {
                var includes = value.FIOFile.Tree.GetSubTree("includes");

                // Files here form one subtree of key to file name, not the list of trees used by
                // v1.
                if (value.FIOFile.Tree.GetSubTree("includes").GetAllKeys().FirstOrDefault(s => s.Contains("files")) != null)
                {
                    outputImport = includes.GetSubTree("files");
                    foreach (var key in outputImport.GetAllKeys())
                    {
                        var fname = (string)outputImport.GetElement(key);
                        // Names are resolved against the current directory; a missing one finishes
                        // the request before any archive or temporary file is written.
                        var sourcefilePath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar.ToString() + fname;
                        if (!System.IO.File.Exists(sourcefilePath))
                        {
                            Log.Error("default", "File: " + fname + " is missing.");
                            value.Finish();
                            return;
                        }

                        Log.Debug1("default", "add IncludeFiles " + fname);
                        // Each value is rewritten in the files subtree so the archived batch file
                        // refers one level up: app.yaml becomes ../app.yaml.
                        outputImport.SetElement(key, "../" + fname);
                        fileList.Add(fname, sourcefilePath);
                    }
                    var importv = new Tree();
                    importv.SetSubTree("files", outputImport);
                    // The rewritten files become the import section of the loaded tree, which is
                    // what the written batch file carries.
                    value.FIOFile.Tree.SetSubTree("import", importv);
                }
            }

            var FileName = (string)value.FIOFile.Tree.GetElement("name");
            var newbatch = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar.ToString() + "_batch.yaml";
            // The modified tree is written to _batch.yaml but archived under the entry name
            // batch.yaml, and the temporary file is deleted after compression.
            value.FIOFile.Writer.Write(newbatch);
            fileList.Add("batch.yaml", newbatch);
            Log.Debug1("default", "Compress to .batch file");
            var targetFilePath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar.ToString() + FileName + ".batch";
            Tgz.Compress(targetFilePath, fileList);
            System.IO.File.Delete(newbatch);
            value.Finish();
        }

        public void OnNext(LintData value)
        {

            if (value.APIVersion != Definition.BATCH_V2)
            {
                Log.Debug1("default", "Ignore file .. invalide format");
                return;
            }

            if (!Validator.Validate(value.FIOFile))
            {
                Log.Error("default", "File is not valid");
                value.Finish();
                return;
            }

            if (value.FIOFile.Tree.GetAllKeys().FirstOrDefault(s => s.Contains("includes")) != null)
            {
                var includes = value.FIOFile.Tree.GetSubTree("includes");
                var files = includes.GetSubTree("files");
                foreach (var key in files.GetAllKeys())
                {
                    var fname = (string)files.GetElement(key);
                    var sourcefilePath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar.ToString() + fname;
                    // Missing include files are only logged; unlike build, they do not end the
                    // request.
                    if (!System.IO.File.Exists(sourcefilePath))
                    {
                        Log.Error("default", "File: " + fname + " is missing.");
                    }
                }
            }

            Log.Debug1(Manager.channelDefault, "Calling the taskrunner");
            ITree inputsrun = new Tree();
            // Only the run list reaches the lint plugin, and its Boolean result is discarded
            // before Finish.
            inputsrun.SetList("run", value.FIOFile.Tree.GetList("run"));
            value.Taskrunner.RunPlugin<bool>("batchlint", inputsrun);
            value.Finish();
        }

        public void OnNext(RunData value)
        {
            if (value.APIVersion != Definition.BATCH_V2)
            {
                Log.Debug1("default", "Ignore file .. invalide format");
                return;
            }

            IFile outputtmp = new Mivavia.Fio.File();
            outputtmp.Tree.SetElement("apiversion", Definition.Template_V2);

            ITree transportContainers = new Tree();
            ITree toplevel = new Tree();
            // Includes take precedence: when that key is present the import section is ignored and
            // includes are copied into the template unchanged.
            if (value.FIOFile.Tree.GetAllKeys().FirstOrDefault(s => s.Contains("includes")) != null)
            {
                transportContainers = value.FIOFile.Tree.GetSubTree("includes");
                outputtmp.Tree.SetSubTree("includes", transportContainers);
            } else if (value.FIOFile.Tree.GetElement("import") != null) {
                // Entered only when there is no "includes" key but an "import" section.
                toplevel = value.FIOFile.Tree.GetSubTree("import");
                ITree TopTree = new Tree();
                if (toplevel.GetAllKeys().FirstOrDefault(s => s.Contains("files")) != null)
                {
                    ITree files = toplevel.GetSubTree("files");
                    // Each value is handed to CopyFile as written and then replaced by its last
                    // path segment, so conf/app.yaml becomes app.yaml under the same key.
                    foreach (var file in files.GetAllKeys())
                    {
                        var sourcefile = (string)files.GetElement(file);
                        asc.CopyFile(sourcefile);
                        var list = sourcefile.Split("/");
                        files.SetElement(file, list.Last());
                    }
                    TopTree.SetSubTree("files", files);

                }
                if (toplevel.GetAllKeys().FirstOrDefault(s => s.Contains("containers")) != null)
                {
                    var containers = toplevel.GetSubTree("containers");
                    TopTree.SetSubTree("containers", containers);
                }
                // The rebuilt tree is stored as includes, so a template built from import still
                // uses the includes key.
                outputtmp.Tree.SetSubTree("includes", TopTree);

            }
            // The config variable must hold a Tree for the cast; the template goes in under
            // _template and is written back before any plugin runs.
            var config = (Tree)value.Taskrunner.GetVariable("config");
            Log.Debug3(Manager.channelDefault, outputtmp.Tree.Map.ToString());
            config.SetSubTree("_template", outputtmp.Tree);
            value.Taskrunner.SetVariable("config", config);


            Log.Debug1(Manager.channelDefault, "Calling the taskrunner");
            // A file with no key containing run skips both plugins, yet the request is still
            // finished.
            if (value.FIOFile.Tree.GetAllKeys().FirstOrDefault(s => s.Contains("run")) != null)
            {
                ITree inputsrun = new Tree();
            inputsrun.SetList("run", value.FIOFile.Tree.GetList("run"));
            value.Taskrunner.RunPlugin<bool>("batchlint", inputsrun);
            // batchrun follows batchlint on the same run list regardless of the lint result.
            value.Taskrunner.RunPlugin<NoResponse>("batchrun", inputsrun);
             }
            value.Finish();
        }

        /// <summary>
        /// Completion and error notifications carry no work here.
        /// </summary>
        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
