/*
 * Runs the build, lint and run operations on a batch file given as a stream. Each reads the file
 * into a Fio file and requires an apiversion. It then switches the process current directory to
 * the file's folder, passes a data object to an observable and restores the previous directory.
 * Lint and Run also accept a .batch package, which is unpacked into a workspace folder whose
 * batch.yaml is used instead. Before starting, Run merges the user value files into
 * mergedUserValues.yaml and records the result in the taskrunner's shared "config" variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using System.Linq;
using Mivavia.Fio;
using Mivavia.Taskrunner;
using Mivavia.Workspace;
using Logging=Mivavia.Logging;

namespace Mivavia.Project.BatchEngine
{
    public class Action
    {
        public Logging.Manager Log = Logging.Manager.Instance;
        private Taskrunner.Manager taskrunner;
        private Workspace.Manager workspace;
        private readonly Observable.Build ObservableBuild = new Observable.Build();
        private readonly Observable.Lint ObservableLint = new Observable.Lint();
        private readonly Observable.Run ObservableRun = new Observable.Run();

        /// <summary>
        /// The config tree is stored as the taskrunner variable "config", which Run later reads
        /// back, amends and stores again. A V1 and a V2 observer are subscribed to each of the
        /// three observables.
        /// </summary>
        public Action(string pluginfolder, Workspace.Manager workspace,Fio.Tree varConfig)
        {
            this.taskrunner = new Taskrunner.Manager(pluginfolder);
            this.taskrunner.SetVariable("config", varConfig);
            this.workspace = workspace;
            this.ObservableBuild.Subscribe(new Observer.V1());
            this.ObservableBuild.Subscribe(new Observer.V2());
            this.ObservableLint.Subscribe(new Observer.V1());
            this.ObservableLint.Subscribe(new Observer.V2());
            this.ObservableRun.Subscribe(new Observer.V1());
            this.ObservableRun.Subscribe(new Observer.V2());
        }
        /// <summary>
        /// ValidateHasAPIVersion throws before the directory changes, so a file without an
        /// apiversion leaves the current directory untouched.
        /// </summary>
        public void Build(FileStream fs)
        {
            string currentDirectory = System.IO.Directory.GetCurrentDirectory();
            Log.Info("default", "BatchEngine Build process start");
            Fio.IFile bs = this.ValidateHasAPIVersion(fs);
            string ApiVersion = (string)bs.Tree.GetElement("apiversion");
            string workingPath = System.IO.Path.GetDirectoryName(fs.Name);
            System.IO.Directory.SetCurrentDirectory(workingPath);
            Log.Debug1("default", $"BatchEngine set workspace directory to: {workingPath} ");
            
            var data = new Data.BuildData(ApiVersion, bs);
            this.ObservableBuild.Start(data);
            Log.Info("default", $"Build process finishing.");
            System.IO.Directory.SetCurrentDirectory(currentDirectory);
        }
        public void Lint(FileStream fs)
        {
            string currentDirectory = System.IO.Directory.GetCurrentDirectory();
            Log.Info("default", "BatchEngine Lint process start");
            Fio.IFile bs;
            // A name ending in .batch is treated as a package. It is extracted into a workspace
            // folder created for "lint", and fs is replaced by a stream on that folder's top-level
            // batch.yaml, so the working directory becomes the extracted folder.
            if (IsBatchPackage(fs))
            {
                Workspace.Info info = this.workspace.CreateAndExtractTgz("lint", fs);
                String batchYaml = $"{info.Path}{Path.DirectorySeparatorChar}batch.yaml";
                if (!File.Exists(batchYaml))
                {
                    Log.Error("default", $"BatchEngine missing batch.yaml inside {batchYaml}");
                    // This return comes before the current directory is changed, so nothing needs
                    // restoring.
                    return;
                }
                fs = File.OpenRead(batchYaml);
            }
            bs = this.ValidateHasAPIVersion(fs);
            string ApiVersion = (string)bs.Tree.GetElement("apiversion");
            string workingPath = Path.GetDirectoryName(fs.Name);
            System.IO.Directory.SetCurrentDirectory(workingPath);
            Log.Debug1("default", $"BatchEngine set workspace directory to: {workingPath} ");
            var data = new Data.LintData(ApiVersion, bs,this.taskrunner);
            // Start returning false is reported as an unsupported apiversion.
            if (!this.ObservableLint.Start(data))
            {
                Log.Error("default", $"apiversion: {ApiVersion} not supported.");
            }
            Log.Info("default", $"Lint process finishing.");
            System.IO.Directory.SetCurrentDirectory(currentDirectory);
            // For a package this closes the batch.yaml stream opened above; otherwise it closes
            // the caller's stream.
            fs.Close();
        }

        /// <summary>
        /// Lints an already parsed tree by running the "batchlint" plugin through the shared
        /// taskrunner and returning its bool result.
        /// </summary>
        public bool Lint(Fio.ITree runTree)
        {
            return taskrunner.RunPlugin<bool>("batchlint",runTree);
        }
        public void Run(FileStream fs, List<FileStream> list,string runDir)
        {
            string currentDirectory = System.IO.Directory.GetCurrentDirectory();
            Log.Info("default", "BatchEngine Run process start");
            Workspace.Info info = null;
            Fio.IFile bs;
            // Same package handling as Lint, but under a workspace folder created for "run". For
            // example, a stream named jobs/nightly.batch is unpacked, and its top-level batch.yaml
            // becomes fs.
            if (IsBatchPackage(fs))
            {
                info=this.workspace.CreateAndExtractTgz("run", fs);
                String batchYaml = $"{info.Path}{Path.DirectorySeparatorChar}batch.yaml";
                if (!File.Exists(batchYaml))
                {
                    Log.Error("default", $"BatchEngine missing batch.yaml inside {batchYaml}");
                    return;
                }
                fs = File.OpenRead(batchYaml);
            }
            bs = this.ValidateHasAPIVersion(fs);
            string ApiVersion = (string)bs.Tree.GetElement("apiversion");
            string workingPath = Path.GetDirectoryName(fs.Name);
            System.IO.Directory.SetCurrentDirectory(workingPath);
            Log.Debug1("default", $"BatchEngine set workspace directory to: {workingPath} ");
            Fio.ITree filetree=new Tree();
            IList<string> keys= new List<string>();
            // v1 expects a "files" list under "import", while v2 takes the keys of the
            // "import.files" subtree. An unknown apiversion is only logged, and the run still
            // continues.
            switch (ApiVersion)
            {
                case "mivavia/kubeops/batchengine/batch/v1":
                    if (bs.Tree.GetElement("import") != null) filetree=bs.Tree.GetSubTree("import");
                    // The check accepts any key containing "files", but only the key "files"
                    // itself is read. If GetList or the cast throws, keys becomes empty.
                    if (filetree.GetAllKeys().FirstOrDefault(s => s.Contains("files")) != null)
                    {
                        try
                        {
                            keys = (IList<string>)filetree.GetList("files");
                        }catch{
                            keys=new List<string>();
                        }
                    }
                    else
                    {
                        keys = new List<string>();
                    }
                    break;
                case "mivavia/kubeops/batchengine/batch/v2": 
                    if (bs.Tree.GetElement("import.files") != null) filetree= bs.Tree.GetSubTree("import.files");
                    keys = filetree.GetAllKeys();
                    break;
                default:
                    Log.Error("default", "apiversion not supported");
                    break;
            }

            List<Fio.ITree> trees = new List<Fio.ITree>();
            // Each user value file is read again by its name, not through the open stream. The
            // trees are passed to MergeTrees in list order.
            foreach (FileStream fileStream in list)
            {
                Fio.IFile fioFile = new Fio.File();
                Fio.ITree readTree = fioFile.Reader.Read(fileStream.Name);
                trees.Add(readTree);            
            }

            Fio.IFile mergedFile = new Fio.File();
            mergedFile.Tree.MergeTrees(trees);
            // The merged file is written next to the batch file, so for a package it lands inside
            // the unpacked workspace folder.
            String mergedFioFileName = $"{workingPath}{Path.DirectorySeparatorChar}mergedUserValues.yaml";
            mergedFile.Tree.SetElement("_operator","batchengine");
            mergedFile.Writer.Write(mergedFioFileName);
            // The cast relies on the constructor having stored a Fio.Tree under "config". The
            // merged values are recorded both as a path (mergeduserfile) and as a subtree
            // (mergedFioFiles).
            var config = (Fio.Tree)this.taskrunner.GetVariable("config");
            config.SetElement("mergeduserfile", mergedFioFileName);
            config.SetSubTree("mergedFioFiles", mergedFile.Tree);
            // The batch file's folder: the unpacked package folder for a .batch, else the folder
            // of the plain YAML file.
            config.SetElement("runDir", workingPath);
            config.SetElement("absworkingpath", workingPath);
            // The amended tree is stored again before RunData is built with the same taskrunner.
            this.taskrunner.SetVariable("config", config);
        
            var data = new Data.RunData(ApiVersion, bs,this.taskrunner);
            if (!this.ObservableRun.Start(data))
            {
                Log.Error("default", $"apiversion: {ApiVersion} not supported.");
            }
            Log.Info("default", $"Run process finishing.");
            System.IO.Directory.SetCurrentDirectory(currentDirectory);
            fs.Close();
        }
        
        /// <summary>
        /// This is a case-sensitive suffix check: a.batch is a package, while a.BATCH and a.yaml
        /// are not.
        /// </summary>
        private bool IsBatchPackage(FileStream fs)
        {
            return fs.Name.EndsWith(".batch");
        }

        /// <summary>
        /// Reads the file by name rather than from the stream's contents, and throws when
        /// Formats.Validator finds no apiversion. Build, Lint and Run all call it first.
        /// </summary>
        private Fio.IFile ValidateHasAPIVersion(FileStream fs)
        {
            Fio.IFile bs = new Fio.File();
            bs.Reader.Read(fs.Name);
            if (!Formats.Validator.HasApiversion(bs))
            {
                throw new Exception("yaml file has no APIVersion");
            }

            return bs;
        }
    }
}
