/*
 * Handles build, lint and run requests for batch files whose API version is the v1 batch version,
 * and lets every other version pass through unfinished so another observer can take it. Each
 * handler first validates the loaded file and finishes the request on failure. Build gathers the
 * listed include files plus batch.yaml from the current directory into a name.batch archive; lint
 * checks that the include files exist and runs the batchlint plugin; run writes a plugin template
 * tree into the taskrunner's config variable and then runs batchlint and batchrun on the file's
 * run list. Every path that handles a request ends by calling Finish, which stops the observable
 * from passing it on.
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
    internal class V1 : IObserver<BuildData>, IObserver<LintData>, IObserver<RunData>
    {
        /// <summary>
        /// Shared helper whose CopyFile is called for each imported file during run.
        /// </summary>
        private Assistance asc = new Assistance();
        public Manager Log = Manager.Instance;

        public void OnNext(BuildData value)
        {
            // Returning without Finish keeps the request open, so the observable passes it to the
            // next observer.
            if (value.APIVersion != Definition.BATCH_V1)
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

            Log.Debug1("default", "Use " + Definition.BATCH_V1 + " ");
            Dictionary<string, string> fileList = new Dictionary<string, string>();



            // The section is detected by any top-level key containing the text includes, then read
            // by the exact key.
            if (value.FIOFile.Tree.GetAllKeys().FirstOrDefault(s => s.Contains("includes")) != null)
            {
                var includes = value.FIOFile.Tree.GetSubTree("includes");
                if (value.FIOFile.Tree.GetSubTree("includes").GetAllKeys().FirstOrDefault(s => s.Contains("files")) != null)
                {
                    // Each list entry is a tree whose every element holds a file name relative to
                    // the current directory; all of them are archived.
                    var files = includes.GetSubTreeList("files");
                    foreach (var file in files)
                    {
                        var nfile = file.Value.GetAllKeys();
                        foreach (var f in nfile)
                        {
                            var fname = (string)file.Value.GetElement(f);
                            var sourcefilePath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar.ToString() + fname;
                            if (!System.IO.File.Exists(sourcefilePath))
                            {
                                Log.Error("default", "File: " + fname + " is missing.");
                                // A missing file stops the build with no archive written.
                                value.Finish();
                                return;
                            }

                            Log.Debug1("default", "add IncludeFiles " + fname);
                            // The name is the dictionary key, so a name listed twice makes
                            // Dictionary.Add throw.
                            fileList.Add(fname, sourcefilePath);
                        }
                    }
                }
            }

            var FileName = (string)value.FIOFile.Tree.GetElement("name");
            var batchFilePath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar.ToString() + "batch.yaml";
            // batch.yaml is always added last and read from the current directory; an include also
            // named batch.yaml would clash here.
            fileList.Add("batch.yaml", batchFilePath);
            Log.Debug1("default", "Compress to .batch file");
            // For a name of demo the archive is written as demo.batch in the current directory.
            var targetFilePath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar.ToString() + FileName + ".batch";
            Tgz.Compress(targetFilePath, fileList);
            value.Finish();
        }

        public void OnNext(LintData value)
        {
            if (value.APIVersion != Definition.BATCH_V1)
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
                // Missing files are only logged, and linting goes on.
                if (includes.GetAllKeys().FirstOrDefault(s => s.Contains("files")) != null)
                {
                    var files = includes.GetSubTreeList("files");
                    foreach (var file in files)
                    {
                        var nfile = file.Value.GetAllKeys();
                        foreach (var f in nfile)
                        {
                            var fname = (string)file.Value.GetElement(f);
                            var sourcefilePath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar.ToString() + fname;
                            if (!System.IO.File.Exists(sourcefilePath))
                            {
                                Log.Error("default", "File: " + fname + " is missing.");
                            }
                        }
                    }
                }
            }

            Log.Debug1(Manager.channelDefault, "Calling the taskrunner");
            // Only the run list is passed to the lint plugin; its Boolean result is not used, and
            // the request is finished whatever it returns.
            ITree inputsrun = new Tree();
            inputsrun.SetList("run", value.FIOFile.Tree.GetList("run"));
            value.Taskrunner.RunPlugin<bool>("batchlint", inputsrun);
            value.Finish();
        }
        
        public void OnNext(RunData value)
        {
            if (value.APIVersion != Definition.BATCH_V1)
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
            IFile outputtmp = new Mivavia.Fio.File();
            // This text matches Template_V1, marking the tree as a v1 plugin template.
            outputtmp.Tree.SetElement("apiversion", "mivavia/kubeops/batchengine/plugin/template/v1");
            ITree transportContainers = new Tree();
            if (value.FIOFile.Tree.GetAllKeys().FirstOrDefault(s => s.Contains("includes")) != null)
            {
                // Includes are copied into the template unchanged.
                transportContainers = value.FIOFile.Tree.GetSubTree("includes");
                outputtmp.Tree.SetSubTree("includes", transportContainers);
            }
            if (value.FIOFile.Tree.GetAllKeys().FirstOrDefault(s => s.Contains("import")) != null)
            {
                // When an import section exists, its rebuilt tree replaces any includes set above
                // under the same key.
                var toplevel = value.FIOFile.Tree.GetSubTree("import");
                ITree TopTree = new Tree();
                if (toplevel.GetAllKeys().FirstOrDefault(s => s.Contains("files")) != null)
                {
                    var files = toplevel.GetSubTreeList("files");
                    var _mounts = new List<object>();

                    foreach (var file in files)
                    {
                        var tree = new Tree();
                        // Only the entry's last key is used; for a value of conf/app.yaml the
                        // source path is handed to CopyFile and the template gets app.yaml under
                        // that key.
                        var name = file.Value.GetAllKeys().Last();                        
                        string sourcefile = file.Value.GetElement(name);
                        tree.SetElement(name, sourcefile.Split("/").Last());
                        asc.CopyFile(sourcefile);
                        _mounts.Add(tree.Map);
                    }
                    TopTree.SetList("files", _mounts);
                }

                if (toplevel.GetAllKeys().FirstOrDefault(s => s.Contains("containers")) != null)
                {
                    var containers = toplevel.GetSubTree("containers");
                    TopTree.SetSubTree("containers", containers);
                }

                outputtmp.Tree.SetSubTree("includes", TopTree);
                Log.Info(Manager.channelDefault, "templatev1 " + outputtmp.Tree.Map);
            }

            // The cast requires the config variable to hold a Tree; the template is stored under
            // _template and written back before the plugins run.
            var config = (Tree)value.Taskrunner.GetVariable("config");
            config.SetSubTree("_template", outputtmp.Tree);
            value.Taskrunner.SetVariable("config", config);

            Log.Debug1(Manager.channelDefault, "Calling the taskrunner");
            ITree inputsrun = new Tree();
            inputsrun.SetList("run", value.FIOFile.Tree.GetList("run"));
            // Lint runs before batchrun on the same run list, and its returned Boolean is
            // discarded before batchrun is called.
            value.Taskrunner.RunPlugin<bool>("batchlint", inputsrun);
            value.Taskrunner.RunPlugin<NoResponse>("batchrun", inputsrun);
            value.Finish();
        }

        /// <summary>
        /// Completion and error notifications are ignored; all work happens in the OnNext handlers.
        /// </summary>
        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
